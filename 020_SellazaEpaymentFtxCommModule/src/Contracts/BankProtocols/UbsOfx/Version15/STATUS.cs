/*
 * Status block with a numeric code, a severity and a message.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class STATUS
    {

        public int CODE { get; set; }
        public string SEVERITY { get; set; }
        public string MESSAGE { get; set; }
    }
}

/*
 * Alsaria connection settings: bank id and name plus two URLs, added to the proxy and user-agent
 * fields inherited from SellazaParams.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria
{
    public class AlsariaParams : SellazaParams
    {
        public int BankId { get; set; }
        public string BaseUrl { get; set; }
        public string Url { get; set; }
        public string BankName { get; set; }
    }
}

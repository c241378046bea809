/*
 * Pairs an Alsaria request string with its XML response string.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria
{
    public class UploadContext
    {
        public string Request { get; set; }
        public string XmlResponse { get; set; }
    }
}

/*
 * Pairs the request text of an upload with the raw XML reply.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking
{
    public class UploadContext
    {
        public string Request { get; set; }

        public string XmlResponse { get; set; }
    }
}

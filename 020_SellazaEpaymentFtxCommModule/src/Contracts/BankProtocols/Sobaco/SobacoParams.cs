/*
 * Sobaco connection settings; it does not derive from SellazaParams and has a language code but no
 * user agent.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco
{
    public class SobacoParams
    {
        public string Url { get; set; }
        public string HttpProxy { get; set; }
        public string HttpProxyUser { get; set; }
        public string HttpProxyPassword { get; set; }
        public string LanguageCode { get; set; }
    }
}

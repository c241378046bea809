/*
 * Holds the connection settings for an OFX-style bank channel: service and logoff URLs, the proxy
 * with credentials, the user agent, and the vendor application, version and language.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx
{
    public class UbsOfxParams
    {
        public string Url { get; set; }
        public string LogoffUrl { get; set; }
        public string HttpProxy { get; set; }
        public string HttpProxyUser { get; set; }
        public string HttpProxyPassword { get; set; }
        public string UserAgent { get; set; }
        public string VendorApplication { get; set; }
        public string VendorVersion { get; set; }
        public string LanguageCode { get; set; }
    }
}

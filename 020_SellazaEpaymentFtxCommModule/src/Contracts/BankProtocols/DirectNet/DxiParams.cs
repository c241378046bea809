namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet
{
    /// <summary>
    /// Proxy, language and vendor settings; this class does not derive from SellazaParams.
    /// </summary>
    public class DxiParams 
    {
        public string HttpProxy { get; set; }
        public string HttpProxyUser { get; set; }
        public string HttpProxyPassword { get; set; }
        public string LanguageCode { get; set; }
        public string VendorApplication { get; set; }
        public string VendorVersion { get; set; }
    }
}

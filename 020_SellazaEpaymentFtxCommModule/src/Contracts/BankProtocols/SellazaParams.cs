namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    /// <summary>
    /// Proxy and user agent settings shared by the bank-specific parameter classes that derive from
    /// this one.
    /// </summary>
    public class SellazaParams
    {
        public string HttpProxy { get; set; }
        public string HttpProxyUser { get; set; }
        public string HttpProxyPassword { get; set; }
        public string UserAgent { get; set; }
        /// <summary>The bank's host, where a job takes it from here (EFinance).</summary>
        public string Host { get; set; }
    }
}

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking
{
    /// <summary>
    /// Values of SellazaEbankingParams.ServerType: 3 is the multibank server (Fqdn without a path),
    /// 4 every other listed bank (AuthenticationPath and ClientPath after the Fqdn). The login
    /// (offline tool) names them INGTEST and HISERVER, the e-banking requests Ebanking and
    /// EbankingOnis.
    /// </summary>
    public enum ServerType
    {
        INGTEST = 3,
        Ebanking = 3,
        HISERVER = 4,
        EbankingOnis = 4
    }
}

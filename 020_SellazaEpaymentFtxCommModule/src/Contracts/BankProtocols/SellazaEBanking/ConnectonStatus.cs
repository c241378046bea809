namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking
{
    /// <summary>
    /// Session state read from the bank's ErrorCode: 0 is a live session; an unreadable status page
    /// is FatalError (99, as for any unexpected page) and a failed request Unknown (-1).
    /// </summary>
    public enum ConnectonStatus
    {
        Unknown = -1,
        Connected = 0,
        FatalError = 99
    }
}

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics
{
    /// <summary>
    /// Result code written into a batch log item's detail info.
    /// </summary>
    public enum DatResult
    {
        SUCCESS = 0,
        ERROR_BANK_RESP = 1,
        ERROR_OTHER = 2
    }
}

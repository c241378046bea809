namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco
{
    /// <summary>
    /// Result codes of the DTA upload: 0 success, -1 an error before anything was sent.
    /// </summary>
    public enum ResultCode
    {
        Success = 0,
        GeneralError = -1
    }
}

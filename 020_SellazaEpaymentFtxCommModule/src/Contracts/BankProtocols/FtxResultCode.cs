namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    /// <summary>
    /// Result codes of the comm module; 0 is success, as Result.ResultCode starts out.
    /// </summary>
    public static class FtxResultCode
    {
        public const int Success = 0;
    }
}

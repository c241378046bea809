namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    /// <summary>
    /// Result codes of the comm module; 0 is success, as Result.ResultCode starts out.
    /// </summary>
    public static class FtxResultCode
    {
        public const int Success = 0;
        public const int FatalError = 99;
        public const int CannotWriteLocalFile = 1097;
        /// <summary>
        /// The bank answered without an error but had nothing to deliver.
        /// </summary>
        public const int TransactionNotFoundOnBank = 5000;
    }
}

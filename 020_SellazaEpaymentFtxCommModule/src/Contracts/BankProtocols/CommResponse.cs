namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    /// <summary>
    /// Represents the result of an operation and additionally an information if the operation was canceled.
    /// </summary>
    public class CommResponse<T>
    {
        /// <summary>
        /// Result starts out non-null, as ExeResult's does, so callers can set its code without a
        /// null check.
        /// </summary>
        public CommResponse()
        {
            Result = new Result();
        }

        public Result Result { get; set; }
        public T Data { get; set; }
        public bool IsCanceled { get; set; }
    }

    /// <summary>
    /// Shorthand for a response that carries a string payload.
    /// </summary>
    public class CommResponse : CommResponse<string>
    {
    }
}

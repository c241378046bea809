/*
 * DirectNet response wrapper: a TransactionResult with code, description and IsOk flag, next to a
 * typed payload.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet
{
    public class DxiResponse<T>
    {
        public TransactionResult Result { get; set; }
        public T Data { get; set; }
    }

    public class TransactionResult
    {
        public int ResultCode { get; set; }
        public string ResultDescription { get; set; }

        /// <summary>
        /// IsOk is set on its own and is not derived from ResultCode, so the two can disagree.
        /// </summary>
        public bool IsOk { get; set; }

        /// <summary>
        /// Unlike Result.ToString, no value is quoted here.
        /// </summary>
        public override string ToString()
        {
            return
                string.Format("ResultCode = {0}, ResultDescription = {1}, IsOk = {2}",
                              ResultCode, ResultDescription, IsOk);
        }
    }
}

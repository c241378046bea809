/*
 * Outcome of an operation: a status, a Result with code and description, and an optional bank
 * response.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    public class ExeResult
    {
        /// <summary>
        /// Result starts non-null, so callers can set its code at once; BankResponse starts null.
        /// </summary>
        public ExeResult()
        {
            Result = new Result();
        }

        public ExeStatus Status { get; set; }
        public Result Result { get; set; }
        public BankResponse BankResponse { get; set; }

        /// <summary>
        /// A null Result or BankResponse prints as nothing, leaving its separating space, so the
        /// text can end in one or two spaces.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Status = {0} {1} {2}", Status,
                Result != null ? Result.ToString() : string.Empty,
                BankResponse != null ? BankResponse.ToString() : string.Empty);
        }

    }
}

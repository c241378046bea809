/*
 * Pairs an execution result with an optional new password, starting out as a success.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking.Login.mTanGridCard
{
    public class SellazaLoginCodeResult
    {
        public SellazaLoginCodeResult()
        {
            ExeResult = new ExeResult();
            // This chained assignment works only if ExeResult's constructor creates Result. A new
            // instance reports success until a caller changes the code.
            ExeResult.Result.ResultCode = FtxResultCode.Success;
        }

        public ExeResult ExeResult { get; set; }

        public string NewPassword { get; set; }

        public override string ToString()
        {
            // The password itself is never written out: a non-empty value shows as four asterisks,
            // and null or empty shows nothing.
            return string.Format("Status = \"{0}\" NewPassword = \"{1}\"", this.ExeResult, string.IsNullOrEmpty(NewPassword) ? string.Empty : "****");
        }
    }
}

/*
 * Pairs an outcome Result with a parsed OFX statement response.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts.Comm
{
    public class AccountStatementResult
    {
        public Result Result { get; set; }
        public OfxAccountStatementResponse OfxAccountStatementResponse { get; set; }
    }
}

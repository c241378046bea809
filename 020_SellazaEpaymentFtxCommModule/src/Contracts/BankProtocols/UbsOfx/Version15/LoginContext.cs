/*
 * Login state passed between steps: execution status, flags for step one passing and for retry, a
 * batch log and the challenge result.
 */
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class LoginContext
    {
        public ExeStatus ExeStatus { get; set; }
        public bool IsStep1Passed { get; set; }
        public bool RetryLogin { get; set; }
        public BatchLogDTO BatchLog { get; set; }
        public UbsGetChallengersResult UbsGetChallengersResult { get; set; }
    }
}

/*
 * Pairs an ExeResult with a response code string.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    public class ChallengeUserInput
    {
        public ExeResult ExeResult { get; set; }
        public string ResponseCode { get; set; }
    }
}

/*
 * Pairs the Result of a challenge request with the parsed UbsGetChallengers reply.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class UbsGetChallengersResult
    {
        public Result Result { get; set; }
        public UbsGetChallengers Response { get; set; }

    }
}

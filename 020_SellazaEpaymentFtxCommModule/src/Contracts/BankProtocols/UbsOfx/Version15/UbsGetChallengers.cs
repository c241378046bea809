/*
 * Challenge reply data: a STATUS block plus challenge and session id strings that match the
 * same-named SignOnRequest fields.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class UbsGetChallengers
    {

        public STATUS Status { get; set; }
        public string UbsChallenge { get; set; }
        public string UbsSessionId { get; set; }
    }


}

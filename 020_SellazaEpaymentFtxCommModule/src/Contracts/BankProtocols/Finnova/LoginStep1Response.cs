/*
 * Answer to the first Finnova login step: a Result, challenge id and text, a new-challenge flag,
 * the StrlDate string and the token type.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    public class LoginStep1Response 
    {
        public Result Result { get; set; }
        public string ChallengeId { get; set; }
        public string Challenge { get; set; }
        public bool IsNewChallenge { get; set; }
        public string StrlDate { get; set; }
        public string TokenType { get; set; }
    }
}

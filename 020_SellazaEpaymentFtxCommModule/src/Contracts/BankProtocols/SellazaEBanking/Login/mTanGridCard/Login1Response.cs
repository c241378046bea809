/*
 * Holds the result of a first login step together with challenge data, and formats it on one line
 * for logs. A null Result prints as empty text, and ChallengeTypeNew prints as True or False.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking.Login.mTanGridCard
{
    public class Login1Response
    {
        public Result Result { get; set; }

        public bool ChallengeTypeNew { get; set; }

        public string ChallengeId { get; set; }

        public string LastLogin { get; set; }

        public string ListNo { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ChallengeTypeNew = \"{1}\" ChallengeId = \"{2}\" ListNo = \"{3}\" LastLogin = \"{4}\"",
                Result, ChallengeTypeNew, ChallengeId, ListNo, LastLogin);
        }
    }
}

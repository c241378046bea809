/*
 * Finnova connection and login settings; it does not derive from SellazaParams, so it has no proxy
 * or user-agent fields.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    public class FinnovaParams 
    {
        public int BankId { get; set; }
        public bool IsHttps { get; set; }
        public bool IsChallengeTypeNew { get; set; }
        public string BankName { get; set; }
        public string BankShortName { get; set; }
        public string Url { get; set; }
        public bool IsInUseXsaLogin { get; set; }
        public bool IsBcValid { get; set; }
        /// <summary>
        /// isNewChallenge and IsChallengeTypeNew are separate properties, and nothing here keeps
        /// them in step.
        /// </summary>
        public bool isNewChallenge { get; set; }
        public string StartDate { get; set; }
        public bool WithOld { get; set; }
    }
}

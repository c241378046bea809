/*
 * Holds four response strings as plain properties. Nothing here links their count to the three
 * challenge fields.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login.OfflineReader
{
   public class ChallengeResponse
    {
        public string Response1 { get; set; }
        public string Response2 { get; set; }
        public string Response3 { get; set; }
        public string Response4 { get; set; }
    }
}

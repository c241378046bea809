/*
 * Holds the settings for one bank. These are an ID, names and a validity flag, a server type, the
 * URL and host name, proxy settings with credentials, the user agent, four path strings, edoc
 * request filters, and an integer download type.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking
{
    public class SellazaEbankingParams
    {
        public bool IsBankValid { get; set; }
        public int BankId { get; set; }
        public string BankName { get; set; }
        public string BankShortName { get; set; }
        public string Url { get; set; }
        public string HttpProxy { get; set; }
        public string HttpProxyUser { get; set; }
        public string HttpProxyPassword { get; set; }
        public string UserAgent { get; set; }
        public string Fqdn { get; set; }
        public string AuthenticationPath { get; set; }
        public string ClientPath { get; set; }
        public string SoftCertAktivationPath { get; set; }
        public string SoftCertAuthenticationPath { get; set; }
        public int ServerType { get; set; }

        /// <summary>
        /// The edoc request status and dates are strings, the same type as the status and date
        /// filters of the document-list request.
        /// </summary>
        public string EDocRequestMsgStatus { get; set; }
        public string EDocRequestStartDate { get; set; }
        public string EDocRequestEndDate { get; set; }


        public int Mt940DownloadType { get; set; }
    }
}

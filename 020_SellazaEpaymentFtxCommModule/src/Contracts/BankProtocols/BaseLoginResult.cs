/*
 * Login outcome shared by the CyberIbis and EFinance login results, carrying status, result, new
 * password, session id, data and the ChellangeId string.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    public class BaseLoginResult
    {
        public ExeStatus Status { get; set; }
        public Result Result { get; set; }
        public string NewPassword { get; set; }
        public string SessionId { get; set; }
        public string Data { get; set; }
        public string ChellangeId { get; set; }

        /// <summary>
        /// ToString prints four asterisks for any non-empty NewPassword and empty quotes otherwise,
        /// so the password never reaches the text; SessionId, Data and Result are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Status = \"{0}\" NewPassword = \"{1}\"", Status,
                string.IsNullOrEmpty(NewPassword) ? string.Empty : "****");
        }

    }
}

/*
 * Finnova login outcome: a status, a Result and an optional new password.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    public class LoginResult
    {
        public ExeStatus Status { get; set; }
        public Result Result { get; set; }
        public string NewPassword { get; set; }

        /// <summary>
        /// As in BaseLoginResult, any non-empty NewPassword prints as four asterisks, and Result is
        /// left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Status = \"{0}\" NewPassword = \"{1}\"", Status,
                string.IsNullOrEmpty(NewPassword) ? string.Empty : "****");
        }
    }
}

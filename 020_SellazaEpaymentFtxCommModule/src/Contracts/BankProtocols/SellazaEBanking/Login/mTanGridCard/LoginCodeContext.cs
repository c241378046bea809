using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking.Login.mTanGridCard
{
    /// <summary>
    /// Mutable state carried across the login code steps. It holds the password, new password and
    /// code in clear text.
    /// </summary>
    public class LoginCodeContext
    {
        public ContractDetailDTO ContractDetail { get; set; }

        public BatchLogDTO BatchLog { get; set; }

        /// <summary>
        /// get or set Login step status
        /// </summary>
        public ExeStatus Status { get; set; }

        /// <summary>
        /// get or set indicator if login shall be retried
        /// </summary>
        public bool RetryLogin { get; set; }

        /// <summary>
        /// get or set login user id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// get or set login password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// get or set login user new password
        /// </summary>
        public string NewPassword { get; set; }

        /// <summary>
        /// get or set login code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// get or set indicator if the specific login step is passed
        /// </summary>
        public bool IsStep1Passed { get; set; }

        /// <summary>
        /// get or set login attempt no
        /// </summary>
        public int LoginAttemptNo { get; set; }

        /// <summary>
        /// get or set login command last error message
        /// </summary>
        public string LastLoginErrorMessage { get; set; }

        /// <summary>
        /// get or set login response code
        /// </summary>
        public int ResponseCode { get; set; }

        /// <summary>
        /// get or set result description
        /// </summary>
        public string ResultDescription { get; set; }
    }
}

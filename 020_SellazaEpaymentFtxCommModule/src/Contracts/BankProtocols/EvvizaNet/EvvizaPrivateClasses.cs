namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet {
    public class EvvizaLoginResult {
        public EvvizaLoginResult() {
            // Unlike EvvizaDataResult, the BankResponse inside ExeResult is not created here.
            ExeResult = new ExeResult();
        }
        public ExeResult ExeResult { get; set; }
        public string ChallengeId { get; set; }
        public string AuthenticationType { get; set; }
        /// <summary>
        /// Gets or sets the login link. This link is next time used to upload File.
        /// </summary>
        public string UploadUri { get; set; }
        /// <summary>
        /// Gets or sets the transaction id link. This link is next time used to signing File.
        /// </summary>
        public string NextStepLink { get; set; }
        /// <summary>
        /// All links and timeouts are kept as raw strings as received.
        /// </summary>
        public string CancelLink { get; set; }
        public string ChallengeTimeout { get; set; }
        public string RemainingAttempts { get; set; }
    }

    /// <summary>
    /// Carries the values needed for the next login or password-change step; each step sets only
    /// the fields it uses.
    /// </summary>
    public class StateTransitionInfo {
        public string Password { get; set; }
        public string AuthType { get; set; }
        public string NewPassword { get; set; }
        public string ContractId { get; set; }
        public string Challenge { get; set; }
    }
}

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login
{
    /// <summary>
    /// The login step a LoginRequest asks for. LoginRequest.RequestCode holds the result code of
    /// the step before (LoginRequest.Update), so each step has the number of the code that calls for
    /// it: 2 a challenge code, 3 and 5 a contract choice, 4 a new password; the first request has
    /// -1 (DirectNetJob.ExecLogin) and logs in with user id and password.
    /// </summary>
    public static class LoginRequestType
    {
        public const int LoginByUserIdAndPassword = -1;
        public const int LoginBySecureId = 2;
        public const int LoginBySelectingContractCollectionAfterSoftwareUpdateRequest = 3;
        public const int LoginByNewPassword = 4;
        public const int LoginBySelectingContractCollection = 5;
    }
}

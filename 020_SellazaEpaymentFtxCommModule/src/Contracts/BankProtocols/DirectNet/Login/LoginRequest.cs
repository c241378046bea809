/*
 * DirectNet login request state kept between attempts; Update copies the fields of the last
 * LoginResult back in before the next attempt.
 */
using Sellaza.Epayment.Ftx.DataContracts;
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login
{
    public class LoginRequest
    {
        public BatchLogItemDTO BatchLogItem { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public int RequestCode { get; set; }
        public int LoginAttempt { get; set; }
        public string Message { get; set; }
        public Token Token { get; set; }
        public string SecureId { get; set; }
        public List<ContractCollection> Contracts { get; set; }
        public int SelectedContractCollectionIndex { get; set; }

        /// <summary>
        /// Update takes Message, ResultCode as RequestCode, SecureId,
        /// SelectedContractCollectionIndex, Contracts and NewPassword from result and sets
        /// LoginAttempt from the argument; UserId, Password, Token and BatchLogItem stay as they
        /// were. Contracts becomes the same list object as result.Contracts, so a change to one
        /// shows in the other. A null result throws NullReferenceException.
        /// </summary>
        public void Update(LoginResult result, int loginAttempt)
        {
            LoginAttempt = loginAttempt;
            Message = result.Message;
            RequestCode = result.ResultCode;
            SecureId = result.SecureId;
            SelectedContractCollectionIndex = result.SelectedContractCollectionIndex;
            this.Contracts = result.Contracts;
            NewPassword = result.NewPassword;
        }
    }
}

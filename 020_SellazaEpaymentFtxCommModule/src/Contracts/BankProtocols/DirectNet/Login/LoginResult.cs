/*
 * DirectNet login outcome, whose fields LoginRequest.Update can copy into the request for the next
 * attempt.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login
{
    /// <summary>
    /// Data which might be required by ui to correctly intercat with login engine
    /// </summary>
    public class LoginResult
    {
        public int ResultCode { get; set; }
        public ExeStatus Status { get; set; }
        public string NewPassword { get; set; }
        /// <summary>
        /// LoginRequest.Update copies only ResultCode, Message, SecureId, Contracts,
        /// SelectedContractCollectionIndex and NewPassword; SavedPassword, Status, Token,
        /// LoginAttempt, RetryLogin and Challenge are not carried over by it.
        /// </summary>
        public string SavedPassword { get; set; }
        public string SecureId { get; set; }
        public Token Token { get; set; }
        public List<ContractCollection> Contracts { get; set; }
        public int SelectedContractCollectionIndex { get; set; }
        public int LoginAttempt { get; set; }
        public bool RetryLogin { get; set; }
        public string Message { get; set; }
        public string Challenge { get; set; }
    }
}

/*
 * Runs the DirectNet login exchange for one batch. It asks the user for credentials, sends the
 * user id and password login, picks a token and reads its challenge, and sends the challenge
 * answer. It then lets the user choose a contract collection and posts that choice; changing the
 * initial password and logging out are side paths. Each server step builds a DxiRequest with a log
 * GUID, a request type and a DxiConverter payload, then passes it to the shared DxiHttpManager
 * through ExecuteHandledTask with the matching request delegate. Dialog steps also move the batch
 * log state through BatchLogUtil. The caller decides the order of the steps; the fields are only
 * assigned in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login.Request;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Newtonsoft.Json;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet
{
    /// <summary>
    /// This class exposes the login part of the DirectNet communication module. This class
    /// is very specific to the way login work in DirectNet.
    /// Do not confuse the DirectNet login process with bank server side (secure) login for browsers.
    /// </summary>
    public class DxiLoginManager
    {
        #region private member fields

        /// <summary>
        /// Language code, vendor app and vendor version go into every DxiConverter call that builds
        /// a request payload.
        /// </summary>
        private String _languageCode;
        private String _vendorApp;
        private String _vendorVersion;
        /// <summary>
        /// Shared HTTP manager; every server round trip in this class goes through its
        /// ExecuteHandledTask with one of its request delegates.
        /// </summary>
        private DxiHttpManager _httpRequestManager;
        /// <summary>
        /// Generic dialog manager, used for the credential, contract selection, TAN and new
        /// password prompts.
        /// </summary>
        private DialogManager _commonDialogManager;
        /// <summary>
        /// DirectNet-specific dialogs, used for error messages and the secure-sign response code.
        /// </summary>
        private DxiDialogManager _dxiDialogMng;
        private IFtxLogManager _valnerelLogger;
        private IFtxIntraService _valnerelIntra;
        private LogType _logType;
        private IHelperManager _specificPlatform;

        #endregion


        #region constructor

        /// <summary>
        /// batchLog, contract and fileManager are only handed to the DxiDialogManager built here;
        /// they are not kept as fields.
        /// </summary>
        public DxiLoginManager(String languageCode, String vendorApp, String vendorVersion, DxiHttpManager httpRequestManager,
            IFtxIntraService valnerelIntra, IFtxLogManager valnerelLogger, IHelperManager specificPlatform, LogType logType, BatchLogDTO batchLog, 
            ContractDetailDTO contract, FileManager fileManager)
        {
            this._languageCode = languageCode;
            this._vendorApp = vendorApp;
            this._vendorVersion = vendorVersion;
            this._valnerelLogger = valnerelLogger;
            this._httpRequestManager = httpRequestManager;
            this._valnerelIntra = valnerelIntra;
            this._logType = logType;
            this._specificPlatform = specificPlatform;
            // Must be created before the DxiDialogManager on the next line, which receives this
            // instance.
            this._commonDialogManager = new DialogManager(valnerelIntra, valnerelLogger);
            this._dxiDialogMng = new DxiDialogManager(this._valnerelIntra, this._specificPlatform, this._valnerelLogger, this._logType, batchLog, contract, this._commonDialogManager, fileManager);
        }

        #endregion


        #region public DX client logic

        /// <summary>
        /// This method implements the login process in the DirectNet scope.
        /// </summary>
        public async Task<UserCredentialResponse> GetUserIdAndPasswordTask(
            String userId, Int32 loginAttempt, String lastLoginErrMsg, ContractDetailDTO contractDetail, BatchLogDTO batchLog)
        {
            // A fresh GUID per call ties together the entry, result and exit log lines of this one
            // dialog.
            String logGuid = Guid.NewGuid().ToString();
            await this._valnerelLogger.DebugTask(this._logType, @"LogGuid = ""{0}"" Entered DxiLoginManager.GetUserIdAndPasswordTask: BatchLogDTO.Id = ""{1}"" ContractDetailDTO.Id = ""{2}"" UserId = ""{3}""", 
                logGuid, batchLog.Id, contractDetail.Id, userId);

            // The dialog reply carries the entered user id and password, or a cancel flag.
            var result = await this._commonDialogManager.GetUserIdAndPasswordTask(userId, loginAttempt, lastLoginErrMsg, contractDetail, batchLog);

            if (result == null)
            {
                await this._valnerelLogger.FatalTask(this._logType, @"LogGuid = ""{0}"" Message = ""UserCredentialResponse is NULL!""", logGuid);
                // A missing dialog reply is treated as fatal. It is logged and then thrown as a
                // plain Exception, so the caller sees no result object.
                throw new Exception(String.Format(@"LogGuid = ""{0}"" Message = ""UserCredentialResponse is NULL!""", logGuid));
            }

            await this._valnerelLogger.DebugTask(this._logType, @"LogGuid = ""{0}"" User response received: UserCredentialResponse.IsCanceled = ""{1}""", logGuid, result.IsCanceled);
            if (!result.IsCanceled)
            {
                // The batch moves to WaitInput only when the user actually entered
                // credentials. A cancel leaves the state unchanged.
                await BatchLogUtil.SetBatchLogDTOStateTask(this._logType, ExecStateDTO.WaitInput, batchLog, this._valnerelIntra, this._valnerelLogger);
            }

            await this._valnerelLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Exit DxiLoginManager.GetUserIdAndPasswordTask", logGuid);

            return result;
        }

        /// <summary>
        /// Unlike the other server steps, the caller supplies the logGuid here. The response from
        /// the HTTP manager is returned unchanged, with its data typed as the list of available
        /// tokens.
        /// </summary>
        public async Task<DxiResponse<List<Token>>> LoginByUserIdAndPasswordTask(
            String logGuid, String userId, String password, int transactionIdCounter)
        {
            DxiResponse<List<Token>> response;
            //
            // check password: (required 6 to 30 characters)
            //
            if (password.Length < 6 || password.Length > 30)
            {
                // A new password of the wrong length returns a failed result (code 999, IsOk
                // false, no data) without contacting the server. For example, a 5 or 31 character
                // password ends here.
                response = new DxiResponse<List<Token>>();
                response.Result = new Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.TransactionResult();
                response.Result.ResultDescription = "Invalid Pwd Length (correct length 6 to 30 characters)";
                response.Result.ResultCode = 999;
                response.Result.IsOk = false;
                response.Data = null;
                return response;
            }

            // The password travels as Base64 of its UTF-8 bytes; for example "abc123" becomes
            // "YWJjMTIz".
            string pwdForXml = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password));
            // Seed "4711" marks the user id and password login step; the other steps use 4712 to
            // 4715.
            string transactionId = GetTransactionId("4711", transactionIdCounter);
            var loginRequest = DxiConverter.GetLoginRequestByUserIdAndPwd(this._languageCode, this._vendorApp, this._vendorVersion, transactionId, userId, pwdForXml);

            DxiRequest request = new DxiRequest();
            request.LogGuid = logGuid;
            request.LoginByUserIdAndPwd = loginRequest;
            request.Type = RequestType.DxiUserIdPwdLoginRequest;

            // ExecuteHandledTask runs LoginByUserIdAndPwdRequestTask with the request built above.
            var response2 = await this._httpRequestManager.ExecuteHandledTask<List<Token>>(logGuid, this._httpRequestManager.LoginByUserIdAndPwdRequestTask, request);

            return response2;
        }

        /// <summary>
        /// Returns the chosen token with its challenge text filled in. The result's IsOk is true
        /// only when the server answered with code 2.
        /// </summary>
        public async Task<DxiResponse<Token>> SelectTokenTask(List<Token> tokenList, int transactionIdCounter)
        {
            String logGuid = Guid.NewGuid().ToString();
            DxiResponse<Token> response = new DxiResponse<Token>();
            //
            // checkin parameters: tokenList is mandatory!
            //
            if (tokenList == null || tokenList.Count == 0)
            {
                await this._valnerelLogger.FatalTask(this._logType, "Exception in DxiLoginManager.SelectTokenTask: Parameter of type List<Token> is mandatory!");
                // An empty list is rejected the same way as a null list, with an
                // ArgumentNullException.
                throw new ArgumentNullException("tokenList", "The token list not received!");
            }

            Token token = null;

            // A single token is used whatever its Type is.
            if (tokenList.Count == 1)
            {
                token = tokenList.FirstOrDefault();
            }
            else
            {
                // With several tokens only the one whose Type is "securesign" is picked. If none
                // matches, token stays null and token.Index below throws a NullReferenceException.
                token = tokenList.Find(delegate(Token t) { return t.Type == "securesign"; });
            }

            // select correct token
            String transactionId = GetTransactionId("4712", transactionIdCounter);
            // The token selection request uses seed 4712 and carries only the chosen token's
            // Index.
            DxiRequest request = new DxiRequest();

            request.LogGuid = logGuid;
            request.TokenSelectionRequest = DxiConverter.GetTokenSelectionRequest(
                token.Index,
                this._languageCode,
                this._vendorApp,
                this._vendorVersion,
                transactionId);
            request.Type = RequestType.DxiLoginTokenSelectionRequest;
            var ret = await this._httpRequestManager.ExecuteHandledTask<string>(
                logGuid,
                this._httpRequestManager.BasicRequestTask,
                request);

            // The log line checks ret and ret.Result for null before reading them.
            await this._valnerelLogger.InfoTask(this._logType, @"IsOk = ""{0}"" ResultCode = ""{1}"" ResultDescription = ""{2}""",
                ret != null && ret.Result != null ? ret.Result.IsOk.ToString() : String.Empty,
                ret != null && ret.Result != null ? ret.Result.ResultCode.ToString() : String.Empty,
                ret != null && ret.Result != null ? ret.Result.ResultDescription : String.Empty);

            //2 -> ResponeTypeKeys.CHALLENGE
            ret.Result.IsOk = (ret.Result.ResultCode == 2);
            // The server's own IsOk has just been replaced by the test for code 2. The challenge
            // text is cut from the raw response between the TokenChallenge tags and stored on the
            // token object itself, so the item in the caller's list changes too.
            token.TokenChallenge = StringUtil.ExtractSubString(
                ret.Data, 
                "<TokenChallenge>", 
                "</TokenChallenge>");
            // The returned response holds the server result and the same token instance that was
            // taken from the list.
            response.Result = ret.Result;
            response.Data = token;

            return response;
        }

        /// <summary>
        /// Sends the answer to the token challenge. The secret is passed to the converter as given,
        /// not Base64-encoded as the passwords are.
        /// </summary>
        public async Task<DxiResponse<List<ContractCollection>>> LoginChallengeTask(
            String logGuid, String secret, int transactionIdCounter)
        {
            String transactionId = GetTransactionId("4713", transactionIdCounter);
            var loginChallengeRequest = DxiConverter.GetLoginByChallengeRequest(
                    secret,
                    this._languageCode,
                    this._vendorApp,
                    this._vendorVersion,
                    transactionId);

            DxiRequest request = new DxiRequest();
            request.LogGuid = logGuid;
            request.LoginByChallenge = loginChallengeRequest;
            request.Type = RequestType.DxiLoginChallengeRequest;
            // Uses the LoginBySecureId delegate rather than BasicRequestTask, with seed 4713.
            var ret = await this._httpRequestManager.ExecuteHandledTask<string>(
                logGuid, 
                this._httpRequestManager.LoginBySecureId,
                request);

            DxiResponse<List<ContractCollection>> result = new DxiResponse<List<ContractCollection>>();
            // The server result is passed through as is; its IsOk is not reinterpreted from the
            // result code here.
            result.Result = ret.Result;
            // The contract collection list is parsed only when response text came back; otherwise
            // Data keeps its default.
            if (ret.Data != null)
            {
                result.Data = XmlResponseHandler.GetContractCollectionList(ret.Data);
            }

            return result;
        }

        /// <summary>
        /// Returns the Index of the collection the user picked, or -1 when the dialog returns
        /// nothing.
        /// </summary>
        public async Task<int> SelectContractCollectionTask(List<ContractCollection> contracts, 
            ContractDetailDTO contractDetail, BatchLogDTO batchLog)
        {
            int selectedContractIndex = -1;

            ContractCollection selected = await this._commonDialogManager.SelectContractCollectionTask(
                contractDetail, batchLog, contracts);
            if (selected != null)
            {
                selectedContractIndex = selected.Index;
            }
            else
            {
                await this._valnerelLogger.DebugTask(this._logType, "Contract is not selected!");
            }

            // Whether or not a contract was picked, the batch is marked as needing no more user
            // interaction after this dialog.
            await BatchLogUtil.SetNoMoreUserInteractionTask(this._logType, batchLog, this._valnerelIntra, this._valnerelLogger);

            return selectedContractIndex;
        }

        /// <summary>
        /// The logoff request carries only its type and log GUID, with no transaction id or
        /// converter payload.
        /// </summary>
        public async Task<TransactionResult> LogoutTask()
        {
            String logGuid = Guid.NewGuid().ToString();

            await this._valnerelLogger.DebugTask(this._logType, @"LogGuid = ""{0}"" Entered DxiLoginManager.LogoutTask", logGuid);

            DxiRequest request = new DxiRequest();
            request.LogGuid = logGuid;
            request.Type = RequestType.Logoff;

            DxiResponse<String> response = await this._httpRequestManager.ExecuteHandledTask<String>(logGuid,
                this._httpRequestManager.LogoutRequestTask, request);

            await this._valnerelLogger.InfoTask(this._logType, @"LogGuid = ""{0}"" IsOk = ""{1}"" ResultCode = ""{2}"" ResultDescription = ""{3}""",
                logGuid,
                response != null && response.Result != null ? response.Result.IsOk.ToString() : String.Empty,
                response != null && response.Result != null ? response.Result.ResultCode.ToString() : String.Empty,
                response != null && response.Result != null ? response.Result.ResultDescription : String.Empty);

            await this._valnerelLogger.DebugTask(this._logType, @"LogGuid = ""{0}"" Exit DxiLoginManager.LogoutTask", logGuid);

            // Returns only the transaction result; any response text is dropped after logging.
            return response.Result;
        }

        public async Task<TransactionResult> SetContractSelectionTask(int selectedContractIndex, int transactionIdCounter)
        {
            String logGuid = Guid.NewGuid().ToString();
            // Seed 4715 marks the contract selection step; the index sent is the value from
            // SelectContractCollectionTask.
            String transactionId = GetTransactionId("4715", transactionIdCounter);
            //
            // select correct contract
            //
            var loginContractSelectionRequest = DxiConverter.GetLoginByContractCollectionSelectionRequest(
                selectedContractIndex,
                this._languageCode,
                this._vendorApp,
                this._vendorVersion,
                transactionId);

            DxiRequest request = new DxiRequest();
            request.LogGuid = logGuid;
            request.LoginByContractCollectionSelection = loginContractSelectionRequest;
            request.Type = RequestType.DxiLoginContractCollectionSelectionRequest;
            // Uses the HTTP manager's SetContractSelectionTask delegate, not BasicRequestTask.
            DxiResponse<String> response = await this._httpRequestManager.ExecuteHandledTask<String>(
                logGuid,
                this._httpRequestManager.SetContractSelectionTask,
                request);

            await this._valnerelLogger.InfoTask(this._logType, @"Exit DxiLoginManager.SetContractSelectionTask: IsOk = ""{0}"" TransactionResult.ResultCode = ""{1}"" TransactionResult.ResultDescription = ""{2}""",
                response != null && response.Result != null ? response.Result.IsOk.ToString() : String.Empty,
                response != null && response.Result != null ? response.Result.ResultCode.ToString() : String.Empty,
                response != null && response.Result != null ? response.Result.ResultDescription : String.Empty);

            return response.Result;
        }

        /// <summary>
        /// Only the new password's length is checked. A length outside 6 to 30 returns result code
        /// 999 with no data and sends nothing.
        /// </summary>
        public async Task<DxiResponse<List<ContractCollection>>> ChangeInitialPasswordTask(
            String password, String newPassword, int transactionIdCounter)
        {
            String logGuid = Guid.NewGuid().ToString();
            //
            // check password (required 6 to 30 characters)
            //
            DxiResponse<List<ContractCollection>> response = new DxiResponse<List<ContractCollection>>();
            if (newPassword.Length < 6 || newPassword.Length > 30)
            {
                response.Result = new Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.TransactionResult();
                response.Result.ResultDescription = "Invalid Pwd Length (correct length 6 to 30 characters)";
                response.Result.ResultCode = 999;
                response.Data = null;
                return response;
            }

            // Seed 4714 marks the initial password change step.
            String transactionId = GetTransactionId("4714", transactionIdCounter);
            // The current password and the new one (twice) go out as the login sends its password:
            // Base64 of the UTF-8 bytes.
            var loginChangeInitialPasswordRequest = DxiConverter.GetLoginChangeInitialPasswordRequest(
                    this._languageCode,
                    this._vendorApp, 
                    this._vendorVersion,
                    transactionId,
                    Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(password)),
                    Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(newPassword)));

            DxiRequest request = new DxiRequest();
            request.LogGuid = logGuid;
            request.LoginChangeInitialPassword = loginChangeInitialPasswordRequest;
            request.Type = RequestType.DxiLoginChangeInitialPasswordRequest;
            DxiResponse<String> response2 = await this._httpRequestManager.ExecuteHandledTask<String>(
                logGuid,
                this._httpRequestManager.BasicRequestTask,
                request);

            // IsOk is then set from the result code. Only code 5 counts as success; code 6, though
            // listed, counts as failure.
            response.Result = response2.Result;
            //5 -> ResultTypeKeys.CONTRACTCOLLECTION
            //6 -> ResultTypeKeys.CONTRACTCOLLECTIONSELECTION
            response.Result.IsOk = (response2.Result.ResultCode == 5);

            await this._valnerelLogger.InfoTask(this._logType, @"IsOk = ""{0}"" ResultCode = ""{1}"" ResultDescription = ""{2}""",
                response.Result != null ? response.Result.IsOk.ToString() : String.Empty,
                response.Result != null ? response.Result.ResultCode.ToString() : String.Empty,
                response.Result != null ? response.Result.ResultDescription : String.Empty);

            // When the step did not succeed, no contract collections are parsed and Data is null.
            if (!response2.Result.IsOk)
            {
                response.Data = null;
                return response;
            }

            // On success the response text is parsed into contract collections, in the same way as
            // after a challenge login.
            response.Data = XmlResponseHandler.GetContractCollectionList(response2.Data);
            return response;
        }
        #endregion


        #region private methods

        /// <summary>
        /// Asks for a TAN, with the token name in parentheses after the error text. For example,
        /// "Enter code" and "SMS1" give "Enter code (SMS1)".
        /// </summary>
        private async Task<CodeResponse> GetSecureIdTask(String logGuid, String errorText, String loginTokenName, 
            ContractDetailDTO contractDetail, BatchLogDTO batchLog)
        {                        
            var response = await this._commonDialogManager.GetTanTask(contractDetail, batchLog, errorText + " (" + loginTokenName + ")");
            return response;
        }

        /// <summary>
        /// Passes the error title, text and batch log item straight to the DirectNet dialog
        /// manager.
        /// </summary>
        public async Task GetErrorMessage(String errorTitle, String errorMessage, BatchLogItemDTO batchLogItem)
        {
            await this._dxiDialogMng.GetErrorMessage(errorTitle, errorMessage, batchLogItem);
        }

        /// <summary>
        /// Asks the user for the challenge answer in the way the login token's Type requires.
        /// Whether a code came back decides if the batch continues or stops user interaction.
        /// </summary>
        public async Task<CodeResponse> GetChallengeResponseCode(String logGuid, String errorText, 
            LoginResult result, ContractDetailDTO contractDetail, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem)
        {
            String responseCode = String.Empty;
            var response = new CodeResponse();

            switch (result.Token.Type)
            {
                // For securesign, the challenge text and token value go to the secure-sign dialog,
                // and IsCanceled is set to false.
                case "securesign":
                    response.Code = await this.GetResponseCodeBySecureSignTask(logGuid, result.Challenge, result.Token.Value,
                    contractDetail, batchLogItem);
                    response.IsCanceled = false;
                    responseCode = response.Code;

                    break;

                // One-time password and mobile tokens share the TAN prompt. Its reply replaces the
                // whole response object, including its IsCanceled flag.
                case "one_time_password":
                case "mobile":
                    response = await this.GetSecureIdTask(logGuid, errorText, result.Token.Value, contractDetail, batchLog);
                    // responseCode, filled in each branch, decides whether user interaction
                    // continues.
                    responseCode = response.Code;

                    break;

                default:
                    // Any other token type stops the login with NotSupportedException before the
                    // batch state is touched.
                    throw new NotSupportedException(String.Format("{0} is not supported token type", result.Token.Type));                
            }

            // A null or empty code from either branch marks the batch as needing no more user
            // interaction; a code lets interaction continue under this logGuid.
            if (String.IsNullOrEmpty(responseCode))
            {
                await this._valnerelLogger.InfoTask(this._logType, "LogGuid = \"{0}\" Message = \"Challenge response code not received!\"", logGuid);
                await BatchLogUtil.SetNoMoreUserInteractionTask(this._logType, batchLog, this._valnerelIntra, this._valnerelLogger);
            }
            else
            {
                await this._valnerelLogger.InfoTask(this._logType, "LogGuid = \"{0}\" Message = \"Challenge response code received!\"", logGuid);
                await BatchLogUtil.SetContinueUserInteractionTask(this._logType, logGuid, batchLog, this._valnerelIntra, this._valnerelLogger);
            }

            return response;
        }

        private async Task<String> GetResponseCodeBySecureSignTask(String logGuid, String challengeText, 
            String loginTokenName, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // Only the ResponseCode field of the secure-sign dialog result is kept.
            String responseCode = (await this._dxiDialogMng.GetSecureSignResponseCode(challengeText, batchLogItem, null)).ResponseCode;
            return responseCode;
        }

        /// <summary>
        /// Returns the new password the user entered, or null or empty when none was given. The
        /// batch state is set to match: continue when a password came back, stop otherwise.
        /// </summary>
        public async Task<String> GetNewPassword(String dialogText, ContractDetailDTO contractDetail, BatchLogDTO batchLog)
        {
            // This GUID is used only for the continue-interaction call, not for the log lines in
            // this method.
            String logGuid = Guid.NewGuid().ToString();

            String result = await this._commonDialogManager.GetNewPasswordTask(contractDetail, batchLog, dialogText);
            if (String.IsNullOrEmpty(result))
            {
                await this._valnerelLogger.DebugTask(this._logType, "New Password not received!");
                await BatchLogUtil.SetNoMoreUserInteractionTask(this._logType, batchLog, this._valnerelIntra, this._valnerelLogger);
            }
            else
            {
                await this._valnerelLogger.DebugTask(this._logType, "New Password received!");
                await BatchLogUtil.SetContinueUserInteractionTask(this._logType, logGuid, batchLog, this._valnerelIntra, this._valnerelLogger);
            }

            return result;
        }

        private static String GetTransactionId(String transactionIdSeed, int transactionIdCounter)
        {
            // The seed is padded with zeros so that the id, counter included, is 34 characters
            // long. For example, seed "4711" and counter 7 give "4711" followed by 29 zeros, then
            // "7"; counter 123 gives 27 zeros before "123".
            int maxTransactionIdLength = 34 - transactionIdCounter.ToString().Length;
            return transactionIdSeed.PadRight(maxTransactionIdLength, '0') + transactionIdCounter;
        }

        #endregion
    }

}

/*
 * Runs the multi-step login to the Sobaco server, plus logout. LoginTask takes the credentials
 * stored on the contract, or asks for them in a dialog when either one is empty, and posts them.
 * It then follows the NextUrlCode in each reply. Code 2 leads to a contract-selection post, and
 * codes 1 and 4 lead to a code prompt and a token post. Only result code 0 with NextUrlCode 3
 * yields IspContinue. Each private post helper stamps sharedData.LastCall after its request and
 * checks GetGeneralResult before parsing the reply with GetServerAnswer.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco;
using SessionSharedData = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco.SessionSharedData;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using ZalviRia.ServiceContracts;


namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco.Login
{
    /// <summary>
    /// Builds every request through the base class's PostTask and parses replies with its
    /// GetGeneralResult and GetServerAnswer; the only state of its own is the dialog manager.
    /// </summary>
    public class LoginManager : SobacoBaseService
    {
        /// <summary>
        /// Source of the credential and code dialogs; it is set once in the constructor and used by
        /// LoginTask and GetUserIdAndPasswordFromUITask.
        /// </summary>
        private DialogManager _dialogManager;
        public LoginManager(IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType,
            DialogManager dialogManager, InternalContracts.IFtxIntraService ftxIntra, SobacoParams sobacoParams)
            : base(ftxIntra, specificPlatform, ftxLogger, logType, sobacoParams, null)
        {
            _dialogManager = dialogManager;
        }

        /*****************************************************************
         * TASK ALGORITHM *
        =================
        * 1. Get user ID and Password: if can't get exit with error
        * 2. User ID and Password not null: call "POST controlCC/login" to logon
        * 3. Answer is NextUrlCode == 2: call "POST controlCC/contract" to select the contract
        * 4. Answer is NextUrlCode == 4 or 1: ask mTAN or RSA key
        * 5. Code not null: call "POST controlCC/mobileNextToken" or "POST controlCC/loginNextCodeCC"
        * 6. Answer is NextUrlCode == 3: Login success!
        */
        public async Task<ExeResult> LoginTask(InternalContracts.SobacoContractDTO contract, BatchLogDTO batchLog, SessionSharedData sharedData)
        {
            // A new GUID for each call tags every log line written during this login, so the lines
            // of one run can be picked out.
            string logGuid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered LoginManager.LoginTask: BatchLogDTO.Id = \"{1}\" SobacoContractDTO.Number = \"{2}\"", logGuid, batchLog.Id, contract.Contract.Number);

            ExeResult exeResult = new ExeResult();
            // The stored credentials are used as they are unless either one is null or empty; in
            // that case both are replaced by the values returned from the dialog.
            string userId = contract.UserId;
            string password = contract.Password;

            //Step 1. Get user ID and Password: if can't get exit with error
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(userId))
            {
                //Get user id and password: if can't get exit with error
                UserCredentialResponse response = await this.GetUserIdAndPasswordFromUITask(logGuid, string.Empty, batchLog, contract);
                // A null reply and a cancel are treated the same way. By this point
                // GetUserIdAndPasswordFromUITask has already set the batch log to Failed, and the
                // run ends with IspTerminate and result code 1.
                if (response == null || response.IsCanceled)
                {
                    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"Session cancelled by the user.\"", logGuid);
                    exeResult.Status = ExeStatus.IspTerminate;
                    exeResult.Result.ResultCode = 1;
                    exeResult.Result.ResultDescription = "Session cancelled by the user.";
                    return exeResult;
                }
                else
                {
                    password = response.Password;
                    userId = response.UserId;
                }
            }
            //Step 2. User ID and Password not null: call "POST controlCC/login" to logon
            Response serverResponse = await LoginTask(logGuid, contract.Contract.Number, userId, password, contract.Contract.AuthMethod.Type, sharedData);

            // The server's code and text are copied before the check, so a rejected login returns
            // them to the caller together with IspFatalError.
            exeResult.Result.ResultCode = serverResponse.Result.ResultCode;
            exeResult.Result.ResultDescription = serverResponse.Result.ResultDescription;

            if (serverResponse.Result.ResultCode != 0)
            {
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }

            //Step 3. Check Response.NextUrlCode
            //1 - OTP Ask
            //2 - Contract selection
            //3 - Correct
            //4 - TAN ask
            if (serverResponse.Result.ResultCode == 0 && serverResponse.NextUrlCode == 2)
            {
                // The selection reply replaces serverResponse, so its NextUrlCode decides the next
                // step. If its result is non-zero, the code prompt is skipped and the run ends as
                // IspFatalError below.
                serverResponse = await SelectContractTask(logGuid, contract.Contract.Number, sharedData);
            }

            //Step 4. NextUrlCode == 1 or 4: ask for the mTAN or RSA key and send it to the server

            if (serverResponse.Result.ResultCode == 0 && (serverResponse.NextUrlCode == 1 || serverResponse.NextUrlCode == 4))
            {
                //Step 5. Get the code from UI
                string question = contract.Contract.AuthMethod.Type == AuthModeDTO.MTan ? "Bitte geben Sie den mTAN ab SMS ein." : "RSAKEY";
                // The prompt text depends on the auth method: MTan users get the SMS request and
                // every other type gets the RSAKEY question. QuestionType.MatrixTan is passed in
                // both cases.
                CodeResponse response = await this._dialogManager.GetCodeTask(QuestionType.MatrixTan, contract.Contract, batchLog, question, Guid.Empty);
                // This cancel path differs from the credential cancel: it logs at error level,
                // says whether the reply was null or cancelled, and returns result code 99 with a
                // numerically prefixed description.
                if (response == null || response.IsCanceled)
                {
                    await FtxLogger.ErrorTask(LogType, "LogGuid = \"{0}\" Message = \"{1}\"", logGuid, response == null ? "PIN not received!": "Session canceled by the user!");
                    exeResult.Status = ExeStatus.IspTerminate;
                    exeResult.Result.ResultDescription = "172*Session cancelled by the user.";
                    exeResult.Result.ResultCode = 99;
                    return exeResult;
                }

                //Step 6. Send the code: mobile token or hardware token
                if (contract.Contract.AuthMethod.Type == AuthModeDTO.MTan)
                {
                    // The method is chosen by the same MTan test that chose the prompt, so the
                    // code goes to the endpoint matching the token type sent at login.
                    serverResponse = await this.MobileNextToken(logGuid, response.Code, false, contract.Contract.Number, sharedData);
                }
                else
                {
                    serverResponse = await this.LoginNextCode(logGuid, response.Code, false, contract.Contract.Number, sharedData);
                }
            }
            // The caller sees the last reply received, whether it came from the login, the
            // contract selection or the code submission. For example, login returns NextUrlCode 4,
            // the code post returns result 0 with NextUrlCode 3, and Status becomes IspContinue.
            exeResult.Result.ResultDescription = serverResponse.Result.ResultDescription;
            exeResult.Result.ResultCode = serverResponse.Result.ResultCode;

            //Step 7. Correct
            if (serverResponse.Result.ResultCode == 0 && serverResponse.NextUrlCode == 3)
            {
                await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Message = \"Login successful\"", logGuid);
                exeResult.Status = ExeStatus.IspContinue;
            }
            else
            {
                // This branch is reached for any non-zero result, or for a zero result with a
                // NextUrlCode other than 3. For example, if contract selection answers with 2
                // again, that is not followed a second time and the login fails.
                await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Message = \"Login failed\"", logGuid);
                exeResult.Status = ExeStatus.IspFatalError;
            }
            return exeResult;
        }

        /// <summary>
        /// Execution
        /// Calls POST controlCC/logout
        /// </summary>
        public async Task LogoutTask(SessionSharedData sharedData)
        {
            Response response = new Response();
            string logGuid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered LoginManager.LogoutTask", logGuid);

            string encodedUrl = "confirm=OK";
            string pageUrl = string.Format("https://{0}/controlCC/logout", SobacoParams.Url);

            // The reply is only used in the exit log line, and the method returns nothing, so the
            // caller gets no result from logout.
            CommResponse commResponse = await PostTask(logGuid, pageUrl, encodedUrl);
            // As after every post in this class, LastCall records the time of the request just
            // made.
            sharedData.LastCall = DateTime.Now;

            if (response.Result.ResultCode != 0)
            {
                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Exception in LoginManager.LogoutTask: ResultCode = \"{1}\" ResultDescription = \"{2}\"", logGuid, response.Result.ResultCode, response.Result.ResultDescription);
            }
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit LoginManager.LogoutTask: ResultCode = \"{1}\" ResultDescription = \"{2}\"", logGuid, commResponse.Result.ResultCode, commResponse.Result.ResultDescription);
        }

        /// <summary>
        /// 2. Login: call "POST controlCC/login"
        /// </summary>
        private async Task<Response> LoginTask(string logGuid, string contract, string userId, string password, AuthModeDTO authMode, SessionSharedData sharedData)
        {
            Response response = new Response();
            // Every auth method other than MTan is declared to the server as a hardware token.
            string tokenType = authMode == AuthModeDTO.MTan ? "mobile" : "hard";
            string secureID = string.Empty;

            // The user id and password are URL encoded before they are inserted into the form body.
            // secureID is always sent empty.
            string encodedUrl = string.Format("username={0}&password={1}&tokenType={2}&secureID={3}&mainLanguage={4}&portalFilter=true", Uri.EscapeDataString(userId ?? string.Empty), Uri.EscapeDataString(password ?? string.Empty), tokenType, secureID, SobacoParams.LanguageCode);
            string pageUrl = string.Format("https://{0}/controlCC/login", SobacoParams.Url);

            // The request goes over https to the host configured in SobacoParams.Url.
            CommResponse commResponse = await PostTask(logGuid, pageUrl, encodedUrl);
            sharedData.LastCall = DateTime.Now;

            // GetGeneralResult is checked first. Only a zero code leads to GetServerAnswer, whose
            // Response replaces the one built here and carries the NextUrlCode that LoginTask
            // branches on.
            response.Result = GetGeneralResult(commResponse.Data);

            if (response.Result.ResultCode != 0)
            {
                return response;
            }

            // The contract number is passed with the reply data so GetServerAnswer can match the
            // answer against this contract.
            response = GetServerAnswer(commResponse.Data, contract);

            return response;
        }
        /// <summary>
        /// Step 6. called only if the mobile token is required from user: call: "POST controlCC/mobileNextToken"
        /// </summary>
        private async Task<Response> MobileNextToken(string logGuid, string nextCode, bool isCancel, string contract, SessionSharedData sharedData)
        {
            Response response = new Response();
            // With isCancel set, the form gets exitApplication=cancel after the code. The call in
            // LoginTask passes false, so only the code is sent.
            string encodedUrl = string.Format("nextCode={0}", nextCode);
            if (isCancel)
            {
                encodedUrl += "&exitApplication=cancel";
            }
            string pageUrl = string.Format("https://{0}/controlCC/mobileNextToken", SobacoParams.Url);

            // The same request, timestamp and two-stage parsing as the login post: a non-zero
            // general result is returned without calling GetServerAnswer.
            CommResponse commResponse = await PostTask(logGuid, pageUrl, encodedUrl);
            sharedData.LastCall = DateTime.Now;

            response.Result = GetGeneralResult(commResponse.Data);

            if (response.Result.ResultCode != 0)
            {
                return response;
            }

            response = GetServerAnswer(commResponse.Data, contract);
            return response;
        }
        /// <summary>
        /// Step 6. called only if the hardware token key is required from user: call: "POST controlCC/loginNextCodeCC"
        /// </summary>
        private async Task<Response> LoginNextCode(string logGuid, string nextCode, bool isCancel, string contract, SessionSharedData sharedData)
        {
            Response response = new Response();
            // Built the same way as the MobileNextToken form, including the optional cancel field.
            string encodedUrl = string.Format("nextCode={0}", nextCode);
            if (isCancel)
            {
                encodedUrl += "&exitApplication=cancel";
            }
            // This endpoint is the only difference from MobileNextToken; LoginTask chooses it for
            // any auth method other than MTan.
            string pageUrl = string.Format("https://{0}/controlCC/loginNextCodeCC", SobacoParams.Url);

            CommResponse commResponse = await PostTask(logGuid, pageUrl, encodedUrl);
            sharedData.LastCall = DateTime.Now;

            response.Result = GetGeneralResult(commResponse.Data);

            if (response.Result.ResultCode != 0)
            {
                return response;
            }

            response = GetServerAnswer(commResponse.Data, contract);
            return response;
        }

        /// <summary>
        /// Step 3. contract selection: call "POST controlCC/contract"
        /// </summary>
        private async Task<Response> SelectContractTask(string logGuid, string contract, SessionSharedData sharedData)
        {
            Response response = new Response();

            // The job's contract number is sent as the contract field, and the same number is
            // given to GetServerAnswer when the reply is parsed.
            string encodedUrl = string.Format("contract={0}", contract);
            string pageUrl = string.Format("https://{0}/controlCC/contract", SobacoParams.Url);

            CommResponse commResponse = await PostTask(logGuid, pageUrl, encodedUrl);
            sharedData.LastCall = DateTime.Now;

            // A non-zero general result here sends LoginTask past the code prompt and into
            // IspFatalError.
            response.Result = GetGeneralResult(commResponse.Data);

            if (response.Result.ResultCode != 0)
            {
                return response;
            }

            response = GetServerAnswer(commResponse.Data, contract);

            return response;
        }

        /// <summary>
        /// Shows the corporate-login dialog and records its outcome on the batch log before
        /// returning. dialogText is passed through unchanged, and LoginTask passes an empty string.
        /// </summary>
        private async Task<UserCredentialResponse> GetUserIdAndPasswordFromUITask(string logGuid, string dialogText, BatchLogDTO batchLog, InternalContracts.SobacoContractDTO contract)
        {
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered LoginManager.GetUserIdAndPasswordFromUITask", logGuid);

            // The contract and batch log go to the dialog so the prompt relates to this job. A
            // null reply is returned to the caller as it is.
            UserCredentialResponse response = await _dialogManager.GetUserIdAndPasswordTask(LogType, HelpSection.CorporateLogin, dialogText, contract.Contract, batchLog);
            //The dialog could return a null reply
            if (response == null)
            {
                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"UserCredentialResponse is NULL!\"", logGuid);
            }
            else
            {
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" User response received: UserCredentialResponse.IsCanceled = \"{1}\"", logGuid, response.IsCanceled);
            }
            // The batch log state is set before returning: running attended when credentials were
            // entered, Failed when the dialog was cancelled or returned null.
            if (response != null && !response.IsCanceled)
            {
                await CommModule.Common.BatchLogUtil.SetBatchLogDTOStateTask(LogType, ExecStateDTO.RunAttended, batchLog, FtxIntra, FtxLogger);
            }
            else
            {
                await CommModule.Common.BatchLogUtil.SetBatchLogDTOStateTask(LogType, ExecStateDTO.Failed, batchLog, FtxIntra, FtxLogger);
            }
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit LoginManager.GetUserIdAndPasswordFromUITask", logGuid);

            // The caller must check the reply for null and IsCanceled itself; the state change on
            // the batch log has already been made either way.
            return response;
        }

    }
}

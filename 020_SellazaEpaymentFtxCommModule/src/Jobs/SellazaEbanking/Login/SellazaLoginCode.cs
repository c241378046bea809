/*
 * Logs a user in to the bank's e-banking service in two steps over HTTPS POST: first the contract
 * number and password, then a one-time code, either an SMS mTAN or a position from a grid card.
 * LoginTask runs a loop over one LoginCodeContext that holds the credentials, the attempt counter,
 * the step flag and the last bank answer. Each round posts either step 1 or the code step, and
 * then HandleResponseCode reads the numeric answer to decide whether to stop, repeat step 1, or
 * queue a round that sends a code and a new password. The Post2Bank methods build a form body for
 * each server type and return the raw XML, which the Get…Response methods turn into result codes.
 * User prompts go through a DialogManager, and each prompt or final outcome also updates the batch
 * log state.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking.Login.mTanGridCard;
using SellazaLoginCodeResult = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking.Login.mTanGridCard.SellazaLoginCodeResult;
using LoginCodeContext = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking.Login.mTanGridCard.LoginCodeContext;
using Login1Response = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking.Login.mTanGridCard.Login1Response;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using System.Net;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.Login
{
    /// <summary>
    /// Keeps only configuration and the dialog manager in fields. All per-login state lives in the
    /// LoginCodeContext that each LoginTask call creates, so the fields are not changed after
    /// construction.
    /// </summary>
    public class SellazaLoginCode : SellazaLoginBase
    {
        /// <summary>
        /// Passed to the dialog manager and to every BatchLogUtil call that updates the batch log
        /// entry.
        /// </summary>
        IFtxIntraService _ftxIntra;
        /// <summary>
        /// Built once in the constructor and used for all three prompts: credentials, code, and
        /// code plus new password.
        /// </summary>
        DialogManager _dialogManager;
        /// <summary>
        /// Only sent as the lang= field of the step-1 body; the code step does not send it.
        /// </summary>
        string _languageCode;
        /// <summary>
        /// Version and application are joined as "application/version", so "App" and "1.2" give
        /// "App/1.2". This is used as the user agent of the step-1 post only.
        /// </summary>
        string _vendorVersion;
        string _vendorApplication;

        /// <summary>
        /// The EbankingParams, SpecificPlatform, FtxLogger and LogType members used below are
        /// inherited; the base constructor receives the matching arguments.
        /// </summary>
        public SellazaLoginCode(IHelperManager specificPlatform, IFtxIntraService ftxIntra,
            IFtxLogManager ftxLogger, LogType logType, string languageCode, string vendorApplication, string vendorVersion, SellazaEbankingParams ebankingParams)
            : base(ebankingParams, ftxLogger, logType, specificPlatform)
        {
            this._ftxIntra = ftxIntra;
            this._languageCode = languageCode;
            this._vendorVersion = vendorVersion;
            this._vendorApplication = vendorApplication;
            this._dialogManager = new DialogManager(ftxIntra, ftxLogger);
        }

        /// <summary>
        /// Throws ArgumentNullException when either DTO is null. The password or contract number
        /// may be empty, and then the user is prompted for them. Returns IspTerminate on a user
        /// cancel, IspFatalError on an auth-mode mismatch, the status set by HandleResponseCode
        /// when that status is nonzero, and IspContinue otherwise.
        /// </summary>
        public async Task<SellazaLoginCodeResult> LoginTask(string logGuid, string password, ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto)
        {
            if (contractDetailDto == null)
                throw new ArgumentNullException("contractDetailDto", "ContractDetailDTO is mandatory parameter!");

            if (batchLogDto == null)
                throw new ArgumentNullException("batchLogDto", "BatchLogDTO is mandatory parameter!");

            SellazaLoginCodeResult result = new SellazaLoginCodeResult();
            LoginCodeContext context = new LoginCodeContext();

            // RetryLogin starts true so the do-while runs at least once, and IsStep1Passed starts
            // false so the first round posts the credentials.
            context.RetryLogin = true;
            context.IsStep1Passed = false;
            context.Password = password;
            // Starts from the contract number; answers from the credential dialog replace it and
            // the password in later step-1 rounds.
            context.UserId = contractDetailDto.Number;
            context.ContractDetail = contractDetailDto;
            context.BatchLog = batchLogDto;
            // Starts empty so the first credential or code prompt shows no earlier error.
            context.LastLoginErrorMessage = string.Empty;
            // Evaluated once from the parameters, not per round. When the caller gave both values,
            // a repeated step 1 reposts the same values without asking. When either was empty,
            // every step-1 round opens the dialog again.
            bool isCredentialLack = (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(contractDetailDto.Number));

            do
            {
                await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" LoginAttemptNo = \"{1}\"  IsStep1Passed = \"{2}\"", logGuid, context.LoginAttemptNo, context.IsStep1Passed);
                // Both fields are cleared each round so a round that posts nothing cannot pass on
                // the previous round's answer to HandleResponseCode.
                context.ResponseCode = 0;          // Reset to default
                context.ResultDescription = string.Empty;   // Reset to default

                if (!context.IsStep1Passed)
                {
                    await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" IsCredentialLack = \"{1}\"", logGuid, isCredentialLack);
                    if (isCredentialLack)// Credential lack
                    {
                        // The last bank error message becomes the dialog text, so a retry shows
                        // why the previous attempt failed.
                        UserCredentialResponse userCredentialResponse = await this.GetContractAndPasswordTask(logGuid, context, context.LastLoginErrorMessage);
                        if (userCredentialResponse == null || userCredentialResponse.IsCanceled) // UI operation cancelled by the user
                        {
                            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"Session cancelled by the user.\"", logGuid);

                            // A cancel returns at once, without going through HandleResponseCode.
                            // The batch log entry was already set to Failed inside
                            // GetContractAndPasswordTask.
                            result.ExeResult.Status = ExeStatus.IspTerminate;
                            result.ExeResult.Result.ResultDescription = "Session cancelled by the user.";
                            return result;
                        }
                        else
                        {
                            context.Password = userCredentialResponse.Password;
                            context.UserId = userCredentialResponse.UserId;

                            userCredentialResponse = null;      // Cleaning
                        }
                    }

                    // This call does not throw for transport or parse errors. They come back as
                    // ResultCode -1, which HandleResponseCode treats as fatal.
                    Login1Response login1Response = await LoginWithContractAndPasswordTask(logGuid, this._vendorApplication, this._vendorVersion, context.UserId, context.Password);
                    // Only step-1 posts advance this counter. Code-step posts do not count. The
                    // counter drives the retry limit in HandleResponseCode and the error prefix in
                    // GetDialogText.
                    context.LoginAttemptNo++;
                    context.ResponseCode = login1Response.Result.ResultCode;
                    context.ResultDescription = login1Response.Result.ResultDescription;

                    // Only code 0 goes on to the code prompt. Any other code, including 5 (new
                    // password required), is left for HandleResponseCode below.
                    if (context.ResponseCode == 0)// login 1 succesful
                    {
                        // The parser sets ChallengeId to "mTAN" only when AuthType is "4"; every
                        // other answer is treated as EMatrix. The contract's configured mode must
                        // match the detected one.
                        AuthModeDTO detectedAuthMode = login1Response.ChallengeId == "mTAN" ? AuthModeDTO.MTan : AuthModeDTO.EMatrix;
                        // err holds true when the detected mode matches the contract's
                        // AuthMethod.Type.
                        bool err = login1Response.ChallengeId == "mTAN" ?
                            await this.IsAuthModeValid(this.LogType, logGuid, context, AuthModeDTO.MTan) :
                            await this.IsAuthModeValid(this.LogType, logGuid, context, AuthModeDTO.EMatrix);

                        // On a mismatch the session ends with IspFatalError and ResultCode -1, and
                        // no code is requested.
                        if (!err)// AuthMode is not conform with server response => Abort
                        {
                            string message = string.Format("Contract authorization type is {0} but detected is \"{1}\" and cannot be accepted!", context.ContractDetail.AuthMethod.Type, detectedAuthMode);
                            await this.FtxLogger.FatalTask(this.LogType, "LogGuid = \"{0}\" Message = \"{1}\"", logGuid, message);
                            result.ExeResult.Status = ExeStatus.IspFatalError;
                            result.ExeResult.Result.ResultDescription = message;
                            result.ExeResult.Result.ResultCode = -1;
                            return result;
                        }

                        // Set before the code prompt so that if the code post returns 1,
                        // HandleResponseCode takes the "code wrong" branch instead of the
                        // credential branch.
                        context.IsStep1Passed = true;
                        // The prompt text comes from the challenge in the step-1 answer; the
                        // previous error is included only when LoginAttemptNo is above 1.
                        CodeResponse codeResponse = await GetCodeTask(context, login1Response, context.LastLoginErrorMessage);
                        if (codeResponse == null || codeResponse.IsCanceled)// UI dialog cancelled by the user
                        {
                            await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"TAN / CODE not received! Session cancelled by the user!\"", logGuid);

                            result.ExeResult.Status = ExeStatus.IspTerminate;
                            result.ExeResult.Result.ResultDescription = "Session cancelled by the user.";
                            return result;
                        }

                        // Passing null as the new password makes the HISERVER body carry only the
                        // TAN.
                        Result codeResult = await LoginWithCodeTask(logGuid, codeResponse.Code, null);
                        context.ResponseCode = codeResult.ResultCode;
                        context.ResultDescription = codeResult.ResultDescription;
                    }
                }
                else
                {
                    // Second round with code.

                    Result response = await LoginWithCodeTask(logGuid, context.Code, context.NewPassword);
                    // This branch is reached only after HandleResponseCode case 5 has stored Code
                    // and NewPassword in the context. The new password is reported to the caller
                    // only when the post returns 0, a new password was entered, and the caller
                    // passed a non-empty password to LoginTask. A password typed into the
                    // credential dialog does not count here.
                    if (response.ResultCode == 0 &&
                        !String.IsNullOrEmpty(context.NewPassword) &&
                        !String.IsNullOrEmpty(password))
                    {
                        result.NewPassword = context.NewPassword;
                    }

                    context.ResponseCode = response.ResultCode;
                    context.ResultDescription = response.ResultDescription;
                }

                // Here we must analyse the ResponseCode!
                await this.HandleResponseCode(logGuid, context);

                {
                    // Runs after HandleResponseCode. Status is compared numerically with zero. A
                    // nonzero status replaces the whole ExeResult with that status plus the last
                    // response code and description, and the loop ends.
                    if (context.Status != 0) // Means local error occurred and operation should be canceled!
                    {
                        result.ExeResult = new ExeResult { Status = context.Status, Result = new Result { ResultCode = context.ResponseCode, ResultDescription = context.ResultDescription } };
                        return result;
                    }
                }
            }
            while (context.RetryLogin);

            // Reached only when HandleResponseCode stopped the loop and left context.Status at
            // zero.
            result.ExeResult.Status = ExeStatus.IspContinue;
            return result;
        }

        /// <summary>
        /// Maps the bank's response code to the next loop action by setting RetryLogin, Status and
        /// IsStep1Passed, and marks in the batch log whether more user interaction will follow.
        /// Codes 0 and 4 finish, 5 queues a code plus new-password round, 1 retries up to the
        /// limit, and everything else is fatal.
        /// </summary>
        private async Task HandleResponseCode(string logGuid, LoginCodeContext context)
        {
            {
                await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" ResponseCode = \"{1}\"", logGuid, context.ResponseCode);

                switch (context.ResponseCode)
                {
                    case 0: // OK
                        {
                            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Message = \"Login successful\"",
                                logGuid);

                            // Ends the loop and records that no more prompts will follow.
                            context.RetryLogin = false;
                            context.Status = ExeStatus.IspContinue;
                            await CommModule.Common.BatchLogUtil.SetNoMoreUserInteractionTask(this.LogType, context.BatchLog, this._ftxIntra, this.FtxLogger);
                        }
                        break;

                    case 4: // The customer must change initial password first over's WEB
                        {
                            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Message = \"The client must change their 'initial password' first over's WEB\"",
                                logGuid);

                            // Handled exactly like success. The loop stops with IspContinue and no
                            // password-change prompt is shown.
                            context.RetryLogin = false;
                            context.Status = ExeStatus.IspContinue;
                            await CommModule.Common.BatchLogUtil.SetNoMoreUserInteractionTask(this.LogType, context.BatchLog, this._ftxIntra, this.FtxLogger);
                        }
                        break;

                    case 5: // The customer must define a new password
                        {
                            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Message = \"The customer must  define a new password \"",
                                logGuid);

                            // The next loop round skips step 1 and posts straight to the code
                            // endpoint with the code and the new password.
                            context.IsStep1Passed = true;

                            // A single dialog asks for both a grid/TAN code and the new password.
                            // No error text is passed, so earlier failures are not shown in it.
                            NewPasswordResponse newPasswordResponse = await _dialogManager.GetNewPasswordTask(QuestionType.MatrixAndNewPassword, context.ContractDetail, context.BatchLog, string.Empty);
                            // On cancel the batch log is marked as finished with user interaction
                            // and the status is set to terminate, for LoginTask's status check to
                            // handle.
                            if (newPasswordResponse == null || newPasswordResponse.IsCanceled)
                            {
                                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"New password not received! Session cancelled by the user!\"", logGuid);

                                await CommModule.Common.BatchLogUtil.SetNoMoreUserInteractionTask(this.LogType, context.BatchLog, this._ftxIntra, this.FtxLogger);
                                context.Status = ExeStatus.IspTerminate;
                            }
                            else
                            {
                                // Both values are kept for the next round, which posts them
                                // through LoginWithCodeTask. The attempt counter is not advanced
                                // for this round.
                                context.Code = newPasswordResponse.Code;
                                context.NewPassword = newPasswordResponse.NewPassword;
                                context.RetryLogin = true;
                            }
                        }
                        break;

                    case 1:// Falsche Userid/Passwort
                        {
                            if (context.IsStep1Passed)// second attempt: CODE wrong
                            {
                                // The attempt counter only counts step-1 posts. A wrong code after
                                // the step-1 post that brought the counter to 3 therefore ends the
                                // session with IspFatalError.
                                if (context.LoginAttemptNo >= 3)
                                {
                                    await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Message = \"Login failed\" LoginAttemptNo = \"{1}\" IsStep1Passed = \"{2}\"",
                                       logGuid, context.LoginAttemptNo, context.IsStep1Passed);

                                    context.RetryLogin = false;  // stop
                                    await CommModule.Common.BatchLogUtil.SetNoMoreUserInteractionTask(this.LogType, context.BatchLog, this._ftxIntra, this.FtxLogger);
                                    context.Status = ExeStatus.IspFatalError;
                                }
                                else
                                {
                                    // Below the limit, the server message becomes the next dialog
                                    // text and the batch log is kept open for interaction.
                                    // Clearing IsStep1Passed sends the next round back to step 1.
                                    // RetryLogin is not set here and stays true, since the loop
                                    // only runs while it is true.
                                    context.LastLoginErrorMessage = context.ResultDescription;
                                    await CommModule.Common.BatchLogUtil.SetContinueUserInteractionTask(this.LogType, logGuid, context.BatchLog, this._ftxIntra, this.FtxLogger);
                                    context.IsStep1Passed = false;
                                    context.Status = ExeStatus.IspContinue;

                                    await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Message = \"Contract number or password is wrong! Do Step1 again!\" LoginAttemptNo = \"{1}\" IsStep1Passed = \"{2}\"",
                                        logGuid, context.LoginAttemptNo, context.IsStep1Passed);
                                }
                            }
                            else// first attempt: contract number or password wrong
                            {
                                // The same limit applies to wrong credentials. A failed step-1
                                // post that brings the counter to 3 stops with IspFatalError;
                                // lower counts go back to the prompt.
                                if (context.LoginAttemptNo >= 3)// 3 attempts allowed
                                {
                                    await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Message = \"Login failed\" LoginAttemptNo = \"{1}\" IsStep1Passed = \"{2}\"",
                                        logGuid, context.LoginAttemptNo, context.IsStep1Passed);

                                    await CommModule.Common.BatchLogUtil.SetNoMoreUserInteractionTask(this.LogType, context.BatchLog, this._ftxIntra, this.FtxLogger);
                                    context.RetryLogin = false;  // stop
                                    context.Status = ExeStatus.IspFatalError;
                                }
                                else // ask again for contractnumber and password
                                {
                                    await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Message = \"Contract number or password is wrong!\" LoginAttemptNo = \"{1}\" IsStep1Passed = \"{2}\"",
                                        logGuid, context.LoginAttemptNo, context.IsStep1Passed);

                                    // The step flag is already false, so the next round repeats
                                    // step 1 and prompts again only when isCredentialLack is true.
                                    context.LastLoginErrorMessage = context.ResultDescription;
                                    await CommModule.Common.BatchLogUtil.SetContinueUserInteractionTask(this.LogType, logGuid, context.BatchLog, this._ftxIntra, this.FtxLogger);
                                    context.RetryLogin = true;
                                }
                            }
                        }
                        break;

                    // Also catches -1 from caught exceptions and 99 from unparsable pages, so
                    // those end the session as fatal errors.
                    default:// unexpected => stop
                        {
                            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Message = \"Login failed\" LoginAttemptNo = \"{1}\" IsStep1Passed = \"{2}\"",
                                logGuid, context.LoginAttemptNo, context.IsStep1Passed);

                            context.RetryLogin = false;  // stop
                            await CommModule.Common.BatchLogUtil.SetNoMoreUserInteractionTask(this.LogType, context.BatchLog, this._ftxIntra, this.FtxLogger);
                            context.Status = ExeStatus.IspFatalError;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Wraps the step-1 post and parse. Any exception becomes a Login1Response whose Result has
        /// code -1 and a description that includes the exception message.
        /// </summary>
        private async Task<Login1Response> LoginWithContractAndPasswordTask(string logGuid, string vendorApplication, string vendorVersion, string contractId, string password)
        {
            ExceptionDispatchInfo capturedException = null;
            Login1Response result = new Login1Response();

            try
            {
                string xml = await Post2BankContractAndPwd(logGuid, vendorApplication, vendorVersion, contractId, password);
                result = GetContractAndPasswordResponse(xml);
            }
            catch (Exception ex)
            {
                // The exception is captured here and logged after the try/catch, so no await
                // happens inside the catch block.
                capturedException = ExceptionDispatchInfo.Capture(ex);
                // A fresh Result is assigned because the exception may have occurred before the
                // parser set one on this response object.
                result.Result = new Result();
                result.Result.ResultCode = -1;
                result.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithContractAndPasswordTask: Message = \"{1}\"", logGuid, ex.Message);
            }

            // Only the logging happens here; the exception is not rethrown, so callers always get
            // a response object.
            if (capturedException != null && capturedException.SourceException != null)
                await this.FtxLogger.FatalExceptionTask(this.LogType, capturedException.SourceException, "LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithContractAndPasswordTask: ", logGuid);

            return result;
        }

        /// <summary>
        /// Same pattern as step 1. A failed post or parse yields ResultCode -1 with the exception
        /// message instead of throwing.
        /// </summary>
        private async Task<Result> LoginWithCodeTask(string logGuid, string code, string newPassword)
        {
            ExceptionDispatchInfo capturedException = null;
            Result result = new Result();

            try
            {
                string xml = await Post2BankCode(logGuid, code, newPassword);
                // The server type is passed along because the parser only handles INGTEST and
                // HISERVER answers.
                result = GetCodeResponse(xml, this.EbankingParams.ServerType);
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
                result.ResultCode = -1;
                result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in SellazaLoginCert.LoginWithCodeTask: Message = \"{1}\"", logGuid, ex.Message);
            }

            if (capturedException != null && capturedException.SourceException != null)
                await this.FtxLogger.FatalExceptionTask(this.LogType, capturedException.SourceException, "LogGuid = \"{0}\" Exception in SellazaLoginCert.LoginWithCodeTask: ", logGuid);

            return result;
        }

        /// <summary>
        /// Turns the step-1 XML into a result code plus challenge data. ErrorCode becomes the
        /// result code. A missing or non-numeric ErrorCode gives 99, and StatusMsg supplies the
        /// description for nonzero codes.
        /// </summary>
        private Login1Response GetContractAndPasswordResponse(string xml)
        {
            Login1Response result = new Login1Response();

            result.Result = new Contracts.BankProtocols.Result();
            result.Result.ResultCode = 0;

            string strResponseCode = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ErrorCode", string.Empty);
            // An empty or missing ErrorCode node means the page is not the expected answer,
            // reported as code 99.
            if (String.IsNullOrEmpty(strResponseCode))
            {
                result.Result.ResultCode = 99;          // default
                result.Result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return result;
            }

            int responseCode;
            // A value such as "OK" fails the parse and also gives 99.
            if (!int.TryParse(strResponseCode, out responseCode))
            {
                result.Result.ResultCode = 99;          // default
                result.Result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return result;
            }

            result.Result.ResultCode = responseCode;
            if (result.Result.ResultCode != 0)
            {
                string strResponseDescription = XmlUtil.GetFirstOrDefaultNodeValue(xml, "StatusMsg", string.Empty);
                result.Result.ResultDescription = strResponseDescription;

                if (String.IsNullOrEmpty(strResponseDescription))
                {
                    // With ErrorCode "1" and no StatusMsg, the description becomes "Error: Code 1
                    // (StatusMsg is null or empty).".
                    result.Result.ResultDescription = String.Format("Error: Code {0} (StatusMsg is null or empty).", result.Result.ResultCode);
                }

                // Any nonzero code other than 5 returns without challenge data. Code 5 still goes
                // on to read the challenge fields.
                if (result.Result.ResultCode != 5)
                {
                    return result;
                }
            }

            // Response OK -> Analyse further attributes

            // "AuthType" 4 = MTAN (TAN via SMS)
            string strAuthType = XmlUtil.GetFirstOrDefaultNodeValue(xml, "AuthType", string.Empty);
            // Only the exact value "4" selects SMS mTAN; a missing AuthType falls through to the
            // grid-card branch.
            if (!String.IsNullOrEmpty(strAuthType) && strAuthType == "4")// TAN via SMS
            {
                result.ChallengeTypeNew = false;
                result.ChallengeId = "mTAN";
            }
            else// CODE based on the grid card
            {
                result.ChallengeTypeNew = true;
                // ChallengeNoNew is preferred and marks the challenge as the new card type;
                // GetDialogText uses that flag to choose the card name.
                result.ChallengeId = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ChallengeNoNew", string.Empty);

                // If ChallengeNoNew is missing => ChallengeNoOld
                if (String.IsNullOrEmpty(result.ChallengeId))
                {
                    // Without ChallengeNoNew, the old challenge number is used and
                    // ChallengeTypeNew is reset to false.
                    result.ChallengeId = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ChallengeNoOld", string.Empty);
                    result.ChallengeTypeNew = false;
                }

                // LastLogin and ListNo are read only from HISERVER answers; other server types
                // leave them as Login1Response sets them.
                if (EbankingParams.ServerType == (int)ServerType.HISERVER)
                {
                    result.LastLogin = XmlUtil.GetFirstOrDefaultNodeValue(xml, "LastLogin", string.Empty);
                    result.ListNo = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ListNo", string.Empty);
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the code-step answer with the same ErrorCode/StatusMsg rules as step 1 (99 for a
        /// missing or non-numeric code, and a fallback description), but reads no challenge fields.
        /// For server types other than INGTEST and HISERVER it returns null.
        /// </summary>
        private Result GetCodeResponse(string xml, int serverType)
        {
            Result result = new Result();

            if (serverType == (int)ServerType.INGTEST || serverType == (int)ServerType.HISERVER)
            {
                string errorCode = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ErrorCode", string.Empty);
                if (String.IsNullOrEmpty(errorCode))
                {
                    result.ResultCode = 99;          // default
                    result.ResultDescription = "Unexpected page received! <ErrorCode>";
                    return result;
                }

                int respCode;
                if (!int.TryParse(errorCode, out respCode))
                {
                    result.ResultCode = 99;          // default
                    result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                    return result;
                }

                result.ResultCode = respCode;
                if (result.ResultCode != 0)
                {
                    string strResponseDescription = XmlUtil.GetFirstOrDefaultNodeValue(xml, "StatusMsg", string.Empty);
                    result.ResultDescription = strResponseDescription;

                    if (String.IsNullOrEmpty(strResponseDescription))
                    {
                        result.ResultDescription = String.Format("Error: Code {0} (StatusMsg is null or empty).", result.ResultCode);
                    }
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Returns true when the contract's AuthMethod.Type equals the mode detected from the
        /// bank's answer, and logs the outcome at debug level either way.
        /// </summary>
        private async Task<bool> IsAuthModeValid(LogType logType, string logGuid, LoginCodeContext context, AuthModeDTO detectedAuthMode)
        {
            if (context.ContractDetail.AuthMethod.Type == detectedAuthMode)
            {
                await this.FtxLogger.DebugTask(logType, "LogGuid = \"{0}\" Message = \"Detected AuthModeDTO {1} is OK\"", logGuid, detectedAuthMode);
                return true;
            }

            await this.FtxLogger.DebugTask(logType, "LogGuid = \"{0}\" Message = \"Detected AuthModeDTO {1} is NOT OK\"", logGuid, detectedAuthMode);

            return false;
        }

        /// <summary>
        /// Builds the German prompt for the code dialog. The mTAN text is fixed; a grid-card text
        /// names the card and the challenge position, and may add the list number and the previous
        /// error.
        /// </summary>
        private string GetDialogText(LoginCodeContext context, Login1Response login1Response, string lastLoginErrMsg)
        {
            string msg = string.Empty;

            if (login1Response.ChallengeId == "mTAN")
            {
                msg = "Bitte geben Sie den mTAN ab SMS ein.";
            }
            else
            {
                string codeFormat = "Bitte geben Sie den Passwortzusatz ({0}) Position '{1}' ein.";
                string codeCardText;

                // Only bank "769" with a new-type challenge gets the "Zusatzcode-Karte" wording;
                // every other case says "Streichliste".
                if (context.ContractDetail.BankId == "769" && login1Response.ChallengeTypeNew)
                {
                    codeCardText = "Zusatzcode-Karte";
                }
                else
                {
                    codeCardText = "Streichliste";
                }

                // With ChallengeId "B3" and the Streichliste wording this gives "Bitte geben Sie
                // den Passwortzusatz (Streichliste) Position 'B3' ein.".
                msg = string.Format(codeFormat, codeCardText, login1Response.ChallengeId); // This may be translated latter

                // A non-empty ListNo is appended, for example " (Liste Nr: 7)" when ListNo is "7".
                if (login1Response.ListNo.Length > 0)
                {
                    string listNumberString = "Liste Nr";
                    msg = string.Format(msg + " ({0}: {1})", listNumberString, login1Response.ListNo); // This may be translated latter
                }
            }

            // After the first step-1 post, the last bank error and the attempt number are put in
            // front, e.g. "Login war NICHT erfolgreich: '<error>'. Versuch 2: <prompt>".
            if (context.LoginAttemptNo > 1)
            {
                msg = string.Format("Login war NICHT erfolgreich: '{0}'. Versuch {1}: {2}", lastLoginErrMsg, context.LoginAttemptNo, msg); // This may be translated latter
            }

            return msg;
        }

        /// <summary>
        /// Sends step 1 and returns the response XML, or an empty string when no response object
        /// comes back. The request body and URL depend on EbankingParams.ServerType.
        /// </summary>
        private async Task<string> Post2BankContractAndPwd(string logGuid, string vendorApplication, string vendorVersion, string contractId, string password)
        {
            string vendorVersionAndApplication = vendorApplication + "/" + vendorVersion;
            string url = string.Empty;
            string requestMessage = string.Empty;
            string message = string.Empty;
            // Only the password is encoded, using ISO-8859-1; the contract id and language code go
            // into the body unencoded.
            string passwordEncoded = TextUtil.FullEncode("ISO-8859-1", password);
            string langCode = string.Format("lang={0}", this._languageCode);
            int serverType = this.EbankingParams.ServerType;

            // Prepare request message
            switch (serverType)
            {
                // INGTEST posts to host "/offlinetool/" with the fields lang, CID_NUM, optionally
                // CID_CLEAR, and PWD.
                case (int)ServerType.INGTEST:
                    {
                        url = string.Format(@"https://{0}/offlinetool/", this.EbankingParams.Fqdn);
                        // Replacing the dash splits the contract id into two fields. With language
                        // "en", "123-456" yields the body
                        // "lang=en&CID_NUM=123&CID_CLEAR=456&PWD=<encoded>".
                        string bravotorIdClear = contractId.Replace("-", "&CID_CLEAR=");
                        string bravotorId_num = string.Format("&CID_NUM={0}", bravotorIdClear);
                        string password2 = string.Format("&PWD={0}", passwordEncoded);

                        // requestMessage is what is posted; message is a separate log-only string.
                        requestMessage = string.Format("{0}{1}{2}", langCode, bravotorId_num, password2);

                        // This is not encrypted! So trim is mandatory to hide the password in the log file
                        message = string.Format("{0}?lang={1}{2}&PWD={3}", url, this._languageCode, bravotorId_num, string.IsNullOrEmpty(password) ? string.Empty : "xxx");

                        break;
                    }
                case (int)ServerType.HISERVER:
                    {
                        // AuthenticationPath is inserted directly after the host name, so it must
                        // carry its own leading slash if one is needed.
                        url = string.Format(@"https://{0}{1}/offlinetool/", this.EbankingParams.Fqdn, this.EbankingParams.AuthenticationPath);
                        string password2 = string.Format("&password={0}", passwordEncoded);
                        string bravotorIdClear = string.Format("&contractid={0}", contractId);

                        // For contract "123" and language "en" the body becomes
                        // "lang=en&contractid=123&password=<encoded>".
                        requestMessage = string.Format("{0}{1}{2}", langCode, bravotorIdClear, password2);

                        // This is not encrypted! So trim is mandatory to hide the password in the log file
                        message = string.Format("{0}?lang={1}{2}&password={3}", url, this._languageCode, bravotorIdClear, string.IsNullOrEmpty(password) ? string.Empty : "xxx");

                        break;
                    }
                // Any other server type leaves the URL and body empty.
                default:
                    break;
            }

            NetworkCredential cred = null;
            // Proxy credentials are created only when a proxy user name is configured; otherwise
            // null is passed.
            if (!String.IsNullOrEmpty(this.EbankingParams.HttpProxyUser))
            {
                cred = new NetworkCredential(this.EbankingParams.HttpProxyUser, this.EbankingParams.HttpProxyPassword);
            }

            // ISO-8859-1 is used for both the request and the response, matching the encoding
            // applied to the password.
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("ISO-8859-1");
            int? timeout = null; // in milliseconds
            string contentType = String.Empty;

            // Only the masked message is logged, never requestMessage, so the password does not
            // reach the log.
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"",
                              logGuid, this.EbankingParams.HttpProxy, this.EbankingParams.HttpProxyUser, this.EbankingParams.UserAgent ?? String.Empty, message);

            // The user agent sent is the vendor "application/version" string, not
            // EbankingParams.UserAgent, which is only written to the log line above.
            XHttpWebResponse httpResponse = await SpecificPlatform.HttpWebRequest.Post(new XHttpWebRequestPar
            {
                Method = HttpMethod.POST,
                Url = url,
                ProxyUrl = this.EbankingParams.HttpProxy,
                ProxyCredentials = cred,
                Timeout = timeout,
                UserAgent = vendorVersionAndApplication,
                ContentType = contentType,
                Message = requestMessage,
                RequestEncoding = enc,
                ResponseEncoding = enc
            });

            // A null response is logged and returned as an empty string, which the parser then
            // reports as a missing ErrorCode.
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, (httpResponse != null ? httpResponse.XmlData : string.Empty));
            return (httpResponse != null ? httpResponse.XmlData : string.Empty);
        }

        /// <summary>
        /// Sends the code step and returns the response XML, or an empty string when no response
        /// object comes back. The new password is only sent to HISERVER.
        /// </summary>
        private async Task<string> Post2BankCode(string logGuid, string code, string newPassword)
        {
            int serverType = this.EbankingParams.ServerType;
            string url = string.Empty;
            string requestMessage = string.Empty;
            string message = string.Empty;

            // Prepare request message
            switch (serverType)
            {
                case (int)ServerType.INGTEST:
                    {
                        url = string.Format(@"https://{0}/offlinetool/", this.EbankingParams.Fqdn);
                        // INGTEST uses the field name TAN0 and ignores newPassword.
                        requestMessage = string.Format("TAN0={0}", code);

                        // This is not encrypted! So trim is mandatory to hide the TAN in log file
                        message = string.Format("{0}?TAN0={1}", url, string.IsNullOrEmpty(code) ? string.Empty : "xxx");
                        break;
                    }
                case (int)ServerType.HISERVER:
                    {
                        url = string.Format(@"https://{0}{1}/offlinetool/", this.EbankingParams.Fqdn, this.EbankingParams.AuthenticationPath);

                        // The new password is sent Base64-encoded from its UTF-8 bytes, so "abc"
                        // goes out as "NewPassword=YWJj"; the code itself is sent unencoded.
                        if (!String.IsNullOrEmpty(newPassword))
                        {
                            string newPasswordMsg = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(newPassword));
                            requestMessage = string.Format("TAN={0}&NewPassword={1}", code, newPasswordMsg);

                            // This is not encrypted! So trim is mandatofy to hide the password in log file
                            message = string.Format("{0}?TAN={1}&NewPassword={2}", url, string.IsNullOrEmpty(code) ? string.Empty : "****", string.IsNullOrEmpty(newPasswordMsg) ? string.Empty : "****");
                        }
                        else
                        {
                            // Without a new password only the TAN field is posted.
                            requestMessage = string.Format("TAN={0}", code);

                            // This is not encrypted! So trim is mandatofy to hide the password in log file
                            message = string.Format("{0}?TAN={1}", url, string.IsNullOrEmpty(code) ? string.Empty : "****");
                        }
                        break;
                    }
                default:
                    break;
            }

            // Proxy, encoding and timeout are handled exactly as in step 1.
            NetworkCredential cred = null;
            if (!String.IsNullOrEmpty(this.EbankingParams.HttpProxyUser))
            {
                cred = new NetworkCredential(this.EbankingParams.HttpProxyUser, this.EbankingParams.HttpProxyPassword);
            }

            Encoding enc = Encoding.GetEncoding("ISO-8859-1");
            int? timeout = null; // in milliseconds
            string contentType = String.Empty;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"",
                            logGuid, this.EbankingParams.HttpProxy, this.EbankingParams.HttpProxyUser, this.EbankingParams.UserAgent ?? String.Empty, message);

            // Unlike step 1, this post sets no user agent.
            XHttpWebResponse httpResponse = await SpecificPlatform.HttpWebRequest.Post(new XHttpWebRequestPar
            {
                Method = HttpMethod.POST,
                Url = url,
                ProxyUrl = this.EbankingParams.HttpProxy,
                ProxyCredentials = cred,
                Timeout = timeout,
                ContentType = contentType,
                Message = requestMessage,
                RequestEncoding = enc,
                ResponseEncoding = enc
            });

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, (httpResponse != null ? httpResponse.XmlData : string.Empty));
            return (httpResponse != null ? httpResponse.XmlData : string.Empty);
        }

        /// <summary>
        /// Shows the contract-and-password dialog and records its outcome in the batch log: Failed
        /// on null or cancel, Done otherwise. The caller decides what to do with a cancel.
        /// </summary>
        private async Task<UserCredentialResponse> GetContractAndPasswordTask(string logGuid, LoginCodeContext context, string dialogText)
        {
            await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Entered SellazaLoginCode.GetContractAndPasswordTask", logGuid);
            // The attempt number and the last error text go into the dialog so the user can see
            // how many tries have been made.
            UserCredentialResponse userCredentialResponse = await _dialogManager.GetUserIdAndPasswordTask(this.LogType, context.LoginAttemptNo, dialogText, context.ContractDetail, context.BatchLog);
            if (userCredentialResponse == null)
            {
                await this.FtxLogger.FatalTask(this.LogType, "LogGuid = \"{0}\" Message = \"UserCredentialResponse is NULL!\"", logGuid);
            }
            else
            {
                await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" User response received: UserCredentialResponse.IsCanceled = \"{1}\"", logGuid, userCredentialResponse.IsCanceled);
            }
            if (userCredentialResponse == null || userCredentialResponse.IsCanceled)
            {
                await CommModule.Common.BatchLogUtil.SetBatchLogDTOStateTask(this.LogType, ExecStateDTO.Failed, context.BatchLog, this._ftxIntra, this.FtxLogger);
            }
            else
            {
                await CommModule.Common.BatchLogUtil.SetBatchLogDTOStateTask(this.LogType, ExecStateDTO.Done, context.BatchLog, this._ftxIntra, this.FtxLogger);
            }

            await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Exit SellazaLoginCode.GetContractAndPasswordTask", logGuid);
            return userCredentialResponse;
        }

        /// <summary>
        /// Shows the code dialog built by GetDialogText and records Failed or Done in the batch log
        /// in the same way as the credential prompt.
        /// </summary>
        private async Task<CodeResponse> GetCodeTask(LoginCodeContext context, Login1Response login1Response, string lastLoginErrMsg)
        {
            // The method receives no logGuid, so its log lines carry a fresh GUID and cannot be
            // matched to the caller's LogGuid by value.
            string thisguid = Guid.NewGuid().ToString();
            await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Entered SellazaLoginCode.GetCodeTask", thisguid);

            string dialogText = GetDialogText(context, login1Response, lastLoginErrMsg);

            // The same MatrixTan question type is used for both mTAN and grid-card codes; only the
            // dialog text differs between them.
            CodeResponse codeResponse = await this._dialogManager.GetCodeTask(QuestionType.MatrixTan, context.ContractDetail, context.BatchLog, dialogText, Guid.Empty);
            if (codeResponse == null)
            {
                await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Message = \"TAN / CODE not received!\"", thisguid);
            }
            else
            {
                if (codeResponse.IsCanceled)
                {
                    await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Message = \"Session canceled by the user!\"", thisguid);
                }
            }
            if (codeResponse == null || codeResponse.IsCanceled)
            {
                await CommModule.Common.BatchLogUtil.SetBatchLogDTOStateTask(this.LogType, ExecStateDTO.Failed, context.BatchLog, _ftxIntra, this.FtxLogger);
            }
            else
            {
                await CommModule.Common.BatchLogUtil.SetBatchLogDTOStateTask(this.LogType, ExecStateDTO.Done, context.BatchLog, _ftxIntra, this.FtxLogger);
            }

            await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Exit SellazaLoginCode.GetCodeTask", thisguid);
            return codeResponse;
        }
    }
}

/*
 * Runs one bank file-transfer session: logging in, checking whether a login is still live,
 * downloading ESR and MT940 files into a local target file, uploading, and logging out. The
 * constructor reads proxy, override URL and error-prompt settings from a profile config file. It
 * then builds one HTTP manager and hands it to the file manager and the login manager. Login runs
 * DoLoginTask in a loop: a first step chosen by the request code, then a reaction to the bank's
 * result code. A transaction counter held in SessionSharedData starts at zero, is raised after
 * each call here that passes it to a manager, and goes back to zero on logout.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet.SessionTypes;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet
{
    public class Dxi
    {
        #region "Data members"

        /// <summary>
        /// Holds the transaction counter and the delegate that builds transaction IDs from a seed
        /// and that counter; this object is also handed to each EDocsHandler that ExecuteTask
        /// creates.
        /// </summary>
        SessionSharedData _sharedData;

        DxiLoginManager _loginMng;
        DxiFileManager _dxiFileMng;
        FileManager _fileManager;
        /// <summary>
        /// A single instance is built in the constructor and passed to both DxiFileManager and
        /// DxiLoginManager, so file calls and login calls go through the same HTTP manager.
        /// </summary>
        DxiHttpManager _httpRequestMng;

        IFtxLogManager _ftxLogger;
        IFtxIntraService _ftxIntra;

        /// <summary>
        /// Batch log whose state DoLoginTask sets to Failed on each failed or repeated login step.
        /// </summary>
        BatchLogDTO _batchLog;
        /// <summary>
        /// Its Contract is passed to the login dialogs, and its Password is replaced and saved
        /// after a successful initial-password change.
        /// </summary>
        DirectNetContractDTO _directNetContractDto;
        LogType _logType;
        IHelperManager _specificPlatform;
        DxiParams _dxiParams;
        /// <summary>
        /// True only when the profile value is Y (any case); LoginTask reads it to decide whether a
        /// failed login is reported through the login manager.
        /// </summary>
        bool _isErrorMessagingEnabled;
        #endregion

        #region "Construction"

        /// <summary>
        /// Each setting is read from the profile file with a default, so a missing key gives an
        /// empty proxy, no URL override and error prompts turned off.
        /// </summary>
        public Dxi(IHelperManager specificPlatform
            , string languageCode, string vendorApp, string vendorVersion
            , IFtxIntraService ftxIntra, IFtxLogManager ftxLogger
            , BatchLogDTO batchLog, DirectNetContractDTO directNetContractDto
            , LogType logType)
        {

            _specificPlatform = specificPlatform;
            _ftxIntra = ftxIntra;
            _ftxLogger = ftxLogger;
            _logType = logType;

            // GetDxiParams reads this same proxy key again for the EDocs parameters.
            string proxy = _specificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "Proxy", string.Empty, ".\\isclnt.config.txt");
            string overwriteUrl = _specificPlatform.ConfigManager.GetProfileValue("DirectNetTest", "OverrideUrl", string.Empty, ".\\isclnt.config.txt");

            _httpRequestMng = new DxiHttpManager(specificPlatform, ftxLogger, proxy, null, logType);
            // The override is applied only when the config value is non-empty. Because it is set
            // before the file and login managers are built, both of them get the HTTP manager with
            // the override already in place.
            if (!string.IsNullOrEmpty(overwriteUrl))
            {
                _httpRequestMng.OverrideUrl = overwriteUrl;
            }
            _dxiFileMng = new DxiFileManager(specificPlatform, languageCode, vendorApp, vendorVersion, _httpRequestMng, ftxIntra, ftxLogger, logType);

            _fileManager = new FileManager(specificPlatform, _ftxIntra, ftxLogger, logType);

            _batchLog = batchLog;
            _directNetContractDto = directNetContractDto;

            _loginMng = new DxiLoginManager(languageCode, vendorApp, vendorVersion, _httpRequestMng, ftxIntra, ftxLogger, specificPlatform, logType, batchLog, _directNetContractDto.Contract, _fileManager);

            // The counter starts at 0 for a new instance; GetTransactionId is stored as a delegate
            // so other helpers that get this shared data can build IDs from a seed and the current
            // counter.
            _sharedData = new SessionSharedData();
            _sharedData.TransactionIdCounter = 0;
            _sharedData.GetTransactionIdWithSeed = GetTransactionId;
            _dxiParams = GetDxiParams(languageCode, vendorApp, vendorVersion);

            //Only errors which occur during logging in are prompted
            string isErrorMessagingEnabled = _specificPlatform.ConfigManager.GetProfileValue("DirectNet", "IsErrorMessageEnabled", "N", ".\\isclnt.config.txt");
            // ToUpper lets "y" enable prompts as well; any other value, including the default "N",
            // turns them off.
            _isErrorMessagingEnabled = isErrorMessagingEnabled.ToUpper() == "Y";
        }
        #endregion

        #region "Task methods"

        /// <summary>
        /// Checks whether the session is still live by asking for the ESR file list and looking at
        /// the result code.
        /// </summary>
        public async Task<bool> IsLoginRequiredTask()
        {

            await _ftxLogger.DebugTask(_logType, "Entered IsLoginRequiredTask: TransactionIdCounter = \"{0}\" Call DownloadEsrFileListTask", _sharedData.TransactionIdCounter);

            var result = await _dxiFileMng.DownloadEsrFileListTask(_sharedData.TransactionIdCounter);
            // The counter is raised whatever the result was, so even a failed check uses up one
            // transaction ID.
            _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;
            // A file-list call that returns 0, 102 or 121 shows a live session; any other code
            // means a login is needed.
            var isLoginRequired = !(result.ResultCode == 0 || result.ResultCode == 102 || result.ResultCode == 121);

            await _ftxLogger.DebugTask(_logType, "Exit IsLoginRequiredTask: IsLoginRequired = \"{0}\"", isLoginRequired);

            return isLoginRequired;
        }

        /// <summary>
        /// Runs the login loop and turns the last LoginResult into an ExeResult for the caller.
        /// </summary>
        public async Task<ExeResult> LoginTask(LoginRequest request)
        {
            #region Validate request

            if (request == null)
            {
                throw new ArgumentNullException("request", "LoginRequest is mandatory parameter!");
            }

            #endregion

            LoginResult loginResult = null;
            int loginAttempt = 0;

            // The loop ends only when DoLoginTask returns a result with RetryLogin false; each
            // result is passed back into the request before the next pass.
            do
            {
                loginResult = await DoLoginTask(request);

                // Pre-increment makes the first Update receive attempt 1, the second 2, and so on.
                request.Update(loginResult, ++loginAttempt);

            } while (loginResult.RetryLogin);
            // The error is reported only when the last status is not IspContinue and prompting is
            // on. An empty message from the bank falls back to the generic login-failed text.
            if (loginResult.Status != ExeStatus.IspContinue && _isErrorMessagingEnabled != false)
            {
                string message = string.Empty;
                string versionBreakOptionalErrorCode = StringResource.LoginFailed;
                if (!string.IsNullOrEmpty(loginResult.Message))
                {
                    message = loginResult.Message;
                }
                else
                {
                    message = StringResource.LoginFailed;
                }

                await _loginMng.GetErrorMessage(versionBreakOptionalErrorCode, message, request.BatchLogItem);
            }



            // ResultDescription takes loginResult.Message as it is, not the fallback text used for
            // the prompt, so it can be empty.
            return new ExeResult
            {
                Status = loginResult.Status,
                Result = new Result()
                {
                    ResultCode = loginResult.ResultCode,
                    ResultDescription = loginResult.Message
                }
            };
        }

        /// <summary>
        /// Logs out through the login manager and resets the counter, whatever the logout response
        /// was.
        /// </summary>
        public async Task<TransactionResult> LogoutTask()
        {
            var response = await _loginMng.LogoutTask();

            //Reset TransactionIdCounter for next login
            _sharedData.TransactionIdCounter = 0;
            return response;
        }

        /// <summary>
        /// Passes the upload to the file manager; no transaction counter is passed or raised here.
        /// </summary>
        public async Task<ExeResult> UploadFileTask(ContractDetailDTO contractDetailDto, BatchLogItemDTO item)
        {
            return await _dxiFileMng.UploadTask(contractDetailDto, item);
        }

        /// <summary>
        /// Dispatches by batch item type: ESR and MT940 go to DownloadFileTask, EDoc goes to a new
        /// EDocsHandler built for each call, and any other type throws NotSupportedException.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            switch (batchLogItem.Type)
            {
                case SessionTypeDTO.InEsr:
                case SessionTypeDTO.InMt940:
                    return await DownloadFileTask(contractDetail, batchLogItem);

                case SessionTypeDTO.InEDoc:
                    return await new EDocsHandler(_ftxIntra
                        , _specificPlatform
                        , _ftxLogger
                        , _logType
                        , _fileManager
                        , _dxiParams, _sharedData).Download(contractDetail, batchLogItem);

                default:
                    throw new NotSupportedException("Not supported batch log item type in  Dxi.cs!");
            }
        }

        /// <summary>
        /// Creates the local target file, fetches the bank's file list for the item type, downloads
        /// each listed file, and appends its content to the target file. Each file can be confirmed
        /// back to the bank. The target file is then confirmed locally, and the result is returned
        /// with the confirmation text added.
        /// </summary>
        async Task<ExeResult> DownloadFileTask(ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            string logGuid = System.Guid.NewGuid().ToString();
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered Dxi.DownloadFileTask: BatchLogItemDTO.Id = \"{1}\" BatchLogItemDTO.Type = \"{2}\" TransactionIdCounter = \"{3}\"", logGuid, batchLogItem.Id, batchLogItem.Type, _sharedData.TransactionIdCounter);

            //Create new target file
            if (batchLogItem.Type != SessionTypeDTO.InMt940
                && batchLogItem.Type != SessionTypeDTO.InEsr)
            {
                // This log entry goes to LogType.Application rather than the instance's _logType.
                await _ftxLogger.FatalTask(LogType.Application, "LogGuid = \"{0}\" Exception in Dxi.DownloadFileTask: Message = \"BatchLogItemDTO.Type not supported!\"", logGuid);
                throw new NotSupportedException("BatchLogItemDTO.Type not supported!");
            }

            // The target file is created before the list is fetched, so the no-data case below has
            // to delete it again.
            var commModuleFileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);

            //Download dx file list
            var exeResult = new ExeResult();
            DxiResponse<List<FileListEntry>> response;

            // ESR and MT940 use separate list calls and separate static mappers from result code
            // to ExeStatus.
            if (batchLogItem.Type == SessionTypeDTO.InEsr)
            {
                response = await _dxiFileMng.GetEsrFileListTask(_sharedData.TransactionIdCounter);

                exeResult.Status = DxiFileManager.GetEsrExeStatus(response.Result.ResultCode);

                //If no files to download delete target file
                if (exeResult.Status == ExeStatus.IspNoMoreData)
                {
                    // Only the ESR branch deletes the empty target file; the MT940 branch leaves
                    // it in place whatever status comes back.
                    await _fileManager.DeleteFileTask(commModuleFileInfo.FullFilePath);
                }
            }
            else
            {
                response = await _dxiFileMng.GetMt940FileListTask(_sharedData.TransactionIdCounter);

                exeResult.Status = DxiFileManager.GetMt940ExeStatus(response.Result.ResultCode);
            }

            // Increment Transaction counter
            _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;

            // Result is written to directly, which relies on ExeResult's constructor supplying a
            // Result object.
            exeResult.Result.ResultCode = response.Result.ResultCode;
            exeResult.Result.ResultDescription = response.Result.ResultDescription;

            // Any status other than IspContinue returns here, before any file is downloaded and
            // before ConfirmReceivedFile runs.
            if (exeResult.Status != ExeStatus.IspContinue)
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit Dxi.DownloadFileTask: Status = \"{1}\"", logGuid, exeResult.Status);
                return exeResult;
            }

            // From here, null means no failure so far; the loop sets exeResult only when it stops
            // early, and a null after the loop means success.
            exeResult = null;
            // Each list entry costs one download call and one counter step, plus one more step
            // when the download is confirmed. For example, two ESR files with confirmation use
            // four transaction IDs.
            foreach (FileListEntry file in response.Data)
            {
                DxiResponse<DxFileResponse> dxFile = null;

                //download file
                switch (batchLogItem.Type)
                {
                    case SessionTypeDTO.InEsr:
                        dxFile = await _dxiFileMng.GetEsrFileTask(file.Filename, file.AccountNumber, _sharedData.TransactionIdCounter);

                        // Increment Transaction counter
                        _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;
                        break;
                    case SessionTypeDTO.InMt940:
                        dxFile = await _dxiFileMng.GetMt940FileTask(file.Filename, file.AccountNumber, _sharedData.TransactionIdCounter);

                        // Increment Transaction counter
                        _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;
                        break;
                }

                //File content
                if (dxFile != null
                     && dxFile.Data != null
                        && dxFile.Data.DxFiles != null
                          && dxFile.Data.DxFiles.Count > 0)
                {
                    // Only the first DxFiles entry of each download is appended. A failed append
                    // returns at once with fatal code 104 and skips the local confirmation below.
                    if (!await _fileManager.AppendLineTask(commModuleFileInfo.FullFilePath, dxFile.Data.DxFiles[0].FileContent))
                    {
                        exeResult = new ExeResult();
                        exeResult.Result.ResultCode = 104;
                        exeResult.Result.ResultDescription = String.Format("Cannot open file {0}", commModuleFileInfo.FullFilePath);
                        exeResult.Status = ExeStatus.IspFatalError;
                        await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit Dxi.DownloadFileTask: Status = \"{1}\"", logGuid, exeResult.Status);
                        return exeResult;
                    }

                    // Asked again for every file, after its content has been appended.
                    bool confirmDownloadedFile = _dxiFileMng.DownloadedFileMustBeConfirmed();

                    #region NDDF-000000
                    await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\"  DownloadedFileMustBeConfirmed = \"{1}\"", logGuid, confirmDownloadedFile);
                    #endregion NDDF-000000

                    if (confirmDownloadedFile)
                    {
                        // file name of the downloaded file

                        var fileName = (batchLogItem.Type == SessionTypeDTO.InEsr)
                             ? dxFile.Data.DxFiles[0].Filename
                             : file.Filename;

                        // For ESR the name comes from the downloaded file, for MT940 from the list
                        // entry; the FileId always comes from the list entry.
                        var fileStatusUpdate = await _dxiFileMng.UpdateFileStatus(batchLogItem.Type, fileName, file.FileId, _sharedData.TransactionIdCounter);

                        // Increment Transaction counter
                        _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;

                        if (!fileStatusUpdate.Result.IsOk)
                        {
                            exeResult = new ExeResult()
                            {
                                Status = ExeStatus.IspFatalError
                            };
                            exeResult.Result = new Result()
                            {
                                ResultCode = fileStatusUpdate.Result.ResultCode,
                                ResultDescription = "UpdateFileStatus failed!"
                            };
                            // A failed status update stops the loop, so later files are neither
                            // downloaded nor confirmed, but the local confirmation below still
                            // runs.
                            break;
                        }
                    }
                }

                else
                {
                    // An entry whose download brought no content stops the loop with IspError and
                    // code 102; the local confirmation still runs.
                    exeResult = new ExeResult() { Status = ExeStatus.IspError };
                    exeResult.Result = new Result() { ResultCode = 102, ResultDescription = "No data" };
                    break;
                }
            }

            //confirm file
            var confirmFileResult = await _fileManager.ConfirmReceivedFile(logGuid, commModuleFileInfo);

            // Reached with null only when every entry was appended, and confirmed where required.
            // An empty list also ends here as success.
            if (exeResult == null)
            {
                exeResult = new ExeResult();
                exeResult.Status = ExeStatus.IspContinue;
                exeResult.Result.ResultCode = 0;
                exeResult.Result.ResultDescription = "Download successfull!";
            }

            // The local confirmation text is added after "; " in every outcome, success or
            // failure.
            exeResult.Result.ResultDescription = exeResult.Result.ResultDescription + "; " + confirmFileResult.ResultDescription;

            // The log level follows the final status: Fatal for IspFatalError, Error for IspError,
            // Debug otherwise.
            if (exeResult.Status == ExeStatus.IspFatalError)
            {
                await _ftxLogger.FatalTask(_logType, "LogGuid = \"{0}\" Exit Dxi.DownloadFileTask: ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid, exeResult.Result.ResultCode, exeResult.Result.ResultDescription, exeResult.Status);
            }
            else if (exeResult.Status == ExeStatus.IspError)
            {
                await _ftxLogger.ErrorTask(_logType, "LogGuid = \"{0}\" Exit Dxi.DownloadFileTask: ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid, exeResult.Result.ResultCode, exeResult.Result.ResultDescription, exeResult.Status);
            }
            else
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit Dxi.DownloadFileTask: ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid, exeResult.Result.ResultCode, exeResult.Result.ResultDescription, exeResult.Status);
            }

            return exeResult;
        }


        /// <summary>
        /// Does one login pass. First it runs the step for the request code; then, if the status is
        /// still IspContinue, it reacts to the result code by asking the user for a challenge code,
        /// a contract collection or a new password. It sets RetryLogin so that LoginTask knows
        /// whether to call it again.
        /// </summary>
        private async Task<LoginResult> DoLoginTask(LoginRequest request)
        {
            string logGuid = System.Guid.NewGuid().ToString();
            LoginResult loginResult = new LoginResult();
            // The default is IspContinue, so a request code that no case matches sends this fresh
            // result straight to the result-code switch.
            loginResult.Status = ExeStatus.IspContinue;

            switch (request.RequestCode)
            {
                case LoginRequestType.LoginBySecureId:
                    {
                        await _ftxLogger.DebugTask(_logType, "LoginBySecureIdTask");

                        loginResult = await LoginBySecureIdTask(logGuid, request.SecureId);

                        // Only a zero result is rewritten; any other code from the secure-ID step
                        // reaches the result-code switch unchanged.
                        if (loginResult.ResultCode == 0)
                        {
                            modifyResultForTwoStepLogin(request.UserId, loginResult);
                        }
                    }
                    break;

                case (LoginRequestType.LoginBySelectingContractCollection):
                case (LoginRequestType.LoginBySelectingContractCollectionAfterSoftwareUpdateRequest):
                    {
                        await _ftxLogger.DebugTask(_logType, "LoginBySelectingContractCollectionTask");

                        loginResult = await LoginBySelectingContractCollectionTask(request);
                    }
                    break;

                case (LoginRequestType.LoginByNewPassword):
                    {
                        await _ftxLogger.DebugTask(_logType, "ChangeInitialPasswordTask");

                        loginResult = await ChangeInitialPasswordTask(request);
                    }
                    break;

                case LoginRequestType.LoginByUserIdAndPassword:
                    loginResult = await LoginByUserIdAndPwdTask(request);
                    break;
            }

            // A failed first step marks the batch log Failed and returns at once, keeping whatever
            // RetryLogin the step set and skipping the result-code handling.
            if (loginResult.Status != ExeStatus.IspContinue)
            {
                await BatchLogUtil.SetBatchLogDTOStateTask(_logType, ExecStateDTO.Failed, _batchLog, _ftxIntra, _ftxLogger);
                return loginResult;
            }

            switch (loginResult.ResultCode)
            {
                case 0:
                    await _ftxLogger.DebugTask(_logType, "ResultCode = \"{0}\" Login successful", loginResult.ResultCode);

                    //Login successful
                    loginResult.RetryLogin = false;

                    break;

                // The challenge text goes to the user, and the code they enter becomes the
                // SecureId for the next pass.
                case 2:
                    await _ftxLogger.DebugTask(_logType, "ResultCode = \"{0}\" Get challenge response code", loginResult.ResultCode);

                    //Get challenge response code
                    var codeResponse = await _loginMng.GetChallengeResponseCode(logGuid, loginResult.Message, loginResult, _directNetContractDto.Contract, _batchLog, request.BatchLogItem);
                    loginResult.SecureId = codeResponse.Code;
                    // A non-empty code makes LoginTask call DoLoginTask again; an empty one marks
                    // the batch log Failed and ends the login with IspTerminate.
                    loginResult.RetryLogin = !string.IsNullOrEmpty(loginResult.SecureId);
                    if (string.IsNullOrEmpty(loginResult.SecureId))
                    {
                        await BatchLogUtil.SetBatchLogDTOStateTask(_logType, ExecStateDTO.Failed, _batchLog, _ftxIntra, _ftxLogger);

                        loginResult.Status = ExeStatus.IspTerminate;

                        // The cancel message is set only when the dialog was cancelled; an empty
                        // code without cancel keeps the existing message.
                        if (codeResponse.IsCanceled)
                        {
                            loginResult.Message = Sellaza.Epayment.Ftx.CommModule.Resources.StringResource.DXI_Error_SessionCancelled;
                        }
                    }

                    break;

                // The user picks one of the returned contract collections. A negative index ends
                // the login, and any other index asks for another pass.
                case 3:
                case 5:
                    await _ftxLogger.DebugTask(_logType, "ResultCode = \"{0}\" Select ContractCollection", loginResult.ResultCode);

                    //Login with selecting item of ContractCollection
                    var selectItemResponse = loginResult;
                    var selectedIndex = await _loginMng.SelectContractCollectionTask(loginResult.Contracts, _directNetContractDto.Contract, _batchLog);
                    selectItemResponse.SelectedContractCollectionIndex = selectedIndex;
                    // selectItemResponse is the same object as loginResult, so the index is
                    // already stored on loginResult; clearing the alias does not change
                    // loginResult.
                    selectItemResponse = null;

                    loginResult.RetryLogin = loginResult.SelectedContractCollectionIndex >= 0;
                    if (loginResult.SelectedContractCollectionIndex < 0)
                    {
                        await BatchLogUtil.SetBatchLogDTOStateTask(_logType, ExecStateDTO.Failed, _batchLog, _ftxIntra, _ftxLogger);

                        loginResult.Status = ExeStatus.IspTerminate;
                        loginResult.Message = "Contract is not selected!";
                    }
                    else if (loginResult.SelectedContractCollectionIndex == 0
                        && loginResult.Contracts.Count == 1)
                    {
                        // With exactly one collection picked at index 0 there is no further pass.
                        // For example, one collection at index 0 ends the login here, while two
                        // collections with index 0 picked retry.
                        loginResult.RetryLogin = false;
                    }

                    break;

                // Asks the user for a new password. An empty answer ends the login with
                // IspTerminate, and a non-empty one sets RetryLogin with status IspContinue.
                case 4:
                    await _ftxLogger.DebugTask(_logType, "ResultCode = \"{0}\" Get new password", loginResult.ResultCode);

                    //Login failed get new password
                    var passwordResponse = loginResult;
                    var newPw = await _loginMng.GetNewPassword(loginResult.Message, _directNetContractDto.Contract, _batchLog);
                    passwordResponse.NewPassword = newPw;
                    passwordResponse = null;

                    // loginResult is read here because the password was stored on it through the
                    // passwordResponse alias.
                    if (string.IsNullOrEmpty(loginResult.NewPassword))
                    {
                        await BatchLogUtil.SetBatchLogDTOStateTask(_logType, ExecStateDTO.Failed, _batchLog, _ftxIntra, _ftxLogger);

                        loginResult.RetryLogin = false;
                        loginResult.Status = ExeStatus.IspTerminate;
                    }
                    else
                    {
                        // The batch log is set to Failed before the login is repeated with the
                        // new password.
                        await BatchLogUtil.SetBatchLogDTOStateTask(_logType, ExecStateDTO.Failed, _batchLog, _ftxIntra, _ftxLogger);

                        //Repeat loging
                        loginResult.Status = ExeStatus.IspContinue;
                        loginResult.RetryLogin = true;
                    }

                    break;

                // Any result code not listed above ends the login with IspFatalError and no retry.
                default:
                    await _ftxLogger.FatalTask(_logType, "Error in Dxi.DoLoginTask ResultCode = \"{0}\" ResultCode cannot be handled!", loginResult.ResultCode);

                    await BatchLogUtil.SetBatchLogDTOStateTask(_logType, ExecStateDTO.Failed, _batchLog, _ftxIntra, _ftxLogger);

                    loginResult.RetryLogin = false;
                    loginResult.Status = ExeStatus.IspFatalError;
                    break;
            }

            return loginResult;
        }

        /// <summary>
        /// Builds a single contract collection at index 0 whose value is the user id, and sets code
        /// 5. Case 5 shows it for confirmation; a single collection chosen at index 0 ends the
        /// login there, as the bank has already answered the challenge with 0.
        /// </summary>
        void modifyResultForTwoStepLogin(string userId, LoginResult result)
        {
            result.Contracts = new List<ContractCollection>();
            var unknownCollection = new ContractCollection()
            {
                Index = 0,
                Value = userId,
            };
            result.Contracts.Add(unknownCollection);
            result.ResultCode = 5;
        }

        /// <summary>
        /// Gets the user ID and password, from the request or from a dialog. It logs in to get a
        /// list of tokens, selects one, and turns the token result into a LoginResult whose
        /// ResultCode drives the switch in DoLoginTask.
        /// </summary>
        private async Task<LoginResult> LoginByUserIdAndPwdTask(LoginRequest request)
        {
            string logGuid = System.Guid.NewGuid().ToString();
            await _ftxLogger.DebugTask(_logType, "Entered Dxi.LoginByUserIdAndPwdTask: LoginRequest.UserId = \"{0}\"", request.UserId);

            DxiResponse<Token> tokenResult;

            LoginResult loginResult = new LoginResult();

            // "?" counts as no user ID, so the credential dialog is shown.
            if (request.UserId == "?")
            {
                request.UserId = string.Empty;
            }

            // The dialog opens when either value is missing and receives the attempt number and
            // the last message, so a later attempt can show why the previous one failed.
            if (string.IsNullOrEmpty(request.Password) || string.IsNullOrEmpty(request.UserId))
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"User credential not present! Create UI dialog.\"", logGuid);

                //Call UI dll to get UserId and Password
                UserCredentialResponse userCredentialResponse = await _loginMng.GetUserIdAndPasswordTask(request.UserId, request.LoginAttempt, request.Message, _directNetContractDto.Contract, _batchLog);

                // A null dialog response is a fatal error with code 99, while a cancel ends the
                // session with IspTerminate and the same code.
                if (userCredentialResponse == null)
                {
                    await _ftxLogger.FatalTask(_logType, "LogGuid = \"{0}\" Fatal error in Dxi.LoginByUserIdAndPwdTask: Message = \"User credentials not available! UI dialog failed!\"", logGuid);
                    loginResult.ResultCode = 99;
                    loginResult.Status = ExeStatus.IspFatalError;
                    loginResult.RetryLogin = false;
                    loginResult.Message = Sellaza.Epayment.Ftx.CommModule.Resources.StringResource.DXI_Error_UserCredentialsNotAvailable;

                    await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit Dxi.LoginByUserIdAndPwdTask: LoginResult.Status = \"{1}\" LoginResult.ResultCode = \"{2}\" LoginResult.RetryLogin = \"{3}\"", logGuid, loginResult.Status, loginResult.ResultCode, loginResult.RetryLogin);

                    return loginResult;
                }
                else if (userCredentialResponse.IsCanceled)
                {
                    await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" Message = \"Session cancelled by the user!\"", logGuid);

                    loginResult.ResultCode = 99;
                    loginResult.Status = ExeStatus.IspTerminate;
                    loginResult.RetryLogin = false;
                    loginResult.Message = Sellaza.Epayment.Ftx.CommModule.Resources.StringResource.DXI_Error_SessionCancelled;

                    await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit Dxi.LoginByUserIdAndPwdTask: LoginResult.Status = \"{1}\" LoginResult.ResultCode = \"{2}\" LoginResult.RetryLogin = \"{3}\"", logGuid, loginResult.Status, loginResult.ResultCode, loginResult.RetryLogin);
                    return loginResult;
                }
                else
                {
                    await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"User credentials received!\"", logGuid);

                    // The dialog's values overwrite the request's, so a repeated pass through
                    // LoginTask's loop reuses them without asking again.
                    request.Password = userCredentialResponse.Password;
                    request.UserId = userCredentialResponse.UserId;
                    userCredentialResponse = null;
                }
            }

            //Get token
            DxiResponse<List<Token>> getTokenResult = await _loginMng.LoginByUserIdAndPasswordTask(logGuid, request.UserId, request.Password, _sharedData.TransactionIdCounter);
            // The counter is raised whether or not the login call succeeded.
            _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;

            //Select token
            if (getTokenResult.Result.IsOk)
            {
                await _ftxLogger.DebugTask(_logType, "Login by userId and password successful!Select token...");
                // A token is selected only after a successful login, and this uses the next
                // counter value.
                var token = await _loginMng.SelectTokenTask(getTokenResult.Data, _sharedData.TransactionIdCounter);
                tokenResult = token;
                _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;
            }
            else
            {
                await _ftxLogger.DebugTask(_logType, "Login by userId and password failed!");
                tokenResult = new DxiResponse<Token>();
                tokenResult.Result = getTokenResult.Result;
                // The failure description becomes the resource text followed by the bank's own
                // description.
                tokenResult.Result.ResultDescription = StringResource.DXI_Error_LoginFailed_UserIDOrPassword + getTokenResult.Result.ResultDescription;
                tokenResult.Data = null;
            }

            // Only a successful token result keeps IspContinue; a failure gives IspTerminate,
            // which DoLoginTask returns without looking at the result code.
            loginResult.Status = (tokenResult.Result.IsOk) ? ExeStatus.IspContinue : ExeStatus.IspTerminate;
            loginResult.ResultCode = tokenResult.Result.ResultCode;
            loginResult.Message = tokenResult.Result.ResultDescription;
            loginResult.Token = tokenResult.Data;
            // Challenge is copied only when the selected token has a non-empty TokenChallenge.
            if (tokenResult.Data != null
                 && !string.IsNullOrEmpty(tokenResult.Data.TokenChallenge))
            {
                loginResult.Challenge = tokenResult.Data.TokenChallenge;
            }

            await _ftxLogger.DebugTask(_logType, "Exit Dxi.LoginByUserIdAndPwdTask: Status = \"{0}\" ResultCode = \"{1}\" Message =  \"{2}\"", loginResult.Status, loginResult.ResultCode, loginResult.Message);

            return loginResult;
        }

        /// <summary>
        /// Sends the secure ID to the login challenge. A failure becomes IspFatalError with code
        /// 99, keeping the bank's description, and a success passes the bank's code through. The
        /// returned contracts are copied in both cases.
        /// </summary>
        private async Task<LoginResult> LoginBySecureIdTask(string logGuid, string secret)
        {
            LoginResult result = new LoginResult();

            var getResult = await LoginChallengeTask(logGuid, secret);

            result.Status = (getResult.Result.IsOk) ? ExeStatus.IspContinue : ExeStatus.IspFatalError;

            if (!getResult.Result.IsOk)
            {
                result.Message = getResult.Result.ResultDescription;
                result.ResultCode = 99;
            }
            else
            {
                result.Message = getResult.Result.ResultDescription;
                result.ResultCode = getResult.Result.ResultCode;
            }
            result.Contracts = getResult.Data;
            return result;
        }

        /// <summary>
        /// Runs the login challenge with the current counter and raises the counter afterwards,
        /// whatever the result.
        /// </summary>
        private async Task<DxiResponse<List<ContractCollection>>> LoginChallengeTask(string logGuid, string secret)
        {
            // Call login challenge
            var response = await _loginMng.LoginChallengeTask(logGuid, secret, _sharedData.TransactionIdCounter);

            // Exit
            _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;

            return response;
        }

        /// <summary>
        /// Sends the chosen contract index with the current counter and raises the counter
        /// afterwards, whatever the result.
        /// </summary>
        private async Task<TransactionResult> SetContractSelectionTask(int selectedContractIndex)
        {
            await _ftxLogger.DebugTask(_logType, "Entered Dxi.SetContractSelectionTask: SelectedContractIndex = \"{0}\"", selectedContractIndex);

            TransactionResult result;

            // Call contract selection
            result = await _loginMng.SetContractSelectionTask(selectedContractIndex, _sharedData.TransactionIdCounter);

            // Exit
            _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;

            await _ftxLogger.DebugTask(_logType, "Exit Dxi.SetContractSelectionTask");

            return result;
        }

        /// <summary>
        /// The status is always IspContinue here, so the returned result code alone decides what
        /// DoLoginTask does next.
        /// </summary>
        private async Task<LoginResult> LoginBySelectingContractCollectionTask(LoginRequest request)
        {
            LoginResult result = new LoginResult();
            result.Status = ExeStatus.IspContinue;

            // If the selected index is out of range use the first index
            int index = (request.Contracts.Count <= request.SelectedContractCollectionIndex) ? 0 : request.SelectedContractCollectionIndex;

            // Select contract collection
            var response = await SetContractSelectionTask(index);

            // Exit
            result.ResultCode = response.ResultCode;
            // For example, with three contracts an index of 3 or more becomes 0, while index 2 is
            // sent as is.
            result.Message = response.ResultDescription;

            return result;
        }

        /// <summary>
        /// Sends the old and new passwords, then maps the bank's answer to a LoginResult with
        /// status IspContinue and the returned contracts. On certain codes it stores the new
        /// password in the contract.
        /// </summary>
        private async Task<LoginResult> ChangeInitialPasswordTask(LoginRequest request)
        {
            //Generate log GUID to be able to link databse and MV logs
            string logGuid = System.Guid.NewGuid().ToString();
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered ChangeInitialPasswordTask: TransactionIdCounter = \"{1}\" Message = \"Call ChangeInitialPasswordTask\"", logGuid, _sharedData.TransactionIdCounter);

            #region ChangeInitialPassword

            var result = await _loginMng.ChangeInitialPasswordTask(request.Password, request.NewPassword, _sharedData.TransactionIdCounter);
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" TransactionResult: {1}", logGuid, result.Result);
            _sharedData.TransactionIdCounter = _sharedData.TransactionIdCounter + 1;

            #endregion ChangeInitialPassword

            LoginResult loginResult = new LoginResult();
            loginResult.Status = ExeStatus.IspContinue;
            loginResult.ResultCode = result.Result.ResultCode;
            loginResult.Message = result.Result.ResultDescription;
            loginResult.Contracts = result.Data;

            if ((loginResult.ResultCode == 0
                || loginResult.ResultCode == 3
                    || loginResult.ResultCode == 5)
                        && !string.IsNullOrEmpty(_directNetContractDto.Password))
            {
                // The new password is saved only on codes 0, 3 or 5, and only when the contract
                // already held a stored password; with no stored password nothing is saved.
                _directNetContractDto.Password = request.NewPassword;
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);

                await _ftxIntra.SaveContract(_directNetContractDto);
            }

            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit ChangeInitialPasswordTask", logGuid);
            return loginResult;
        }

        /// <summary>
        /// Pads the seed on the right with '0' so that seed plus counter digits come to 34
        /// characters. For example, seed "AB" with counter 12 gives zeroLength 32, so "AB" is
        /// followed by 30 zeros and then "12". A seed longer than zeroLength is left as it is, and
        /// the ID comes out longer than 34.
        /// </summary>
        private string GetTransactionId(string transactionIdSeed, int transactionIdCounter)
        {
            int zeroLength = 34 - transactionIdCounter.ToString().Length;
            return string.Concat(transactionIdSeed.PadRight(zeroLength, '0'), transactionIdCounter);
        }

        #endregion

        /// <summary>
        /// Collects the proxy address and proxy credentials from the profile file, with empty
        /// defaults, together with the vendor and language values passed to the constructor;
        /// EDocsHandler receives the result.
        /// </summary>
        private DxiParams GetDxiParams(string languageCode, string vendorApplication, string vendorVersion)
        {
            return new DxiParams()
            {
                HttpProxy = _specificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "Proxy", string.Empty, ".\\isclnt.config.txt"),
                HttpProxyUser = _specificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsU", string.Empty, ".\\isclnt.config.txt"),
                HttpProxyPassword = _specificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsP", string.Empty, ".\\isclnt.config.txt"),
                VendorApplication = vendorApplication,
                VendorVersion = vendorVersion,
                LanguageCode = languageCode
            };
        }
    }
}

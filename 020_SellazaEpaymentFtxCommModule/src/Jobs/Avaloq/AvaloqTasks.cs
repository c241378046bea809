/*
 * Runs one banking session through an injected manager. The constructor wires up file, dialog and
 * log helpers, then applies per-bank overrides and proxy settings read from two text config files
 * next to the manager's executing path. LoginTask calls DoLoginTask repeatedly: it asks the user
 * for missing credentials, logs in, and asks for a TAN when the service answers with a challenge
 * status. It passes itself as the IUserInputHandler, so the manager can call SelectUserChoiceTask
 * back during login. Downloads and uploads run inside ExecuteHandledTask and map status 200 to
 * IspContinue and any other status to IspFatalError. Shared state is the override date range, the
 * language code and the logged-in flag.
 */
using System;

using System.Threading.Tasks;
using ZalviRia.ServiceContracts;


using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common;
using Sellaza.Epayment.Ftx.InternalContracts;

using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.DataContracts;



using Sellaza.Epayment.Ftx.CommModule;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.ServiceContracts;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Xml.Serialization;
using System.Text.RegularExpressions;



using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;



namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Avaloq
{
    /// <summary>
    /// Holds one contract's session state. The manager, the dialog and file helpers and the wrapped
    /// logger all live for the lifetime of this instance.
    /// </summary>
    public class AvaloqTasks : BaseService, IUserInputHandler
    {
        /// <summary>
        /// Fields are assigned before the config readers run because both readers use
        /// _helperManager and _avaloqManager. The base URL is set for bank 769 before the override
        /// file is read, so a non-empty Fqdn in that file wins.
        /// </summary>
        public AvaloqTasks
            (IFtxLogManager ftxLogger,
             LogType logType,
             IAvaloqManager manager,             
             IFtxIntraService ftxIntraService,
             AvaloqContractDTO contract,             
             BatchLogDTO batchLog,             
             IHelperManager specificPlatform,             
             String languageCode)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            _avaloqManager = manager;
            _avaloqContract = contract;
            _batchLog = batchLog;

            _helperManager = specificPlatform;
            // FileManager and DialogManager are built from the base-class FtxIntra, FtxLogger and
            // LogType, so the base constructor must already have run.
            _fileManager = new FileManager(_helperManager, FtxIntra, FtxLogger, LogType);
            _dialogManager = new DialogManager(FtxIntra, FtxLogger);
            _languageCode = languageCode;

            // The cast requires the injected logger to be an FtxLogManager; any other
            // implementation throws InvalidCastException here, before any config is read.
            _injectLogger = new AvaloqLogWrapper((FtxLogManager)ftxLogger);

            if (contract.Contract.BankId == "769")
            {
                _avaloqManager.SetBaseUrl("ebanking.bank.example");
            }


            // Both config files are resolved relative to the manager's executing path. Missing
            // keys come back as the empty-string default passed to GetProfileValue.
            String configFilePath = System.IO.Path.Combine(_avaloqManager.GetExecutingPath(), "isclnt.config.txt");
            readOverrideParameters(configFilePath, contract);

            String proxyfile = System.IO.Path.Combine(_avaloqManager.GetExecutingPath(), "Proxy.Config.txt");
            readProxySettings(proxyfile);
        }



        #region LoginTask

        /// <summary>
        /// The request is reused across attempts: DoLoginTask may fill in UserId and Password, and
        /// Update receives each result together with the attempt count.
        /// </summary>
        public async Task<ExeResult> LoginTask(LoginRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request", "LoginRequest is mandatory parameter!");
            }

            LoginResult response = null;
            int counter = 0;

            do
            {

                // The counter is pre-incremented, so the first Update call sees attempt 1. The
                // loop runs again whenever the result sets RetryLogin.
                response = await DoLoginTask(request);
                request.Update(response, ++counter);

            } while (response.RetryLogin);

            // Only IspContinue marks the session as logged in; _loggedIn is never set anywhere
            // else in this class.
            if (response.Status == ExeStatus.IspContinue)
                _loggedIn = true;

            // ResultCode and Message are copied straight from the last attempt, for example 99
            // with CanceledByUser after a cancelled dialog.
            var output =
                        new ExeResult
                        {
                            Status = response.Status,
                            Result = new Result
                            {
                                ResultCode = response.ResultCode,
                                ResultDescription = response.Message
                            }
                        };

            return output;

        }

        /// <summary>
        /// Runs synchronously despite async and reports true until a login attempt has ended in
        /// IspContinue.
        /// </summary>
        public async Task<Boolean> IsLoginRequiredTask()
        {
            return !_loggedIn;
        }
        #endregion

        public string GetLanguageCode()
        {
            return _languageCode;
        }


        #region DoLoginTask

        /// <summary>
        /// Flow: fetch missing credentials through the dialog, call DoPartialLogin, and on
        /// challenge status 13 or 24 prompt for a TAN and submit it. Only a successful TAN
        /// submission sets IspContinue explicitly here.
        /// </summary>
        private async Task<LoginResult> DoLoginTask(LoginRequest request)
        {
            await FtxLogger.DebugTask(LogType, "Entered AvaloqTasks.DoLoginTask: UserId = \"{0}\"", request.UserId);

            LoginResult loginResult = new LoginResult();

            // A user id of "?" is treated as absent, which forces the credential dialog even when
            // a password is present.
            if (request.UserId == "?")
            {
                request.UserId = string.Empty;
            }

            // The dialog runs if either the user id or the password is missing.
            if (string.IsNullOrEmpty(request.Password) || string.IsNullOrEmpty(request.UserId))
            {
                await FtxLogger.DebugTask(LogType, "User credential not present! Create UI dialog.");

                var response = await GetUserIdAndPasswordTask(request.UserId, request.LoginAttempt, request.Message,
                                                              _avaloqContract.Contract, _batchLog);

                // A null dialog result ends login with code 99, IspFatalError and no retry.
                if (response == null)
                {
                    await
                        FtxLogger.FatalTask(LogType,
                                            "Fatal error in AvaloqTasks.DoLoginTask: User credentials not available! UI dialog failed!");
                    loginResult.ResultCode = 99;
                    loginResult.Status = ExeStatus.IspFatalError;
                    loginResult.RetryLogin = false;
                    loginResult.Message = StringResource.CredentialsNotAvailable;
                    await FtxLogger.DebugTask(LogType,
                                              "Exit AvaloqTasks.DoLoginTask: Status = \"{0}\" ResultCode = \"{1}\" RetryLogin = \"{2}\"",
                                              loginResult.Status, loginResult.ResultCode, loginResult.RetryLogin);
                    return loginResult;
                }

                // Cancelling in the dialog ends the session with IspTerminate and code 99 rather
                // than a fatal error, and no retry is requested.
                if (response.IsCanceled)
                {
                    await FtxLogger.InfoTask(LogType, "Session cancelled by the user!");
                    loginResult.ResultCode = 99;
                    loginResult.Status = ExeStatus.IspTerminate;
                    loginResult.RetryLogin = false;
                    loginResult.Message = StringResource.CanceledByUser;
                    await FtxLogger.DebugTask(LogType,
                                              "Exit AvaloqTasks.DoLoginTask: Status = \"{0}\" ResultCode = \"{1}\" RetryLogin = \"{2}\"",
                                              loginResult.Status, loginResult.ResultCode, loginResult.RetryLogin);
                    return loginResult;
                }

                // The dialog values overwrite the request, so later attempts in the LoginTask loop
                // reuse them unless Update changes them.
                request.Password = response.Password;
                request.UserId = response.UserId;

                await FtxLogger.DebugTask(LogType, "User credentials received!");
                response = null;
            }

            // Passing this lets the manager call SelectUserChoiceTask while the partial login is
            // running. The batch log id is used to route that dialog.
            var result = await _avaloqManager.DoPartialLogin(request.UserId, request.Password, _injectLogger, this, _batchLog.Id);

            var loginResWS = result;

            // With status 200 and no challenge, loginResult is returned with the values it had
            // when it was created.
            if (loginResWS.StatusCode == 200)
            {
                await FtxLogger.DebugTask(LogType, "Login by userId and password successful!Select token...");

            }
            else if (loginResWS.StatusCode == 13 || loginResWS.StatusCode == 24)
            {
                // Status 24 and status 13 both lead to a TAN prompt; they differ only in prompt
                // text, question type and challenge type.
                string challengeMessage = string.Empty;

                QuestionType type = QuestionType.SmsTan;

                // For status 24 the ResultData bytes are decoded as UTF-8 and appended to the
                // prompt, giving "EnterMTAN text : decoded data". An empty ResultData leaves
                // nothing after the colon.
                if (loginResWS.StatusCode == 24)
                { 
                    type = QuestionType.MatrixTan;
                    var mTan = System.Text.Encoding.UTF8.GetString(loginResWS.ResultData, 0, loginResWS.ResultData.Length);
                    challengeMessage = StringResource.EnterMTAN + " : " + mTan;

                }
                else
                {
                    type = QuestionType.SmsTan;
                    challengeMessage = StringResource.EVVIZA_SMSCodeLabel;
                    // For status 13 the challenge type is overwritten with 10 before it is handed
                    // to SubmitMTan.
                    loginResWS.RequiredChallengeType = 10;
                }

                // The TAN dialog is bound to the same contract and batch log as the credential
                // dialog.
                var codeResponse = await  _dialogManager.GetTanTask(type, _avaloqContract.Contract, _batchLog, challengeMessage);

                var tan = codeResponse.Code;



                // An empty or null code skips submission and ends login as a fatal error.
                if (!string.IsNullOrEmpty(tan))
                {
                    // Only the submission's status decides the result: 200 gives IspContinue with
                    // code 0, anything else gives IspFatalError with -99. The message from the TAN
                    // response is passed on either way.
                    var tanResWS = await _avaloqManager.SubmitMTan(tan, _injectLogger, loginResWS.RequiredChallengeType);

                    if (tanResWS.StatusCode == 200)
                    {
                        loginResult.Status = ExeStatus.IspContinue;
                        loginResult.Message = tanResWS.Message;
                        loginResult.ResultCode = 0;
                    }
                    else
                    {
                        loginResult.Status = ExeStatus.IspFatalError;
                        loginResult.Message = tanResWS.Message;
                        loginResult.ResultCode = -99;
                    }
                }
                else
                {
                    loginResult.Status = ExeStatus.IspFatalError;
                    loginResult.Message = "Challenge was empty or null";
                    loginResult.ResultCode = -99;

                    await FtxLogger.DebugTask(LogType, "Login by userId and password failed!");
                }

            }
            else
            {
                // Any other login status is fatal, with the service message passed through and no
                // retry requested.
                loginResult.Status = ExeStatus.IspFatalError;
                loginResult.Message = loginResWS.Message;
                loginResult.ResultCode = -99;

                await FtxLogger.DebugTask(LogType, "Login by userId and password failed!");
            }

            await FtxLogger.DebugTask(LogType,
                                      "Exit AvaloqTasks.LoginByUserIdAndPwdTask: Status = \"{0}\" ResultCode = \"{1}\" Message =  \"{2}\"",
                                      loginResWS.StatusCode, loginResWS.StatusCode, loginResWS.Message);
            return loginResult;
        }


        /// <summary>
        /// Unlike the null branch in DoLoginTask, this method throws when the dialog returns null.
        /// When the user does not cancel, the batch log state is reset to New before the
        /// credentials are returned.
        /// </summary>
        public async Task<UserCredentialResponse> GetUserIdAndPasswordTask(String userId, Int32 loginAttempt,
                                    String lastLoginErrMsg, ContractDetailDTO contractDetail, BatchLogDTO batchLog)
        {

            var userCredentialResponse = await _dialogManager.GetUserIdAndPasswordTask(userId, loginAttempt, lastLoginErrMsg, contractDetail, batchLog);

            if (userCredentialResponse == null)
            {
                await FtxLogger.FatalTask(LogType, "UserCredentialResponse is NULL!");
                throw new Exception("UserCredentialResponse is NULL!");
            }

            await FtxLogger.DebugTask(LogType, "User response received: UserCredentialResponse.IsCanceled = \"{0}\"", userCredentialResponse.IsCanceled);

            if (!userCredentialResponse.IsCanceled)
            {
                await Sellaza.Epayment.Ftx.CommModule.Common.BatchLogUtil.SetBatchLogDTOStateTask(LogType, ExecStateDTO.New, batchLog, FtxIntra, FtxLogger);
            }

            return userCredentialResponse;
        }
        #endregion

        #region Task
        /// <summary>
        /// ExecuteHandledTask wraps the worker under the label "AvaloqTasks.DownloadFile" with the
        /// same logger and log type.
        /// </summary>
        public async Task<ExeResult> DownloadFileTask(ContractDetailDTO contractDto, BatchLogItemDTO item)
        {

            return await ExecuteHandledTask(async () =>
            {
                return await DoDownloadFileTask(contractDto, item);
            }, "AvaloqTasks.DownloadFile", FtxLogger, LogType);

        }


        /// <summary>
        /// The item type picks the session type. The date range comes from the override config, and
        /// the manager writes the content into a file created beforehand.
        /// </summary>
        private async Task<ExeResult> DoDownloadFileTask(ContractDetailDTO contractDto, BatchLogItemDTO item)
        {


            String sessionType = String.Empty;
            var languageCode = _languageCode;

            // Only MT940, ESR and EDOC are mapped. Any other type leaves sessionType empty.
            switch (item.Type)
            {
                case SessionTypeDTO.InMt940:
                    sessionType = "MT940";
                    break;

                case SessionTypeDTO.InEsr:
                    sessionType = "ESR";
                    break;

                case SessionTypeDTO.InEDoc:
                    sessionType = "EDOC";
                    break;
            }

            // An unsupported type returns code -1 before any file is created or any download is
            // attempted.
            if (string.IsNullOrEmpty(sessionType))
            {
                return new ExeResult
                {
                    Status = ExeStatus.IspFatalError,
                    Result = new Result
                    {
                        ResultCode = -1,
                        ResultDescription = "Unsupported file type"
                    }
                };
            }

            // The target file is created first so the manager can write to FullFilePath. Each
            // outcome below decides whether that file is kept.
            CommModuleFileInfo commModuleFileInfo = await  _fileManager.CreateFile4DownloadedContentTask(contractDto, item);


            // _dateStart and _dateEnd stay null unless readOverrideParameters set them; the empty
            // string fills the manager's fifth argument.
            var result = await _avaloqManager.DownloadFile(sessionType, _dateStart, _dateEnd, languageCode, string.Empty, _injectLogger,
                                                           commModuleFileInfo.FullFilePath);
         
            if (result.StatusCode == 200)
            {
                await FtxLogger.DebugTask(LogType, "Download file was successfull");
                // A 200 with no data deletes the empty file but still reports success further
                // down.
                if (result.ResultData == null || result.ResultData.Length == 0)
                {


                    await ((IFtxBaseService)this.FtxIntra).DeleteFile(commModuleFileInfo.FileId);
                }
            }
            else
            {
                await FtxLogger.DebugTask(LogType, "Download file failed!");


                // On failure the created file is always deleted.
                await ((IFtxBaseService)this.FtxIntra).DeleteFile(commModuleFileInfo.FileId);
            }


            var output =
                        new ExeResult
                        {
                            Result = new Result()
                        };



            // The status is checked again here to build the result: 200 gives code 0, anything
            // else gives -99.
            if (result.StatusCode == 200)
            {
                output.Status = ExeStatus.IspContinue;
                output.Result.ResultCode = 0;

            }
            else
            {
                output.Status = ExeStatus.IspFatalError;
                output.Result.ResultCode = -99;

            }

            // The manager's message becomes the description in both cases.
            output.Result.ResultDescription = result.Message;

            return output;

        }
        #endregion

        /// <summary>
        /// Same wrapping as DownloadFileTask; lang is passed through to the manager's upload call.
        /// </summary>
        public async Task<ExeResult> UploadFileTask(ContractDetailDTO contractDto, BatchLogItemDTO item, String lang)
        {


            return await ExecuteHandledTask(async () =>
            {

                return await DoUploadFileTask(contractDto, item, lang);

            }, "AvaloqTasks.UploadFile", FtxLogger, LogType);
        }


        /// <summary>
        /// Loads the DTA file from the intra service, maps the item's advice code, and uploads the
        /// bytes. It then attaches the service's reply as a response file to the batch log item.
        /// </summary>
        public async Task<ExeResult> DoUploadFileTask(ContractDetailDTO contractDto, BatchLogItemDTO item, String lang)
        {

            var output = new ExeResult
            {
            };

            // A null result stops the upload before any name is generated or anything is sent.
            FileInfoExt fileInfoExt = await _fileManager.DownloadFileFromIntraServiceTask(item, FileExtension.DTA);


            if (fileInfoExt == null)
            {
                await FtxLogger.DebugTask(LogType, "Not possible to get FileInfo object for DTA file!");

                output.Status = ExeStatus.IspFatalError;
                output.Result.ResultCode = 99;
                output.Result.ResultDescription = "Not possible to get FileInfo object for DTA file!";
                return output;
            }

            // The response file name is built from the "AVQ" prefix, the original DTA name and the
            // txt extension.
            string fileName = await _fileManager.GenerateResponseFileNameTask("AVQ", fileInfoExt.FtxFileInfo.OriginalName, "txt");
            await FtxLogger.DebugTask(LogType, "Parameter : \"{0}\"", item.Parameter);


            // The advice code string is turned into an enum name by GetAdviceOption, so unknown
            // codes are sent as NO_ADVICE.
            string advice = Sellaza.Epayment.Ftx.CommModule.Common.BatchLogUtil.GetAdviceTypeCodeStr(item);
            var adviceOption = this.GetAdviceOption(advice);

            var result = await _avaloqManager.UploadFile(fileInfoExt.ContentBytes, adviceOption, fileName, _injectLogger, lang);
            if (result.StatusCode == 200)
            {
                await FtxLogger.DebugTask(LogType, "File uploaded successfully");
            }
            else
            {
                await FtxLogger.DebugTask(LogType, "Error uploading file StatusCode = \"{0}\"", result.StatusCode);
            }

            // ResultData is decoded whether the upload succeeded or failed, so error replies are
            // stored as response files too.
            String message500Response = System.Text.Encoding.UTF8.GetString(result.ResultData, 0, result.ResultData.Length);

            // The reply is attached under the "AUTO.PTK.DAQ" value regardless of the upload
            // status.
            var isFileAdded = await _fileManager.AddFile2BatchLogItem(item, contractDto, fileName, message500Response, "AUTO.PTK.DAQ");





            // Failing to attach the response file is only logged and does not change the returned
            // status.
            if (!isFileAdded)
            {
                await FtxLogger.ErrorTask(LogType, "Response file is NOT added to BatchLogItemDTO");
            }

            // The bank response carries the manager's message, with code "0" on status 200 and
            // "-99" otherwise.
            output.BankResponse = new BankResponse
            {
                Message = result.Message
            };

            if (result.StatusCode == 200)
            {
                output.Status = ExeStatus.IspContinue;
                output.BankResponse.Code = "0";
            }
            else
            {
                output.Status = ExeStatus.IspFatalError;
                output.BankResponse.Code = "-99";
            }

            output.Status = (result.StatusCode == 200) ? ExeStatus.IspContinue : ExeStatus.IspFatalError;

            return output;
        }


        /// <summary>
        /// The manager's Logout is called without being awaited. The result is always IspTerminate,
        /// with no Result object set.
        /// </summary>
        public async Task<ExeResult> Logout()
        {
            await FtxLogger.DebugTask(LogType, "Entered logout.");


            _avaloqManager.Logout(_injectLogger);
            await FtxLogger.DebugTask(LogType, "Exited logout.");

            var output =
                    new ExeResult
                    {
                        Status = ExeStatus.IspTerminate,
                    };


            return output;
        }



        /// <summary>
        /// The member names themselves are sent to the manager, via ToString, as the advice option.
        /// </summary>
        private enum AdviceOption
        {
            NO_ADVICE,

            DETAIL_ADVICE_SINGLE,

            DETAIL_ADVICE_COLLECTIVE,

            COLLECTIVE_ADVICE,
        };


        /// <summary>
        /// Maps "0" to "3" to the enum names in declaration order. Null, empty or any other value
        /// falls to the default, NO_ADVICE; for example "2" becomes "DETAIL_ADVICE_COLLECTIVE".
        /// </summary>
        private string GetAdviceOption(string index)
        {



            switch (index)
            {
                case "0":
                    return AdviceOption.NO_ADVICE.ToString();

                case "1":
                    return AdviceOption.DETAIL_ADVICE_SINGLE.ToString();

                case "2":
                    return AdviceOption.DETAIL_ADVICE_COLLECTIVE.ToString();

                case "3":
                    return AdviceOption.COLLECTIVE_ADVICE.ToString();

                default:
                    return AdviceOption.NO_ADVICE.ToString();
            }
        }


        /// <summary>
        /// Callback used by the manager during login. It shows the given options in a choice dialog
        /// and returns the picked index, or -1 when nothing valid is chosen.
        /// </summary>
        public async Task<short> SelectUserChoiceTask(string[] inputStrings, Guid batchLogId, string propertyName, string label)
        {
            short choice = -1;
            System.Globalization.CultureInfo culture = null;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo edi = null;
            // The culture is created outside the try block, so an invalid language code throws
            // here without being logged.
            culture = new System.Globalization.CultureInfo(this._languageCode);
            try
            {

                var labels = new string[inputStrings.Length];

                for (var i = 0; i < inputStrings.Length; i++)
                {
                    // That one exact option text is replaced with the localized MatrixCard
                    // resource; every other option is shown as given.
                    if (inputStrings[i] == "Zusatzcode-Karte")
                    {
                        labels[i] = StringResource.ResourceManager.GetString("MatrixCard", culture);
                    }
                    else
                    {
                        labels[i] = inputStrings[i];
                    }
                }

                //Get Message
                var metaXchangeUI = MetaXchangeConverter.GetMetaXchange(labels, propertyName, StringResource.ResourceManager.GetString(label, culture));
                // The dialog goes through the intra service and is keyed by the batch log id the
                // manager passed in.
                var isClntResultMetaXchange = await _dialogManager.GetUserInputByFtxIntraTask(metaXchangeUI, batchLogId);

                // A choice is read only when a button was pressed and it was not the Cancel
                // button; otherwise choice stays -1.
                if (isClntResultMetaXchange.Buttons.Data != null && isClntResultMetaXchange.Buttons.Data.Key != metaXchangeUI.Buttons.Cancel.Key)
                {
                    var metaDataChoiceDTO = MetaXchangeConverter.GetMetaDataChoiceDto(isClntResultMetaXchange.MetaPage.Items, propertyName);

                    if (metaDataChoiceDTO != null && metaDataChoiceDTO.Data != null)
                    {
                        // DialogManager turns the selected item's key back into an index into
                        // inputStrings.
                        choice = DialogManager.GetIndex(metaDataChoiceDTO.Data.Key);
                    }
                }
                metaXchangeUI = null;
            }
            catch (Exception ex)
            {
                // The exception is captured and logged inside the catch and rethrown after it.
                // ExceptionDispatchInfo keeps the original stack trace.
                edi = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
                await _injectLogger.FatalException("Exception in SelectUserChoiceTask: ", ex);
            }



            edi?.Throw();

            return choice;

        }



        /// <summary>
        /// Read config file isclnt.config.txt for overriding the parameters
        /// </summary>
        /// <param name="configFilePath"></param>
        /// <param name="contract"></param>
        protected void readOverrideParameters(String configFilePath, AvaloqContractDTO contract)
        {

            string profileNumber = contract.Contract.BankId;     // is the string of 3-digit bank code (i.e. "100")

            // Only banks 769 and 778 read overrides, and only when OverwriteParameters is exactly
            // "Y". Otherwise the dates stay null and the URL is unchanged.
            if (contract.Contract.BankId == "769" || contract.Contract.BankId == "778")
            {
                if (_helperManager.ConfigManager.GetProfileValue(profileNumber, "OverwriteParameters", String.Empty, configFilePath) == "Y")
                {
                    _dateStart = _helperManager.ConfigManager.GetProfileValue(profileNumber, "StartDate", String.Empty, configFilePath);
                    _dateEnd = _helperManager.ConfigManager.GetProfileValue(profileNumber, "EndDate", String.Empty, configFilePath);

                    // An empty Fqdn leaves the base URL as it was, including the one set in the
                    // constructor for bank 769.
                    var fqdn = _helperManager.ConfigManager.GetProfileValue(profileNumber, "Fqdn", String.Empty, configFilePath);

                    if (!String.IsNullOrEmpty(fqdn))
                    {
                        _avaloqManager.SetBaseUrl(fqdn);
                    }
                }
            }


        }

        /// <summary>
        /// All four values come from the "Proxy" section. The proxy is configured only when an
        /// address is present; port, user and password are passed as read, even if empty.
        /// </summary>
        protected  void readProxySettings(String proxyFilePath)
        {

            string wProxy_address = _helperManager.ConfigManager.GetProfileValue("Proxy", "ProxyDnsIp", String.Empty, proxyFilePath);
            string wProxy_port = _helperManager.ConfigManager.GetProfileValue("Proxy", "ProxyPort", String.Empty, proxyFilePath);
            string wProxy_user = _helperManager.ConfigManager.GetProfileValue("Proxy", "ProxyUser", String.Empty, proxyFilePath);
            string wProxy_pwd = _helperManager.ConfigManager.GetProfileValue("Proxy", "ProxyPwd", String.Empty, proxyFilePath);

            if (!String.IsNullOrEmpty(wProxy_address))
            {
                _avaloqManager.SetUpProxy(wProxy_address, wProxy_port, wProxy_user, wProxy_pwd);
            }

        }


        /// <summary>
        /// Performs every remote call; the constructor and the config readers set its URL and proxy
        /// before any login.
        /// </summary>
        private ZalviRia.ServiceContracts.IAvaloqManager _avaloqManager;


        private Sellaza.Epayment.Ftx.CommModule.Common.UI.DialogManager _dialogManager;

        private Sellaza.Epayment.Ftx.CommModule.Common.IO.FileManager _fileManager;

        private AvaloqContractDTO _avaloqContract;
        private BatchLogDTO _batchLog;

        private ZalviRia.ServiceContracts.IHelperManager _helperManager;

        private ZalviRia.ServiceContracts.ILogger _injectLogger;

        /// <summary>
        /// Date strings from the override config, passed unchanged to DownloadFile; both are null
        /// when no override applies.
        /// </summary>
        private string _dateStart;
        private string _dateEnd;
        private string _languageCode;

        /// <summary>
        /// Set only by LoginTask on IspContinue; read by IsLoginRequiredTask.
        /// </summary>
        private bool _loggedIn;
    }



}

/*
 * Logs a user into the Alsaria bank interface with a contract number, password and code, giving
 * the user up to three tries. Execute drives the loop. Each round asks the dialog manager for
 * credentials, sends them with Post2Bank, and turns the tagged reply into a BaseLoginResult
 * through GetResponse. A failed round's result feeds the next prompt, so the user sees the bank's
 * message. A canceled dialog ends the session at once, and a successful login returns immediately
 * with the session id.
 */
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.ServiceContracts;
using Newtonsoft.Json.Linq;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria.Login
{
    /// <summary>
    /// The step holds no mutable state: every field is set once in the constructor and then only
    /// read, by Post2Bank or by the dialog call.
    /// </summary>
    public class ContractPasswordAndStringcodeLoginStep: IStep
    {
        private readonly DialogManager _dialogManager;
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly AlsariaContractDTO _alsariaContractDto;
        private readonly string _languageCode;
        private readonly string _application;
        private readonly string _version;
        private readonly AlsariaParams _alsariaParams;
        private readonly IHelperManager _specificPlatform;

        public ContractPasswordAndStringcodeLoginStep(DialogManager dialogManager, 
                                                                IFtxLogManager ftxLogger, 
                                                                LogType logType,
                                                                AlsariaContractDTO alsariaContractDto,
                                                                string languageCode,
                                                                string application,
                                                                string version,
                                                                AlsariaParams alsariaParams,
                                                                IHelperManager specificPlatform)
        {
            _dialogManager = dialogManager;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _alsariaContractDto = alsariaContractDto;
            _languageCode = languageCode;
            _application = application;
            _version = version;
            _alsariaParams = alsariaParams;
            _specificPlatform = specificPlatform;
        }


        /// <summary>
        /// Returns the first successful login result, or IspTerminate when the user cancels. If all
        /// three attempts fail, each pass has overwritten result, so the caller gets the third
        /// attempt's failure rather than the initial ResultCode 0 placeholder.
        /// </summary>
        public async Task<BaseLoginResult> Execute(string logGuid,
            string password, 
            ContractDetailDTO contractDetailDto, 
            BatchLogDTO batchLogDto,
            BatchLogItemDTO batchLogItem,
            FileInfoDTO certInfo, 
            string certPassword,
            BaseLoginResult lastLoginMessage)
        {
            // This is only a placeholder. It is handed to the credential prompt and replaced by
            // the first failed attempt.
            var result = new BaseLoginResult { Result = new Result { ResultCode = 0 } };

            // i is zero-based and is passed on as the attempt number, so the prompt on the second
            // pass reports attempt 1 as the failed one.
            for (int i = 0; i < 3; i++)
            {
                UserCredentialResponse userCredential = await GetUsernamePasswordAndStretchlistCode(logGuid, contractDetailDto, batchLogDto, i, password, lastLoginMessage?.Result.ResultDescription, result);
                // A null response from the dialog is handled the same way as an explicit cancel.
                if ((userCredential == null) || userCredential.IsCanceled)
                {
                    await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Session canceled by the user.\"", logGuid);
                    result.Status = ExeStatus.IspTerminate;
                    return result;
                }

                BaseLoginResult loginResult = await LoginWithContractPasswordAndStringcodeTask(userCredential, logGuid, contractDetailDto, batchLogItem);
                if (loginResult.Result.ResultCode == 0)
                {
                    return loginResult;
                }
                // Keeping the failed result lets the next prompt quote the bank's
                // ResultDescription through lastLoginMessage.
                result = loginResult;
                lastLoginMessage = loginResult;
            }

            return result;
        }

        /// <summary>
        /// Wraps one POST and its parsing. Any exception becomes ResultCode -1 with IspError
        /// instead of propagating, so Execute counts it as a failed attempt and prompts again.
        /// </summary>
        private async Task<BaseLoginResult> LoginWithContractPasswordAndStringcodeTask(UserCredentialResponse userCredential,
                                                                            string logGuid,
                                                                            ContractDetailDTO contractDetailDto,
                                                                            BatchLogItemDTO batchLogItem)
        {
            var loginResult = new BaseLoginResult();
            ExceptionDispatchInfo exceptionCapture = null;

            try
            {
                // 1: Login-POST
                string postResult = await Post2Bank(logGuid, contractDetailDto.Number, userCredential?.Password, userCredential?.Code, batchLogItem);
                loginResult = GetResponse(postResult);
                // GetResponse always leaves Status at IspError, so the status is decided here, and
                // only ResultCode 0 continues.
                loginResult.Status = loginResult.Result.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspError;
            }
            catch (Exception ex)
            {
                exceptionCapture = ExceptionDispatchInfo.Capture(ex);
                loginResult.Result = new Result{ResultCode = -1, ResultDescription = $"LogGuid = \"{logGuid}\" Exception in SellazaLoginCode.LoginWithContractAndPasswordTask: Message = \"{ex.Message}\""};
                loginResult.Status = ExeStatus.IspError;
            }

            // Logging happens after the try/catch and uses the captured exception, so the fatal
            // log carries the original exception object.
            if (exceptionCapture?.SourceException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, exceptionCapture.SourceException, "LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithContractAndPasswordTask: ", logGuid);
            }

            return loginResult;
        }

        /// <summary>
        /// Parses the reply by extracting substrings between tags rather than with an XML parser.
        /// STATUS must be exactly five characters; the first is skipped and the remaining four are
        /// parsed as the result code. For example, "E0012" yields 12 and "X0000" yields 0. A blank,
        /// wrongly sized or non-numeric STATUS gives ResultCode 9.
        /// </summary>
        private BaseLoginResult GetResponse(string xmlRes)
        {
            var loginResult = new BaseLoginResult {Result = new Result {ResultCode = 0}, Status = ExeStatus.IspError};

            string status = StringUtil.ExtractSubString(xmlRes, "<STATUS>", "</STATUS>", 0);
            if (string.IsNullOrWhiteSpace(status))
            {
                loginResult.Result.ResultCode = 9;
                loginResult.Result.ResultDescription = "Unexpected page received. (ALSARIA::Login_Streichliste)";

                return loginResult;
            }

            if (status.Length != 5)
            {
                loginResult.Result.ResultDescription = $"Unknown STATUS: '{status}'";
                loginResult.Result.ResultCode = 9;

                return loginResult;
            }

            int receivedStatus;
            if (!int.TryParse(status.Substring(1), out receivedStatus))
            {
                loginResult.Result.ResultDescription = $"Unknown STATUS: '{status}'";
                loginResult.Result.ResultCode = 9;
                return loginResult;
            }

            string errMsg = StringUtil.ExtractSubString(xmlRes, "<ERR_MSG>", "</ERR_MSG>", 0);
            string infoMsg = StringUtil.ExtractSubString(xmlRes, "<INFO_MSG>", "</INFO_MSG>", 0);
            string sid = StringUtil.ExtractSubString(xmlRes, "<SID>", "</SID>", 0);

            // On success the info message and the SID are kept. On failure only the error message
            // is kept, and SessionId stays unset.
            loginResult.Result.ResultCode = receivedStatus;
            if (receivedStatus == 0)
            {
                loginResult.Result.ResultDescription = infoMsg;
                loginResult.SessionId = sid;
            }
            else
            {
                loginResult.Result.ResultDescription = errMsg;
            }


            return loginResult;
        }

        /// <summary>
        /// Posts the LOGON form to the URL built from BaseUrl and Url, with both request and
        /// response in ISO-8859-1. It returns the response's XmlData, or an empty string when the
        /// response or its data is null, so GetResponse never receives null from here.
        /// </summary>
        private async Task<string> Post2Bank(string logGuid, string number, string password, string code, BatchLogItemDTO batchLogItem)
        {
            var encoding = Encoding.GetEncoding("ISO-8859-1");

            var url = $"https://{_alsariaParams.BaseUrl}{_alsariaParams.Url}";
            // This is a form-encoded body built by interpolation. Contract number, password and
            // code are percent-encoded in ISO-8859-1; the other values are inserted as they are.
            var message = $"FUNCTION=LOGON&LANGUAGE={_languageCode}&BANK={_alsariaParams.BankName}&VERTRAG={HttpUtility.UrlEncode(number, encoding)}&PASSWORT={HttpUtility.UrlEncode(password, encoding)}&SECURID={HttpUtility.UrlEncode(code, encoding)}&CLIENTVERSION={"FTX (Ver: 4,0,0,0)"}";
            // This is the copy of the body that gets logged: the password is replaced by "xxx",
            // while the contract number and code appear unencoded.
            string logMessage = $"FUNCTION=LOGON&LANGUAGE={_languageCode}&BANK={_alsariaParams.BankName}&VERTRAG={number}&PASSWORT={"xxx"}&SECURID={code}&CLIENTVERSION={"FTX (Ver: 4,0,0,0)"}";

            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"", logGuid, _alsariaParams.HttpProxy, _alsariaParams.HttpProxyUser, _alsariaParams.UserAgent??string.Empty, logMessage);

            // No timeout value is set here; null is what gets passed in the request parameters.
            int? httpReqTimeout = null;
            var contentType = "application/x-www-form-urlencoded";
            var accept = "*/*";
            ICredentials proxyCredentials = null;
            // Proxy credentials are built only when a proxy user name is configured, but the proxy
            // URL is passed either way.
            if (!string.IsNullOrEmpty(_alsariaParams.HttpProxyUser))
            {
                proxyCredentials = new NetworkCredential(_alsariaParams.HttpProxyUser, _alsariaParams.HttpProxyPassword);
            }

            XHttpWebResponse response = await _specificPlatform.HttpWebRequest.Post(new XHttpWebRequestPar
            {
                Method = ZalviRia.ServiceContracts.Data.HttpMethod.Post,
                Url = url,
                ProxyUrl = _alsariaParams.HttpProxy,
                ProxyCredentials = proxyCredentials,
                Timeout = httpReqTimeout,
                UserAgent = _alsariaParams.UserAgent,
                ContentType = contentType,
                RequestEncoding = encoding,
                ResponseEncoding = encoding,
                Message = message,
                Accept = accept
            });

            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, response?.XmlData??string.Empty);

            return response?.XmlData??string.Empty;
        }

        /// <summary>
        /// Builds the German prompt text and shows the credential dialog. A missing contract number
        /// takes precedence: when both password and number are blank, missing ends as 2 because the
        /// number check runs second. When neither is blank, the message stays empty. After a failed
        /// try, both cases show the same retry text with the bank's last message. For example,
        /// attempt index 2 yields "Der 2. Login-Versuch war nicht erfolgreich…".
        /// </summary>
        private async Task<UserCredentialResponse> GetUsernamePasswordAndStretchlistCode(string logGuid, ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto, int loginAttemptNo, string password, string lastLoginErrorMessage, BaseLoginResult result)
        {
            var message = string.Empty;
            var missing = 0;

            if (string.IsNullOrWhiteSpace(password))
            {
                missing = 1;
            }

            if (string.IsNullOrWhiteSpace(contractDetailDto.Number))
            {
                missing = 2;
            }

            switch (missing)
            {
                case 1:
                    if (loginAttemptNo > 0)
                    {
                        message = $"Der {loginAttemptNo}. Login-Versuch war nicht erfolgreich. Rückmeldung der Bank: '{lastLoginErrorMessage}'. ";
                    }
                    else
                    {
                        message = $"Bitte geben sie den nächsten Code der Streichliste ein.";
                    }
                    break;
                case 2:
                    if (loginAttemptNo > 0)
                    {
                        message = $"Der {loginAttemptNo}. Login-Versuch war nicht erfolgreich. Rückmeldung der Bank: '{lastLoginErrorMessage}'. ";
                    }
                    else
                    {
                        message = $"Bitte geben sie die fehlenden Vertragsdaten und den nächsten Code der Streichliste ein. Die Vertragsdaten werden nicht gespeichert.";
                    }
                    break;
            }

            // Along with the prompt, the dialog gets the zero-based attempt index, the stored
            // password and the contract details. Its response supplies the password, code and
            // cancel flag used by Execute and Post2Bank.
            return await _dialogManager.GetUserAccountPasswordAndStringlistCodeTask(_logType, loginAttemptNo, password, message, contractDetailDto, batchLogDto);
        }


    }
}

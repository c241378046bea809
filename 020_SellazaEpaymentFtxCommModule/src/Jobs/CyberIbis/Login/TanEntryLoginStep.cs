/*
 * Runs a one-time-code login step: it asks the user, through the dialog manager, for the code at
 * the list position named by the previous login result. It then sends that code to the bank in a
 * GET request and turns the status marker in the returned page into a login result. Execute first
 * calls GetTan, then LoginWithTanTask, which chains Post2BankTan and GetResponse. The previous
 * step's result must be a non-null CyberIbisLoginResult, because it is cast and then read for the
 * list position. Host, bank id, language, proxy and user agent are fixed at construction and only
 * read afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.CyberIbis.Login
{
    /// <summary>
    /// One login step, used through Common.Login.IStep; the software code and version fields are
    /// stored here but not read by any of its methods.
    /// </summary>
    internal class TanEntryLoginStep : Common.Login.IStep
    {
        private readonly DialogManager _dialogManager;
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly CyberIbisContractDTO _cyberIbisContractDto;

        private readonly string _languageCode;
        private readonly string _swCode;
        private readonly string _swVersion;

        private readonly CyberIbisParams _sellazaParams;

        private readonly IHelperManager _specificPlatform;

        public TanEntryLoginStep(
            DialogManager dialogManager,
            IFtxLogManager ftxLogger,
            LogType logType,
            CyberIbisContractDTO cyberIbisContractDto,
            string languageCode,
            string swCode,
            string swVersion,
            CyberIbisParams sellazaParams,
            IHelperManager specificPlatform)
        {
            _dialogManager = dialogManager;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _cyberIbisContractDto = cyberIbisContractDto;
            _languageCode = languageCode;
            _swCode = swCode;
            _swVersion = swVersion;

            _sellazaParams = sellazaParams;

            _specificPlatform = specificPlatform;
        }

        public async Task<BaseLoginResult> Execute(
            string logGuid,
            string password,
            ContractDetailDTO contractDetailDto,
            BatchLogDTO batchLogDto,
            BatchLogItemDTO batchLogItem,
            FileInfoDTO certInfo,
            string certPassword,
            BaseLoginResult lastLoginResult)
        {
            // Starts as IspFatalError, so returning early after a cancelled or missing code
            // reports a fatal status to the caller.
            var result = new CyberIbisLoginResult
            {
                Result = new Result(),
                Status = ExeStatus.IspFatalError
            };

            // The cast throws InvalidCastException if the previous step produced another result
            // type; a null previous result makes GetTan throw when it builds the question.
            var code = await GetTan(logGuid, contractDetailDto, batchLogDto, batchLogItem, (CyberIbisLoginResult)lastLoginResult);
            // A null code response ends the step like a cancellation, so code.IsCanceled is only
            // reached when a response came back.
            if (code == null || code.IsCanceled)
            {
                await
                    _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Session cancelled by the user.\"",
                        logGuid);
                result.Status = ExeStatus.IspFatalError;

                return result;
            }

            // Replaces the fatal placeholder entirely, so from here the status comes only from the
            // bank's answer or from the exception path.
            result = await LoginWithTanTask(logGuid, contractDetailDto, code.Code, (CyberIbisLoginResult) lastLoginResult);

            return result;
        }

        [SuppressMessage("ReSharper", "RedundantTypeArgumentsOfMethod")]
        private async Task<CyberIbisLoginResult> LoginWithTanTask(
            string logGuid,
            ContractDetailDTO contractDetailDto,
            string code,
            CyberIbisLoginResult lastLoginMessage
        )
        {
            // The exception is captured and logged after the catch block, so the caller gets a
            // result with ResultCode -1 instead of an exception.
            ExceptionDispatchInfo capturedException = null;
            var result = new CyberIbisLoginResult();

            try
            {
                string response = await Post2BankTan(logGuid, contractDetailDto.Number, code, lastLoginMessage);

                result = GetResponse(response);
                // Only bank status 0 continues the login; bank errors and the local parse codes 9
                // and 99 all map to IspError.
                result.Status = result.Result.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspError;
            }
            catch (Exception exception)
            {
                capturedException = ExceptionDispatchInfo.Capture(exception);
                result.Result = new Result
                {
                    ResultCode = -1,
                    ResultDescription = string.Format("LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithTanTask: Message = \"{1}\"", logGuid, exception.Message)
                };
            }

            if (capturedException != null&&capturedException.SourceException!=null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, capturedException.SourceException,
                    "LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithTanTask: ", logGuid);
            }

            return result;
        }

        /// <summary>
        /// Status is set to IspError here as a default; LoginWithTanTask overwrites it from
        /// ResultCode.
        /// </summary>
        private CyberIbisLoginResult GetResponse(string xmlRes)
        {
            var result = new CyberIbisLoginResult
            {
                Result = new Result { ResultCode = 0 },
                Status = ExeStatus.IspError
            };

            // The marker is looked up once, and its position is the starting point for both the
            // STATUS and SECURITYTOKEN extractions.
            int index = xmlRes.IndexOf("<!-- COMFORTLINK STATUS=");
            if (index < 0)
            {
                // Code 9 means the page has no marker at all, for example the empty string
                // returned when the bank sent no response; 99 below means the marker exists but
                // its value is empty or not numeric.
                result.Result.ResultCode = 9;
                result.Result.ResultDescription = "Error: Cannot find tag 'STATUS'.";

                return result;
            }

            // Takes the text after "STATUS=" up to the next space, starting at the marker, so a
            // page with "STATUS=1 " yields "1".
            string tmp = xmlRes.ExtractSubString("STATUS=", " ", index);
            if (string.IsNullOrEmpty(tmp))
            {
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = "Error: Cannot find tag 'STATUS'.";

                return result;
            }

            int statusValue;
            if (!int.TryParse(tmp, out statusValue))
            {
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = "Unexpected page received! 'STATUS' Not an integer.";

                return result;
            }

            // The bank's number becomes the ResultCode as is, so a status of 99998 reaches the
            // caller as ResultCode 99998 with the contract-locked text.
            result.Result.ResultCode = statusValue;
            switch (statusValue)
            {
                case 0:
                    break;

                case 1:
                    result.Result.ResultDescription = "Error: Fehlerhafte Autorisierung.";
                    break;
                case 99998:
                    result.Result.ResultDescription = "Error: Vertrag gesperrt.";
                    break;
                case 99999:
                    result.Result.ResultDescription = "Error: Allgemeiner fataler Fehler.";
                    break;
                // Any number without its own text, for example 5, gets a generic description that
                // carries the number.
                default:
                    result.Result.ResultDescription = string.Format("Error: Fehler Nr. {0}. (Fehlertext unbekannt)", statusValue);
                    break;
            }

            // The security token is read only on success; for every non-zero status it stays
            // unset.
            if (statusValue == 0)
                result.SecurityToken = xmlRes.ExtractSubString("SECURITYTOKEN=", "-->", index);

            return result;
        }

        private async Task<string> Post2BankTan(string logGuid, string number, string code,
            CyberIbisLoginResult lastLoginMessage)
        {
            // The same Latin-1 encoding is used to write the request and to read the response
            // page.
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            int? timeout = null;
            const string contentType = "application/x-www-form-urlencoded";
            const string accept = "*/*";

            string baseUrl = string.Format("https://{0}login.secondstep.jspa", _sellazaParams.Url);
            // ReSharper disable once InconsistentNaming
            string tanUrl = string.Format("{0}?lang={1}&bank={2}&oneTimePwd={3}", baseUrl, _languageCode,
                _sellazaParams.CyberIbisId, code);

            // The logged copy of the URL replaces the one-time code with "xxx", so the code never
            // reaches the log.
            var logSafeUrl = string.Format("{0}?lang={1}&bank={2}&oneTimePwd={3}", baseUrl, _languageCode,
                _sellazaParams.CyberIbisId, "xxx");

            await _ftxLogger.InfoTask(
                _logType,
                "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"",
                logGuid,
                _sellazaParams.HttpProxy,
                _sellazaParams.HttpProxyUser,
                _sellazaParams.UserAgent ?? string.Empty,
                logSafeUrl);
            // Proxy credentials are created only when a proxy user name is configured; otherwise
            // the request goes without them.
            ICredentials credentials = null;
            if (!string.IsNullOrEmpty(_sellazaParams.HttpProxyUser))
            {
                credentials = new System.Net.NetworkCredential(_sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
            }
            // ReSharper disable once InconsistentNaming
            XHttpWebResponse response = await _specificPlatform.HttpWebRequest.Post(new XHttpWebRequestPar
            {
                Method = HttpMethod.GET,
                Url = tanUrl,
                ProxyUrl = _sellazaParams.HttpProxy,
                ProxyCredentials = credentials,
                Timeout = timeout,
                UserAgent = _sellazaParams.UserAgent,
                ContentType = contentType,
                RequestEncoding = encoding,
                ResponseEncoding = encoding,
                Message = string.Empty,
                Accept = accept
            });

            await _ftxLogger.InfoTask(
                _logType,
                "LogGuid = \"{0}\" XmlResponse = \"{1}\"",
                logGuid,
                response != null ? response.XmlData : string.Empty);

            // A missing response becomes an empty string, which GetResponse then reports as
            // ResultCode 9.
            return response != null ? response.XmlData : string.Empty;
        }

        private async Task<CodeResponse> GetTan(string logGuid, ContractDetailDTO contractDetail,
            BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, CyberIbisLoginResult lastStepResult)
        {
            // The prompt names the position and list id that the previous login step read from the
            // bank, so the user knows which code to enter.
            var question =
                $"Bitte geben Sie den Code von Position '{lastStepResult.OtpPosition}' der Streichliste {lastStepResult.ListId} ein.";

            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered SellazaLoginCode.GetCodeTask", logGuid);
            // Guid.Empty is passed as the last argument, so no specific dialog identifier is
            // supplied.
            var response =
                await
                    _dialogManager.GetCodeTask(QuestionType.MatrixTan, contractDetail, batchLog, question,
                        Guid.Empty);
            // Null and cancelled responses are only logged here; Execute decides to end the step
            // for both.
            if (response == null)
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"TAN / CODE not received!\"",
                    logGuid);
            }
            else if (response.IsCanceled)
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Session canceled by the user!\"",
                    logGuid);
            }
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit SellazaLoginCode.GetCodeTask", logGuid);
            return response;
        }
    }
}

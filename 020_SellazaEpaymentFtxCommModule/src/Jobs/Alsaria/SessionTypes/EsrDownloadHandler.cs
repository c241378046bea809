/*
 * Runs one slip-download session against the bank through HTTP form posts and stores what it
 * receives as a file. ExecuteTask first retries any alias left pending in the ini file. It then
 * makes a new alias with GetUniqueEsrAlias, records it as pending and requests it. DownloadTask
 * wraps HttpGetDownloadTask, which posts the form and passes the reply to GetDownloadResponse for
 * parsing. The ini entries keyed by bank id and contract number hold the state shared between
 * runs, and the pending alias is reset to "-" only after received data has been written and
 * confirmed, or after a retry answered with code 1006. The session id held in the login result is
 * also shared, and each successful reply replaces it.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria.SessionTypes {
    using System;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;

    using Sellaza.Epayment.Ftx.CommModule.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Common.Util;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;

    using ZalviRia.ServiceContracts;
    using ZalviRia.ServiceContracts.Data;

    using HttpMethod = ZalviRia.ServiceContracts.Data.HttpMethod;

    /// <summary>
    /// Handles one inpayment-slip download session for a contract. The pending alias, the hour
    /// stamp and the counter are kept per bank id and contract number in Alsaria.ini.
    /// </summary>
    public class EsrDownloadHandler : ISessionHandler {
        private readonly IHelperManager _specificPlatform;
        private readonly IFtxIntraService _ftxIntraService;
        private readonly LogType _logType;
        private readonly IFtxLogManager _ftxLogger;
        private readonly Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria.AlsariaParams _sellazaParams;
        private readonly SessionTypeDTO _sessionType;
        private readonly Sellaza.Epayment.Ftx.InternalContracts.AlsariaContractDTO _contract;
        private readonly BaseLoginResult _loginResult;
        private readonly string _languageCode;

        private readonly FileManager _fileManager;

        public bool SetSessionInactive { get; private set; }



        public EsrDownloadHandler(IHelperManager specificPlatform,
                                  IFtxIntraService ftxIntraService,
                                  IFtxLogManager ftxLogger,
                                  LogType logType,
                                  Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria.AlsariaParams sellazaParams,
                                  SessionTypeDTO sessionType,
                                  AlsariaContractDTO contract,
                                  BaseLoginResult loginResult,
                                  string languageCode) {
            _specificPlatform = specificPlatform;
            _ftxIntraService = ftxIntraService;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _sellazaParams = sellazaParams;
            _sessionType = sessionType;
            _contract = contract;
            _loginResult = loginResult;
            _languageCode = languageCode;

            // The file manager is built from the same platform, service, logger and log type, so
            // ini paths, file writes and receipt confirmations use this handler's dependencies.
            _fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
        }


        public async Task<ExeResult> ExecuteTask(string logGuid,
                                                 ContractDetailDTO contractDetail,
                                                 BatchLogItemDTO batchLogItem) {
            var result = new ExeResult();

            var isOnline = false;

            var iniFilePath = await _fileManager.GetIniFilePath(logGuid, contractDetail, "Alsaria.ini");
            // Section name made of bank id and contract number, e.g. bank id 7 and number "A1"
            // give "7|A1"; GetUniqueEsrAlias builds the same key, so alias and counter entries
            // share one section.
            var lastDownloadKey = string.Format("{0}|{1}", _sellazaParams.BankId, contractDetail.Number);
            // "-" is both the default for a missing entry and the marker for no pending alias.
            var lastDownload = _specificPlatform.ConfigManager.GetProfileValue(lastDownloadKey, "lastEsrDwnld", "-", iniFilePath);

            // Any other value is an alias written by an earlier run whose data was never stored,
            // so it is fetched again with the retry form before a new alias is requested.
            if (lastDownload != "-") {
                var commResponse = await DownloadTask(logGuid, true, false, lastDownload);

                // A zero code with blank data writes no file and falls through to the new request,
                // which then overwrites the pending alias.
                if (commResponse.Result.ResultCode == 0 && !string.IsNullOrWhiteSpace(commResponse.Data)) {
                    var commModuleFileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
                    var appendLineResult = await _fileManager.AppendLineTask(commModuleFileInfo.FullFilePath, commResponse.Data);

                    // A failed write ends the session with code 9 and IspTerminate before the
                    // receipt is confirmed, and the alias stays pending for the next run.
                    if (!appendLineResult) {
                        result.Result.ResultCode = 9;
                        result.Result.ResultDescription = string.Format(
                            "LogGuid = \"{0}\" Cannot write in FullFilePath = \"{1}\"",
                            logGuid,
                            commModuleFileInfo.FullFilePath);
                        result.Status = ExeStatus.IspTerminate;

                        return result;
                    }

                    var confirmResult = await _fileManager.ConfirmReceivedFile(logGuid, commModuleFileInfo);

                    if (!string.IsNullOrEmpty(confirmResult.ResultDescription)) {
                        result.Result.ResultDescription = result.Result.ResultDescription + "; "
                                                          + confirmResult.ResultDescription;
                    }

                    // The alias is cleared only after the write and confirmation, so a failure at
                    // any earlier point leaves it available for a retry.
                    _specificPlatform.ConfigManager.WriteProfileValue(lastDownloadKey, "lastEsrDwnld", "-", iniFilePath);

                    isOnline = true;
                    commModuleFileInfo = null;
                } else {
                    // On a retry, code 1006 is turned into success: the pending alias is dropped
                    // and the new request still goes ahead.
                    if (commResponse.Result.ResultCode == 1006) {
                        commResponse.Result.ResultCode = 0;
                        _specificPlatform.ConfigManager.WriteProfileValue(lastDownloadKey, "lastEsrDwnld", "-", iniFilePath);
                    }
                }

                result.Result.ResultCode = commResponse.Result.ResultCode;
                result.Result.ResultDescription = commResponse.Result.ResultDescription;

                // Any other non-zero code from the retry returns here with the bank's code and
                // message, no new alias is made, and Status keeps the ExeResult default.
                if (commResponse.Result.ResultCode != 0) {
                    return result;
                }
            }

            // The new alias is stored as pending before the request is sent, so if the request
            // fails or throws, the next run's retry branch asks for the same alias again.
            var newLastDwnld = GetUniqueEsrAlias(iniFilePath, contractDetail);
            _specificPlatform.ConfigManager.WriteProfileValue(lastDownloadKey, "lastEsrDwnld", newLastDwnld, iniFilePath);
            var res = await DownloadTask(logGuid, false, false, newLastDwnld);

            // Same handling as the retry branch: only a zero code with non-blank data is written,
            // confirmed and cleared; a successful empty reply leaves this alias pending.
            if (res.Result.ResultCode == 0 && !string.IsNullOrWhiteSpace(res.Data)) {
                var comModuleFileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
                var appendLineResult = await _fileManager.AppendLineTask(comModuleFileInfo.FullFilePath, res.Data);

                if (!appendLineResult) {
                    result.Result.ResultCode = 9;
                    result.Result.ResultDescription = string.Format(
                        "LogGuid = \"{0}\" Cannot write in FullFilePath = \"{1}\"",
                        logGuid,
                        comModuleFileInfo.FullFilePath);
                    result.Status = ExeStatus.IspTerminate;

                    return result;
                }

                var confirmResult = await _fileManager.ConfirmReceivedFile(logGuid, comModuleFileInfo);

                if (!string.IsNullOrEmpty(confirmResult.ResultDescription)) {
                    result.Result.ResultDescription = result.Result.ResultDescription + "; "
                                                      + confirmResult.ResultDescription;
                }

                _specificPlatform.ConfigManager.WriteProfileValue(lastDownloadKey, "lastEsrDwnld", "-", iniFilePath);

                isOnline = true;
                comModuleFileInfo = null;
            }

            result.Result.ResultCode = res.Result.ResultCode;
            result.Result.ResultDescription = res.Result.ResultDescription;
            // Any non-zero code from the new request terminates the session, including -1 from an
            // exception caught in DownloadTask.
            result.Status = res.Result.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspTerminate;

            // Success with no data stored by either request is reported as code -1 "No data" while
            // the job continues; if the retry stored data, isOnline keeps code 0 even when this
            // request returned nothing.
            if (res.Result.ResultCode == 0 && !isOnline) {
                result.Result.ResultDescription = "No data";
                result.Result.ResultCode = -1;
                result.Status = ExeStatus.IspContinue;
            }

            return result;
        }


        /// <summary>
        /// Builds an alias from the local hour stamp (yyMMddHH) and a counter, and saves both under
        /// the contract's section so that later calls within the same hour count upward.
        /// </summary>
        private string GetUniqueEsrAlias(string iniFilePath, ContractDetailDTO contractDetail) {
            var key = string.Format("{0}|{1}", _sellazaParams.BankId, contractDetail.Number);

            var now = DateTime.Now.ToString("yyMMddHH");
            var nr = 0;

            var lastEsrId = _specificPlatform.ConfigManager.GetProfileValue(key, "lastEsrId", "", iniFilePath);

            // The counter runs only within one hour: if lastEsrId equals the current stamp and
            // lastEsrNr is "004", nr becomes 5 and the alias ends ".005"; a different or missing
            // stamp resets nr to 0 and gives ".000".
            if (lastEsrId == now) {
                lastEsrId = _specificPlatform.ConfigManager.GetProfileValue(key, "lastEsrNr", "0", iniFilePath);
                nr = int.Parse(lastEsrId) + 1;
            }

            // D3 pads to at least three digits, so 7 becomes "007" and 1000 stays "1000".
            var strEsrNr = string.Format("{0:D3}", nr);

            _specificPlatform.ConfigManager.WriteProfileValue(key, "lastEsrId", now, iniFilePath);
            _specificPlatform.ConfigManager.WriteProfileValue(key, "lastEsrNr", strEsrNr, iniFilePath);

            return string.Format("{0}.{1:D3}", now, nr);
        }


        /// <summary>
        /// Any exception from the HTTP step becomes code -1 carrying the exception message, so
        /// callers only need to check ResultCode.
        /// </summary>
        protected async Task<CommResponse> DownloadTask(string logGuid, bool isRetry, bool withOld, string esrFilename) {
            CommResponse commResponse;
            Exception caughtException = null;

            try {
                commResponse = await HttpGetDownloadTask(logGuid, isRetry, withOld, esrFilename);
            } catch (Exception exception) {
                caughtException = exception;
                commResponse = new CommResponse {
                    Result = new Result {
                        ResultCode = -1,
                        ResultDescription =
                            string.Format(
                                "LogGuid = \"{0}\" Exception in EsrDownloadHandler.DownloadTask: Message = \"{1}\"",
                                logGuid, exception.Message)
                    }
                };
            }

            // The full exception is logged after the try/catch block, once the replacement
            // response has been built.
            if (caughtException != null) {
                await _ftxLogger.FatalExceptionTask(
                    _logType,
                    caughtException,
                    "LogGuid = \"{0}\" Exception in BesrDownloadHandler.DownloadTask: ",
                    logGuid);
            }

            return commResponse;
        }


        /// <summary>
        /// The retry of a pending alias (isRetry = true) sends the ESRGETFILE form; a new alias is
        /// asked for with the ESRGET form, which carries the dates and withOld.
        /// </summary>
        private async Task<CommResponse> HttpGetDownloadTask(string logGuid, bool isRetry, bool withOld, string esrFilename) {
            // BaseUrl and Url are joined with no separator, so Url supplies everything that
            // follows the host.
            var url = string.Format("https://{0}{1}", _sellazaParams.BaseUrl, _sellazaParams.Url);

            string msg;
            if (isRetry) {
                msg = string.Format(
                    "FUNCTION=ESRGETFILE&BANK={0}&LANGUAGE={1}&VTX_SID={2}&ALIAS={3}",
                    _sellazaParams.BankName,
                    _languageCode,
                    _loginResult.SessionId,
                    esrFilename);
            } else {
                var withOldString = withOld ? "on" : "";
                // The date fields and KONTO are sent empty; WITH_OLD is "on" when withOld is true
                // and empty otherwise.
                msg = string.Format(
                    "FUNCTION=ESRGET&BANK={0}&LANGUAGE={1}&VTX_SID={2}&VON_DAT=&BIS_DAT=&ALIAS={3}&KONTO=&WITH_OLD={4}",
                    _sellazaParams.BankName,
                    _languageCode,
                    _loginResult.SessionId,
                    esrFilename,
                    withOldString);
            }

            // ISO-8859-1 is used both to encode the form body and to decode the reply.
            var textEncoding = Encoding.GetEncoding("ISO-8859-1");

            await _ftxLogger.InfoTask(
                _logType,
                "LogGuid = \"{0}\" RequestMessage = \"{1}\", HttpBody = \"{2}\"",
                logGuid,
                url,
                msg);

            // Proxy credentials are built only when a proxy user is set; the password is not
            // checked.
            ICredentials creds = null;
            if (!string.IsNullOrEmpty(_sellazaParams.HttpProxyUser)) {
                creds = new NetworkCredential(_sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
            }

            var requestPar = new XHttpWebRequestPar {
                Method = HttpMethod.Post,
                Url = url,
                Accept = "*/*",
                ContentType = "application/x-www-form-urlencoded",
                Message = msg,
                RequestEncoding = textEncoding,
                ResponseEncoding = textEncoding,
                ProxyUrl = _sellazaParams.HttpProxy,
                ProxyCredentials = creds,
                UserAgent = _sellazaParams.UserAgent
            };

            var response = await _specificPlatform.HttpWebRequest.Post(requestPar);

            // A null response is parsed as an empty reply.
            var xmlRes = response != null ? response.XmlData : string.Empty;

            await _ftxLogger.InfoTask(
                _logType,
                "LogGuid = \"{0}\" XmlResponse = \"{1}\"",
                logGuid,
                xmlRes);

            var commResponse = await GetDownloadResponse(logGuid, xmlRes);

            return commResponse;
        }


        private async Task<CommResponse> GetDownloadResponse(string logGuid, string xmlRes) {
            var result = new CommResponse {
                Result = new Result {
                    ResultCode = 0,
                    ResultDescription = null
                }
            };

            // A missing or blank STATUS element is treated as an unexpected page and gives code 9.
            var statusString = StringUtil.ExtractSubString(xmlRes, "<STATUS>", "</STATUS>");
            if (string.IsNullOrWhiteSpace(statusString)) {
                statusString = "E9000";
                result.Result.ResultCode = 9;
                result.Result.ResultDescription = "Unexpected page received. (ALSARIA::GetKtoOverview)";
                return result;
            }
            // The status must be exactly five characters: the first is skipped and the other four
            // are parsed, so a status ending in "0000" gives 0 and one ending in "1006" gives
            // 1006, the code ExecuteTask accepts on a retry.
            if (statusString.Length != 5) {
                result.Result.ResultDescription = string.Format("Unknown STATUS: '{0}'", statusString);
                result.Result.ResultCode = 9;
                return result;
            }
            int statusCode;
            if (!int.TryParse(statusString.Substring(1), out statusCode)) {
                result.Result.ResultDescription = string.Format("Unknown STATUS: '{0}'", statusString);
                result.Result.ResultCode = 9;
                return result;
            }
            var errMsg = StringUtil.ExtractSubString(xmlRes, "<ERR_MSG>", "</ERR_MSG>");
            var paymentData = StringUtil.ExtractSubString(xmlRes, "\u003CFILE>", "\u003C/FILE>");
            var sid = StringUtil.ExtractSubString(xmlRes, "<SID>", "</SID>");

            result.Result.ResultCode = statusCode;

            // On success the FILE content becomes Data and the session id is replaced by the
            // reply's SID, so the next request sends the refreshed VTX_SID; on any other code
            // ERR_MSG becomes the description and Data is left unset.
            if (statusCode == 0) {
                result.Data = paymentData;
                _loginResult.SessionId = sid;
            } else {
                result.Result.ResultDescription = errMsg;
            }

            return result;
        }
    }
}

/*
 * Runs one download session against a bank's HTTP file interface and stores whatever comes back as
 * a local file. ExecuteTask asks the subclass for download parameters, then calls DownloadTask,
 * which wraps HttpGetDownloadTask and turns any exception into a failed CommResponse. For the four
 * statement session types with no account number, HttpGetDownloadTask first requests an account
 * overview and records each account in an ini file through ConfigManager. It then loops over those
 * recorded accounts, requesting each one and joining the data. Result code 0 means data was
 * received and 12 means no more data; ExecuteTask maps the codes to an ExeStatus, writes the data
 * through FileManager and confirms receipt.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.SessionTypes
{
    /// <summary>
    /// Subclasses supply the per-format request pieces and response parsing, while this class owns
    /// the URL layout, the overview/account loop and the mapping of results to ExeStatus.
    /// </summary>
    public abstract class Downloader : ISessionHandler
    {
        #region Locals

        protected readonly IHelperManager SpecificPlatform;
        protected readonly IFtxLogManager FtxLogger;
        protected readonly LogType LogType;

        /// <summary>
        /// Supplies the scheme choice, host, and bank short name for every request URL, and the
        /// bank short name also names the ini section that the download-all loop reads.
        /// </summary>
        protected readonly FinnovaParams FinnovaParams;

        /// <summary>
        /// Built in the constructor and used only by ExecuteTask to create the target file, append
        /// the downloaded text and confirm the file.
        /// </summary>
        protected FileManager FileManager;

        #endregion

        #region Constants

        /// <summary>
        /// The single ini store shared by the overview pass, which writes account sections, and the
        /// download-all pass, which reads them; every ConfigManager call here uses this same path.
        /// </summary>
        protected const string ConfigIniFileRelativePath = @".\isclnt.config.txt";

        #endregion

        #region Constructors

        protected Downloader(IHelperManager specificPlatform, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams)
        {
            SpecificPlatform = specificPlatform;
            FtxLogger = ftxLogger;
            LogType = logType;
            FinnovaParams = finnovaParams;
            // ftxIntra is not kept as a field; it reaches the code only through this FileManager.
            FileManager = new FileManager(specificPlatform, ftxIntra, ftxLogger, logType);
        }

        #endregion

        #region Protected abstract methods

        /// <summary>
        /// Called once at the start of each ExecuteTask; the ContractNumber of the result also
        /// names the ini sections used for account lists.
        /// </summary>
        protected abstract DownloadParameters GetDownloadParameters(BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetail);

        /// <summary>
        /// The result is appended straight after the LANGUAGE pair with no separator, so it must be
        /// empty or start with an ampersand.
        /// </summary>
        protected abstract string GetQueryString(bool useDownloadParameters, DownloadParameters downloadParameters, string accountNumber);

        /// <summary>
        /// Turns the raw response text of one non-overview request into a CommResponse whose Data
        /// is what ExecuteTask writes to the file.
        /// </summary>
        protected abstract Task<CommResponse> GetDownloadResponse(string logGuid, string xmlRes, SessionTypeDTO sessionType, string accountNumber);

        /// <summary>
        /// Supplies the leading query pair of each normal download request; overview requests
        /// replace it with FUNCTION=KTOUEBERSICHT.
        /// </summary>
        protected abstract string GetDownloadString();

        protected abstract string GetConfirmString();

        #endregion

        #region Public methods

        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            #region Get BatchLogItem download parameters

            // The failure branches below assign into executeResult.Result directly, so ExeResult
            // must provide a non-null Result from its constructor.
            ExeResult executeResult = new ExeResult();

            DownloadParameters downloadParameters = GetDownloadParameters(batchLogItem, contractDetail);

            #endregion

            // ExecuteTask always passes true for useDownloadParameters and no account number, so a
            // statement session type here always goes through the overview and download-all path.
            var downloadResponse = await DownloadTask(logGuid, batchLogItem.Type, true, downloadParameters);

            // DownloadTask builds a Result even after an exception, so this branch is reached only
            // if the HTTP path itself returns null or a response with no Result.
            if (downloadResponse == null || downloadResponse.Result == null)
            {
                executeResult.Result.ResultCode = 99;
                executeResult.Result.ResultDescription = $@"LogGuid = ""{logGuid}"" Message = ""DownloadResponse is NULL in Mt940DownloadHandler.ExecuteTask""";
                executeResult.Status = ExeStatus.IspFatalError;

                return executeResult;
            }

            executeResult.Result.ResultCode = downloadResponse.Result.ResultCode;
            executeResult.Result.ResultDescription = downloadResponse.Result.ResultDescription;

            if (downloadResponse.Result.ResultCode != 0)
            {
                // Code 12 becomes IspNoMoreData, for example when every account in download-all
                // reported no data. Any other non-zero code, including -1 from a caught exception,
                // becomes IspError.
                executeResult.Status = downloadResponse.Result.ResultCode == 12 ? ExeStatus.IspNoMoreData : ExeStatus.IspError;

                return executeResult;
            }

            // The file is created only after a successful download, so an error or no-data result
            // never leaves an empty file behind.
            CommModuleFileInfo newCommModuleFileInfo = await FileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);

            bool appendResponse = await FileManager.AppendLineTask(newCommModuleFileInfo.FullFilePath, downloadResponse.Data);

            #region Could not write in File

            if (!appendResponse)
            {
                executeResult.Result.ResultCode = 1097;
                executeResult.Result.ResultDescription = $@"LogGuid = ""{logGuid}"" Cannot write in FullFilePath = ""{newCommModuleFileInfo.FullFilePath}""";
                // A failed write stops with IspTerminate instead of confirming, so the bank is not
                // told that a file arrived when it was never stored.
                executeResult.Status = ExeStatus.IspTerminate;

                return executeResult;
            }

            #endregion

            Result confirmResponse = await FileManager.ConfirmReceivedFile(logGuid, newCommModuleFileInfo);

            #region Update ResultDescription

            // The confirmation outcome is only appended to the description; it does not change the
            // ResultCode or the IspContinue status set below. For example, "ok" plus "confirmed"
            // becomes "ok; confirmed".
            if (!string.IsNullOrEmpty(confirmResponse.ResultDescription))
            {
                executeResult.Result.ResultDescription += $@"; {confirmResponse.ResultDescription}";
            }

            #endregion

            executeResult.Status = ExeStatus.IspContinue;

            return executeResult;
        }

        public bool SetSessionInactive { get; private set; }

        #endregion

        #region Protected methods

        /// <summary>
        /// Wraps the whole HTTP path so that callers receive a CommResponse instead of an
        /// exception.
        /// </summary>
        protected async Task<CommResponse> DownloadTask(string logGuid, SessionTypeDTO sessionType, bool useDownloadParameters, DownloadParameters downloadParameters)
        {
            CommResponse result;

            try
            {
                result = await HttpGetDownloadTask(logGuid, sessionType, useDownloadParameters, downloadParameters);
            }
            catch (Exception ex)
            {
                // The captured info is used only to log the original exception as fatal; nothing
                // is rethrown, so the caller sees only ResultCode -1 and the message text.
                var edi = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);

                result = new CommResponse
                    {
                        Result = new Result
                        {
                            ResultCode = -1,
                            ResultDescription = $@"LogGuid = ""{logGuid}"" Exception in Mt940DownloadHandler.DownloadTask: Message = ""{ex.Message}"""
                        }
                };

                if (edi.SourceException != null)
                {
                    await FtxLogger.FatalExceptionTask(LogType, edi.SourceException, "LogGuid = \"{0}\" Exception in Mt940DownloadHandler.DownloadTask: ", logGuid);
                }
            }

            return result;
        }

        /// <summary>
        /// This method is recursive. A call with no account number for a statement type makes one
        /// overview call (accountOverview true), then one call per enabled account (accountNumber
        /// set). Those later calls skip the block below, so the recursion is at most two levels
        /// deep.
        /// </summary>
        protected async Task<CommResponse> HttpGetDownloadTask(string logGuid, SessionTypeDTO sessionType, bool useDownloadParameters, DownloadParameters downloadParameters, string accountNumber = null, bool accountOverview = false)
        {
            #region Download ALL

            if (!accountOverview)
            {
                switch (sessionType)
                {
                    case SessionTypeDTO.InMt940:
                    case SessionTypeDTO.InC053:
                    case SessionTypeDTO.InEDoc:
                    case SessionTypeDTO.InC054:
                        // Only the missing account number triggers download-all; callers that pass
                        // an account go straight to a single request.
                        if (string.IsNullOrEmpty(accountNumber))
                        {
                            var responseX = await HttpGetDownloadTask(logGuid, sessionType, useDownloadParameters, downloadParameters, accountNumber, true);

                            // The overview result decides the outcome. If it fails, its error is
                            // returned and no account is requested; if it succeeds, its own
                            // response is discarded and the combined download-all result is
                            // returned.
                            if (responseX.Result.ResultCode == 0)
                            {
                                var downloadAllResponse = await HttpGetDownloadAllTask(logGuid, sessionType, useDownloadParameters, downloadParameters);

                                return downloadAllResponse;
                            }

                            return responseX;
                        }
                        // Other session types fall out of the switch and send one request with the
                        // subclass download string.
                        break;
                }
            }

            #endregion

            #region Get HTTP Download REQUEST String

            string protocolPrefix = FinnovaParams.IsHttps ? "https" : "http";
            string httpGetRequest = $"{protocolPrefix}://{FinnovaParams.Url}/ebanking/extInterface.file";

            string downloadString = null;

            string queryString = GetQueryString(useDownloadParameters, downloadParameters, accountNumber);

            if (accountOverview)
            {
                downloadString = "FUNCTION=KTOUEBERSICHT";

                // The overview request carries only the function, bank and language, so subclass
                // query parameters are dropped for it.
                queryString = string.Empty;
            }
            else
            {
                downloadString = GetDownloadString();
            }

            string requestString = $"{httpGetRequest}?{downloadString}&BANK={FinnovaParams.BankShortName}&LANGUAGE=german{queryString}";

            #endregion

            Encoding iso885915 = Encoding.GetEncoding("ISO-8859-15");

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" RequestMessage = \"{1}\"", logGuid, requestString);

            XHttpWebRequestPar httpWebRequestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                Url = requestString,
                Accept = "*/*",
                ContentType = "text/plain; charset=ISO-8859-15",
                Message = string.Empty,
                RequestEncoding = iso885915,
                ResponseEncoding = iso885915
            };

            var response = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestPar);

            // A null HTTP response is treated as empty text, so it still flows into the normal
            // parsing below.
            string xmlResponse = response != null ? response.XmlData : string.Empty;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlResponse);

            if (accountOverview)
            {
                var overviewResponse = await HandleOverviewResponse(logGuid, xmlResponse, downloadParameters);

                return overviewResponse;
            }

            var processDataResponse = await GetDownloadResponse(logGuid, xmlResponse, sessionType, accountNumber);

            return processDataResponse;
        }

        private async Task<CommResponse> HandleOverviewResponse(string logGuid, string resData, DownloadParameters downloadParameters)
        {
            // Checks the STATUS element first; only a status starting with "I" lets the account
            // list be parsed and written.
            var response = this.GetBaseResponse(resData);

            if (response.Result.ResultCode != 0)
            {
                return response;
            }

            string kontoString = StringUtil.ExtractSubString(resData, @"<FILE>", @"</FILE>", 0);

            int idx = kontoString.IndexOf(';');

            if (idx < 0)
            {
                response.Result.ResultDescription = $"'Kontouebersicht': invalid format.";
                return response;
            }

            // The text before the first semicolon of the FILE payload names the ini sections,
            // combined with the contract number. For example, "C7;..." with contract "K1" gives
            // section "C7_K1".
            string customerId = kontoString.Substring(0, idx);

            string kontouebersichtFileName = $"{customerId}_{downloadParameters.ContractNumber}";

            // The first six lines of the payload are skipped as header lines, and each remaining
            // line is treated as one account.
            List<string> kontouebersichtList = kontoString.Split('\n').Skip(6).ToList();

            if (!kontouebersichtList.Any())
            {
                response.Result.ResultDescription = $"'Kontouebersicht': invalid format.";
                return response;
            }

            int accountCount = 0;

            foreach (var kontoLine in kontouebersichtList)
            {
                accountCount++;

                string[] spl = kontoLine.Split(';');
                // The second semicolon field is the account number. The line "a;123;b" gives "123"
                // and the per-account section "C7_K1_123".
                string accountNumber = spl[1];
                string iniSession = $"{kontouebersichtFileName}_{accountNumber}";

                #region BER Handling

                string berString = SpecificPlatform.ConfigManager.GetProfileValue(iniSession, "GETBESR", "YES",
                    ConfigIniFileRelativePath);

                // An empty value, or one starting with Y, y, J, j or 1, counts as enabled. So "j"
                // and "1" enable, while "NO" and "0" disable.
                bool ber = berString.Length == 0 || berString[0] == 'Y' || berString[0] == 'y' || berString[0] == 'J' ||
                           berString[0] == 'j' || berString[0] == '1';

                // The value is written back in normalised form as YES or NO, so a later pass reads
                // a canonical value; a missing key becomes YES because of the default.
                SpecificPlatform.ConfigManager.WriteProfileValue(iniSession, "GETBESR", ber ? "YES" : "NO",
                    ConfigIniFileRelativePath);

                await FtxLogger.InfoTask(LogType, $"LogGuid - \"{logGuid}\" accountNumber - \"{accountNumber}\" iniSestion - \"{iniSession}\" iniKey - \"GETBESR\"  iniValue \"{berString}\"");

                #endregion

                #region CI and CO Handling
                // ReSharper disable once StringLiteralTypo
                string ccString = SpecificPlatform.ConfigManager.GetProfileValue(iniSession, "GETKTO", "Y",
                    ConfigIniFileRelativePath);

                bool cc = ccString.Length == 0 || ccString[0] == 'Y' || ccString[0] == 'y' || ccString[0] == 'J' || ccString[0] == 'j' ||
                          ccString[0] == '1';

                SpecificPlatform.ConfigManager.WriteProfileValue(iniSession, "GETKTO", cc ? "YES" : "NO",
                    ConfigIniFileRelativePath);

                await FtxLogger.InfoTask(LogType, $"LogGuid - \"{logGuid}\" accountNumber - \"{accountNumber}\" iniSestion - \"{iniSession}\" iniKey - \"GETKTO\"  iniValue \"{ccString}\"");
                #endregion
                #region write to ini and increment counter.
                SpecificPlatform.ConfigManager.WriteProfileValue(iniSession, "ID", accountNumber, ConfigIniFileRelativePath);

                // The list section maps the running position to the account section, for example
                // "1" to "C7_K1_123". The download-all loop walks these keys from 1 to Count.
                SpecificPlatform.ConfigManager.WriteProfileValue(kontouebersichtFileName, accountCount.ToString(), iniSession,
                    ConfigIniFileRelativePath);

                accountNumber = null;
                iniSession = null;
                #endregion
            }

            // Count is written after the loop, so it always equals the number of account lines
            // written in this pass.
            SpecificPlatform.ConfigManager.WriteProfileValue(kontouebersichtFileName, "Count", accountCount.ToString(),
                ConfigIniFileRelativePath);

            kontouebersichtFileName = null;
            return response;
        }

        #region DownloadAll

        // ReSharper disable once CognitiveComplexity
        private async Task<CommResponse> HttpGetDownloadAllTask(string logGuid, SessionTypeDTO sessionType, bool useDownloadParameters, DownloadParameters downloadParameters)
        {
            bool terminate = false;

            string iniDownloadallKey;
            string iniCustomer;

            // Chooses which per-account flag gates the download for this session type. Only
            // GETBESR and GETKTO are written by the overview pass; GETEDOC and CAMT054FILE fall
            // back to the YES default when absent.
            switch (sessionType)
            {
                case SessionTypeDTO.InC053:
                    iniDownloadallKey = "GETBESR";
                    break;
                case SessionTypeDTO.InMt940:
                    iniDownloadallKey = "GETKTO";
                    break;
                case SessionTypeDTO.InEDoc:
                    iniDownloadallKey = "GETEDOC";
                    break;
                case SessionTypeDTO.InC054:
                    iniDownloadallKey = "CAMT054FILE";
                    break;
                default:
                    return new CommResponse
                    {
                        Result = new Result
                        {
                            ResultCode = 0
                        }
                };
            }

            // This section name is built from the bank short name, while the overview pass names
            // its list section after the customer id from the response.
            string iniDownloadallFileName = $"{FinnovaParams.BankShortName}_{downloadParameters.ContractNumber}";

            // A Count value that does not parse ends download-all with code 0 and no data, without
            // requesting any account.
            if (!int.TryParse(SpecificPlatform.ConfigManager.GetProfileValue(iniDownloadallFileName, "Count", "0", ConfigIniFileRelativePath), out int countFile))
            {
                return new CommResponse
                {
                    Result = new Result
                    {
                        ResultCode = 0
                    }
                };
            }

            CommResponse result = new CommResponse
            {
                Result = new Result
                {
                    ResultCode = 0
                }
            };

            for (int i = 1; i <= countFile; i++)
            {
                iniCustomer = SpecificPlatform.ConfigManager.GetProfileValue(iniDownloadallFileName, i.ToString(), "", ConfigIniFileRelativePath);

                // The flag is read from the account section named by entry i; a missing flag
                // defaults to YES, so an account downloads unless it is explicitly disabled.
                string iniDoDownload = SpecificPlatform.ConfigManager.GetProfileValue(iniCustomer, iniDownloadallKey, "YES", ConfigIniFileRelativePath);

                bool doDownload = iniDoDownload.Length == 0 || iniDoDownload[0] == 'Y' ||
                                  iniDoDownload[0] == 'y' || iniDoDownload[0] == 'J' || iniDoDownload[0] == 'j' ||
                                  iniDoDownload[0] == '1';

                if (!doDownload)
                {
                    continue;
                }

                string accountNumber = SpecificPlatform.ConfigManager.GetProfileValue(iniCustomer, "ID", "", ConfigIniFileRelativePath);

                var downloadResponse = await HttpGetDownloadTask(logGuid, sessionType, useDownloadParameters, downloadParameters, accountNumber);

                // Any code other than 0 or 12 for one account aborts the loop and returns that
                // account's error, so data already gathered for earlier accounts is dropped.
                if (downloadResponse.Result.ResultCode != 0 &&
                    downloadResponse.Result.ResultCode != 12)
                {
                    return downloadResponse;
                }

                // terminate records that at least one account delivered data (code 0); accounts
                // that reply 12 add nothing to the flag.
                if (downloadResponse.Result.ResultCode != 12)
                {
                    terminate = true;
                }

                // Each account's data is preceded by CRLF. Because a null string concatenates as
                // empty, the combined Data starts with CRLF.
                result.Data += "\r\n";
                result.Data += downloadResponse.Data;
                result.Result = downloadResponse.Result;
            }

            // The final code is 0 if any account returned data and 12 otherwise. For example,
            // replies 12 then 0 give 0, and zero accounts or all disabled give 12.
            result.Result.ResultCode = terminate ? 0 : 12;

            return result;
        }

        #endregion

        /// <summary>
        /// Parses the STATUS and ERR_MSG elements into a Result. ResultCode starts at 1 and the
        /// description is always the error message text.
        /// </summary>
        protected CommResponse GetBaseResponse(string xml)
        {
            CommResponse response = new CommResponse { Result = new Result() };

            string status = StringUtil.ExtractSubString(xml, @"<STATUS>", @"</STATUS>", 0);
            string errMsg = StringUtil.ExtractSubString(xml, @"<ERR_MSG>", @"</ERR_MSG>", 0);

            response.Result = new Result();
            response.Result.ResultCode = 1;
            response.Result.ResultDescription = errMsg;

            // A status starting with "I" means success (0). For any other status, the digits after
            // the first character are used: "E12" gives 12, while "E" or "Exy" fail to parse and
            // give 1 through Math.Max.
            if (!string.IsNullOrEmpty(status) && status.StartsWith("I"))
            {
                response.Result.ResultCode = 0;
            }
            else if (!string.IsNullOrEmpty(status))
            {
                int i = 0;

                int.TryParse(status.Substring(1), out i);

                response.Result.ResultCode = Math.Max(1, i);
            }

            return response;
        }

        /// <summary>
        /// Sends the confirmation request.
        /// </summary>
        /// <param name="logGuid">LogGuid.</param>
        /// <returns>Result.</returns>
        protected async Task<CommResponse> Confirm(string logGuid)
        {
            string protocolPrefix = FinnovaParams.IsHttps ? "https" : "http";
            string httpGetRequest = $"{protocolPrefix}://{FinnovaParams.Url}/ebanking/extInterface.file";

            // Same base URL as downloads, but with the subclass confirm pair and no extra query
            // string.
            string requestString = $"{httpGetRequest}?{GetConfirmString()}&BANK={FinnovaParams.BankShortName}&LANGUAGE=german";

            Encoding iso885915 = Encoding.GetEncoding("ISO-8859-15");

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" RequestMessage = \"{1}\"", logGuid, requestString);

            XHttpWebRequestPar httpWebRequestPar = new XHttpWebRequestPar()
            {
                Method = HttpMethod.Post,
                Url = requestString,
                Accept = "*/*",
                ContentType = "text/plain; charset=ISO-8859-15",
                Message = string.Empty,
                RequestEncoding = iso885915,
                ResponseEncoding = iso885915
            };

            var response = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestPar);

            string xmlResponse = response != null ? response.XmlData : string.Empty;
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlResponse);

            // The confirmation outcome is read only from the STATUS and ERR_MSG elements, with the
            // same code rules as the overview check.
            return this.GetBaseResponse(xmlResponse);
        }

        public string TransactionId { get; set; }

        #endregion
    }
}

/*
 * Downloads a BESR payment file for a CyberIbis contract over HTTP, saves it to a local file and
 * confirms receipt. ExecuteTask calls DownloadTask, which wraps HttpGetDownloadTask so that any
 * exception becomes a result code instead. HttpGetDownloadTask builds the request URL and sends it
 * through the platform helper, then passes the reply body to GetDownloadResponse to be parsed into
 * a CommResponse. Back in ExecuteTask, the shared FileManager creates the target file, writes the
 * data and confirms the download, and the result codes along the way decide the ExeStatus
 * returned.
 */
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.CyberIbis.SessionTypes
{
    internal class BesrDownloadHandler : ISessionHandler
    {
        private readonly IHelperManager _specificPlatform;
        private readonly IFtxIntraService _ftxIntraService;
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly CyberIbisParams _sellazaParams;
        private readonly SessionTypeDTO _sessionType;
        private readonly CyberIbisContractDTO _contract;
        private readonly string _token;
        /// <summary>
        /// Built in the constructor from the same platform, service, logger and log type, and used
        /// by ExecuteTask for file creation, writing and confirmation.
        /// </summary>
        private FileManager _fileManager;

        
        
        public bool SetSessionInactive { get; private set; }


        public BesrDownloadHandler(IHelperManager specificPlatform, IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, LogType logType, 
            CyberIbisParams sellazaParams, SessionTypeDTO sessionType, CyberIbisContractDTO contract, string token)
        {
            _specificPlatform = specificPlatform;
            _ftxIntraService = ftxIntraService;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _sellazaParams = sellazaParams;
            _sessionType = sessionType;
            _contract = contract;
            _token = token;
            _fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
        }





        
        /// <summary>
        /// Maps the download outcome to an ExeStatus. A missing response or Result gives code 99
        /// and IspFatalError. A non-zero code is copied through and stops here before any file is
        /// touched. Code 0 goes on to write the file and confirm it, ending in IspContinue.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            var exeResult = new ExeResult();

            var response = await DownloadTask(logGuid);
            if (response == null || response.Result == null)
            {
                exeResult.Result.ResultCode = 99;
                exeResult.Result.ResultDescription = $"LogGuid = \"{logGuid}\" Message = \"DownloadResponse is NULL in BesrDownloadHandler.ExecuteTask\"";
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }
            exeResult.Result.ResultCode = response.Result.ResultCode;
            exeResult.Result.ResultDescription = response.Result.ResultDescription;
            if (response.Result.ResultCode != 0)
            {
                // Only code 1 ("No Data Available") lets the session continue. Every other
                // non-zero code gives IspTerminate. For example, STATUS=2 ("already downloaded"),
                // parser code 9, or the -1 from a caught exception all terminate.
                exeResult.Status = response.Result.ResultCode == 1 ? ExeStatus.IspContinue : ExeStatus.IspTerminate;
                return exeResult;
            }

            // Write downloaded content in file
            var fileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
            // The whole reply body is appended as a single line to the newly created file. If that
            // fails, the code is 1097 and the result is IspTerminate, so no confirmation is sent.
            var success = await _fileManager.AppendLineTask(fileInfo.FullFilePath, response.Data);
            if (!success)
            {
                exeResult.Result.ResultCode = 1097;
                exeResult.Result.ResultDescription = $"LogGuid = \"{logGuid}\" Cannot write in FullFilePath = \"{fileInfo.FullFilePath}\"";
                exeResult.Status = ExeStatus.IspTerminate;
                return exeResult;
            }

            // Confirm Download of file
            var result = await _fileManager.ConfirmReceivedFile(logGuid, fileInfo);
            // On success the parser leaves ResultDescription null, so the combined text becomes
            // just "; " followed by the confirmation message.
            if (!string.IsNullOrEmpty(result.ResultDescription))
                exeResult.Result.ResultDescription += "; " + result.ResultDescription;

            exeResult.Status = ExeStatus.IspContinue;
            return exeResult;
        }





        
        /// <summary>
        /// Turns any exception from the HTTP call into a response with ResultCode -1 and the
        /// exception message, rather than rethrowing it.
        /// </summary>
        protected async Task<CommResponse> DownloadTask(string logGuid)
        {
            CommResponse response;
            ExceptionDispatchInfo exception = null;
            try
            {
                response = await HttpGetDownloadTask(logGuid);
            }
            catch (Exception ex)
            {
                exception = ExceptionDispatchInfo.Capture(ex);
                response = new CommResponse
                {
                    Result = new Result
                    {
                        ResultCode = -1,
                        ResultDescription = $"LogGuid = \"{logGuid}\" Exception in BesrDownloadHandler.DownloadTask: Message = \"{ex.Message}\""
                    },
                };               
            }

            // The captured exception is logged as fatal only after the try/catch has finished. The
            // caller still receives the -1 response, not the exception.
            if (exception?.SourceException != null)
                await _ftxLogger.FatalExceptionTask(_logType, exception.SourceException, "LogGuid = \"{0}\" Exception in BesrDownloadHandler.DownloadTask: ", logGuid);

            return response;
        }






        
        private async Task<CommResponse> HttpGetDownloadTask(string logGuid)
        {
            CommResponse response;

            // calling "BesrDownload.download.jspa"  
            var url = $"https://{_sellazaParams.Url}besrDownload.download.jspa";
            // The same string is both logged and used as the request URL, so every parameter
            // travels in the query string. The configured Url must supply its own trailing
            // separator, because the page name is appended directly. The date fields take today's
            // local date, zero-padded: day 5 becomes "05", month 3 becomes "03", and the year is
            // four digits.
            var logMessage = string.Format("{0}?accountAndBCN={1}&type=original&originalUntilDateDay={2,2:D2}&originalUntilDateMonth={3,2:D2}&originalUntilDateYear={4,2:D4}", 
                                                url, "all@all", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year);
            // Latin-1 is used for both encoding the request and decoding the response.
            var reqEncoding = Encoding.GetEncoding("ISO-8859-1");
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" RequestMessage = \"{1}\"", logGuid, logMessage);
            // define proxy data
            ICredentials proxyCredentials = null;
            // Proxy credentials are only built when a proxy user is configured; otherwise
            // ProxyCredentials stays null.
            if (!string.IsNullOrEmpty(_sellazaParams.HttpProxyUser))
                proxyCredentials = new NetworkCredential(_sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
            // send http request
            var requestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post, Url = logMessage, Accept = "*/*", ContentType = "text/plain; charset=ISO-8859-15", Message = string.Empty,
                RequestEncoding = reqEncoding, ResponseEncoding = reqEncoding,
                ProxyUrl = _sellazaParams.HttpProxy, ProxyCredentials = proxyCredentials, 
                UserAgent = _sellazaParams.UserAgent
            };
            // The request body is empty; the server receives everything through the URL.
            var xResponse = await _specificPlatform.HttpWebRequest.Post(requestPar);
            // A null platform response becomes an empty string. The parser then finds no status
            // marker in it and returns code 9.
            var xmlData = xResponse != null ? xResponse.XmlData : string.Empty;
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlData);
            response = await GetDownloadResponse(logGuid, xmlData);

            return response;
        }






        
        /// <summary>
        /// A reply starting with '0' is a successful download. Anything else is read as an HTML
        /// page carrying a COMFORTLINK status comment, and that status becomes the result code.
        /// </summary>
        private async Task<CommResponse> GetDownloadResponse(string logGuid, string resData)
        {
            CommResponse response = new CommResponse
            {
                Result = new Result
                {
                    ResultCode = 0,
                    ResultDescription = null
                }
            };

            // The full body, including its leading '0', is kept as the download data.
            if (!string.IsNullOrEmpty(resData) && resData[0] == '0')
            {
                // Perfect, no error occured!
                response.Data = resData;
            }
            else
            {
                // errors management
                var index = resData.IndexOf("<!-- COMFORTLINK STATUS=");
                if (index < 0)
                {
                    response.Result.ResultCode = 9;
                    response.Result.ResultDescription = "Error: Unexpected page received.";
                    return response;
                }

                // A null result means the marker was present but no STATUS value could be
                // extracted from it.
                var resStatus = StringUtil.ExtractSubString(resData, "STATUS=", " ", index);
                if (resStatus == null)
                {
                    response.Result.ResultCode = 9;
                    response.Result.ResultDescription = "Error: Cannot find tag 'STATUS'.";
                    return response;
                }
                int iResStatus;

                // A STATUS that is not an integer gives code 99, which ExecuteTask treats as
                // IspTerminate.
                if (!int.TryParse(resStatus, out iResStatus))
                {
                    response.Result.ResultCode = 99;
                    response.Result.ResultDescription = "Unexpected page received! 'STATUS' Not an integer.";
                    return response;
                }

                // The status number is returned as is, and the switch only chooses its
                // description. For example, STATUS=5 yields code 5 and "Error: Fehler Nr. 5.
                // (Fehlertext unbekannt)", and ExecuteTask then terminates.
                response.Result.ResultCode = iResStatus;
                switch (iResStatus)
                {
                    // Status 0 in the comment form keeps code 0 with no description and no Data
                    // set.
                    case 0:
                        break;
                    case 1:
                        response.Result.ResultDescription = "No Data Available";
                        break;
                    case 2:
                        response.Result.ResultDescription = "Existing data already downloaded.";
                        break;
                    case 99999:
                        response.Result.ResultDescription = "Error: Allgemeiner fataler Fehler.";
                        break;
                    default:
                        response.Result.ResultDescription = string.Format("Error: Fehler Nr. {0}. (Fehlertext unbekannt)",
                            iResStatus);
                        break;
                }
            }
            return response;
        }
    }
}

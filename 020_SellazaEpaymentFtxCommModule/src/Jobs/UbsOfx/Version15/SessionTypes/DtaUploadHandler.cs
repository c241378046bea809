/*
 * Uploads a DTA payment file as an OFX request and records the outcome for one batch log item.
 * ExecuteTask runs DoUploadTask through the inherited ExecuteHandledTask wrapper. DoUploadTask
 * fetches the file through FileManager and builds a request from the session's shared sign-on
 * data. It posts the request as application/x-ofx, parses the reply's STATUS and PMTPRCSTS blocks
 * into a numeric result, and attaches any non-empty raw reply to the batch log item. The shared
 * session object is written here: the sign-on timestamp, the transaction counter and, on a
 * redirect, the URL held in its parameters.
 */
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes
{
    /// <summary>
    /// Session handler for the DTA upload step of an OFX session; any result code other than 0
    /// becomes ExeStatus.IspFatalError.
    /// </summary>
    public class DtaUploadHandler : UbsBase15, ISessionHandler
    {
        private readonly FileManager _fileManager;
        private UbsOfxParams _ubsOfxParams;
        /// <summary>
        /// Session state shared with the other handlers of the same session; this class writes to
        /// it, so upload order affects the transaction ids and timestamps sent.
        /// </summary>
        private UbsOfxSessionSharedData _sharedData;

        public DtaUploadHandler(IFtxIntraService ftxIntraService,
            IHelperManager specificPlatform,
            IFtxLogManager ftxLogger,
            LogType logType,
            UbsOfxParams ubsOfxParams,
            UbsOfxSessionSharedData sharedData)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            _fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
            _ubsOfxParams = ubsOfxParams;
            _sharedData = sharedData;
        }

        /// <summary>
        /// Always false, so this handler never marks the session inactive.
        /// </summary>
        public bool SetSessionInactive
        {
            get { return false; }
        }

        public async Task<ExeResult> ExecuteTask(string logGuid,
            ContractDetailDTO contractDetail,
            BatchLogItemDTO batchLogItem)
        {
            // Routes the real work through the base class wrapper, tagged with this method's name
            // for logging.
            ExeResult exeResult = await ExecuteHandledTask(() =>
                DoUploadTask(logGuid, contractDetail, batchLogItem),
                "DtaUploadHandler.ExecuteTask",
                FtxLogger,
                LogType);
            return exeResult;
        }

        public async Task<ExeResult> DoUploadTask(string logGuid,
            ContractDetailDTO contractDetail,
            BatchLogItemDTO batchLogItem)
        {
            ExeResult exeResult = new ExeResult();
            // A null result means the DTA file could not be fetched; the handler stops with code 1
            // and never contacts the server.
            FileInfoExt fileInfoExt = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.DTA);
            if (fileInfoExt == null)
            {
                exeResult.Status = ExeStatus.IspFatalError;
                exeResult.Result.ResultCode = 1;
                exeResult.Result.ResultDescription = "Cannot find DTA file";
                return exeResult;
            }

            string adviceCode = BatchLogUtil.GetAdviceTypeCodeStr(batchLogItem);
            DtaUploadRequest request = await GetDtaUploadRequest(logGuid, adviceCode, fileInfoExt);
            DtaUploadResponse response = await UploadTask(logGuid, request);
            // XmlResponse is set only after a successful post, so when UploadTask caught an
            // exception it stays unset and no response file is attached.
            if (!string.IsNullOrEmpty(response.XmlResponse))
            {
                string responseFileName = await _fileManager.GenerateResponseFileNameTask("OFX", fileInfoExt.FtxFileInfo.OriginalName, "txt");
                bool isAddFile2BatchLogItem = await _fileManager.AddFile2BatchLogItem(batchLogItem,
                    contractDetail,
                    responseFileName,
                    response.XmlResponse,
                    "AUTO.PTK.OFX");

                // A failed attach does not change the status; it only appends a note to the
                // description used below.
                if (!isAddFile2BatchLogItem)
                {
                    await FtxLogger.ErrorTask(LogType, "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"", logGuid);
                    response.Result.ResultDescription = response.Result.ResultDescription + "; Response file is NOT added to BatchLogItemDTO";
                }
            }

            exeResult.Result.ResultCode = response.Result.ResultCode;
            exeResult.Result.ResultDescription = response.ToString();
            // Any non-zero code is fatal, whether it is -1 from a caught exception, 99 from
            // parsing, or a code sent by the server.
            exeResult.Status = response.Result.ResultCode != 0 ? ExeStatus.IspFatalError : ExeStatus.IspContinue;
            return exeResult;
        }

        private async Task<DtaUploadRequest> GetDtaUploadRequest(string logGuid, string adviceCode, FileInfoExt fileInfoExt)
        {
            // int.Parse throws on a code that is not numeric; nothing here catches that, so it
            // leaves DoUploadTask before any request is built.
            int intAdviceCode = int.Parse(adviceCode);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"Get DTA file info\"", logGuid);

            DtaUploadRequest request = new DtaUploadRequest();
            // The timestamp is written onto the shared sign-on object, so later requests in the
            // session reuse this object with the new value until they overwrite it.
            _sharedData.SignOnRequest.DtClient = DateTime.Now.ToString("yyyyMMddHHmmss");
            request.SignOnRequest = _sharedData.SignOnRequest;

            // The counter is incremented before use, so each upload in a session gets a fresh
            // transaction id, one above the previous value.
            _sharedData.TransactionIdCounter++;
            request.TransactionId = _sharedData.GetTransactionId(_sharedData.TransactionIdCounter);

            // The file name is the local time as twelve digits (two-digit year down to seconds),
            // so two uploads in the same second get the same name.
            request.DtaFileName = DateTime.Now.ToString("yyMMddHHmmss");
            request.DtaFileContent = Encoding.UTF8.GetString(fileInfoExt.ContentBytes, 0, fileInfoExt.ContentBytes.Length);
            if (!string.IsNullOrEmpty(request.DtaFileContent))
            {
                // Ampersands must be escaped first; otherwise the & in the &lt; and &gt; added
                // below would be escaped again. For example, "a<b&c" becomes "a&lt;b&amp;c".
                request.DtaFileContent = request.DtaFileContent.Replace("&", "&amp;");
                request.DtaFileContent = request.DtaFileContent.Replace("<", "&lt;");
                request.DtaFileContent = request.DtaFileContent.Replace(">", "&gt;");
                request.DtaFileContent = request.DtaFileContent.Replace("'", "&apos;");
            }

            // Maps the advice type code to a notification mode: 0 gives SINGLE, 1 gives
            // SINGLE_WITH_AVIS and 4 gives MULTIPLE. Every other value, such as 2, 3 or a negative
            // number, gives MULTIPLE_WITH_TOTAL.
            switch (intAdviceCode)
            {
                case 0:
                    request.PmtNotification = "SINGLE";
                    break;
                case 1:
                    request.PmtNotification = "SINGLE_WITH_AVIS";
                    break;
                case 4:
                    request.PmtNotification = "MULTIPLE";
                    break;
                default:
                    request.PmtNotification = "MULTIPLE_WITH_TOTAL";
                    break;
            }

            return request;
        }

        private async Task<DtaUploadResponse> UploadTask(string logGuid, DtaUploadRequest request)
        {
            // Each exception is captured so that it can be logged with its original stack after
            // the catch blocks. The caller receives a response with code -1 instead of the
            // exception.
            ExceptionDispatchInfo capturedException = null;
            DtaUploadResponse response = new DtaUploadResponse();
            try
            {
                string responseXml = await Post2BankTask(logGuid, request, _ubsOfxParams);
                // Parsing runs inside the try, so a non-numeric CODE or count in the reply, which
                // makes int.Parse throw, also ends up as code -1.
                response = GetDtaUploadResponse(responseXml, request);
                response.XmlResponse = responseXml;
            }
            catch (WebException ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
                response.Result.ResultCode = -1;
                response.Result.ResultDescription = string.Format("LogGuid = \"{0}\" WebException in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, ex.Message);
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
                response.Result.ResultCode = -1;
                response.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, ex.Message);
            }

            if (capturedException?.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType,
                                            capturedException.SourceException,
                                            "LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: ", logGuid);
            }

            return response;
        }

        private async Task<string> Post2BankTask(string logGuid, DtaUploadRequest request, UbsOfxParams ubsOfxParams)
        {
            string responseXml = string.Empty;
            // The request that is logged is built with ToLogString, while the request actually
            // sent is built with ToString.
            string requestMessage = GetOfxHeader();
            string requestLogMessage = requestMessage + request.ToLogString();
            requestMessage += request.ToString();

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\" HttpProxy = \"{2}\" HttpProxyUser = \"{3}\" UserAgent = \"{4}\" RequestMessage = \"{5}\"",
                logGuid, ubsOfxParams.Url, ubsOfxParams.HttpProxy, ubsOfxParams.HttpProxyUser, ubsOfxParams.UserAgent ?? string.Empty, requestLogMessage);

            int? timeout = null;

            // Automatic redirects are turned off, so a redirect comes back as RedirectUrl instead
            // of being followed. No explicit timeout is passed.
            XHttpWebRequestPar par = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                AllowAutoRedirect = false,
                Url = ubsOfxParams.Url,
                ProxyUrl = ubsOfxParams.HttpProxy,
                Timeout = timeout,
                ContentType = "application/x-ofx",
                Message = requestMessage,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = Jobs.UbsOfx.UbsOfxConstants.USER_AGENT
            };
            XHttpWebResponse httpResponse = await SpecificPlatform.HttpWebRequest.Post(par);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\" RedirectUrl = \"{2}\"",
                logGuid, httpResponse != null ? httpResponse.XmlData : string.Empty, httpResponse != null ? httpResponse.RedirectUrl : string.Empty);

            // A redirect target is stored in the shared parameters; this request is not re-sent to
            // it.
            if (httpResponse != null && !string.IsNullOrEmpty(httpResponse.RedirectUrl))
            {
                _sharedData.UbsOfxParams.Url = httpResponse.RedirectUrl;
            }

            // A null HTTP response yields an empty string, which the parser then reports as code
            // 99 with the <OFX> message.
            responseXml = httpResponse != null ? httpResponse.XmlData : string.Empty;

            return responseXml;
        }

        /// <summary>
        /// Parses the reply by substring extraction and line matching, not with an XML parser. Its
        /// checks run in order and the first one that fails returns code 99 with the name of the
        /// missing element.
        /// </summary>
        private static DtaUploadResponse GetDtaUploadResponse(string xml, DtaUploadRequest request)
        {
            DtaUploadResponse response = new DtaUploadResponse();

            string strOfx = StringUtil.ExtractSubString(xml, "<OFX>", "</OFX>");
            if (string.IsNullOrEmpty(strOfx))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<OFX>)";
                return response;
            }

            // STATUS is searched in the whole reply, not only inside the extracted OFX block.
            string strStatus = StringUtil.ExtractSubString(xml, "<STATUS>", "</STATUS>");
            if (string.IsNullOrEmpty(strStatus))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<STATUS>)";
                return response;
            }

            // Elements are matched line by line, so each CODE or MESSAGE element must sit on its
            // own line separated by Environment.NewLine.
            List<string> statusData = strStatus.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

            string strCode = statusData.FirstOrDefault(s => s.TrimStart().StartsWith("<CODE>"));
            if (string.IsNullOrEmpty(strCode))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<CODE>)";
                return response;
            }

            string strMessage = statusData.FirstOrDefault(s => s.TrimStart().StartsWith("<MESSAGE>"));
            if (!string.IsNullOrEmpty(strMessage))
            {
                response.Result.ResultDescription = strMessage.Trim().Replace("<MESSAGE>", "");
            }

            // Strips the tag and surrounding whitespace, so "  <CODE>0" becomes "0" and parses as
            // 0.
            string strResultCode = strCode.Trim().Replace("<CODE>", "");
            response.Result.ResultCode = int.Parse(strResultCode);
            // A non-zero server code is returned as is, with the MESSAGE text as its description
            // when one is present.
            if (response.Result.ResultCode != 0)
            {
                return response;
            }

            string strPmTprCsTs = StringUtil.ExtractSubString(xml, "<PMTPRCSTS>", "</PMTPRCSTS>");
            if (string.IsNullOrEmpty(strPmTprCsTs))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<PMTPRCSTS>)";
                return response;
            }

            response.PmTprCsTs = new PmTprCsTs();

            List<string> pmTprCsTsData = strPmTprCsTs.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Each count is set only when its element is present; a missing element leaves that
            // property as the PmTprCsTs constructor set it.
            string strNumOk = pmTprCsTsData.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.DTANUMBEROK>"));
            if (!string.IsNullOrEmpty(strNumOk))
            {
                string strResult = strNumOk.Trim().Replace("<UBS.DTANUMBEROK>", "");
                response.PmTprCsTs.UbsDtaNumberOk = int.Parse(strResult);
            }

            string strNumBad = pmTprCsTsData.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.DTANUMBERBAD>"));
            if (!string.IsNullOrEmpty(strNumBad))
            {
                string strResult = strNumBad.Trim().Replace("<UBS.DTANUMBERBAD>", "");
                response.PmTprCsTs.UbsDtaNumberBad = int.Parse(strResult);
            }

            string strNumChanged = pmTprCsTsData.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.DTANUMBERCHANGED>"));
            if (!string.IsNullOrEmpty(strNumChanged))
            {
                string strResult = strNumChanged.Trim().Replace("<UBS.DTANUMBERCHANGED>", "");
                response.PmTprCsTs.UbsDtaNumberChanged = int.Parse(strResult);
            }

            // Bad payments take precedence over changed ones, and changed over correct. For
            // example, a bad count of 2 gives code 99 and a description reporting 2 faulty
            // payments, whatever the other counts are.
            if (response.PmTprCsTs.UbsDtaNumberBad != 0)
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = string.Format("Datei '{0}' enthält {1} fehlerhafte Zahlungen.",
                    request.DtaFileName, response.PmTprCsTs.UbsDtaNumberBad);
                return response;
            }

            // Changed payments still count as success (code 0); only the description is different.
            if (response.PmTprCsTs.UbsDtaNumberChanged != 0)
            {
                response.Result.ResultCode = 0;
                response.Result.ResultDescription = string.Format("Datei '{0}' enthält {1} geänderte Zahlungen.",
                    request.DtaFileName, response.PmTprCsTs.UbsDtaNumberChanged);
                return response;
            }

            response.Result.ResultCode = 0;
            response.Result.ResultDescription = string.Format("Datei '{0}' enthält {1} korrekte Zahlungen.",
                request.DtaFileName, response.PmTprCsTs.UbsDtaNumberOk);
            return response;
        }
    }
}

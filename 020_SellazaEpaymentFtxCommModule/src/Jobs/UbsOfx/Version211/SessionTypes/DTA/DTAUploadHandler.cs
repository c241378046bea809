/*
 * Uploads a DTA payment file for a batch log item to the bank over OFX and records the bank's
 * reply. ExecuteTask runs DoUploadTask through the base class's handled-execution wrapper.
 * DoUploadTask fetches the file from the intra service, builds an OFX request holding a sign-on
 * block and the file as base64, posts it as UTF-8 XML, and maps the bank's XML answer to an
 * ExeResult. It also stores the raw answer as a response file on the batch log item. Building a
 * request raises the transaction counter in the session's shared data, and a post may swap the
 * target URL for a redirect URL that later posts from this handler then use.
 */
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.DTA;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Common.DataContracts;
using System;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.DTA
{
    public class DtaUploadHandler : UbsBase, ISessionHandler
    {
        protected readonly FileManager _fileManager;
        protected SessionSharedData _sharedData;
        protected UbsOfxParams _ubsOfxParams;
        protected IResponseProcessor _responseManager;
        /// <summary>
        /// Starts as the configured URL and is overwritten by Post2BankTask when the bank answers
        /// with a redirect, so later posts from this instance go to the new address.
        /// </summary>
        protected string _url; 

        public DtaUploadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, 
            IFtxLogManager ftxLogger, LogType logType, 
            UbsOfxParams ubsOfxParams, SessionSharedData sharedData)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            _fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
            _ubsOfxParams = ubsOfxParams;
            _url = ubsOfxParams.Url;
            _sharedData = sharedData;
            _responseManager = new DtaResponseManager(ftxLogger, logType);
        }

        public virtual async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // The delegate defers DoUploadTask so that it runs inside ExecuteHandledTask, which is
            // given the method label, logger and log type.
            return await ExecuteHandledTask(
                async delegate()
                {
                    return await DoUploadTask(logGuid, contractDetail, batchLogItem);
                },
                "DtaUploadHandler.ExecuteTask",
                FtxLogger, LogType
            );
        }

        public bool SetSessionInactive
        {
            // Always false, whatever the upload result.
            get { return false; }
        }

        public virtual async Task<ExeResult> DoUploadTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            ExeResult exeResult = new ExeResult();
            FileInfoExt dtaFile = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.DTA);
            // With no DTA file, the handler returns at once with code 1 and a fatal status, and
            // nothing is sent to the bank.
            if (dtaFile == null)
            {
                exeResult.Status = ExeStatus.IspFatalError;
                exeResult.Result.ResultCode = 1;
                exeResult.Result.ResultDescription = "Cannot find DTA file";
                return exeResult;
            }
            string adviceCode = BatchLogUtil.GetAdviceTypeCodeStr(batchLogItem);
            var request = GetDtaUploadRequest(adviceCode, contractDetail.Number, dtaFile);
            FileUploadResponse fileUploadResponse = await UploadTask(logGuid, request);
            // UploadTask turns any exception into code -1, so a transport failure returns here as
            // fatal and no response file is written.
            if (fileUploadResponse.Result.ResultCode != 0)
            {
                exeResult.Result.ResultCode = fileUploadResponse.Result.ResultCode;
                exeResult.Result.ResultDescription = fileUploadResponse.Result.ResultDescription;
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }
            // The response manager is given the same generated DTA file name that went into the
            // request, together with the bank's raw XML.
            Result responseResult = await _responseManager.GetResult(logGuid, fileUploadResponse.XmlResponse, request.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileName);
            string responseFileName = await _fileManager.GenerateResponseFileNameTask("OFX", dtaFile.FtxFileInfo.OriginalName, "txt");
            bool resultAdd2Log = await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, responseFileName, fileUploadResponse.XmlResponse, "AUTO.PTK.OFX");
            // A failure to store the response file does not change the result code; it only
            // appends a note to the description and logs an error.
            if (!resultAdd2Log)
            {
                await FtxLogger.ErrorTask(LogType,
                    "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"",
                    new object[] { logGuid });
                responseResult.ResultDescription += "; Response file is NOT added to BatchLogItemDTO";
            }
            exeResult.Result.ResultCode = responseResult.ResultCode;
            exeResult.Result.ResultDescription = responseResult.ResultDescription;
            // Only code 0 lets the session continue; any other code from the bank's answer ends it
            // as fatal.
            exeResult.Status = responseResult.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspFatalError;
            return exeResult;
        }

        #region Private methods         

        private OfxDtaUploadRequest GetDtaUploadRequest(string adviceCode, string contractNumber, FileInfoExt fileInfoExt)
        {
            // Int32.Parse throws on a non-numeric advice code, before any request is built.
            int adviceCodeInt = Int32.Parse(adviceCode);
            OfxDtaUploadRequest ubsOfxRequest = new OfxDtaUploadRequest();

            ubsOfxRequest.SignOnMsgsRqV1 = new Contracts.BankProtocols.UbsOfx.Version211.Login.SignonRequestMessageSetV1();
            ubsOfxRequest.SignOnMsgsRqV1.SignOnRequest = new Contracts.BankProtocols.UbsOfx.Version211.Login.SignonRequest(contractNumber, _ubsOfxParams, false);

            // The counter is raised before the transaction id is built, so the id comes from the
            // counter value plus one.
            _sharedData.TransactionIdCounter++;
            ubsOfxRequest.UbsDtaMsgsRqV1 = new UBS_DTAMSGSRQV1();
            ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq = new UBS_DTAULTRNRQ();
            ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.TransactionId = _sharedData.GetTransactionId(_sharedData.TransactionIdCounter);

            ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq = new UBS_DTAULRQ();
            // The name is twelve digits from local time, two each for year, month, day, hour,
            // minute and second, so two uploads in the same second get the same name.
            ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileName = DateTime.Now.ToString("yyMMddHHmmss");
            // The stored file bytes are sent as they are, whatever the file's encoding.
            byte[] base64bytes = fileInfoExt.ContentBytes;
            ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileContent = Convert.ToBase64String(base64bytes);
            if (!String.IsNullOrEmpty(ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileContent)) 
            {
                ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileContent =
                    ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileContent.Replace("<", "&lt;");
                ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileContent =
                    ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileContent.Replace(">", "&gt;");
                ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileContent =
                    ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.DtaFileContent.Replace(@"\", "&apos;");
            }
            // The advice code picks the notification type: 0 gives SINGLE, 1 gives
            // SINGLE_WITH_ADVICE and 4 gives COLLECTIVE. Any other number, such as 2 or 3, falls
            // to COLLECTIVE_WITH_TOTAL.
            switch (adviceCodeInt) 
            {
                case 0:
                    ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.PmtNotification = "SINGLE";
                    break;
                case 1:
                    ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.PmtNotification = "SINGLE_WITH_ADVICE";
                    break;
                case 4:
                    ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.PmtNotification = "COLLECTIVE";
                    break;
                default:
                    ubsOfxRequest.UbsDtaMsgsRqV1.DtaUlTrnRq.DtaUlRq.PmtNotification = "COLLECTIVE_WITH_TOTAL";
                    break;
            }
            return ubsOfxRequest;
        }

        protected async Task<FileUploadResponse> UploadTask(string logGuid,
            OfxDtaUploadRequest request)
        {
            // The exception is captured so that logging can take place after the catch blocks,
            // outside the try, and the method returns a result rather than throwing.
            ExceptionDispatchInfo capturedException = null;
            FileUploadResponse result = new FileUploadResponse();
            // Code 0 stays when the post succeeds, even if it returns null because the bank sent
            // no XML data.
            result.Result.ResultCode = 0;
            try
            {
                result.XmlResponse = await Post2BankTask(logGuid, request);
            }
            catch (System.Net.WebException wexcp)
            {
                capturedException = ExceptionDispatchInfo.Capture(wexcp);
                result.Result.ResultCode = -1;
                result.Result.ResultDescription = String.Format("WebException in DtaUploadHandler.UploadTask: Message = \"{0}\"", wexcp.Message );
            }
            catch (Exception excp)
            {
                capturedException = ExceptionDispatchInfo.Capture(excp);
                result.Result.ResultCode = -1;
                result.Result.ResultDescription = String.Format("Exception in DtaUploadHandler.UploadTask: Message = \"{0}\"", excp.Message);
            }
            // Both catch paths reach this point, so every caught exception is logged once as fatal
            // with its original exception object.
            if (capturedException != null && capturedException.SourceException != null)
                await FtxLogger.FatalExceptionTask(LogType, capturedException.SourceException, "Exception in DtaUploadHandler.UploadTask: ");
            return result;
        }

        protected async Task<string> Post2BankTask(string logGuid, OfxDtaUploadRequest request)
        {
            // The request object is serialized to UTF-8 XML, and that string is the body posted by
            // the overload below.
            string xmlMessage = XmlUtil.Serialize<OfxDtaUploadRequest>(request, Encoding.UTF8);
            return await Post2BankTask(logGuid, xmlMessage);
        }

        protected virtual async Task<string> Post2BankTask(string logGuid, string requestContent)
        {
            // The request itself, with the sign-on and the file content, is not logged.
            await FtxLogger.InfoTask(LogType, "POST Url = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\"", 
                _url, _ubsOfxParams.HttpProxy, _ubsOfxParams.HttpProxyUser);
            // Automatic redirects are off, so a redirect is not followed in this call; its target
            // only becomes the URL for the next post.
            XHttpWebRequestPar requestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                AllowAutoRedirect = false,
                Url = _url,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                Timeout = null,
                ContentType = "application/x-ofx", 
                Message = requestContent, 
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = UbsOfxConstants.USER_AGENT
            };
            XHttpWebResponse response = await SpecificPlatform.HttpWebRequest.Post(requestPar);
            string result = null;
            // An empty string is logged when the platform returns no response object.
            await FtxLogger.InfoTask(LogType, "XmlResponse = \"{0}\"", (response != null ? response.XmlData : String.Empty));
            // The new URL is stored and logged, but this call still returns only the data of the
            // response it received.
            if (response != null && !String.IsNullOrEmpty(response.RedirectUrl))
            {
                _url = response.RedirectUrl;
                await FtxLogger.InfoTask(LogType, "RedirectUrl = \"{0}\"", response.RedirectUrl);
            }
            // Null is returned when there is no response or its XML data is empty; callers receive
            // that null as XmlResponse.
            if (response != null && !String.IsNullOrEmpty(response.XmlData))
            {
                result = response.XmlData;
            }
            return result;
        }

        #endregion
    }
}

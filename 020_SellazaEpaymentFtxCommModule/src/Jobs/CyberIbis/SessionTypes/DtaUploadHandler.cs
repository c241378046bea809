/*
 * Uploads one DTA file to a bank endpoint as a multipart form post and turns the reply into an
 * execution result. ExecuteTask downloads the file for a batch log item and hands it to
 * UploadTask. UploadTask builds the body in GetHttpMessageTask, posts it through the platform HTTP
 * helper in the string overload of HttpPostTask, and reads a numeric status from the reply in
 * GetUploadResponse. A non-empty reply is then stored back on the batch log item as an XML file.
 * The login result given to the constructor supplies the security token placed in the body, and
 * the Boundary constant ties the body to its Content-Type header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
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
    /// <summary>
    /// UploadHandler is used to upload the files in outgoing queues and receive response
    /// </summary>
    public class DtaUploadHandler : ISessionHandler
    {
        #region Private Variables
        /// <summary>
        /// _specificPlatform
        /// </summary>
        private readonly IHelperManager _specificPlatform;

        /// <summary>
        /// _fileManager
        /// </summary>
        private readonly FileManager _fileManager;

        /// <summary>
        /// _ftxLogger
        /// </summary>
        private readonly IFtxLogManager _ftxLogger;

        /// <summary>
        /// _logType
        /// </summary>
        private readonly LogType _logType;

        /// <summary>
        /// _cyberIbisParams
        /// </summary>
        private readonly CyberIbisParams _cyberIbisParams;

        /// <summary>
        /// _lastLoginResult
        /// </summary>
        private readonly CyberIbisLoginResult _lastLoginResult;

        /// <summary>
        /// Boundary
        /// </summary>
        private const string Boundary = "---------------------------0123456789012";
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ftxIntraService">ftxIntraService</param>
        /// <param name="specificPlatform">specificPlatform</param>
        /// <param name="ftxLogger">ftxLogger</param>
        /// <param name="logType">logType</param>
        /// <param name="cyberIbisParams">cyberIbisParams</param>
        /// <param name="lastLoginResult">lastLoginResult</param>
        public DtaUploadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType,
            CyberIbisParams cyberIbisParams, CyberIbisLoginResult lastLoginResult)
        {
            // The login result is kept as given; its SecurityToken is read when the body is built
            // and again when the logged copy of the body is masked.
            _specificPlatform = specificPlatform;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _cyberIbisParams = cyberIbisParams;
            _lastLoginResult = lastLoginResult;

            _specificPlatform = specificPlatform;
            _ftxLogger = ftxLogger;
            _logType = logType;
            // The file manager gets the same platform helper, intra service client, logger and log
            // type as the handler; it performs the download, response-name and attachment steps
            // used in ExecuteTask.
            _fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);
        }
        #endregion

        #region ExecuteTask
        /// <summary>
        /// ExecuteTask
        /// </summary>
        /// <param name="logGuid">logGuid</param>
        /// <param name="contractDetail">contractDetail</param>
        /// <param name="batchLogItem">batchLogItem</param>
        /// <returns>ExeResult</returns>
        public async Task<ExeResult> ExecuteTask(
            string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            ExeResult exeResult = new ExeResult();

            // The download runs outside UploadTask's try block, so an exception here leaves
            // ExecuteTask instead of becoming code -1. The file's OriginalPath and ContentBytes
            // feed the multipart body, and its OriginalName feeds the response file name.
            FileInfoExt fileInfoExt = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.DTA);

            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Do upload\"", logGuid);
            // UploadTask does not throw for failures inside the upload: exceptions come back as
            // ResultCode -1, and unreadable replies come back as 9 or 99.
            UploadResponse uploadResponse = await UploadTask(logGuid, fileInfoExt);

            // Zero is the only success code; every other value, including the -1, 9 and 99 set in
            // this class, is logged as a failure.
            if (0 == uploadResponse.Result.ResultCode)
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Upload is successful\"", logGuid);
            else
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Upload failed\"", logGuid);

            // Handle Response File (if any)
            if (!string.IsNullOrEmpty(uploadResponse.XmlResponse))
            {
                // The check is on the reply text, not on the result code, so a status page is
                // attached even when the upload failed. The name is built from the fixed prefix,
                // the uploaded file's original name and the xml extension.
                string responseFileName = await _fileManager.GenerateResponseFileNameTask(
                    "SELLAZA", fileInfoExt.FtxFileInfo.OriginalName, "xml");
                bool add = await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, responseFileName, uploadResponse.XmlResponse, "AUTO.PTK.SELLAZA");
                // A failed attachment leaves the result code as it is; it only logs an error and
                // appends a note to the description, so a successful upload still yields
                // IspContinue.
                if (!add)
                {
                    await _ftxLogger.ErrorTask(_logType, "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"", logGuid);
                    uploadResponse.Result.ResultDescription = uploadResponse.Result.ResultDescription + "; Response file is NOT added to BatchLogItemDTO";
                }
            }

            exeResult.Result.ResultCode = uploadResponse.Result.ResultCode;
            exeResult.Result.ResultDescription = uploadResponse.Result.ResultDescription;
            // Example: a reply with STATUS=128 gives ResultCode 128, the description
            // Doppeleinlieferungskontrolle and ExeStatus.IspError, while STATUS=0 gives
            // IspContinue.
            exeResult.Status = (0 == uploadResponse.Result.ResultCode) ? ExeStatus.IspContinue : ExeStatus.IspError;

            return exeResult;
        }
        #endregion

        #region UploadTask
        /// <summary>
        /// UploadTask
        /// </summary>
        /// <param name="logGuid">logGuid</param>
        /// <param name="fileInfoExt">fileInfoExt</param>
        /// <returns>UploadResponse</returns>
        private async Task<UploadResponse> UploadTask(string logGuid, FileInfoExt fileInfoExt)
        {
            UploadContext context;
            UploadResponse result;
            // Set only in a catch block and used after the try to log the captured exception; it
            // is never rethrown, so callers see only the result code.
            ExceptionDispatchInfo exceptionInfo = null;

            try
            {
                context = await HttpPostTask(logGuid, fileInfoExt);
                // Parsing runs inside the same try as the post, so an exception thrown while
                // reading the reply is also turned into code -1.
                result = GetUploadResponse(logGuid, context);
            }
            catch (WebException ex)
            {
                // Capture the exception and remember it for later use
                exceptionInfo = ExceptionDispatchInfo.Capture(ex);
                // The WebException branch differs from the general one only in its description
                // text. Both use ResultCode -1 and leave XmlResponse unset, so ExecuteTask
                // attaches no response file.
                result = new UploadResponse();
                result.Result = new Result();
                result.Result.ResultCode = -1;
                result.Result.ResultDescription = String.Format("LogGuid = \"{0}\" WebException in DtaUploadHandler.UploadTask: Message = \"{1}\"",
                    logGuid, ex.Message);
            }
            catch (Exception ex)
            {
                // Capture the exception and remember it for later use
                exceptionInfo = ExceptionDispatchInfo.Capture(ex);
                result = new UploadResponse();
                result.Result = new Result();
                result.Result.ResultCode = -1;
                result.Result.ResultDescription = String.Format("LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: Message = \"{1}\"",
                    logGuid, ex.Message);
            }
            // The fatal log entry carries the exception itself, while the result description
            // carries only its message.
            if (null != exceptionInfo && null != exceptionInfo.SourceException)
                await _ftxLogger.FatalExceptionTask(_logType, exceptionInfo.SourceException, "LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: ", logGuid);
            return result;
        }

        /// <summary>
        /// GetUploadResponse
        /// </summary>
        /// <param name="logGuid">logGuid</param>
        /// <param name="context">context</param>
        /// <returns>UploadResponse</returns>
        private UploadResponse GetUploadResponse(string logGuid, UploadContext context)
        {
            // Reply text and sent body are copied into the result before any check, so ExecuteTask
            // can attach the reply even when no status can be read.
            UploadResponse result = new UploadResponse();
            result.Result = new Result();
            result.XmlResponse = context.XmlResponse;
            result.Request = context.Request;

            // Get Status Code
            int posTag = context.XmlResponse.IndexOf("<!-- COMFORTLINK STATUS=");
            // The marker is searched for as a case-sensitive substring. An empty reply, such as
            // the one produced when the post returns no response, ends here with code 9.
            if (posTag < 0)
            {
                result.Result.ResultCode = 9;
                result.Result.ResultDescription = "Error: Cannot find tag 'STATUS'.";
                return result;
            }
            // The value is read from the marker position on, with 'STATUS=' as the start text and
            // a space as the end text. An empty value ends with code 99, which has the same
            // description as code 9 but a different number.
            string strStatusCode = StringUtil.ExtractSubString(context.XmlResponse, "STATUS=", " ", posTag);
            if (string.IsNullOrEmpty(strStatusCode))
            {
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = "Error: Cannot find tag 'STATUS'.";
                return result;
            }

            // Convert Status Code
            int iStatusCode;
            // TryParse accepts surrounding white space and a leading sign, so '-5' becomes -5 and
            // falls to the default case. '12a', or a value too large for Int32, fails here with
            // code 99.
            if (!Int32.TryParse(strStatusCode, out iStatusCode))
            {
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = "Unexpected page received! 'STATUS' Not an integer.";
                return result;
            }
            // The parsed code is stored before the switch. Any non-zero value, including codes
            // with no known text, therefore leads to ExeStatus.IspError in ExecuteTask.
            result.Result.ResultCode = iStatusCode;

            // Only the description is chosen here. The texts for codes 1 to 7 combine the
            // conditions of codes 1, 2 and 4, for example 3 = 1 + 2 and 7 = 1 + 2 + 4.
            switch (iStatusCode)
            {
                case 1:
                    result.Result.ResultDescription = "Fehlerhafte Aufträge";
                    break;
                case 2:
                    result.Result.ResultDescription = "Aufträge die zur Freigabe authorisiert werden müssen";
                    break;
                case 3:
                    result.Result.ResultDescription = "Fehlerhafte Aufträge + Freigaben pendent";
                    break;
                case 4:
                    result.Result.ResultDescription = "Zurückgewiesene Aufträge";
                    break;
                case 5:
                    result.Result.ResultDescription = "Fehlerhafte + zurückgewiesene Aufträge";
                    break;
                case 6:
                    result.Result.ResultDescription = "zurückgewiesene Aufträge + pend. Freigaben";
                    break;
                case 7:
                    result.Result.ResultDescription = "Fehlerhafte + zurückgew. Auftäge + pend. Freigaben";
                    break;
                case 128:
                    result.Result.ResultDescription = "Doppeleinlieferungskontrolle";
                    break;
                case 999:
                    result.Result.ResultDescription = "Alle Aufträge abgewiesen";
                    break;
                case 99999:
                    result.Result.ResultDescription = "Allg. Fehler (Code 99999)";
                    break;
                // Code 0 leaves the description as the new Result holds it, and ExecuteTask
                // reports it as success.
                case 0:  // OK
                    break;
                default:
                    // Example: status 42 gives ResultCode 42 with the description 'Error: Fehler
                    // Nr. 42. (Fehlertext unbekannt)'.
                    result.Result.ResultDescription = string.Format("Error: Fehler Nr. {0}. (Fehlertext unbekannt)", iStatusCode);
                    break;
            }

            return result;
        }
        #endregion

        #region HttpPostTask
        /// <summary>
        /// HttpPostTask
        /// </summary>
        /// <param name="logGuid">logGuid</param>
        /// <param name="fileInfoExt">fileInfoExt</param>
        /// <returns>UploadContext</returns>
        private async Task<UploadContext> HttpPostTask(string logGuid, FileInfoExt fileInfoExt)
        {
            // The body is built completely as a string first, so it can be logged and stored as
            // the request before it is sent.
            string httpMessage = await GetHttpMessageTask(fileInfoExt);
            UploadContext result = await HttpPostTask(logGuid, httpMessage);
            return result;
        }

        /// <summary>
        /// GetHttpMessageTask
        /// </summary>
        /// <param name="fileInfoExt">fileInfoExt</param>
        /// <returns>string</returns>
        private async Task<string> GetHttpMessageTask(FileInfoExt fileInfoExt)
        {
            // Backslashes become forward slashes, so C:\out\pay.dta is sent as C:/out/pay.dta.
            // This path is used both as the value of the first 'file' field and as the file name
            // of the file part.
            string fullFileName = fileInfoExt.FtxFileInfo.OriginalPath.Replace('\\', '/');
            // The field names are passed with their own quotes. The path part is encoded as
            // ISO-8859-1, which matches the encoding of the whole body, while the token part uses
            // StringContent's default encoding.
            var multipartContent = new MultipartFormDataContent(Boundary)
            {
                { new StringContent(fullFileName, Encoding.GetEncoding("ISO-8859-1")), "\"file\"" },
                { new StringContent(_lastLoginResult.SecurityToken), "\"currentToken\"" }
            };

            // This loop runs before the file part is added, so it strips only the default
            // Content-Type that StringContent gives the path and token parts; those two parts are
            // left with just their Content-Disposition.
            foreach (var httpContent in multipartContent)
            {
                httpContent.Headers.Remove("Content-Type");
            }

            var stream = new MemoryStream(fileInfoExt.ContentBytes);
            var streamContent = new StreamContent(stream);
            streamContent.Headers.Remove("Content-Type");
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"file\"", FileName = fullFileName };
            // Set with Headers.Add, so the file part declares text/plain with no charset
            // parameter.
            streamContent.Headers.Add("Content-Type", "text/plain");

            // The file part is the third part and reuses the name 'file', so the form carries two
            // fields with that name: the path text first, then the file content.
            multipartContent.Add(streamContent, "\"file\"", fullFileName);
            // The whole multipart body is turned into a string so it can be logged, kept as
            // UploadResponse.Request and posted as text with ISO-8859-1 encoding; its bytes are
            // read as ISO-8859-1 so that the file's bytes are posted unchanged. The boundary
            // here must match the one in the Content-Type header built in HttpPostTask.
            string result = Encoding.GetEncoding("ISO-8859-1").GetString(await multipartContent.ReadAsByteArrayAsync());

            return result;
        }

        /// <summary>
        /// HttpPostTask
        /// </summary>
        /// <param name="logGuid">logGuid</param>
        /// <param name="httpBody">httpBody</param>
        /// <returns>UploadContext</returns>
        private async Task<UploadContext> HttpPostTask(string logGuid, string httpBody)
        {
            UploadContext result = new UploadContext();
            result.Request = httpBody;

            string url = string.Format("https://{0}dtaUpload.jspa", _cyberIbisParams.Url);
            Encoding encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
            // Passed as null in the request parameters, so no timeout is chosen here.
            int? timeout = null;
            string contentType = "multipart/form-data;boundary=" + Boundary;

            string securityToken = (null != _lastLoginResult) ? _lastLoginResult.SecurityToken : null;
            // The token is replaced by *** only in the logged copy; the body that is sent keeps
            // it. The empty check is needed because string.Replace throws on an empty search
            // string.
            string loggedBody = (null != httpBody && !string.IsNullOrEmpty(securityToken)) ? httpBody.Replace(securityToken, "***") : httpBody;
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" Url = \"{1}\" RequestMessage = \"{2}\"", logGuid, url, loggedBody);

            // Init
            ICredentials proxyCredentials = null;
            // Proxy credentials are created only when a proxy user is set, and the password is
            // taken as it is. With no user, the request carries no proxy credentials.
            if (!String.IsNullOrEmpty(_cyberIbisParams.HttpProxyUser))
            {
                proxyCredentials = new NetworkCredential(_cyberIbisParams.HttpProxyUser, _cyberIbisParams.HttpProxyPassword);
            }
            var xHttpWebRequestPar = new XHttpWebRequestPar
            {
                Method = ZalviRia.ServiceContracts.Data.HttpMethod.POST,
                Url = url,
                Timeout = timeout,
                UserAgent = _cyberIbisParams.UserAgent,
                ContentType = contentType,
                RequestEncoding = encoding,
                ResponseEncoding = encoding,
                Message = httpBody,
                ProxyUrl = _cyberIbisParams.HttpProxy,
                ProxyCredentials = proxyCredentials,
                Accept = "*/*"
            };

            // Post Http Request
            XHttpWebResponse response = await _specificPlatform.HttpWebRequest.Post(xHttpWebRequestPar);
            // A null response becomes an empty reply, which GetUploadResponse reports as code 9
            // and ExecuteTask does not attach.
            string xmlResponse = (null != response) ? response.XmlData : string.Empty;
            result.XmlResponse = xmlResponse;

            // The reply is logged in full, without the masking applied to the request.
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlResponse);
            return result;
        }
        #endregion

        #region SetSessionInactive
        /// <summary>
        /// SetSessionInactive
        /// </summary>
        public bool SetSessionInactive { get; private set; }
        #endregion
    }
}

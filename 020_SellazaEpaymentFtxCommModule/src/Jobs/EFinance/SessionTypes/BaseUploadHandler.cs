/*
 * Builds a multipart/form-data upload request for the e-finance web server, posts it through the
 * platform HTTP helper and turns the marker-delimited reply into an UploadResponse. Derived
 * handlers call UploadTask, which picks the XML or plain file endpoint from the file format and
 * has GetContent serialize form fields and file bytes into an ISO-8859-1 string. It then sends
 * that string through HttpPostTask and parses the reply with GetUploadResponse. Host and session
 * id come from the constructor and are shared by every request. Failures while posting or parsing
 * are logged and returned as code -1, but exceptions from GetContent propagate to the caller.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.SessionTypes
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using System.Threading.Tasks;

    using Sellaza.Epayment.Ftx.CommModule.Common.Util;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EFinance;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;

    using ZalviRia.ServiceContracts;
    using ZalviRia.ServiceContracts.Data;

    /// <summary>
    /// Abstract base whose subclasses supply the constructor arguments and call UploadTask and
    /// GenPostfinanceFileRef.
    /// </summary>
    public abstract class BaseUploadHandler
    {
        /// <summary>
        /// Its HttpWebRequest.Post performs the actual network send in HttpPostTask.
        /// </summary>
        private readonly IHelperManager _specificPlatform;

        private readonly IFtxIntraService _ftxIntraService;

        private readonly IFtxLogManager _ftxLogger;

        private readonly LogType _logType;

        /// <summary>
        /// Supplies the Host inserted into the upload URL formats.
        /// </summary>
        private readonly SellazaParams _sellazaParams;

        private readonly SessionTypeDTO _type;

        private readonly EFinanceContractDTO _contract;

        /// <summary>
        /// Sent as the p_sess_id form field in every request, XML or not.
        /// </summary>
        private readonly string _sessionId;

        /// <summary>
        /// The same value builds the form parts and the Content-Type header, so both must stay
        /// identical or the server cannot split the body.
        /// </summary>
        private const string Boundary = "---------------------------0123456789012";

        /// <summary>
        /// The {0} placeholder receives the host from the session parameters.
        /// </summary>
        private const string PostXmlUploadUrlFormat = "https://{0}/ef/secure/fsw/appl/upload/xmlfile";

        private const string PostUploadUrlFormat = "https://{0}/ef/secure/fsw/appl/upload/file";

        /// <summary>
        /// File formats 5 and 8 route to the xmlfile endpoint and skip the order approval fields.
        /// </summary>
        private const int XmlUploadFileFormat = 5;

        private const int XmlUploadDDInsolvencyFileFormat = 8;

        /// <summary>
        /// Result code used when the reply carries no parsable error number.
        /// </summary>
        private const int PostfinanceErrorCode = 99;

        /// <summary>
        /// Result code used when the call succeeds but the data section is not FILE_ACCEPTED.
        /// </summary>
        private const int UploadNotSucceededCode = 1;

        #region Constructor
        protected BaseUploadHandler(
            IHelperManager specificPlatform, IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, LogType logType,
            SellazaParams sellazaParams, SessionTypeDTO type, EFinanceContractDTO contract, string sessionId)
        {
            this._specificPlatform = specificPlatform;
            this._ftxIntraService = ftxIntraService;
            this._ftxLogger = ftxLogger;
            this._logType = logType;
            this._sellazaParams = sellazaParams;
            this._type = type;
            this._contract = contract;
            this._sessionId = sessionId;
        }
        #endregion

        /// <summary>
        /// Returns the parsed server result, or a result with code -1 if posting or parsing throws;
        /// the exception is logged as fatal and not rethrown.
        /// </summary>
        protected async Task<UploadResponse> UploadTask(
            FileInfoExt fileInfoExt, string fileRef, int prio, int auftrBest, int einzelBest, int ausfBest, int lohnzahlung, int fileFormat,
            BatchLogItemDTO batchLogItem, int sessionExit, string logGuid, ContractDetailDTO contractDetail)
        {
            UploadResponse result;

            // For example, fileFormat 5 or 8 posts to the xmlfile URL, and 3 posts to the plain
            // file URL, both on the configured host.
            bool isXmlUpload = fileFormat == XmlUploadFileFormat || fileFormat == XmlUploadDDInsolvencyFileFormat;
            string postUrl = isXmlUpload
                                 ? PostXmlUploadUrlFormat
                                 : PostUploadUrlFormat;
            string composedUrl = string.Format(postUrl, this._sellazaParams.Host);

            // Get content
            string content = await this.GetContent(isXmlUpload, fileInfoExt, fileRef, prio, auftrBest, einzelBest, ausfBest, lohnzahlung, fileFormat, batchLogItem, sessionExit);

            // The exception is kept here so it can be logged once after either catch branch has
            // built the failure result.
            ExceptionDispatchInfo capturedException = null;

            try
            {
                // Upload data
                string postResult = await this.HttpPostTask(logGuid, content, composedUrl);

                result = this.GetUploadResponse(logGuid, postResult, fileInfoExt, content);
            }
            catch (WebException webException)
            {
                // Differs from the general catch below only in the description text.
                capturedException = ExceptionDispatchInfo.Capture(webException);
                result = new UploadResponse
                {
                    Result = 
                    new Result 
                    { 
                        ResultCode = -1,
                        ResultDescription = string.Format("LogGuid = \"{0}\" WebException in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, webException.Message)
                    }
                };
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
                result = new UploadResponse
                {
                    Result = 
                    new Result
                    {
                        ResultCode = -1,
                        ResultDescription = string.Format("LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, ex.Message)
                    }
                };
            }

            // Successful calls and errors reported by the server return without a fatal log entry.
            if (capturedException != null && capturedException.SourceException != null)
            {
                await this._ftxLogger.FatalExceptionTask(this._logType, capturedException.SourceException, "LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: ", logGuid);
            }

            return result;
        }

        /// <summary>
        /// Reads the error number, message and data sections that StringUtil.ExtractSubString pulls
        /// from between the BEGIN_ and END_ markers, for example error number 0 with data
        /// FILE_ACCEPTED giving code 0.
        /// </summary>
        private UploadResponse GetUploadResponse(string logGuid, string postResult, FileInfoExt fileInfoExt, string content)
        {
            // The serialized request is attached so callers can see what was sent.
            UploadResponse upload = new UploadResponse
                                        {
                                            Result = new Result(),
                                            Request = content
                                        };

            string errorNumber = StringUtil.ExtractSubString(postResult, "BEGIN_ERROR_NUMB", "END_ERROR_NUMB", 0);
            string errorMessage = StringUtil.ExtractSubString(postResult, "BEGIN_ERROR_MSG", "END_ERROR_MSG", 0);

            // A reply without an error number, such as an error page or an empty response, is
            // reported as code 99.
            if (string.IsNullOrEmpty(errorNumber))
            {
                upload.Result.ResultCode = PostfinanceErrorCode;
                upload.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Unexpected page received! <ErrorCode>", logGuid);
                return upload;
            }

            int errorCode;
            // A non-numeric number such as "abc" is also reported as code 99.
            if (!int.TryParse(errorNumber, out errorCode))
            {
                upload.Result.ResultCode = PostfinanceErrorCode;
                upload.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Unexpected page received! <ErrorCode> Not an integer.", logGuid);
                return upload;
            }

            // A nonzero code passes through unchanged with the server's message as its
            // description.
            upload.Result.ResultCode = errorCode;
            upload.Result.ResultDescription = errorMessage;

            // The length check always holds here because empty numbers returned earlier; only code
            // 0 goes on to inspect the data section.
            if (errorNumber.Length > 0 && errorCode == 0)
            {
                // NOTE: 0 stands for successful call - NOT for successful upload
                upload.Result.ResultCode = 0;

                // Check and general Result code and message should be set accordingly
                string uploadData = StringUtil.ExtractSubString(postResult, "BEGIN_DATA", "END_DATA", 0);
                // Any other data, including empty, gives code 1 and replaces the server message
                // with the data text.
                if (uploadData != "FILE_ACCEPTED")
                {
                    upload.Result.ResultCode = UploadNotSucceededCode;
                    upload.Result.ResultDescription = string.Format("HTTP Response: '{0}'", uploadData);
                }

                // UploadData is filled only when the server reported code 0.
                upload.UploadData = uploadData;
            }

            return upload;
        }

        /// <summary>
        /// Logs the full request body and the response text around the send, so file content
        /// appears in the info log.
        /// </summary>
        private async Task<string> HttpPostTask(string logGuid, string httpBody, string composedUrl)
        {
            await this._ftxLogger.InfoTask(this._logType, "LogGuid = \"{0}\" Url = \"{1}\" RequestMessage = \"{2}\"", logGuid, composedUrl, httpBody);

            // No timeout is passed to the HTTP helper.
            int? httpTimeout = null;
            // The same single-byte encoding that GetContent uses to decode the body, so every
            // character maps back to its original byte when sent.
            Encoding responseEncoding = Encoding.GetEncoding("ISO-8859-1");

            XHttpWebRequestPar httpClientPar = new XHttpWebRequestPar
            {
                Method = ZalviRia.ServiceContracts.Data.HttpMethod.Post,
                Url = composedUrl,
                Timeout = httpTimeout,
                UserAgent = "MELBETRA FTX",
                ContentType = "multipart/form-data;boundary=" + Boundary,
                RequestEncoding = responseEncoding,
                ResponseEncoding = responseEncoding,
                Message = httpBody
            };

            // The platform helper is awaited directly, so its exceptions reach the catch blocks in
            // UploadTask.
            XHttpWebResponse httpClientRes = await this._specificPlatform.HttpWebRequest.Post(httpClientPar);

            // A null response becomes an empty string, which contains no error number markers.
            string xmlResponse = httpClientRes != null ? httpClientRes.XmlData : string.Empty;

            await this._ftxLogger.InfoTask(this._logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlResponse);

            return xmlResponse;
        }

        /// <summary>
        /// Generates the html request for the ef web server
        /// </summary>
        /// <remarks>
        /// This code is used for uploads and payslip requests
        /// </remarks>
        /// <param name="isXmlUpload">Boolean - determines if the file is of type XML</param>
        /// <param name="fileInfoExt">FileInfoExt - the file to be uploaded</param>
        /// <param name="fileRef">File Reference Number - parameter for requests and won't be filled for file uploads</param>
        /// <param name="prio">Priority from contract detail</param>
        /// <param name="auftrBest">Approval for order in ERP system (as instructed from client)</param>
        /// <param name="einzelBest">Approval for individual order in from debit account</param>
        /// <param name="ausfBest">Approval for order to execute (as instructed from client)</param>
        /// <param name="lohnzahlung">Wages charged with monthly processing unit</param>
        /// <param name="fileFormat">FileFormat from contract detail</param>
        /// <param name="batchLogItem">The critical batch log information</param>
        /// <param name="sessionExit">Determines if the session is to be closed at end</param>
        /// <returns>String - the html body</returns>
        private async Task<string> GetContent(
            bool isXmlUpload, FileInfoExt fileInfoExt, string fileRef, int prio, int auftrBest, int einzelBest, int ausfBest, int lohnzahlung, int fileFormat,
            BatchLogItemDTO batchLogItem, int sessionExit)
        {
            // The last argument is the default used when the batch log parameter lacks the
            // attribute.
            string productCode = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "efinanceswcode", "value", "572"); // Default PF6 Fiba
            string productVersion = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "efinanceswversion", "value", "4.40830(f)"); // Default PF6 Fiba

            // NOTE: We catch the case that the order for the whole file has been executed
            // as an atomic unit (alles oder nichts), but not received as ONE record
            // then auftrBest value is "1" instead of "2"
            if (!isXmlUpload)
            {
                // File upload
                if (auftrBest != 1)
                {
                    // For plain file uploads any value other than 1 becomes 2, so 0 or 3 are sent
                    // as 2; XML uploads never send these fields.
                    auftrBest = 2;
                }

                if (ausfBest != 1)
                {
                    ausfBest = 2;
                }
            }

            // Parts are written in the order they are added, using the shared boundary.
            MultipartFormDataContent formData = new MultipartFormDataContent(Boundary);

            if (!isXmlUpload)
            {
                // Reference, priority, approval and wage fields go only into plain file uploads.
                formData.Add(new StringContent(fileRef), "\"p_file_ref\"");
                formData.Add(new StringContent(prio.ToString()), "\"p_prio_cd\"");
                formData.Add(new StringContent(auftrBest.ToString()), "\"p_bestaet_auftr_ert_cd\"");

                // The individual approval field is omitted entirely when zero or negative.
                if (einzelBest > 0)
                {
                    formData.Add(new StringContent(einzelBest.ToString()), "\"p_bestaet_auftr_e_cd\"");
                }

                formData.Add(new StringContent(ausfBest.ToString()), "\"p_bestaet_auftr_cd\"");
                formData.Add(new StringContent(lohnzahlung.ToString()), "\"p_lohnzahlung\"");
            }

            formData.Add(new StringContent(this._sessionId), "\"p_sess_id\"");
            formData.Add(new StringContent(fileFormat.ToString()), "\"p_file_format\"");
            formData.Add(new StringContent(productCode), "\"p_ursprung\"");
            formData.Add(new StringContent(productVersion), "\"p_ursprung_vers\"");
            formData.Add(new StringContent(sessionExit.ToString()), "\"p_sess_exit\"");

            // NOTE: We need to wrap the file byte array into a stream that has a data stream even in the case of no data
            var fileContent = new StreamContent(new MemoryStream(fileInfoExt.ContentBytes));
            // Swaps the default content type for text/plain on the file part.
            fileContent.Headers.Remove("Content-Type");
            fileContent.Headers.Add("Content-Type", "text/plain");
            fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"p_kd_file_name\"",
                FileName = fileInfoExt.FtxFileInfo.OriginalPath
            };

            // The file part is added last, named p_kd_file_name and labelled with the file's
            // original path.
            formData.Add(fileContent, "\"p_kd_file_name\"", fileInfoExt.FtxFileInfo.OriginalPath);

            // Decoding the serialized bytes as ISO-8859-1 keeps one character per byte, so binary
            // file content survives until HttpPostTask re-encodes it with the same encoding.
            byte[] contentBytes = await formData.ReadAsByteArrayAsync();
            return Encoding.GetEncoding("ISO-8859-1").GetString(contentBytes);
        }

        /// <summary>
        /// Generates a refrence to be used for the FtpFile Reference in XmlUpload or File Upload
        /// This should be a maxlength of 20
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        protected string GenPostfinanceFileRef(string fileName)
        {
            // Keeps the last 20 characters and turns backslashes into slashes, so
            // C:\data\outgoing\pay_file.txt (29 characters) becomes utgoing/pay_file.txt; shorter
            // names are kept whole.
            return fileName.Substring(Math.Max(0, fileName.Length - 20)).Replace("\\", "/");
        }
    }
}

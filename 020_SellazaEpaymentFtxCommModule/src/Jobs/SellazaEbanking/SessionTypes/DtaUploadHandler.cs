/*
 * Uploads a DTA payment file to the e-banking server's dta-upload endpoint and turns the XML reply
 * into an execution result for the batch. ExecuteTask hands DoUploadTask to the base class, and
 * DoUploadTask downloads the file, has GetHttpMessageTask build a multipart body, posts it through
 * HttpPostTask and reads the reply in GetUploadResponse. When the reply allows correction, the
 * DtaChecker rewrites the body that was last sent, using a holiday calendar, and the loop posts
 * the corrected text again, for at most five uploads in total. The last XML reply, when not empty,
 * is attached to the batch log item as a response file.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.SessionTypes
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using Sellaza.Epayment.Ftx.CommModule.Common;
    using Sellaza.Epayment.Ftx.CommModule.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Common.Util;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using Sellaza.Epayment.Ftx.ServiceContracts;
    using ZalviRia.ServiceContracts;
    using ZalviRia.ServiceContracts.Data;

    /// <summary>
    /// Class to handle DTA uploads.
    /// The DTA upload form is a multipart form with following fields:
    /// Upload = "Senden"
    /// SignImmediate = "1"
    /// Tool = "1"
    /// DropOnError = "1"
    /// DebitForm = "0"|"1"|"2"|"3"
    /// output = "xml"|"html"
    /// Mode = "sync"
    /// DTAFileName = Upload DTA file
    /// </summary>
    public class DtaUploadHandler : BaseService, ISessionHandler
    {
        /// <summary>
        /// The boundary used for the multipart body; GetHttpMessageTask builds the parts with it
        /// and HttpPostTask names the same constant in the Content-Type header, so both must keep
        /// using this one value or the server cannot split the parts.
        /// </summary>
        private const string Boundary = "---------------------------0123456789012";

        /// <summary>
        /// Supplies the DTA file before the upload and stores the XML reply as a response file
        /// afterwards.
        /// </summary>
        private FileManager _fileManager;
        /// <summary>
        /// Holds the server type, URL parts and proxy settings that HttpPostTask reads for every
        /// post, including retries.
        /// </summary>
        private SellazaEbankingParams _ebankingParams;
        /// <summary>
        /// Rewrites a rejected request body on retry; DoUploadTask calls it only when
        /// GetUploadResponse has set IsDtaCorrectionEnabled.
        /// </summary>
        private DtaChecker _checker;

        /// <summary>
        /// Initializes a new instance of the DtaUploadHandler class.
        /// </summary>
        /// <param name="ftxIntraService">the FTX data service</param>
        /// <param name="specificPlatform">the platform specifics</param>
        /// <param name="ftxLogger">the FTX logger</param>
        /// <param name="logType">the log type</param>
        /// <param name="fileManager">the file manager</param>
        /// <param name="ebankingParams">the params</param>
        public DtaUploadHandler(
            IFtxIntraService ftxIntraService, 
            IHelperManager specificPlatform, 
            IFtxLogManager ftxLogger,
            LogType logType,
            FileManager fileManager,
            SellazaEbankingParams ebankingParams)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            this._fileManager = fileManager;
            this._ebankingParams = ebankingParams;
            // The checker gets the same logger and log type as this handler, so its messages land
            // in the same log.
            this._checker = new DtaChecker(ftxLogger, logType);
        }

        /// <summary>
        /// Gets a value indicating whether the session shall be set inactive after processing.
        /// </summary>
        public bool SetSessionInactive
        {
            // Constant false, so the session stays active after a DTA upload whatever the result.
            get { return false; }
        }
        
        /// <summary>
        /// Gets or sets the transaction id.
        /// </summary>
        public string TransactionId { get; set; }

        /// <summary>
        /// Executes the session task.
        /// </summary>
        /// <param name="logGuid">The log GUID.</param>
        /// <param name="contractDetail">The contract detail to use.</param>
        /// <param name="batchLogItem">The batch log item containing session execution info.</param>
        /// <returns>Returns the execution result.</returns>
        public async System.Threading.Tasks.Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // DoUploadTask is passed as a delegate together with a label, the logger and the log
            // type; the result of the whole upload comes back through the base class call.
            return await this.ExecuteHandledTask(
                () => this.DoUploadTask(logGuid, contractDetail, batchLogItem),
                "DtaUploadHandler.ExecuteTask",
                this.FtxLogger,
                this.LogType);
        }        

        #region "Private methods"

        /// <summary>
        /// Upload DTA file - Async.
        /// </summary>
        /// <param name="logGuid">The log GUID.</param>
        /// <param name="contractDetail">The contract detail.</param>
        /// <param name="batchLogItem">The batch log item.</param>
        /// <returns>Returns the execution result.</returns>
        private async System.Threading.Tasks.Task<ExeResult> DoUploadTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            ExeResult exeResult = new ExeResult();

            // The advice type code picks the DebitForm field: GetHttpMessageTask reads only its
            // first character.
            string adviceTypeWithDepreciationStr = BatchLogUtil.GetAdviceTypeCodeStr(batchLogItem);
            // Only OutDtaOhne (114, DTA without debit) counts as DTA data here. It sends
            // SignImmediate as "0"; every other type sends "1".
            bool isDtaData = batchLogItem.Type == SessionTypeDTO.OutDtaOhne;

            // Counts corrections made so far; zero means the original file is still to be sent,
            // any higher value means the corrected text is sent instead.
            int tryCount = 0;
            string correctedDtaFileContent = string.Empty;
            
            await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Message = \"Get file info\"", logGuid);
            // The file is fetched once before the loop; retries reuse the corrected text and never
            // download it again.
            FileInfoExt fileInfoExt = await this._fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.DTA);

            // Built and prepared once before the loop so every correction pass uses the same
            // holiday list.
            HolidayCalendar holidayCalendar = new HolidayCalendar(this.FtxLogger, this.LogType);
            holidayCalendar.PrepareList();

            UploadResponse uploadResponse;
            do
            {
                await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Message = \"Do upload\"", logGuid);

                // Only the first pass builds a multipart body from the downloaded file; later
                // passes post correctedDtaFileContent, which already is a full multipart body
                // derived from the previous request.
                if (tryCount == 0)
                {
                    uploadResponse = await this.UploadTask(logGuid, fileInfoExt, isDtaData, adviceTypeWithDepreciationStr);
                }
                else
                {
                    uploadResponse = await this.UploadTask(logGuid, correctedDtaFileContent);
                }

                // A zero result code is the only success; the loop also ends below when correction
                // is not enabled, so at most five uploads occur: with four failed corrections
                // tryCount goes 0 to 4, and after the fifth failed upload it reaches 5 and the
                // while condition stops the loop.
                if (uploadResponse.Result.ResultCode == 0)
                {
                    await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Message = \"Upload is successful - out of the loop\"", logGuid);
                    break;
                }

                // Correction is enabled only when GetUploadResponse found an error payment whose
                // key text names the execution date; any other failure, including a transport
                // exception, ends the loop with that failure.
                if (!uploadResponse.IsDtaCorrectionEnabled)
                {
                    await this.FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" \"IsCorrectDtaEnabled = \"{1}\" Message = \"Out of the loop\"", logGuid, uploadResponse.IsDtaCorrectionEnabled);
                    break;
                }

                // The correction starts from uploadResponse.Request, the body just sent, so each
                // pass builds on the previous correction rather than on the original file.
                correctedDtaFileContent = await this._checker.DoCorrection(holidayCalendar, uploadResponse.Request, uploadResponse.ErrPaymList);
                tryCount++;
            }
            while (uploadResponse.Result.ResultCode != 0 && tryCount < 5);

            // An empty reply, for example after an exception or a null HTTP response, writes no
            // response file.
            if (!string.IsNullOrEmpty(uploadResponse.XmlResponse))
            {
                // The response file name is derived from the original DTA file name with an xml
                // extension.
                string ext = await this._fileManager.GenerateResponseFileNameTask("SELLAZA", fileInfoExt.FtxFileInfo.OriginalName, "xml");
                if (!await this._fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, ext, uploadResponse.XmlResponse, "AUTO.PTK.SELLAZA"))
                {
                    await this.FtxLogger.ErrorTask(this.LogType, "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"", logGuid);
                    // A failed attach does not change the result code; only the description gets
                    // the note appended.
                    uploadResponse.Result.ResultDescription = uploadResponse.Result.ResultDescription + "; Response file is NOT added to BatchLogItemDTO";
                }
            }

            // Any nonzero code, whether from the server, from GetUploadResponse (97, 98, 99) or
            // from an exception (-1, -100), maps to IspError; only zero gives IspContinue.
            exeResult.Result.ResultCode = uploadResponse.Result.ResultCode;
            exeResult.Result.ResultDescription = uploadResponse.ToString();
            exeResult.Status = uploadResponse.Result.ResultCode != 0 ? ExeStatus.IspError : ExeStatus.IspContinue;
            return exeResult;
        }

        /// <summary>
        /// Upload DTA file - async
        /// </summary>
        /// <param name="logGuid">The log GUID.</param>
        /// <param name="fileInfoExt">The file info.</param>
        /// <param name="isDtaOhne">DTA WITHOUT debit or NOT</param>
        /// <param name="adviceCode">adviceCode</param>
        /// <returns>Returns the upload reponse.</returns>
        private async System.Threading.Tasks.Task<UploadResponse> UploadTask(string logGuid, FileInfoExt fileInfoExt, bool isDtaOhne, string adviceCode)
        {
            UploadResponse uploadResponse;
            // The exception is kept so it can be logged after the try/catch; it is not rethrown,
            // so the caller always gets an UploadResponse.
            System.Runtime.ExceptionServices.ExceptionDispatchInfo ExInfo = null;

            try
            {
                UploadContext context = await this.HttpPostTask(logGuid, fileInfoExt, isDtaOhne, adviceCode);
                uploadResponse = this.GetUploadResponse(logGuid, context);
            }
            catch (WebException wexc)
            {
                ExInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(wexc);
                uploadResponse = new UploadResponse();
                uploadResponse.Result = new Result();
                // First-upload failures from an exception get code -1, which the retry overload
                // replaces with -100, so the result code tells which pass failed.
                uploadResponse.Result.ResultCode = -1;
                uploadResponse.Result.ResultDescription = string.Format("LogGuid = \"{0}\" WebException in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, wexc.Message);
            }
            catch (Exception exc)
            {
                ExInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exc);
                uploadResponse = new UploadResponse();
                uploadResponse.Result = new Result();
                uploadResponse.Result.ResultCode = -1;
                uploadResponse.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, exc.Message);
            }

            // Logging happens once here for both catch blocks, with the full exception passed to
            // FatalExceptionTask.
            if (ExInfo != null)
            {
                if (ExInfo.SourceException != null)
                {
                    await this.FtxLogger.FatalExceptionTask(this.LogType, ExInfo.SourceException, "LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: ", logGuid);
                }
            }

            return uploadResponse;
        }

        /// <summary>
        /// Upload DTA file - async
        /// </summary>
        /// <param name="logGuid">The log guid.</param>
        /// <param name="httpBody">The http body.</param>
        /// <returns>Returns the upload response.</returns>
        private async System.Threading.Tasks.Task<UploadResponse> UploadTask(string logGuid, string httpBody)
        {
            // Same flow as the overload above, but it posts an already built body, the corrected
            // one, and marks exceptions with -100 instead of -1.
            UploadResponse uploadResponse;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo ExInfo = null;

            try
            {
                UploadContext context = await this.HttpPostTask(logGuid, httpBody);
                uploadResponse = this.GetUploadResponse(logGuid, context);
            }
            catch (WebException wexc)
            {
                ExInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(wexc);
                uploadResponse = new UploadResponse();
                uploadResponse.Result = new Result();
                // Request and correction fields stay unset on this path, so a -100 result reaches
                // DoUploadTask without a new corrected body being built from it unless the
                // response's defaults enable correction.
                uploadResponse.Result.ResultCode = -100;
                uploadResponse.Result.ResultDescription = string.Format("LogGuid = \"{0}\" WebException in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, wexc.Message);
            }
            catch (Exception exc)
            {
                ExInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exc);
                uploadResponse = new UploadResponse();
                uploadResponse.Result = new Result();
                uploadResponse.Result.ResultCode = -100;
                uploadResponse.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, exc.Message);
            }

            if (ExInfo != null)
            {
                if (ExInfo.SourceException != null)
                {
                    await this.FtxLogger.FatalExceptionTask(this.LogType, ExInfo.SourceException, "LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: ", logGuid);
                }
            }

            return uploadResponse;
        }
        
        /// <summary>
        /// Common http post method - async.
        /// </summary>
        /// <param name="logGuid">The log GUID.</param>
        /// <param name="fileInfoExt">The upload file info.</param>
        /// <param name="isDtaOhne">The isDtaOhne flag.</param>
        /// <param name="adviceCode">The advice code.</param>
        /// <returns>Returns the upload context.</returns>
        private async System.Threading.Tasks.Task<UploadContext> HttpPostTask(string logGuid, FileInfoExt fileInfoExt, bool isDtaOhne, string adviceCode)
        {
            // Builds the multipart body from the file first and then shares the posting path with
            // the retry overload, so both send the same headers and URL.
            string httpBody = await this.GetHttpMessageTask(fileInfoExt, isDtaOhne, adviceCode);
            return await this.HttpPostTask(logGuid, httpBody);
        }

        /// <summary>
        /// Common http post method - async.
        /// </summary>
        /// <param name="logGuid">The log GUID.</param>
        /// <param name="httpBody">The upload body to be sent (including multipart form data).</param>
        /// <returns>Returns the upload context.</returns>
        private async System.Threading.Tasks.Task<UploadContext> HttpPostTask(string logGuid, string httpBody)
        {
            UploadContext uploadContext = new UploadContext();
            // The exact body sent is kept in the context so GetUploadResponse can return it as
            // Request, the input for the next correction.
            uploadContext.Request = httpBody;

            string url = string.Empty;
            // Only server types 3 and 4 produce a URL; any other value leaves it empty. For type 3
            // the Url, which ends with a slash, precedes "root"; for type 4 it is the Fqdn and
            // ClientPath.
            switch (this._ebankingParams.ServerType)
            {
                case 3:
                    url = string.Format("https://{0}root/datatransfer/dta-upload", this._ebankingParams.Url);
                    break;
                case 4:
                    url = string.Format("https://{0}{1}/root/datatransfer/dta-upload", this._ebankingParams.Fqdn, this._ebankingParams.ClientPath);
                    break;
            }

            // Proxy credentials are built only when a proxy user is set; otherwise none are passed
            // and the proxy password is ignored.
            ICredentials iCredentials = null;
            if (!string.IsNullOrEmpty(this._ebankingParams.HttpProxyUser))
            {
                iCredentials = new NetworkCredential(this._ebankingParams.HttpProxyUser, this._ebankingParams.HttpProxyPassword);
            }

            // need full encoding on big dta files
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("ISO-8859-1");
            // No timeout and an empty user agent are passed to the platform request.
            int? timeoutSeconds = null;
            // The boundary here must match the one GetHttpMessageTask gave to
            // MultipartFormDataContent.
            string contentType = "multipart/form-data;boundary=" + Boundary;
            string userAgent = string.Empty;

            await this.FtxLogger.InfoTask(
                this.LogType, 
                "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" Url = \"{4}\" RequestMessage = \"{5}\"", 
                logGuid, 
                this._ebankingParams.HttpProxy,
                this._ebankingParams.HttpProxyUser,
                this._ebankingParams.UserAgent ?? string.Empty,
                url, 
                httpBody);
            
            // Request and response both use ISO-8859-1; since GetHttpMessageTask decoded the body
            // bytes with the same encoding, each byte maps to one character and back, so the file
            // content reaches the server unchanged.
            ZalviRia.ServiceContracts.Data.XHttpWebRequestPar par = new ZalviRia.ServiceContracts.Data.XHttpWebRequestPar() 
            { 
                Method = ZalviRia.ServiceContracts.Data.HttpMethod.Post, 
                Url = url, 
                ProxyUrl = this._ebankingParams.HttpProxy, 
                ProxyCredentials = iCredentials, 
                Timeout = timeoutSeconds, 
                UserAgent = userAgent, 
                ContentType = contentType, 
                RequestEncoding = encoding, 
                ResponseEncoding = encoding,
                Message = httpBody
            };

            // The post runs through the platform's request helper rather than a local client.
            XHttpWebResponse httpResponse = await this.SpecificPlatform.HttpWebRequest.Post(par);

            // A null response becomes an empty reply; GetUploadResponse then finds no ErrorCode
            // and returns 99.
            string xmlResponse = httpResponse != null ? httpResponse.XmlData : string.Empty;
            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlResponse);

            uploadContext.XmlResponse = xmlResponse;

            return uploadContext;
        }

        /// <summary>
        /// Reads the response and returns a object of class <see cref="UploadResponse"/>.
        /// </summary>
        /// <param name="logGuid">The log GUID.</param>
        /// <param name="context">The upload context.</param>
        /// <returns>Returns the datatransfer response object.</returns>
        private UploadResponse GetUploadResponse(string logGuid, UploadContext context)
        {
            // Builds the result from the XML reply in stages, returning early on the first failure
            // so later fields stay unset.
            UploadResponse uploadResponse = new UploadResponse();
            uploadResponse.Result = new Result();

            uploadResponse.XmlResponse = context.XmlResponse;

            // Request is copied whatever the outcome, so a failed upload still carries the body
            // the checker needs.
            uploadResponse.Request = context.Request;

            // A missing ErrorCode node means the reply is not the expected XML page, for instance
            // an HTML error page, and yields code 99.
            string errorCodeStr = XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "ErrorCode", string.Empty);
            if (string.IsNullOrEmpty(errorCodeStr))
            {
                uploadResponse.Result.ResultCode = 99;
                uploadResponse.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Unexpected page received! <ErrorCode>", logGuid);
                return uploadResponse;
            }

            int errorCode;
            // A non-numeric ErrorCode such as "abc" also yields 99.
            if (!int.TryParse(errorCodeStr, out errorCode))
            {
                uploadResponse.Result.ResultCode = 99;
                uploadResponse.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Unexpected page received! <ErrorCode> Not an integer.", logGuid);
                return uploadResponse;
            }

            // From here on the server's own code is the result code; the description falls back to
            // a fixed text below if empty.
            uploadResponse.Result.ResultCode = errorCode;
            uploadResponse.Result.ResultDescription = XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "ErrorDescription", string.Empty);

            // FileID, FileStatus and RejectCode are read before the error check so a server error
            // still returns them.
            uploadResponse.FileId = XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "FileID", string.Empty);
            uploadResponse.FileStatus = XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "FileStatus", string.Empty);
            uploadResponse.RejectCode = XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "RejectCode", string.Empty);

            // Any nonzero server error code returns now, without payment counts and with
            // correction left as the response default.
            if (uploadResponse.Result.ResultCode != 0)
            {
                if (string.IsNullOrEmpty(uploadResponse.Result.ResultDescription))
                {
                    uploadResponse.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Message = \"ErrorDescription not found\"", logGuid);
                }
                
                return uploadResponse;
            }

            uploadResponse.DtaStatus = new DtaStatus();

            // The same variable is reused for each count; int.TryParse sets it to 0 when a node is
            // missing or not numeric, so an absent count reads as 0.
            int l = 0;

            int.TryParse(XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "DTA_PAYMENTS_COUNT", string.Empty), out l);
            uploadResponse.DtaStatus.DtaPaymentsCount = l;

            int.TryParse(XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "DTA_VALID_PAYMENTS_COUNT", string.Empty), out l);
            uploadResponse.DtaStatus.DtaValidPaymentsCount = l;

            int.TryParse(XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "DTA_INVALID_PAYMENTS_COUNT", string.Empty), out l);
            uploadResponse.DtaStatus.DtaInvalidPaymentsCount = l;

            int.TryParse(XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "DTA_ERROR_PAYMENTS_COUNT", string.Empty), out l);
            uploadResponse.DtaStatus.DtaErrorPaymentsCount = l;

            // The sum of the four counts is only a test for all being zero: 0 + 0 + 0 + 0 gives
            // 98, while any single nonzero count passes on.
            l = uploadResponse.DtaStatus.DtaPaymentsCount + uploadResponse.DtaStatus.DtaValidPaymentsCount + uploadResponse.DtaStatus.DtaInvalidPaymentsCount
                + uploadResponse.DtaStatus.DtaErrorPaymentsCount;
            if (l == 0)
            {
                uploadResponse.Result.ResultCode = 98;
                uploadResponse.Result.ResultDescription = "No payment accepted, no error reported! Call the hotline of your bank.";
                return uploadResponse;
            }

            // Correction starts off here and is switched on only inside the error-list loop below.
            uploadResponse.IsDtaCorrectionEnabled = false;

            uploadResponse.FileStatus = XmlUtil.GetFirstOrDefaultNodeValue(context.XmlResponse, "FileStatus", string.Empty);
            // The error payment list is read only when FileStatus is "2" and the error count is
            // nonzero; otherwise ErrPaymList stays unset.
            if ((uploadResponse.FileStatus == "2") && (uploadResponse.DtaStatus.DtaErrorPaymentsCount != 0))
            {
                // A null node list leaves ErrPaymList unset; a list is created only when the node
                // list exists.
                var payList = XmlUtil.GetNodeList(context.XmlResponse, "ERR_PAYM_LIST", string.Empty);
                if (payList != null)
                {
                    uploadResponse.ErrPaymList = new List<ErrPaym>();
                    foreach (var payNode in payList)
                    {
                        var payment = new ErrPaym();
                        payment.PaymPaymentTypeCd = XmlUtil.GetFirstOrDefaultValue(payNode, "PAYM_PAYMENT_TYPE_CD", string.Empty);
                        payment.PaymAccountNo = XmlUtil.GetFirstOrDefaultValue(payNode, "PAYM_ACCOUNT_NO", string.Empty);
                        payment.PaymAmount = XmlUtil.GetFirstOrDefaultValue(payNode, "PAYM_AMOUNT", string.Empty);
                        payment.PaymBeneficiary1 = XmlUtil.GetFirstOrDefaultValue(payNode, "PAYM_BENEFICIARY1", string.Empty);
                        payment.PaymCurrMnemonic = XmlUtil.GetFirstOrDefaultValue(payNode, "PAYM_CURR_MNEMONIC", string.Empty);
                        payment.PaymErrorKeyCd = XmlUtil.GetFirstOrDefaultValue(payNode, "PAYM_ERROR_KEY_CD", string.Empty);
                        if (!string.IsNullOrEmpty(payment.PaymErrorKeyCd))
                        {
                            // One error key containing "Ausführungsdatum:" is enough to enable
                            // correction for the whole file; other payments may fail for other
                            // reasons and are still added to the list.
                            if (payment.PaymErrorKeyCd.IndexOf("Ausführungsdatum:", StringComparison.Ordinal) != -1)
                            {
                                uploadResponse.IsDtaCorrectionEnabled = true;
                            }
                        }

                        payment.PaymExecuteAt = XmlUtil.GetFirstOrDefaultValue(payNode, "PAYM_EXECUTE_AT", string.Empty);
                        payment.PaymExtlRefNr = XmlUtil.GetFirstOrDefaultValue(payNode, "PAYM_EXTL_REF_NR", string.Empty);

                        uploadResponse.ErrPaymList.Add(payment);
                    }
                }
            }

            // A count mismatch gives 97 even when correction was enabled, for example 10 payments,
            // 8 valid, 2 errors, FileStatus "2" and one key naming the date: the code is 97 and
            // IsDtaCorrectionEnabled is true, so DoUploadTask retries.
            if (uploadResponse.DtaStatus.DtaPaymentsCount != uploadResponse.DtaStatus.DtaValidPaymentsCount)
            {
                uploadResponse.Result.ResultCode = 97;
                uploadResponse.Result.ResultDescription = "Invalid payments. Check report.";
                return uploadResponse;
            }

            return uploadResponse;
        }

        /// <summary>
        /// Gets the http message.
        /// </summary>
        /// <param name="fileInfoExt">The file to be uploaded.</param>
        /// <param name="isDtaOhne">Determines if DTA file contains debit info or not.</param>
        /// <param name="adviceCode">The advice code.</param>
        /// <returns>Returns the upload http body.</returns>
        private async System.Threading.Tasks.Task<string> GetHttpMessageTask(FileInfoExt fileInfoExt, bool isDtaOhne, string adviceCode)
        {
            // Backslashes become forward slashes in the file name sent with the part, so
            // "C:\in\a.dta" is sent as "C:/in/a.dta".
            var originalPath = fileInfoExt.FtxFileInfo.OriginalPath.Replace('\\', '/');
            
            // DebitForm defaults to "0" for an empty advice code or a first character not listed
            // below.
            string debitFormStr = "0";
            if (!string.IsNullOrEmpty(adviceCode))
            {
                // Only the first character counts: "J" or "M" give "2", "O" gives "3", "E" gives
                // "1", and "K", "L" or "N" keep "0".
                switch (adviceCode[0])
                {
                    case 'K':
                    case 'L':
                    case 'N':
                        debitFormStr = "0";
                        break;
                    case 'J':
                        debitFormStr = "2";
                        break;
                    case 'O':
                        debitFormStr = "3";
                        break;
                    case 'M':
                        debitFormStr = "2";
                        break;
                    case 'E':
                        debitFormStr = "1";
                        break;
                }
            }
            
            // Parts are added in the order listed in the class summary, with fixed values apart
            // from SignImmediate, DebitForm and the file.
            MultipartFormDataContent uploadContent = new MultipartFormDataContent(Boundary);
            
            uploadContent.Add(new StringContent("Senden"), "Upload");
            // Passing true sends "0"; DoUploadTask passes true only for the OutDtaOhne batch type.
            uploadContent.Add(new StringContent(isDtaOhne ? "0" : "1"), "SignImmediate");
            uploadContent.Add(new StringContent("1"), "Tool");
            uploadContent.Add(new StringContent("1"), "DropOnError");
            uploadContent.Add(new StringContent(debitFormStr), "DebitForm");
            uploadContent.Add(new StringContent("xml"), "output");
            uploadContent.Add(new StringContent("sync"), "Mode");

            // The default content type of the stream part is replaced by text/plain, and the file
            // bytes go in unchanged.
            System.Net.Http.StreamContent resourceContent = new System.Net.Http.StreamContent(new MemoryStream(fileInfoExt.ContentBytes));
            resourceContent.Headers.Remove("Content-Type");
            resourceContent.Headers.Add("Content-Type", "text/plain");
            uploadContent.Add(resourceContent, "DTAFileName", originalPath);

            // The body is serialized to bytes and decoded as ISO-8859-1 so it can travel as a
            // string; HttpPostTask encodes it back with the same encoding, which keeps every byte
            // value.
            var m = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(await uploadContent.ReadAsByteArrayAsync());
            return m;
        }
        #endregion
    }
}

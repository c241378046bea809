/*
 * Uploads payment files to the bank's DirectNet interface and downloads ESR and MT940 file lists
 * and files from it, then reports results as ExeResult or DxiResponse values. Each public call
 * creates a fresh GUID, writes it into the request as LogGuid, and passes it to
 * DxiHttpManager.ExecuteHandledTask so all log lines of one call can be matched up. Requests are
 * built by DxiConverter, or locally for DTA uploads, with a transaction id from GetTransactionId.
 * Uploads run UploadTask, DtaUpload, GetDtaUploadFileRequest and GetAdviceType in that order. The
 * DTA content comes from the intra service through FileManager, and the bank's response text is
 * stored back on the batch log item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet
{
    /// <summary>
    /// All fields are assigned once in the constructor. Per-call data such as the log GUID and the
    /// transaction id lives only in locals.
    /// </summary>
    public class DxiFileManager
    {
        private readonly IHelperManager _helperManager;
        private readonly IFtxLogManager _ftxLogger;
        /// <summary>
        /// Created here rather than injected, with the same helper, intra service, logger and log
        /// type. It fetches the DTA content and attaches response files to batch log items.
        /// </summary>
        private readonly FileManager _fileManager;
        /// <summary>
        /// Every bank call goes through ExecuteHandledTask, which receives one of this manager's
        /// own task methods as the delegate that performs the request.
        /// </summary>
        private readonly DxiHttpManager _httpRequestManager;
        private readonly IFtxIntraService _ftxIntra;
        /// <summary>
        /// Copied into the header of every request. Only the DTA upload cuts the vendor version to
        /// 10 characters; converter-built requests get it as given.
        /// </summary>
        private readonly string _languageCode, _vendorApp, _vendorVersion;
        private readonly LogType _logType;

        public DxiFileManager(IHelperManager helperManager, string languageCode, string vendorApp, string vendorVersion,
            DxiHttpManager httpRequestManager, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger, LogType logType)
        {
            _helperManager = helperManager;
            _languageCode = languageCode;
            _vendorApp = vendorApp;
            _vendorVersion = vendorVersion;
            _ftxLogger = ftxLogger;
            _ftxIntra = ftxIntra;
            _logType = logType;
            _fileManager = new FileManager(helperManager, _ftxIntra, ftxLogger, logType);
            _httpRequestManager = httpRequestManager;
        }

        /// <summary>
        /// Wraps DtaUpload and turns its DxiResponse into an ExeResult, copying the result code and
        /// description unchanged. Exceptions from DtaUpload propagate to the caller after being
        /// logged there.
        /// </summary>
        public async Task<ExeResult> UploadTask(ContractDetailDTO contractDetailDto, BatchLogItemDTO item)
        {
            var guid = Guid.NewGuid().ToString();

            await
                _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered DxiFileManager.UploadTask: BatchLogItemDTO.Id = \"{1}\" BatchLogItemDTO.Type = \"{2}\" BatchLogItemDTO.Parameter= \"{3}\" ", guid,
                    item.Id, item.Type,item.Parameter);

            // The code is passed on to GetAdviceType, which maps 0 to 4 to named advice types and
            // anything else to "noadvice".
            int adviceTypeCode = BatchLogUtil.GetAdviceTypeCode(item);

            // Express execution is chosen by the session type alone; the file content does not
            // affect it.
            bool isExpress = (item.Type == SessionTypeDTO.OutDtaEil);

            DxiResponse<string> response = await this.DtaUpload(contractDetailDto, item, adviceTypeCode, isExpress);

            var returnResult = new ExeResult();
            returnResult.Result.ResultCode = response.Result.ResultCode;
            // The status has only two outcomes here. Any non-OK bank result, whatever its code,
            // becomes IspFatalError, unlike the download paths, which map codes through
            // GetEsrExeStatus or GetMt940ExeStatus.
            returnResult.Status = (response.Result.IsOk ? ExeStatus.IspContinue : ExeStatus.IspFatalError);
            returnResult.Result.ResultDescription = response.Result.ResultDescription;

            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit DxiFileManager.UploadTask: \"{1}\"", guid, returnResult);

            return returnResult;
        }

        /// <summary>
        /// Confirms a downloaded file with the bank by dispatching on the session type. Only InEsr
        /// and InMt940 are handled; any other value reaches the NotSupportedException below.
        /// </summary>
        public async Task<DxiResponse<string>> UpdateFileStatus(SessionTypeDTO sessionType, string fileName,
            string fileId, int transactionIdCounter)
        {
            switch (sessionType)
            {
                case SessionTypeDTO.InEsr:
                    return await this.UpdateEsrFileTask(transactionIdCounter, fileName, fileId);

                case SessionTypeDTO.InMt940:
                    return await this.UpdateMt940FileTask(transactionIdCounter, fileName, fileId);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the "doNotConfirmDownloads" app setting and inverts it. A missing or empty setting
        /// gives true, "true" gives false, and "false" or an unparsable value such as "yes" gives
        /// true, because a failed TryParse leaves the bool false.
        /// </summary>
        public bool DownloadedFileMustBeConfirmed()
        {
            string doNotConfirmDownloadsSetting;
            _helperManager.ConfigManager.AppSettings.TryGetValue("doNotConfirmDownloads", out doNotConfirmDownloadsSetting);

            if (String.IsNullOrEmpty(doNotConfirmDownloadsSetting))
            {
                return true;
            }

            bool doNotConfirmDownloadsSettingBool;
            Boolean.TryParse(doNotConfirmDownloadsSetting, out doNotConfirmDownloadsSettingBool);

            return (doNotConfirmDownloadsSettingBool == false);
        }

        /// <summary>
        /// Asks the bank for the list of available ESR files. Parsing into FileListEntry items
        /// happens in the HTTP manager's GetEsrFileListTask; this method only builds the request
        /// and logs the outcome.
        /// </summary>
        public async Task<DxiResponse<List<FileListEntry>>> GetEsrFileListTask(int transactionIdCounter)
        {
            var guid = Guid.NewGuid().ToString();

            // File-list requests use the seed "9". With counter 42 the id is "9" followed by 31
            // zeros and then "42", 34 characters in all.
            var transactionId = GetTransactionId("9", transactionIdCounter);
            var zedGetFileListRequest = DxiConverter.GetZedGetFileListRequest(this._languageCode, this._vendorApp,
                this._vendorVersion, transactionId);

            var request = new DxiRequest
            {
                Type = RequestType.DownloadEsrFileList,
                DownloadEsrFileList = zedGetFileListRequest,
                LogGuid = guid
            };

            DxiResponse<List<FileListEntry>> response = await this._httpRequestManager.ExecuteHandledTask(guid,
                this._httpRequestManager.GetEsrFileListTask, request);

            // Each field is guarded so logging works even when the response, its Result or its
            // Data is null. Missing values log as empty strings and the file count as "0".
            await this._ftxLogger.InfoTask(this._logType,
                "IsOk = \"{0}\" ResultCode = \"{1}\" ResultDescription = \"{2}\" NoOfFiles = \"{3}\"",
                response != null && response.Result != null ? response.Result.IsOk.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultCode.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultDescription : string.Empty,
                response != null && response.Data != null ? response.Data.Count.ToString() : "0"
                );

            return response;
        }

        /// <summary>
        /// Downloads one ESR file by name and account. The raw response string is parsed only when
        /// the bank reports success; otherwise Data is returned as null with the bank's Result.
        /// </summary>
        public async Task<DxiResponse<DxFileResponse>> GetEsrFileTask(string fileName, string accountNumber, int transactionIdCounter)
        {
            var guid = Guid.NewGuid().ToString();

            await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Entered DxiFileManager.GetEsrFileTask", guid);

            // Both single-file downloads, ESR and MT940, use the seed "GetFiles"; only the counter
            // separates their transaction ids.
            var transactionId = GetTransactionId("GetFiles", transactionIdCounter);
            var zedGetFileRequest = DxiConverter.GetZedGetFileRequest(fileName, accountNumber, this._languageCode,
                this._vendorApp, this._vendorVersion, transactionId);

            var request = new DxiRequest { Type = RequestType.DownloadBesr, DownloadEsrFile = zedGetFileRequest, LogGuid = guid };

            await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Message = \"POST request to DirectNet\"",
                guid);

            // BasicRequestTask returns the raw body as a string, which XmlResponseHandler turns
            // into a DxFileResponse below.
            DxiResponse<string> response = await this._httpRequestManager.ExecuteHandledTask(guid,
                this._httpRequestManager.BasicRequestTask, request);

            await this._ftxLogger.InfoTask(this._logType,
                "LogGuid = \"{0}\" TransactionResult.IsOk = \"{1}\" TransactionResult.ResultCode = \"{2}\" TransactionResult.ResultDescription = \"{3}\"",
                guid,
                response != null && response.Result != null ? response.Result.IsOk.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultCode.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultDescription : string.Empty
                );

            var transactionResult = new DxiResponse<DxFileResponse>();
            // The Result object is shared with the inner response, not copied, so callers see the
            // same instance.
            transactionResult.Result = response.Result;
            
            if (!response.Result.IsOk)
            {
                transactionResult.Data = null;

                await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Exit DxiFileManager.GetEsrFileListTask", guid);

                return transactionResult;
            }

            // Parsing only runs on the success path, so XmlResponseHandler never sees an error
            // body from this method.
            var esrFile = XmlResponseHandler.GetEsrFile(response.Data);
            transactionResult.Data = esrFile;

            await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Exit DxiFileManager.GetEsrFileListTask", guid);

            return transactionResult;
        }

        /// <summary>
        /// Confirms an ESR file with the bank by file id and name. It returns the raw string
        /// response, whose Result carries the bank's outcome.
        /// </summary>
        private async Task<DxiResponse<string>> UpdateEsrFileTask(int transactionIdCounter, string fileName, string fileId)
        {
            var guid = Guid.NewGuid().ToString();

            await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Entered DxiFileManager.UpdateEsrFileTask", guid);

            // The seed "UpdFStatus" has 10 characters, so for counter 7 the id is "UpdFStatus"
            // padded with 23 zeros and then "7".
            var transactionId = GetTransactionId("UpdFStatus", transactionIdCounter);

            var zedStatusUpdateRequest = DxiConverter.GetZedStatusUpdateRequest(this._languageCode, this._vendorApp,
                this._vendorVersion, transactionId, fileId, fileName);

            DxiRequest request = new DxiRequest { Type = RequestType.UpdateEsrFileStatus, EsrStatusUpdateRequest = zedStatusUpdateRequest, LogGuid = guid };

            await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Message = \"POST request to DirectNet\"",
                guid);

            DxiResponse<string> response = await this._httpRequestManager.ExecuteHandledTask(guid,
                this._httpRequestManager.BasicRequestTask, request);

            await this._ftxLogger.InfoTask(this._logType,
                "LogGuid = \"{0}\" Exit DxiFileManager.UpdateEsrFileTask: TransactionResult.IsOk = \"{1}\" TransactionResult.ResultCode = \"{2}\" TransactionResult.ResultDescription = \"{3}\"",
                guid,
                response != null && response.Result != null ? response.Result.IsOk.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultCode.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultDescription : string.Empty
                );

            return response;
        }

        /// <summary>
        /// Confirms an MT940 file with the bank. It follows the same steps as the ESR update but
        /// uses the "mt940" seed, the MT940 converter method and the UpdateMt940FileStatus request
        /// type.
        /// </summary>
        private async Task<DxiResponse<string>> UpdateMt940FileTask(int transactionIdCounter, string fileName, string fileId)
        {
            var guid = Guid.NewGuid().ToString();

            var transactionId = GetTransactionId("mt940", transactionIdCounter);

            var mt940StatusUpdateRequest = DxiConverter.GetMt940StatusUpdateRequest(this._languageCode, this._vendorApp,
                this._vendorVersion, transactionId, fileId, fileName);

            DxiRequest request = new DxiRequest { Type = RequestType.UpdateMt940FileStatus, Mt940StatusUpdateRequest = mt940StatusUpdateRequest, LogGuid = guid };

            DxiResponse<string> response = await this._httpRequestManager.ExecuteHandledTask(guid,
                this._httpRequestManager.BasicRequestTask, request);

            await this._ftxLogger.InfoTask(this._logType,
                "Exit DxiFileManager.UpdateMt940FileTask: IsOk = \"{0}\" ResultCode = \"{1}\" ResultDescription = \"{2}\"",
                response != null && response.Result != null ? response.Result.IsOk.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultCode.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultDescription : string.Empty
                );

            return response;
        }

        /// <summary>
        /// Downloads one MT940 file. Unlike GetEsrFileTask, the typed GetMt940FileTask on the HTTP
        /// manager already yields a DxFileResponse, so the response is returned as is, whatever its
        /// result.
        /// </summary>
        public async Task<DxiResponse<DxFileResponse>> GetMt940FileTask(string fileName, string accountNumber, int transactionIdCounter)
        {
            var guid = Guid.NewGuid().ToString();

            await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Entered DxiFileManager.GetMt940FileTask",
                guid);

            var transactionId = GetTransactionId("GetFiles", transactionIdCounter);
            var mt940GetFileRequest = DxiConverter.GetMT940GetFileRequest(fileName, accountNumber, this._languageCode,
                this._vendorApp, this._vendorVersion, transactionId);

            var request = new DxiRequest
            {
                Type = RequestType.DownloadMt940,
                DownloadMT940File = mt940GetFileRequest,
                LogGuid = guid
            };

            await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Message = \"POST request to DirectNet\"", guid);

            var response = await this._httpRequestManager.ExecuteHandledTask(guid, this._httpRequestManager.GetMt940FileTask, request);

            await this._ftxLogger.InfoTask(_logType,
                "LogGuid = \"{0}\" TransactionResult.IsOk = \"{1}\" TransactionResult.ResultCode = \"{2}\" TransactionResult.ResultDescription = \"{3}\"",
                guid,
                response != null && response.Result != null ? response.Result.IsOk.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultCode.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultDescription : string.Empty
                );

            await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Exit DxiFileManager.GetMt940FileTask", guid);

            return response;
        }

        /// <summary>
        /// Lists MT940 files with the same "9" seed as the ESR list. Parsing is done by the HTTP
        /// manager's GetMt940FileListTask.
        /// </summary>
        public async Task<DxiResponse<List<FileListEntry>>> GetMt940FileListTask(int transactionIdCounter)
        {
            var guid = Guid.NewGuid().ToString();

            var transactionId = GetTransactionId("9", transactionIdCounter);
            var mt940GetFileListRequest = DxiConverter.GetMT940GetFileListRequest(_languageCode, _vendorApp,
                _vendorVersion, transactionId);

            var request = new DxiRequest
            {
                Type = RequestType.DownloadMt940FileList,
                DownloadMT940FileList = mt940GetFileListRequest,
                LogGuid = guid
            };

            var response = await this._httpRequestManager.ExecuteHandledTask(guid, this._httpRequestManager.GetMt940FileListTask, request);

            await this._ftxLogger.InfoTask(_logType,
                "IsOk = \"{0}\" ResultCode = \"{1}\" ResultDescription = \"{2}\" NoOfFiles = \"{3}\"",
                response != null && response.Result != null ? response.Result.IsOk.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultCode.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultDescription : string.Empty,
                response != null && response.Data != null ? response.Data.Count.ToString() : "0"
                );

            return response;
        }

        /// <summary>
        /// Fetches the batch item's DTA file, builds and sends the upload request, and stores the
        /// bank's response text on the batch item as a "DXI" .txt file.
        /// </summary>
        private async Task<DxiResponse<string>> DtaUpload(ContractDetailDTO contractDetail, BatchLogItemDTO item, int adviceTypeCode, bool isExpress)
        {
            var guid = Guid.NewGuid().ToString();

            await
                _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered DxiFileManager.DtaUpload: BatchLogItemDTO.Id = \"{1}\" BatchLogItemDTO.Type = \"{2}\"", guid,
                    item.Id, item.Type);

            // Response is returned as null only if no exception occurred and the HTTP manager
            // itself returned null.
            DxiResponse<string> response = null;
            ExceptionDispatchInfo exceptionDispatchInfo = null;

            try
            {
                // The file is requested with the DTA extension. An empty or missing result makes
                // GetDtaUploadFileRequest throw ArgumentException, which is logged and rethrown
                // below.
                FileInfoExt fileInfo = await
                    this._fileManager.DownloadFileFromIntraServiceTask(item, FileExtension.DTA);

                var request = new DxiRequest();
                request.LogGuid = guid;

                request.Type = RequestType.UploadDta;

                var dtaUploadFileRequest = await this.GetDtaUploadFileRequest(fileInfo, adviceTypeCode, isExpress);

                request.DtaUploadFileRequest = dtaUploadFileRequest;

                response = await _httpRequestManager.ExecuteHandledTask(guid,
                    _httpRequestManager.DtaUploadRequestTask, request);

                await _ftxLogger.InfoTask(_logType,
                    "LogGuid = \"{0}\" TransactionResult.IsOk = \"{1}\" TransactionResult.ResultCode = \"{2}\" TransactionResult.ResultDescription = \"{3}\"",
                    guid,
                    response != null && response.Result != null ? response.Result.IsOk.ToString() : string.Empty,
                    response != null && response.Result != null ? response.Result.ResultCode.ToString() : string.Empty,
                    response != null && response.Result != null ? response.Result.ResultDescription : string.Empty
                    );

                // The response file name is derived from the original upload name, so each
                // upload's answer can be traced back to its source file.
                string fileName = await
                    this._fileManager.GenerateResponseFileNameTask("DXI", fileInfo.FtxFileInfo.OriginalName, "txt");

                // Storing the response file does not change the bank result. On failure it is only
                // logged, and a note is appended to ResultDescription, so UploadTask still reports
                // IspContinue if the upload itself succeeded.
                if (
                    !await
                        this._fileManager.AddFile2BatchLogItem(item, contractDetail, fileName, response.Data,
                            "AUTO.PTK.DNT"))
                {
                    await _ftxLogger.ErrorTask(_logType, "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"", guid);
                    
                    if (response != null && response.Result != null)
                    {
                        response.Result.ResultDescription = response.Result.ResultDescription + "; Response file is NOT added to BatchLogItemDTO";
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is captured and handled after the catch block, so the fatal log is
                // awaited first and then rethrown with its original stack trace by
                // ExceptionDispatchInfo.Throw.
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
            }

            if (exceptionDispatchInfo != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, exceptionDispatchInfo.SourceException, "LogGuid = \"{0}\"  Exception in DtaUpload: ", guid);

                exceptionDispatchInfo.Throw();
            }

            await
                    _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit DxiFileManager.DtaUpload", guid);

            return response;
        }

        /// <summary>
        /// Builds the DirectNet DTA request from the file, cutting string fields to fixed maximum
        /// lengths and choosing advice and execution types.
        /// </summary>
        private async Task<DtaUploadFileRequest> GetDtaUploadFileRequest(FileInfoExt fileInfoExt, int adviceTypeCode, bool isExpress)
        {
            // Null info, null bytes and zero-length content are all rejected before any field is
            // read.
            if (fileInfoExt == null || fileInfoExt.ContentBytes == null || fileInfoExt.ContentBytes.Length == 0)
            {
                throw new ArgumentException("Not specified file");
            }

            var dtaUploadFileRequest = new DtaUploadFileRequest();

            dtaUploadFileRequest.Header.Language = _languageCode;
            dtaUploadFileRequest.Header.VendorApp = _vendorApp;
            // A 12-character version such as "1.2.3.45678A" becomes "1.2.3.4567"; shorter values
            // pass through unchanged.
            dtaUploadFileRequest.Header.VendorAppVersion = (_vendorVersion.Length > 10) ? _vendorVersion.Substring(0, 10) : _vendorVersion;

            // Local time in invariant culture with dots between date parts, for example
            // "2024.01.05 14:03:09" shows the format.
            dtaUploadFileRequest.RequestContent.ClientTimestamp = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss", CultureInfo.InvariantCulture);
            dtaUploadFileRequest.RequestContent.Transaction = "dta";
            // The transaction id is the original file name cut to 35 characters, with backslashes
            // turned into forward slashes after the cut, so "a\\b.dta" becomes "a/b.dta".
            dtaUploadFileRequest.RequestContent.TransactionId = ((fileInfoExt.FtxFileInfo.OriginalName.Length > 35)
                ? fileInfoExt.FtxFileInfo.OriginalName.Substring(0, 35)
                : fileInfoExt.FtxFileInfo.OriginalName).Replace("\\", "/");
            
            DtaUploadFileRequestParams dtaUploadFileRequestParams = dtaUploadFileRequest.RequestContent.DtaUploadFileRequestParams;

            // Filename keeps up to 149 characters and, unlike Alias and TransactionId, keeps
            // backslashes.
            dtaUploadFileRequestParams.Filename = (fileInfoExt.FtxFileInfo.OriginalName.Length > 149)
                ? fileInfoExt.FtxFileInfo.OriginalName.Substring(0, 149) : fileInfoExt.FtxFileInfo.OriginalName;

            // Alias keeps up to 49 characters; a 60-character name is cut to its first 49.
            dtaUploadFileRequestParams.Alias = (fileInfoExt.FtxFileInfo.OriginalName.Length > 49)
                ? fileInfoExt.FtxFileInfo.OriginalName.Substring(0, 49) : fileInfoExt.FtxFileInfo.OriginalName;

            dtaUploadFileRequestParams.Alias = dtaUploadFileRequestParams.Alias.Replace("\\", "/");

            // The code is mapped even for XML files, whose advice type is then overwritten just
            // below.
            dtaUploadFileRequestParams.DtaAdviceType = await this.GetAdviceType(adviceTypeCode);


            // ISO-8859-1 maps each byte to exactly one character, so the string length equals the
            // byte count and no byte is rejected.
            string dtaContentString = Encoding.GetEncoding("ISO-8859-1").GetString(fileInfoExt.ContentBytes, 0, fileInfoExt.ContentBytes.Length);


            // Content containing an XML declaration is treated as an XML payment file, and the
            // advice type "asInstructedInFile" is used.
            if (dtaContentString.Contains("<?xml"))
            {
                dtaUploadFileRequestParams.DtaAdviceType = "asInstructedInFile";

                await _ftxLogger.DebugTask(_logType, "Advice type selected for Pain001 file - 'asInstructedInFile' ");
            }

            // & -> +, < -> ., > -> .
            if (!string.IsNullOrEmpty(dtaContentString) && !dtaContentString.Contains("<?xml"))
            {
                dtaContentString = dtaContentString.Replace('&', '+');
                dtaContentString = dtaContentString.Replace('<', '.');
                dtaContentString = dtaContentString.Replace('>', '.');

            }


            // XML content is sent unchanged; other content has the three characters replaced as
            // noted above before being sent.
            dtaUploadFileRequestParams.DtaContent = dtaContentString;
            

            // Only SessionTypeDTO.OutDtaEil sets isExpress. Every other upload runs as
            // "normal".
            dtaUploadFileRequestParams.DtaExecutionType = (isExpress) ? "express" : "normal";

            return dtaUploadFileRequest;
        }

        /// <summary>
        /// Maps the numeric advice code to the DirectNet advice name, logging both input and
        /// output.
        /// </summary>
        private async Task<string> GetAdviceType(int code)
        {
            await
                _ftxLogger.DebugTask(_logType, "Advice type selected : " + (code).ToString());

            string returnAdvice="";
            switch (code)
            {
                case 0:
                    returnAdvice = "noadvice";
                    break;
                case 1:
                    returnAdvice = "collective";
                    break;
                case 2:
                    returnAdvice = "detailed";
                    break;
                case 3:
                    returnAdvice = "individualBooking";
                    break;
                case 4:
                    returnAdvice = "individualBookingWithoutAdvice";
                    break;
                // Negative and unknown codes fall back to the same value as code 0.
                default:
                    returnAdvice = "noadvice";
                    break;
            }
            await
                _ftxLogger.DebugTask(_logType, "Mapped advice type :" + returnAdvice);

            return returnAdvice;
        }

        /// <summary>
        /// Builds a fixed 34-character id when the seed fits: the seed is padded with '0' to 34
        /// minus the counter's digit count, then the counter is appended.
        /// </summary>
        private string GetTransactionId(string transactionIdSeed, int transactionIdCounter)
        {
            // A negative counter's minus sign counts as a digit here; counter -5 leaves 32 places.
            int availableLen = 34 - transactionIdCounter.ToString().Length;
            // PadRight never shortens, so a seed longer than the available length yields an id
            // longer than 34 characters.
            return transactionIdSeed.PadRight(availableLen, '0') + transactionIdCounter;
        }

        /// <summary>
        /// Sends the same ESR list request as GetEsrFileListTask but through BasicRequestTask. The
        /// body is not parsed, and only the transaction result is returned.
        /// </summary>
        public async Task<TransactionResult> DownloadEsrFileListTask(int transactionIdCounter)
        {
            var guid = Guid.NewGuid().ToString();

            await this._ftxLogger.DebugTask(this._logType, "LogGuid = \"{0}\" Entered DxiFileManager.DownloadEsrFileListTask", guid);

            var transactionId = GetTransactionId("9", transactionIdCounter);
            var zedGetFileListRequest = DxiConverter.GetZedGetFileListRequest(this._languageCode, this._vendorApp,
                this._vendorVersion, transactionId);

            var request = new DxiRequest { Type = RequestType.DownloadEsrFileList, DownloadEsrFileList = zedGetFileListRequest, LogGuid = guid };

            DxiResponse<string> response = await this._httpRequestManager.ExecuteHandledTask(guid,
                this._httpRequestManager.BasicRequestTask, request);

            await this._ftxLogger.InfoTask(this._logType,
                "LogGuid = \"{0}\" Exit DxiFileManager.DownloadEsrFileListTask: TransactionResult.IsOk = \"{1}\" TransactionResult.ResultCode = \"{2}\" TransactionResult.ResultDescription = \"{3}\"",
                guid,
                response != null && response.Result != null ? response.Result.IsOk.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultCode.ToString() : string.Empty,
                response != null && response.Result != null ? response.Result.ResultDescription : string.Empty
                );

            return response.Result;
        }

        /// <summary>
        /// Maps a bank response code for ESR downloads to a job status. 0 continues, 101 and 102
        /// mean no more data, 998 and 999 terminate, and every other code is fatal.
        /// </summary>
        public static ExeStatus GetEsrExeStatus(int responseCode)
        {
            switch (responseCode)
            {
                case 0:
                    return ExeStatus.IspContinue;

                case 101:
                case 102:
                    return ExeStatus.IspNoMoreData;

                case 998:
                case 999:
                    return ExeStatus.IspTerminate;

                default:
                    return ExeStatus.IspFatalError;
            }
        }

        /// <summary>
        /// Maps an MT940 response code to a job status. This differs from the ESR table: 101 is
        /// fatal here, while 121 and 122 also mean no more data.
        /// </summary>
        public static ExeStatus GetMt940ExeStatus(int responseCode)
        {
            switch (responseCode)
            {
                case 0:
                    return ExeStatus.IspContinue;

                case 102:
                case 121:
                case 122:
                    return ExeStatus.IspNoMoreData;

                case 998:
                case 999:
                    return ExeStatus.IspTerminate;

                default:
                    return ExeStatus.IspFatalError;
            }
        }

        /// <summary>
        /// True for characters from space (32) up to and including 127, so tab and newline are not
        /// printable here, while 127 is.
        /// </summary>
        private bool IsPrintableCharacter(char candidate)
        {
            return candidate >= ' ' && candidate <= 127;
        }
    }
}

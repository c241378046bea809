/*
 * Downloads electronic documents for one contract over the DirectNet XML interface and stores them
 * through the file manager. Download creates an output file, asks the bank for the list of pending
 * documents, fetches each listed document, and decodes its hex-encoded content into attached PDF
 * files. For each downloaded entry it sends a "successful" status update. Entries that fail to
 * download are removed from an editable XML copy of the list, and that copy is then written to the
 * output file and confirmed. Every request passes through one serialize-post-deserialize path and
 * takes a fresh transaction id from the counter in the shared session data.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.EDocs;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet.SessionTypes {
    /// <summary>
    /// Handles only the InEDoc session type; all protocol calls and result mapping for that flow
    /// live in this class.
    /// </summary>
    public class EDocsHandler {
        /// <summary>
        /// Supplied by the caller and holds the transaction id counter, which this class reads and
        /// advances before every request it builds.
        /// </summary>
        private SessionSharedData _sharedData;
        private IFtxIntraService _ftxIntra;
        /// <summary>
        /// Supplies both the configuration lookup for the target URL and the HTTP client that
        /// performs every post.
        /// </summary>
        private IHelperManager _specificPlatform;
        private IFtxLogManager _logger;
        private LogType _logType;
        /// <summary>
        /// Creates the output file, attaches each decoded document to it, deletes it on early
        /// failure and confirms it at the end.
        /// </summary>
        private FileManager _fileManager;
        /// <summary>
        /// Gives the vendor application, version and language sent in every request header, plus
        /// the proxy address and proxy credentials.
        /// </summary>
        private DxiParams _dxiParams;

        public EDocsHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, FileManager fileManager, DxiParams dxiParams, SessionSharedData sharedData) {
            _ftxIntra = ftxIntraService;
            _logger = ftxLogger;
            _logType = logType;
            _specificPlatform = specificPlatform;
            _sharedData = sharedData;
            _fileManager = fileManager;
            _dxiParams = dxiParams;
        }

        /// <summary>
        /// Returns an ExeResult whose Status tells the caller how to proceed. A transport or local
        /// failure gives IspFatalError, a nonzero bank code gives IspTerminate, an empty list gives
        /// IspNoMoreData, and a full pass gives IspContinue. A wrong batch type throws instead of
        /// returning.
        /// </summary>
        public async Task<ExeResult> Download(ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem) {
            // One GUID per call ties together all log lines of this download, including those
            // written by the helper methods it passes the GUID to.
            var logGuid = Guid.NewGuid().ToString();
            await _logger.DebugTask(_logType, "LogGuid = \"{0}\" Entered EDocsHandler.Download: ContractDetailDTO.Number = \"{1}\" BatchLogItemDTO.Id = \"{2}\"", logGuid, contractDetail.Number, batchLogItem.Id);

            #region Check that BatchLogItemDTO.Type exist in SessionType
            // Any other session type is rejected with an exception rather than a result, so the
            // caller must route only InEDoc items here.
            if (batchLogItem.Type != SessionTypeDTO.InEDoc) {
                await _logger.FatalTask(LogType.Application, "LogGuid = \"{0}\" Exception in EDocsHandler.Download: Message = \"BatchLogItemDTO.Type not supported!\"", logGuid);
                throw new NotSupportedException("BatchLogItemDTO.Type not supported!");
            }
            #endregion

            #region Create file for downloaded content
            // The output file is created before any network call. Each early exit that follows
            // deletes it again, so a failed list request leaves no empty file behind.
            var fileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
            if (fileInfo == null) {
                var noFileResult = new ExeResult();
                noFileResult.Result.ResultCode = 99;
                noFileResult.Result.ResultDescription = "Not possible to get a file for downloaded content.";
                noFileResult.Status = Contracts.BankProtocols.ExeStatus.IspFatalError;

                await _logger.FatalTask(_logType, "LogGuid = \"{0}\" Exit EDocsHandler.Download: ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid, noFileResult.Result.ResultCode, noFileResult.Result.ResultDescription, noFileResult.Status);

                return noFileResult;
            }
            #endregion

            #region Declare variables
            string transactionId;
            CommResponse commResponse;
            ExeResult exeResult;
            Result result;
            #endregion

            #region 1. Build downloadfilereqest/sign get EDocsGetfileListEntryType
            // The id is derived from the "edocs" seed and the current counter. The counter is then
            // advanced, so the list request, each download and each status update all carry
            // distinct ids.
            transactionId = _sharedData.GetTransactionIdWithSeed("edocs", _sharedData.TransactionIdCounter);
            _sharedData.TransactionIdCounter += 1;                                                                     // Each change of transactionId should iterate SessionSharedData.TransactionIdCounter
            // The timestamp uses "HH", the 24-hour clock, and DateTime.Now, the local time.
            var request = new EDocsGetFileListRequest(_dxiParams.VendorApplication, _dxiParams.VendorVersion, _dxiParams.LanguageCode, DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), transactionId, "0");
            commResponse = await GetEDocsGetFileListTask(logGuid, request);
            // A nonzero code here comes from the Toolbox wrapper, meaning the post or
            // serialization threw. It is therefore treated as a fatal transport failure rather
            // than a bank answer.
            if (commResponse.Result.ResultCode != 0) {
                await _fileManager.DeleteFileTask(fileInfo.FullFilePath);
                exeResult = new ExeResult();
                exeResult.Result.ResultCode = commResponse.Result.ResultCode;
                exeResult.Result.ResultDescription = commResponse.Result.ResultDescription;
                exeResult.Status = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.ExeStatus.IspFatalError;

                await _logger.DebugTask(_logType, "LogGuid = \"{0}\" Exit EDocsHandler.Download:ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                   exeResult.Result.ResultCode,
                                                                                   exeResult.Result.ResultDescription,
                                                                                   exeResult.Status);
                return exeResult;
            }
            // Yields null when the XML cannot be read. GetResult below turns that null into code
            // 99, so the entry-list checks after it never see a null response.
            var fileListResponse = await Deserialize<EDocsGetFileListResponse>(logGuid, commResponse.Data);
            #endregion

            #region 2. Read file list and get edocs if not empty
            // A code reported by the bank itself, or a 99 for an unreadable or incomplete reply,
            // ends the session with IspTerminate instead of IspFatalError.
            result = GetResult(fileListResponse);
            if (result.ResultCode != 0) {
                await _fileManager.DeleteFileTask(fileInfo.FullFilePath);
                exeResult = new ExeResult();
                exeResult.Result.ResultCode = result.ResultCode;
                exeResult.Result.ResultDescription = result.ResultDescription;
                exeResult.Status = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.ExeStatus.IspTerminate;

                await _logger.DebugTask(_logType, "LogGuid = \"{0}\" Exit EDocsHandler.Download:ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                    exeResult.Result.ResultCode,
                                                                                    exeResult.Result.ResultDescription,
                                                                                    exeResult.Status);
                return exeResult;
            }

            // Missing entry containers and an empty list are all treated alike: the file is
            // deleted and the call reports success with no data.
            if (fileListResponse.ResponseContent.EDocsGetFilelistResponseEntries == null || fileListResponse.ResponseContent.EDocsGetFilelistResponseEntries.EDocsFileListEntries == null || fileListResponse.ResponseContent.EDocsGetFilelistResponseEntries.EDocsFileListEntries.Count == 0) {
                await _fileManager.DeleteFileTask(fileInfo.FullFilePath);
                exeResult = new ExeResult();
                exeResult.Result.ResultCode = 0;
                exeResult.Result.ResultDescription = "No data.";
                exeResult.Status = Contracts.BankProtocols.ExeStatus.IspNoMoreData;

                await _logger.DebugTask(_logType, "LogGuid = \"{0}\" Exit EDocsHandler.Download:ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                    exeResult.Result.ResultCode,
                                                                                    exeResult.Result.ResultDescription,
                                                                                    exeResult.Status);
                return exeResult;
            }
            #endregion

            #region 3. Loop throug each EDocs and download
            // Null marks "no failure yet". The final block checks it to decide between a fresh
            // success result and the failure result set by a break below.
            exeResult = null;
            // The raw list XML is parsed a second time into an editable tree. This must happen
            // before the loop, because commResponse is reused for every download and status reply.
            var eDocsFileListContent = XDocument.Parse(commResponse.Data);
            if (eDocsFileListContent.Root == null) {                                                                   // XML structure is invalid!
                await _fileManager.DeleteFileTask(fileInfo.FullFilePath);
                exeResult = new ExeResult();
                exeResult.Result.ResultCode = 99;
                exeResult.Result.ResultDescription = "EDocsGetFileListResponse xml structure is invalid!";
                exeResult.Status = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.ExeStatus.IspFatalError;
                await _logger.DebugTask(_logType, "LogGuid = \"{0}\" Exit EDocsHandler.Download:ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                    exeResult.Result.ResultCode,
                                                                                    exeResult.Result.ResultDescription,
                                                                                    exeResult.Status);
                return exeResult;
            }
            // The loop walks the deserialized entry objects while elements are removed from the
            // separate XDocument tree, so those removals do not disturb the enumeration.
            foreach (var eDocEntry in fileListResponse.ResponseContent.EDocsGetFilelistResponseEntries.EDocsFileListEntries) {
                EDocsDownloadFileResponse downloadFileResponse;
                transactionId = _sharedData.GetTransactionIdWithSeed("edocs", _sharedData.TransactionIdCounter);       
                _sharedData.TransactionIdCounter += 1;                                                                 // Each change of transactionId should iterate SessionSharedData.TransactionIdCounter
                // Document id, recipient CIF, DocIdChar and modify ticket are taken unchanged from
                // the list entry, tying each download to exactly one listed document.
                var downLoadRequest = new EDocsDownloadFileRequest(_dxiParams.VendorApplication, _dxiParams.VendorVersion, _dxiParams.LanguageCode, DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), 
                                                                   transactionId, eDocEntry.DocumentId, eDocEntry.RecipientCif, eDocEntry.DocIdChar, eDocEntry.ModifyTicket);

                commResponse = await EDocsDownloadFileTask(logGuid, downLoadRequest);
                // When the post itself fails, the document is skipped rather than aborting the
                // run. Its entry is dropped from the saved list, and the loop moves on to the next
                // entry.
                if (commResponse.Result.ResultCode != 0) {
                    await _logger.ErrorTask(_logType, "LogGuid = \"{0}\" EDocsDownloadFileTask failed: EDocsFileListEntryType.DocumentId = \"{1}\"", logGuid, eDocEntry.DocumentId);
                    // The element is matched on both DocumentID and AccountNumber, so the entry
                    // removed is the one for this account.
                    var toRemove = eDocsFileListContent.Root.Descendants("EDocsFileListEntry").First(s => s.Element("DocumentID") != null 
                                                                                                        && s.Element("DocumentID").Value == eDocEntry.DocumentId 
                                                                                                        && s.Element("AccountNumber") != null 
                                                                                                        && s.Element("AccountNumber").Value == eDocEntry.AccountNumber);
                    toRemove.Remove();
                    continue;
                }
                downloadFileResponse = await Deserialize<EDocsDownloadFileResponse>(logGuid, commResponse.Data);
                result = GetResult(downloadFileResponse);
                // Only a zero bank code leads to saving files and sending a status update. Any
                // other code goes to the else branch and is handled like a failed post.
                if (result.ResultCode == 0) {
                    foreach (var eDocsFile in downloadFileResponse.ResponseContent.EDocsDownloadFileResponseParams.EDocsFiles) {
                        // Files with no content are skipped silently. They are not counted as
                        // failures, and the status update is still sent for the entry.
                        if (string.IsNullOrEmpty(eDocsFile.FileContent)) {
                            continue;
                        }
                        #region Decode and save edocs
                        // The text is read as pairs of hexadecimal characters, one byte per pair
                        // taken at even offsets. For example, "0aff" gives x = 0 → 0x0a = 10 and x
                        // = 2 → 0xff = 255, so the array holds 2 bytes.
                        var content = (from x in Enumerable.Range(0, eDocsFile.FileContent.Length) where x % 2 == 0 select Convert.ToByte(eDocsFile.FileContent.Substring(x, 2), 16)).ToArray();
                        var stream = new MemoryStream(content);
                        // Each decoded file is registered as a "pdf" attachment under the output
                        // file's FileId, linking it to this contract and batch item.
                        var fileInfoEdoc = await _fileManager.AttachDocumentTask(eDocsFile.FileName, "pdf", fileInfo.FileId, contractDetail, batchLogItem);

                        // A failed write returns at once with code 104. This skips the status
                        // update for this entry, the remaining entries, and the saving and
                        // confirming of the file list below.
                        if (await _fileManager.CopyStreamToLocalStorage(stream, fileInfoEdoc.FullFilePath, false) == false) {
                            exeResult = new ExeResult();
                            exeResult.Result.ResultCode = 104;
                            exeResult.Result.ResultDescription = string.Format("Cannot open file {0}", fileInfoEdoc.FullFilePath);
                            exeResult.Status = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.ExeStatus.IspFatalError;
                            await _logger.DebugTask(_logType, "LogGuid = \"{0}\" Exit EDocsHandler.Download:ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                exeResult.Result.ResultCode,
                                                                                exeResult.Result.ResultDescription,
                                                                                exeResult.Status);
                            return exeResult;
                        }
                        stream = null;
                        fileInfoEdoc = null;
                        #endregion
                    }
                    // The status update is sent once per entry, only after all of its non-empty
                    // files were written. It passes back the same modify ticket that the download
                    // used.
                    transactionId = _sharedData.GetTransactionIdWithSeed("edocs", _sharedData.TransactionIdCounter);
                    _sharedData.TransactionIdCounter += 1;                                                             // Each change of transactionId should iterate SessionSharedData.TransactionIdCounter
                    var eDocStatusUpdateRequest = new EDocsStatusUpdateRequest(_dxiParams.VendorApplication, _dxiParams.VendorVersion, _dxiParams.LanguageCode, DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), 
                                                                               transactionId, eDocEntry.RecipientCif, eDocEntry.DocumentId, "successful", eDocEntry.ModifyTicket);

                    commResponse = await EDocsStatusUpdateTask(logGuid, eDocStatusUpdateRequest);
                    // A failed status post stops the whole loop with IspFatalError. The run still
                    // reaches the block after the loop, which saves the list and confirms the
                    // file.
                    if (commResponse.Result.ResultCode != 0) {
                        exeResult = new ExeResult();
                        exeResult.Status = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.ExeStatus.IspFatalError;
                        exeResult.Result.ResultCode = commResponse.Result.ResultCode;
                        exeResult.Result.ResultDescription = "UpdateFileStatus failed! " +  commResponse.Result.ResultDescription;

                        await _logger.ErrorTask(_logType, "LogGuid = \"{0}\" EDocsStatusUpdateTask failed: ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                                     exeResult.Result.ResultCode,
                                                                                                     exeResult.Result.ResultDescription,
                                                                                                     exeResult.Status);

                        // Entries after this one are neither downloaded nor removed from the XML
                        // copy, so they stay in the saved list.
                        break;
                    }
                    var eDocStatusResponse = await Deserialize<EDocsStatusUpdateResponse>(logGuid, commResponse.Data);
                    result = GetResult(eDocStatusResponse);
                    // Same handling as a failed post, but the bank's own code is kept and the
                    // status is IspTerminate. This also breaks the loop and falls through to the
                    // save and confirm step.
                    if (result.ResultCode != 0) {
                        exeResult = new ExeResult();
                        exeResult.Result.ResultCode = result.ResultCode;
                        exeResult.Result.ResultDescription = result.ResultDescription;
                        exeResult.Status = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.ExeStatus.IspTerminate;

                        await _logger.ErrorTask(_logType, "LogGuid = \"{0}\" EDocsStatusUpdateTask failed: ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                                     exeResult.Result.ResultCode,
                                                                                                     exeResult.Result.ResultDescription,
                                                                                                     exeResult.Status);
                        break;
                    }
                }
                else {
                    // The branch is reached only with a nonzero code, whether the bank refused the
                    // document or its reply could not be read. The entry is logged, removed from
                    // the saved list and skipped.
                    if (result.ResultCode != 0) {
                        await _logger.ErrorTask(_logType, "LogGuid = \"{0}\" EDocsDownloadFileTask failed: EDocsFileListEntryType.DocumentId = \"{1}\" ResultCode = \"{2}\" " +
                                                                                       "ResultDescription = \"{3}\"", logGuid, eDocEntry.DocumentId, result.ResultCode, result.ResultDescription);
                        var toRemove = eDocsFileListContent.Root.Descendants("EDocsFileListEntry").First(s => s.Element("DocumentID") != null 
                                                                                                            && s.Element("DocumentID").Value == eDocEntry.DocumentId 
                                                                                                            && s.Element("AccountNumber") != null 
                                                                                                            && s.Element("AccountNumber").Value == eDocEntry.AccountNumber);
                        toRemove.Remove();
                        continue;
                    }
                }
            }
            #endregion
            #region Extra - Update file content with edocs file list elements deleted - to relaese edocs modify ticket to avoid blocked account situation
            // The tree is written as text after every removal has been made. The saved list
            // therefore holds the original entries minus those whose download failed.
            await _fileManager.AppendLineTask(fileInfo.FullFilePath, eDocsFileListContent.ToString());
            // Confirmation runs on both paths that reach here, the full pass and a loop stopped by
            // a failed status update. Its description is appended to whichever result is returned.
            var exeResultFile = await _fileManager.ConfirmReceivedFile(logGuid, fileInfo);
            // Still null means no break occurred, so the run is reported as a successful
            // IspContinue.
            if (exeResult == null) {
                exeResult = new ExeResult { Status = Contracts.BankProtocols.ExeStatus.IspContinue };
                exeResult.Result = new Result {ResultCode = 0, ResultDescription = "Download successfull!"};
            }
            // Joined with "; ", for example "Download successfull!; " followed by the confirmation
            // text.
            exeResult.Result.ResultDescription += "; " + exeResultFile.ResultDescription;
            // The log level follows the final status: Fatal for IspFatalError, Error for IspError,
            // Debug for anything else.
            if (exeResult.Status == Contracts.BankProtocols.ExeStatus.IspFatalError) {
                await _logger.FatalTask(_logType, "LogGuid = \"{0}\" Exit Dxi.DownloadFileTask: ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                exeResult.Result.ResultCode,
                                                                                exeResult.Result.ResultDescription,
                                                                                exeResult.Status);
            }
            else {
                if (exeResult.Status == Contracts.BankProtocols.ExeStatus.IspError) {
                    await _logger.ErrorTask(_logType, "LogGuid = \"{0}\" Exit Dxi.DownloadFileTask: ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                                    exeResult.Result.ResultCode,
                                                                                                    exeResult.Result.ResultDescription,
                                                                                                    exeResult.Status);
                }
                else {
                    await _logger.DebugTask(_logType, "LogGuid = \"{0}\" Exit Dxi.DownloadFileTask: ResultCode = \"{1}\" ResultDescription = \"{2}\" Status = \"{3}\"", logGuid,
                                                                                                   exeResult.Result.ResultCode,
                                                                                                   exeResult.Result.ResultDescription,
                                                                                                   exeResult.Status);
                }
            }
            #endregion  // Extra - Update file content with edocs file list elements deleted - to relaese edocs modify ticket to avoid blocked account situation
            return exeResult;
        }

        /// <summary>
        /// Reduces a list response to a code and description. A null response, meaning
        /// deserialization failed, and a missing TransactionResult both give 99; otherwise the
        /// bank's own values are copied.
        /// </summary>
        private Result GetResult(EDocsGetFileListResponse response) {
            var result = new Result();
            if (response == null) {                              // Not possible to deserialize response
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! (DxiResponse) - Not possible to deserialize response";
                return result;
            }
            if (response.TransactionResult == null) {            // <TransactionResult> is missing
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! (<TransactionResult>)";
                return result;
            }
            result.ResultCode = response.TransactionResult.ResultCode;
            result.ResultDescription = response.TransactionResult.ResultDescription;
            return result;
        }

        /// <summary>
        /// Same mapping as the list overload, applied to a download reply. Download relies on its
        /// 99 for a null response before it touches ResponseContent.
        /// </summary>
        private Result GetResult(EDocsDownloadFileResponse response) {
            var result = new Result();
            if (response == null) {                              // Not possible to deserialize response
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! (DxiResponse) - Not possible to deserialize response";
                return result;
            }
            if (response.TransactionResult == null) {            // <TransactionResult> is missing
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! (<TransactionResult>)";
                return result;
            }
            result.ResultCode = response.TransactionResult.ResultCode;
            result.ResultDescription = response.TransactionResult.ResultDescription;
            return result;
        }

        /// <summary>
        /// Same mapping for the status update reply. A nonzero result here makes Download break
        /// with IspTerminate.
        /// </summary>
        private Result GetResult(EDocsStatusUpdateResponse response) {
            var result = new Result();
            if (response == null) {                              // Not possible to deserialize response
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! (DxiResponse) - Not possible to deserialize response";
                return result;
            }
            if (response.TransactionResult == null) {            // <TransactionResult> is missing
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! (<TransactionResult>)";
                return result;
            }
            result.ResultCode = response.TransactionResult.ResultCode;
            result.ResultDescription = response.TransactionResult.ResultDescription;
            return result;
        }

        #region Toolbox
        /// <summary>
        /// Serializes the request and posts it, never letting an exception escape. Any exception
        /// becomes ResultCode 99 with the exception message, and Data stays unset.
        /// </summary>
        private async Task<CommResponse> GetEDocsGetFileListTask(string logGuid, EDocsGetFileListRequest request) {
            var commSendResult = new CommResponse();
            commSendResult.Result = new Result();
            commSendResult.Result.ResultCode = 0;

            ExceptionDispatchInfo capturedException = null;
            try {
                var xmlMessage = XmlUtil.Serialize(request);
                commSendResult.Data = await PostHttpWebRequestTask(logGuid, xmlMessage);
            }
            catch (Exception exception) {
                // The exception is captured so it can be logged after the catch block. It is not
                // rethrown, so callers learn of the failure only through ResultCode.
                capturedException = ExceptionDispatchInfo.Capture(exception);
                commSendResult.Result = new Result();
                commSendResult.Result.ResultCode = 99;
                commSendResult.Result.ResultDescription = exception.Message;
            }
            if (capturedException?.SourceException != null) {
                await _logger.FatalExceptionTask(_logType, capturedException.SourceException, "Exception in EDocsHandler.GetEDocsGetFileListFromBankTask: ");
            } // Unexpected exception
            return commSendResult;
        }

        /// <summary>
        /// Same wrapper as the list request, used once per listed document. A 99 from here makes
        /// Download drop that entry and continue.
        /// </summary>
        private async Task<CommResponse> EDocsDownloadFileTask(string logGuid, EDocsDownloadFileRequest request) {
            var commSendResult = new CommResponse();
            commSendResult.Result = new Result();
            commSendResult.Result.ResultCode = 0;

            ExceptionDispatchInfo capturedException = null;
            try {
                var xmlMessage = XmlUtil.Serialize(request);
                commSendResult.Data = await PostHttpWebRequestTask(logGuid, xmlMessage);
            }
            catch (Exception exception) {
                capturedException = ExceptionDispatchInfo.Capture(exception);
                commSendResult.Result = new Result();
                commSendResult.Result.ResultCode = 99;
                commSendResult.Result.ResultDescription = exception.Message;
            }
            if (capturedException?.SourceException != null) {
                await _logger.FatalExceptionTask(_logType, capturedException.SourceException, "Exception in EDocsHandler.GetEDocsDownloadFileFromBankTask: ");
            } // Unexpected exception
            return commSendResult;
        }

        /// <summary>
        /// Same wrapper for the status update post. A 99 from here makes Download stop the loop
        /// with IspFatalError.
        /// </summary>
        private async Task<CommResponse> EDocsStatusUpdateTask(string logGuid, EDocsStatusUpdateRequest request) {
            var commSendResult = new CommResponse();
            commSendResult.Result = new Result();
            commSendResult.Result.ResultCode = 0;

            ExceptionDispatchInfo capturedException = null;
            try {
                var xmlMessage = XmlUtil.Serialize(request);
                commSendResult.Data = await PostHttpWebRequestTask(logGuid, xmlMessage);
            }
            catch (Exception exception) {
                capturedException = ExceptionDispatchInfo.Capture(exception);
                commSendResult.Result = new Result();
                commSendResult.Result.ResultCode = 99;
                commSendResult.Result.ResultDescription = exception.Message;
            }
            if (capturedException?.SourceException != null) {
                await _logger.FatalExceptionTask(_logType, capturedException.SourceException, "Exception in EDocsHandler.EDocsStatusUpdate: ");
            } // Unexpected exception
            return commSendResult;
        }

        /// <summary>
        /// Logs the outgoing XML, resolves the endpoint, and posts the XML as a form field through
        /// the platform HTTP client. It returns the response body; exceptions from the post
        /// propagate to the Toolbox wrapper that called it.
        /// </summary>
        private async Task<string> PostHttpWebRequestTask(string logGuid, string xmlMessage) {
            await _logger.InfoTask(_logType, "LogGuid = \"{0}\" Xml = \"{1}\"", logGuid, xmlMessage);

            // The same setting that points DxiHttpManager elsewhere (Dxi's constructor) replaces the whole URL here.
            var url = _specificPlatform.ConfigManager.GetProfileValue("DirectNetTest", "OverrideUrl", string.Empty, ".\\isclnt.config.txt");
            // An empty or missing setting falls back to the fixed DirectNet service address built
            // from host and path.
            url = string.IsNullOrEmpty(url) ? String.Format("https://{0}/{1}", "offlineclient.directnet.com", "dn/c/d/dxi20/serviceinterface.do") : url;

            await _logger.InfoTask(_logType, "LogGuid = \"{0}\" Url = \"{1}\" HttpProxy = \"{2}\" ", logGuid, url, _dxiParams.HttpProxy);

            // The XML is sent URL-encoded as a form field named requestXML to match the
            // form-urlencoded content type.
            xmlMessage = "requestXML=" + System.Net.WebUtility.UrlEncode(xmlMessage);

            #region Prepare HttpWebRequest_ConnectionResource
            // Proxy credentials are created only when a proxy user is set; otherwise the request
            // is sent with null credentials.
            System.Net.NetworkCredential networkCredential = null;
            if (!string.IsNullOrEmpty(_dxiParams.HttpProxyUser)) {
                networkCredential = new System.Net.NetworkCredential(_dxiParams.HttpProxyUser, _dxiParams.HttpProxyPassword);
            }
            #endregion

            // No timeout and no client certificate are set here. Request and response bodies are
            // both UTF-8.
            var xHttpRequest = new XHttpWebRequestPar {
                Method = HttpMethod.Post,
                Url = url,
                ProxyUrl = _dxiParams.HttpProxy,
                ProxyCredentials = networkCredential,
                Timeout = null,
                UserAgent = "SELLAZA.FTX/1.0",
                ContentType = "application/x-www-form-urlencoded",
                Message = xmlMessage,
                Certificate = null,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8
            };
            var xHttpResult = await _specificPlatform.HttpWebRequest.Post(xHttpRequest);

            await _logger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xHttpResult.XmlData);

            // The body is returned without checking; any error in it shows up later through
            // deserialization or GetResult.
            return xHttpResult.XmlData;
        }

        /// <summary>
        /// Returns null instead of throwing when the XML cannot be read, after logging the
        /// exception. The GetResult overloads map that null to code 99, which keeps callers off
        /// null responses.
        /// </summary>
        private async Task<T> Deserialize<T>(string logGuid, string xmlResponse) where T : class {
            T dxiXmlResponse = null;
            ExceptionDispatchInfo capturedException = null;
            try {
                dxiXmlResponse = XmlUtil.Deserialize<T>(xmlResponse, String.Empty, String.Empty);
            }
            catch (Exception exception) {
                capturedException = ExceptionDispatchInfo.Capture(exception);
            }
            if (capturedException?.SourceException != null) {
                await _logger.FatalExceptionTask(_logType, capturedException.SourceException, "Not possible to deserialize response!");
            } // Not possible to deserialize response
            return dxiXmlResponse;
        }
        #endregion
    }
}

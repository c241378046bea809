/*
 * Runs one download session against an e-finance host for a single session type. The session type
 * picks a ten-position file-type bitmap and a format filter. The bitmap is sent in a file-list
 * request, and each listed file that passes the filter is fetched, stored and confirmed one at a
 * time. ExecuteTask drives the flow: DownloadTask and HttpGetDownloadTask fetch the list, GetFiles
 * parses it lazily into FileData entries, DownloadFileTask fetches and stores one file, and
 * ConfirmDownload acknowledges it to the host. All three request kinds carry the session id given
 * to the constructor and read the host's error code from the BEGIN_ERROR_NUMB/END_ERROR_NUMB tags,
 * using 99 when no parseable code is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.SessionTypes
{
    /// <summary>
    /// Each instance handles one session type. The type, the session id and the AllFiles setting
    /// are fixed at construction and reused by every request that ExecuteTask triggers.
    /// </summary>
    internal class DefaultDownloadHandler : ISessionHandler
    {
        /// <summary>
        /// Relative path of the profile file from which the constructor reads the AllFiles value
        /// for the contract's bank.
        /// </summary>
        protected const string ConfigIniFileRelativePath = @".\isclnt.config.txt";

        /// <summary>
        /// Supplies the configuration manager read in the constructor and the HTTP client used by
        /// every request in this class.
        /// </summary>
        private readonly IHelperManager _specificPlatform;
        private readonly IFtxIntraService _ftxIntraService;

        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly SellazaParams _sellazaParams;

        private readonly SessionTypeDTO _sessionType;
        private readonly string _sessionId;
        /// <summary>
        /// True when the AllFiles profile value asks for old and new files. It makes the list
        /// request send p_file_status 0 instead of 1, and it sets the "All files" line of the saved
        /// bitmap file.
        /// </summary>
        private readonly bool _allFiles;
        /// <summary>
        /// Writes the bitmap, list and downloaded files to storage, and performs the received-file
        /// confirmation inside DownloadFileTask.
        /// </summary>
        private readonly FileManager _fileManager;

        public DefaultDownloadHandler(
            IHelperManager specificPlatform,
            IFtxIntraService ftxIntraService,
            IFtxLogManager ftxLogger,
            LogType logType,
            SellazaParams sellazaParams,
            SessionTypeDTO sessionType,
            EFinanceContractDTO contract,
            string sessionId)
        {
            _specificPlatform = specificPlatform;
            _ftxIntraService = ftxIntraService;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _sellazaParams = sellazaParams;

            _sessionType = sessionType;
            _sessionId = sessionId;

            // get AllFiles profile value
            System.String profileValue = _specificPlatform.ConfigManager.GetProfileValue(
                contract.Contract.BankId, "AllFiles", "N", ConfigIniFileRelativePath);

            // Only the exact values "Y", "y", "1", "J" and "j" turn the flag on. The default "N",
            // an empty value or any other text leaves it off; for example, "yes" gives false
            // because each comparison is exact.
            if (profileValue == "Y" || profileValue == "y" ||
                    profileValue == "1" || profileValue == "J" || profileValue == "j")
                _allFiles = true;
            else
                _allFiles = false;

            _fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
        }


        /// <summary>
        /// Maps the session type to a bitmap and a format filter, writes the bitmap description
        /// file, requests the file list and saves it. It then downloads and confirms matching files
        /// up to the announced count. It returns IspFatalError with the failing Result when a list,
        /// download or confirm step fails; result code 97 with IspContinue when the list announces
        /// no files; and code 0 with IspContinue otherwise. A session type not handled in the first
        /// switch throws NotSupportedException before anything is written.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(
            string logGuid, 
            ContractDetailDTO contractDetail, 
            BatchLogItemDTO batchLogItem)
        {
            var result = new ExeResult();
            CommModuleFileInfo inFile;

            // typePosition picks the single bitmap position set by the second switch; -1 keeps a
            // typeByteMap given directly by a case. onlyNewFiles is compared with each listed
            // file's FileFormat in the download loop, and a negative value lets every format from
            // 0 to 8 through.
            var typePosition = -1;
            var onlyNewFiles = -1;
            var typeByteMap = "0000000000";

            // For example, InMt940 gives typePosition 2 and onlyNewFiles 8, so the bitmap becomes
            // "0010000000" and only formats 5 and 6 are downloaded later.
            switch (_sessionType)
            {
                case SessionTypeDTO.InMt940:
                    {
                        typePosition = 2;
                        onlyNewFiles = 8;
                        break;
                    }

                case SessionTypeDTO.InEsr:
                    {
                        typePosition = 0;
                        onlyNewFiles = -1;
                        break;
                    }

                case SessionTypeDTO.InDdPf:
                    {
                        typePosition = 1;
                        onlyNewFiles = 0;
                        break;
                    }

                case SessionTypeDTO.InEuroEsr:
                    {
                        typePosition = 0;
                        onlyNewFiles = 2;
                        break;
                    }

                case SessionTypeDTO.InKtoXml:
                    {
                        typePosition = 2;
                        onlyNewFiles = 4;
                        break;
                    }

                // InEDoc and InXmlDoc set several positions at once through typeByteMap. Their
                // typePosition of -1 matches no case in the second switch, which leaves
                // "0011110000" or "0001110000" unchanged.
                case SessionTypeDTO.InEDoc:
                    {
                        typePosition = -1;
                        typeByteMap = "0011110000";
                        onlyNewFiles = 3;
                        break;
                    }

                case SessionTypeDTO.InXmlDoc:
                    {
                        typePosition = -1;
                        typeByteMap = "0001110000";
                        onlyNewFiles = 4;
                        break;
                    }

                case SessionTypeDTO.InP002:
                    {
                        typePosition = 3;
                        onlyNewFiles = 7;
                        break;
                    }

                case SessionTypeDTO.InC053:
                    {
                        typePosition = 2;
                        onlyNewFiles = 9;
                        break;
                    }

                default:
                    {
                        throw new NotSupportedException(string.Format("Document type {0} not supported", _sessionType));
                    }
            }
            
            // Any typePosition outside 0 to 9, including -1, matches no case, so typeByteMap keeps
            // the value it already had.
            switch (typePosition)
            {
                // Stelle ESR/ASR
                case 0:
                    typeByteMap = "1000000000";
                    break;
                // Stelle Debit Direct
                case 1:
                    typeByteMap = "0100000000";
                    break;
                // Stelle Kontoauszug
                case 2:
                    typeByteMap = "0010000000";
                    break;
                // Stelle Auftragsavisierung Kreditor (inkl. pain.002)
                case 3:
                    typeByteMap = "0001000000";
                    break;
                // Stelle Auftragsavisierung Debitor
                case 4:
                    typeByteMap = "0000100000";
                    break;
                // Stelle Avisierung Depot
                case 5:
                    typeByteMap = "0000010000";
                    break;
                // Stelle Reserve
                case 6:
                    typeByteMap = "0000001000";
                    break;
                // Stelle Reserve
                case 7:
                    typeByteMap = "0000000100";
                    break;
                // Stelle Reserve
                case 8:
                    typeByteMap = "0000000010";
                    break;
                // Stelle Reserve
                case 9:
                    typeByteMap = "0000000001";
                    break;
            }

            // Builds the text of the bitmap file: the bitmap sent to the host, a legend naming the
            // ten positions in order, and whether old and new or only new files are requested.
            string data = string.Format("p_file_type: '{0}'\r\nDocumentation PostFinance:\r\n-----\r\n{1}\r\n\r\nAll files: {2}\r\n",
                    typeByteMap,
                    "\r\n 1. Stelle ESR/ASR" +
                    "\r\n 2. Stelle Debit Direct" +
                    "\r\n 3. Stelle Kontoauszug" +
                    "\r\n 4. Stelle Auftragsavisierung Kreditor (inkl. pain.002)" +
                    "\r\n 5. Stelle Auftragsavisierung Debitor" +
                    "\r\n 6. Stelle Avisierung Depot" +
                    "\r\n 7. Stelle Reserve" +
                    "\r\n 8. Stelle Reserve" +
                    "\r\n 9. Stelle Reserve" +
                    "\r\n10. Stelle Reserve",
                _allFiles ? "old & new" : "new only");

            // save requested file type bitmap
            var fileDef = new FileDef()
            {
                FileName = "FTBitMap.Txt",
                FileExtension = "EFi.I004"
            };

            // The bitmap file is created and written before the list request, so it is stored even
            // when that request fails.
            inFile = new CommModuleFileInfo()
            {
                FileId = await _ftxIntraService.CreateEmptyFile(
                    contractDetail.Id, batchLogItem.Id, fileDef.FileName, "recData",
                    fileDef.FileName, "recData", 
                    fileDef.FileExtension)
            };

            inFile.FullFilePath = await _ftxIntraService.GetFilePath(inFile.FileId);
            
            await _fileManager.Write2File(inFile.FullFilePath, data);

            // Sends the bitmap computed above as p_file_type. The returned Data holds the list
            // text only when the host's code is 0, and exceptions come back as code -1 instead of
            // being thrown.
            var resultSetDownload = await DownloadTask(logGuid, typeByteMap);

            // A failed list request ends the run with the bank's error (or -1 for an exception);
            // no file list is saved.
            if (resultSetDownload.Result.ResultCode != 0)
                return new ExeResult() { Result = resultSetDownload.Result, Status = ExeStatus.IspFatalError };

            // save file list
            fileDef = new FileDef()
            {
                FileName = "FileList.Txt",
                FileExtension = "EFi.I005"
            };
            // The whole list text is stored as FileList.Txt before the count is checked, so it is
            // kept even when the run ends with "no data".
            inFile = new CommModuleFileInfo()
                    {
                        FileId = await _ftxIntraService.CreateEmptyFile(
                            contractDetail.Id, batchLogItem.Id, 
                            fileDef.FileName, "recData",
                            fileDef.FileName, "recData", fileDef.FileExtension)
                    };
            inFile.FullFilePath = await _ftxIntraService.GetFilePath(inFile.FileId);

            await _fileManager.Write2File(inFile.FullFilePath, resultSetDownload.Data);

            // The count is read from the NBR_OF_FILES tags, not from counting entries. It limits
            // how many matching files are downloaded, not how many entries are parsed.
            string numOfFilesStr = StringUtil.ExtractSubString(resultSetDownload.Data, "BEGIN_NBR_OF_FILES", "END_NBR_OF_FILES");
            int numOfFiles = 0;
            int numOfDownloadedFiles = 0;

            // A missing, non-numeric, zero or negative count ends the run with code 97 and
            // IspContinue, and no file is fetched.
            if (!Int32.TryParse(numOfFilesStr, out numOfFiles) || numOfFiles <= 0)
                return new ExeResult() { Result = new Result() { ResultCode = 97, ResultDescription = "no data" }, Status = ExeStatus.IspContinue };

            // At most 95 files are chosen per run; for example, an announced count of 120 becomes
            // 95.
            if (numOfFiles > 95)
                numOfFiles = 95;

            // GetFiles is lazy, so entries are parsed one at a time as the loop advances. MoveNext
            // is evaluated before the count check, so one more entry is parsed after the limit is
            // reached.
            var fileDataIt = GetFiles(resultSetDownload.Data).GetEnumerator();
            var downloadResultStatus = new StringBuilder();
            var executedCommNum = 0;
            FileData fileData;

            // executedCommNum counts only files chosen for download, including ones later skipped
            // by result code 4. Entries rejected by the format filter do not use up the limit.
            while (fileDataIt.MoveNext() && executedCommNum < numOfFiles)
            {
                fileData = fileDataIt.Current;
                if (fileData == null)
                    continue;

                // A FileFormat outside 0 to 8 matches no case and stays false, so such a file is
                // never downloaded, whatever onlyNewFiles is.
                var toDownload = false;
                
                // A format passes when onlyNewFiles equals it or is negative. Formats 5 and 6 also
                // pass for 8 (InMt940), and formats 7 and 8 both pass for 7 (InP002) and 9
                // (InC053). For example, InKtoXml with filter 4 fetches only format 4.
                switch (fileData.FileFormat)
                {
                    // MT940
                    case 0:
                        toDownload = (onlyNewFiles == 0 || onlyNewFiles < 0);
                        break;
                    // MT910
                    case 1:
                        toDownload = (onlyNewFiles == 1 || onlyNewFiles < 0);
                        break;
                    // MT900
                    case 2:
                        toDownload = (onlyNewFiles == 2 || onlyNewFiles < 0);
                        break;
                    // I05
                    case 3:
                        toDownload = (onlyNewFiles == 3 || onlyNewFiles < 0);
                        break;
                    // I07
                    case 4:
                        toDownload = (onlyNewFiles == 4 || onlyNewFiles < 0);
                        break;
                    // TAR-GZ
                    case 5:
                        toDownload = 
                            (onlyNewFiles == 5 || onlyNewFiles < 0 || onlyNewFiles == 8);
                        break;
                    // I19
                    case 6:
                        toDownload = 
                            (onlyNewFiles == 6 || onlyNewFiles < 0 || onlyNewFiles == 8);
                        break;
                    // PFISO.XML, FILE-EXT IS v.11 or g.11
                    case 7:
                        toDownload = 
                            (onlyNewFiles == 7 || onlyNewFiles < 0 || onlyNewFiles == 9);
                        break;
                    // PFISO.TAR.GZ, FILE-EXT IS v.11 or g.11
                    case 8:
                        toDownload = 
                            (onlyNewFiles == 7 || onlyNewFiles < 0 || onlyNewFiles == 9);
                        break;
               }
             
                if (!toDownload)
                    continue;
                
                // Counted before the download, so a file that fails or is skipped still uses up
                // one of the allowed downloads.
                executedCommNum++;
                

                // FULL_FILE_NAME is like FILEname.v11 or FILEname.g11
                var fileName = getFileName(fileData.FileName, fileData.FileType);
                downloadResultStatus.Append(fileName);
                
                // The suffixed name is used only for the stored file. The request itself sends the
                // plain FileName together with the file type.
                var downloadResult = 
                    await DownloadFileTask(fileName, fileData, logGuid, contractDetail, batchLogItem);
                
                // A download result code of 4 skips the file: it is neither confirmed nor treated
                // as an error, and the loop continues with the next entry.
                if (downloadResult.Result.ResultCode == 4)
                    continue;

                // Any other non-zero code, including 99 for an unparseable page or a failing
                // file-manager confirmation, ends the run at once. Files fetched and confirmed in
                // earlier iterations stay stored.
                if (downloadResult.Result.ResultCode != 0)
                {
                    downloadResultStatus.Append(string.Format(": not OK {0}/r/n", downloadResult.Result.ResultCode));
                    result = new ExeResult() { Result = downloadResult.Result, Status = ExeStatus.IspFatalError };
                    return result;
                }

                // The host is told about the pickup only after the file was stored and its receipt
                // confirmed by the file manager. numOfDownloadedFiles is sent as the p_sess_exit
                // value.
                var confirmResult = await ConfirmDownload(fileData, numOfDownloadedFiles, logGuid);
                if (confirmResult.ResultCode != 0)
                {
                    downloadResultStatus.Append(string.Format(": confirm not OK {0}/r/n", confirmResult.ResultCode));
                    result = new ExeResult()
                    {
                        Result = new Result()
                        {
                            ResultCode = confirmResult.ResultCode,
                            ResultDescription = confirmResult.ResultDescription
                        },
                        Status = ExeStatus.IspFatalError
                    };

                    return result;
                }
                downloadResultStatus.Append(": OK\r\n");
            } // while loop
        
            // Reached when the entries run out or the count limit is met. At that point every
            // chosen file that was not skipped has been downloaded and confirmed.
            result = new ExeResult()
                {
                    Result = new Result
                    {
                        ResultCode = 0 // ok
                    },
                    Status = ExeStatus.IspContinue // full success
                };

            return result;
        }


        /// <summary>
        /// Tells the host that a file was picked up, sending a GET with the session id, the
        /// delivery number and the plain file name. Code 99 stands for a page without a parseable
        /// code. A non-zero host code carries the ERROR_MSG text or a default text. On code 0, the
        /// ABHOLDATUM value from the response replaces fileData.PickupDate.
        /// </summary>
        private async Task<Result> ConfirmDownload(
            FileData fileData, int exitSessionFlag, string logGuid)
        {
            const string _ConfirmJspFile = "/ef/secure/fsw/onl_kdl_file.sw_file_ok";
            string _ConfirmUrl = "https://" + _sellazaParams.Host;

            string confirmUrl = string.Format("{0}{1}", _ConfirmUrl, _ConfirmJspFile);

            string requestMessage = string.Format(@"{0}?p_sess_id={1}&p_aunr={2}&p_filename={3}&p_sess_exit={4}",
                                                    confirmUrl,
                                                    _sessionId,
                                                    fileData.DeliveryNumber,
                                                    fileData.FileName,
                                                    exitSessionFlag);

            // ISO-8859-15 is used for both request and response text, as in the other two requests
            // of this class.
            var encoding = Encoding.GetEncoding("ISO-8859-15");
            
            var httpRequestData = new XHttpWebRequestPar()
            {
                Method = HttpMethod.GET,
                Url = requestMessage,
                Accept = "*/*",
                ContentType = "text/plain; charset=ISO-8859-15",
                Message = string.Empty,
                RequestEncoding = encoding,
                ResponseEncoding = encoding
            };


            // A null reply is treated as an empty response, which then fails the error-code check
            // with code 99.
            var apiResult = await _specificPlatform.HttpWebRequest.Post(httpRequestData);

            string xmlResponse = apiResult != null ? apiResult.XmlData : string.Empty;

            // a complete XML response will be logged
            await _ftxLogger.InfoTask(_logType,
                                        "LogGuid = \"{0}\" XmlResponse = \"{1}\"",
                                        logGuid,
                                        xmlResponse);

            // All three requests parse the code the same way. An empty or missing code gives 99
            // with "<ErrorCode>", a non-integer gives 99 with "Not an integer.", and otherwise the
            // host's number is taken as it is.
            string errorCodeStr = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_NUMB", "END_ERROR_NUMB");
            var confirmResult = new Result();

            if (string.IsNullOrEmpty(errorCodeStr))
            {
                confirmResult.ResultCode = 99;
                confirmResult.ResultDescription = "Unexpected page received! <ErrorCode>";
                return confirmResult;
            }

            int errorCode;

            if (!Int32.TryParse(errorCodeStr, out errorCode))
            {
                confirmResult.ResultCode = 99;
                confirmResult.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return confirmResult;
            }

            confirmResult.ResultCode = errorCode;

            if (confirmResult.ResultCode != 0)
            {
                // falls ein Fehler beim Downoad auftritt
                // Error Message extrahieren
                confirmResult.ResultDescription = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_MSG", "END_ERROR_MSG");

                // A missing or whitespace-only message is replaced by a default text, so a failing
                // code always comes with a description.
                if (String.IsNullOrWhiteSpace(confirmResult.ResultDescription))
                    confirmResult.ResultDescription = "unknown error. (default error text)";
            }
            else
            {
                fileData.PickupDate =StringUtil.ExtractSubString(xmlResponse, "BEGIN_ABHOLDATUM", "END_ABHOLDATUM");
            }

            return confirmResult;
        }


        /// <summary>
        /// Fetches one file by POST and parses the error code as the other requests do. On code 0,
        /// it takes the content between BEGIN_FILE and END_FILE and stores it under a name and
        /// extension derived from the file's format. It then returns the file manager's
        /// confirmation result in place of the host's. A non-zero or unparseable host code returns
        /// before anything is stored.
        /// </summary>
        private async Task<CommResponse> DownloadFileTask(
            string fileName, 
            FileData fileData, 
            string logGuid, 
            ContractDetailDTO contractDetail,
            BatchLogItemDTO batchLogItem)
        {
            const string _DownloadJspFile = "/ef/secure/fsw/appl/download/file";
            string _DownloadUrl = "https://" + _sellazaParams.Host;

            string downloadUrl = string.Format("{0}{1}", _DownloadUrl, _DownloadJspFile);

            // The request uses the plain FileName plus p_file_typ, not the suffixed name built by
            // getFileName.
            string requestMessage = string.Format(@"{0}?p_sess_id={1}&p_filename={2}&p_aunr={3}&p_file_typ={4}",
                                                    downloadUrl,
                                                    _sessionId,
                                                    fileData.FileName,
                                                    fileData.DeliveryNumber,
                                                    fileData.FileType); // fileType is required for download.

            // the html query URL request will be logged.
            await _ftxLogger.InfoTask(_logType,
                                        "LogGuid = \"{0}\" RequestMessage = \"{1}\"",
                                        logGuid,
                                        MaskSessionId(requestMessage));

            var encoding = Encoding.GetEncoding("ISO-8859-15");
            
            var httpRequestData = new XHttpWebRequestPar()
            {
                Method = HttpMethod.POST,
                Url = requestMessage,
                Accept = "*/*",
                ContentType = "text/plain; charset=ISO-8859-15",
                Message = string.Empty,
                RequestEncoding = encoding,
                ResponseEncoding = encoding
            };


            var apiResult = await _specificPlatform.HttpWebRequest.Post(httpRequestData);
            
            string xmlResponse = apiResult != null ? apiResult.XmlData : string.Empty;

            // a complete XML response will be logged
            await _ftxLogger.InfoTask(_logType,
                                        "LogGuid = \"{0}\" XmlResponse = \"{1}\"",
                                        logGuid,
                                        xmlResponse);

            string errorCodeStr = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_NUMB", "END_ERROR_NUMB");
            var downloadResult = new CommResponse();
            downloadResult.Result = new Result();

            if (string.IsNullOrEmpty(errorCodeStr))
            {
                downloadResult.Result.ResultCode = 99;
                downloadResult.Result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return downloadResult;
            }

            int errorCode;

            if (!Int32.TryParse(errorCodeStr, out errorCode))
            {
                downloadResult.Result.ResultCode = 99;
                downloadResult.Result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return downloadResult;
            }

            downloadResult.Result.ResultCode = errorCode;

            if (downloadResult.Result.ResultCode != 0)
            {
                // falls ein Fehler beim Downoad auftritt
                // Error Message extrahieren
                downloadResult.Result.ResultDescription = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_MSG", "END_ERROR_MSG");

                if (String.IsNullOrWhiteSpace(downloadResult.Result.ResultDescription))
                    downloadResult.Result.ResultDescription = "unknown error. (default error text)";

                return downloadResult;
            }

            // Only reached on code 0, so Data is set only for a successful download.
            downloadResult.Data = StringUtil.ExtractSubString(xmlResponse, "BEGIN_FILE", "END_FILE");

            // save file

            string fileNameExtension = string.Empty;

            // Maps FileFormat to the stored extension. Formats 0 to 4 and 6 reuse another session
            // type's default extension for this contract, and formats 5, 7 and 8 use fixed names.
            // Any other format gets "PFFF." plus its number; for example, format 12 gives
            // "PFFF.12".
            switch (fileData.FileFormat)
            {
                // MT940
                case 0:
                   fileNameExtension = FileManager.GetDefaultFileExtension(SessionTypeDTO.InDdPf, contractDetail);
                   break;
                // MT910
                case 1:
                    fileNameExtension = FileManager.GetDefaultFileExtension(SessionTypeDTO.InEsr, contractDetail);
                    break;
                // MT900
                case 2:
                    fileNameExtension = FileManager.GetDefaultFileExtension(SessionTypeDTO.InEuroEsr, contractDetail);
                   break;
                // I05
                case 3:
                    fileNameExtension = FileManager.GetDefaultFileExtension(SessionTypeDTO.InEDoc, contractDetail);
                   break;
                // I07
                case 4:
                    fileNameExtension = FileManager.GetDefaultFileExtension(SessionTypeDTO.InAvisPf, contractDetail);
                   break;
                // TAR-GZ
                case 5:
                    fileNameExtension = "940.TAR.GZ";
                   break;
                // I19
                case 6:
                    fileNameExtension = FileManager.GetDefaultFileExtension(SessionTypeDTO.InMt940, contractDetail);
                   break;
                // PFISO.XML, FILE-EXT ist v.11 or g.11
                case 7:
                    fileNameExtension = "PFISO.XML";
                   break;
                // PFISO.TAR.GZ, FILE-Ext ist v.11 or g.11
                case 8:
                    fileNameExtension = "PFISO.TAR.GZ";
                   break;
               default:
                   fileNameExtension = string.Format("PFFF.{0}", fileData.FileFormat);
                   break;
            }
                

            var inFile = new CommModuleFileInfo()
                        {
                            FileId = await _ftxIntraService.CreateEmptyFile(
                                contractDetail.Id, batchLogItem.Id, 
                                fileName, "recData", fileName, 
                                "recData", fileNameExtension)
                        };

            inFile.FullFilePath = await _ftxIntraService.GetFilePath(inFile.FileId);

            // Formats 0 to 2 are written as text. All other formats drop the first character of
            // the content, are encoded to ISO-8859-15 bytes, and are copied to storage as a
            // stream.
            switch (fileData.FileFormat)
            {
                // MT940
                case 0:
                // MT910
                case 1:
                // MT900
                case 2:
                        await _fileManager.Write2File(inFile.FullFilePath, downloadResult.Data);
                    break;
                default:
                    var ms = new System.IO.MemoryStream(encoding.GetBytes(downloadResult.Data.Substring(1)));
                    await _fileManager.CopyStreamToLocalStorage(ms, inFile.FullFilePath, true);
                    break;
            }

            // Confirm Downloaded
            downloadResult.Result = await _fileManager.ConfirmReceivedFile(logGuid, inFile);

            // Its Result now holds the file manager's confirmation, so a non-zero code from that
            // step is what ExecuteTask sees.
            return downloadResult;
        }


        /// <summary>
        /// Appends ".v11" for file type 0 and ".g11" for file type 1; any other type leaves the
        /// name unchanged. For example, ("ABC", 1) gives "ABC.g11" and ("ABC", 5) gives "ABC".
        /// </summary>
        private string getFileName(string fileName, int fileType)
        {
            var fileTypeExt = string.Empty;

            switch (fileType)
            {
                case 0:
                    {
                        fileTypeExt = ".v11";
                        break;
                    }
                case 1:
                    {
                        fileTypeExt = ".g11";
                        break;
                    }
            }

            return string.Format("{0}{1}", fileName, fileTypeExt);
        }

        /// <summary>
        /// Hides the session id in logged text by replacing every occurrence with "***". An empty
        /// id or message is returned unchanged, since string.Replace throws on an empty search
        /// string.
        /// </summary>
        private string MaskSessionId(string message)
        {
            if (string.IsNullOrEmpty(_sessionId) || string.IsNullOrEmpty(message))
                return message;

            return message.Replace(_sessionId, "***");
        }

        /// <summary>
        /// File Attributes
        /// </summary>
        private class FileData
        {
            public string FileName { get; set; }
            /// <summary>
            /// Chooses the ".v11"/".g11" suffix of the stored name and is sent as p_file_typ in the
            /// download request.
            /// </summary>
            public int FileType { get; set; }
            /// <summary>
            /// Selects the download filter in ExecuteTask, and the storage extension and write
            /// method in DownloadFileTask.
            /// </summary>
            public int FileFormat { get; set; }
            /// <summary>
            /// Sent as p_aunr in both the download and the confirm request.
            /// </summary>
            public string DeliveryNumber { get; set; }
            public int NumberOfRecords { get; set; }
            public int FileStatus { get; set; }
            public string CreatedDate { get; set; }
            /// <summary>
            /// Filled from the list, then overwritten by ConfirmDownload when the host accepts the
            /// pickup.
            /// </summary>
            public string PickupDate { get; set; }
        }

        /// <summary>
        /// The entries are produced lazily, each from a "BEGIN_FILE" marker, and every field is
        /// searched from that marker onward. Numeric fields that are missing or fail to parse
        /// become 0. Because of this, a broken entry looks like format 0 and file type 0.
        /// </summary>
        private IEnumerable<FileData> GetFiles(string data)
        {
            // No entries are produced when the text contains no "BEGIN_FILE" at all.
            int start = data.IndexOf("BEGIN_FILE");
            while (start >= 0)
            {
                var file = new FileData();
                
                // Each field takes the first matching tag pair found from start onward, with line
                // breaks and outer spaces removed from the text fields.
                file.FileName =
                    StringUtil.ExtractSubString(data, "BEGIN_FILE_NAME", "END_FILE_NAME", start).Replace("\r", "").Replace("\n", "").Trim();

                int tmp;
                
                // TryParse sets tmp to 0 when it fails, so a numeric field never inherits the
                // previous field's value.
                Int32.TryParse(StringUtil.ExtractSubString(data, "BEGIN_FILETYP", "END_FILETYP", start), out tmp);
                file.FileType = tmp;

                Int32.TryParse(StringUtil.ExtractSubString(data, "BEGIN_FILE_FORMAT", "END_FILE_FORMAT", start), out tmp);
                file.FileFormat = tmp;
                
                file.DeliveryNumber =
                    StringUtil.ExtractSubString(data, "BEGIN_AUNR", "END_AUNR", start).Replace("\r", "").Replace("\n", "").Trim();

                Int32.TryParse(StringUtil.ExtractSubString(data, "BEGIN_ANZ_RECORDS", "END_ANZ_RECORDS", start), out tmp);
                file.NumberOfRecords = tmp;
                
                Int32.TryParse(StringUtil.ExtractSubString(data, "BEGIN_FILE_STATUS", "END_FILE_STATUS", start), out tmp);
                file.FileStatus = tmp;
                
                file.CreatedDate =
                    StringUtil.ExtractSubString(data, "BEGIN_ERSTELLDATUM", "END_ERSTELLDATUM", start).Replace("\r", "").Replace("\n", "").Trim();
                
                file.PickupDate =
                    StringUtil.ExtractSubString(data, "BEGIN_ABHOLDATUM", "END_ABHOLDATUM", start).Replace("\r", "").Replace("\n", "").Trim();


                // The next entry is searched after this entry's last field (ABHOLDATUM), as the
                // tags of its fields ("BEGIN_FILE_NAME", "BEGIN_FILETYP" ...) begin with
                // "BEGIN_FILE" too.
                start = data.IndexOf("BEGIN_FILE", Math.Max(start + 10, data.IndexOf("END_ABHOLDATUM", start)));

                // The position of the next entry is found before this entry is yielded. The search
                // starts at least ten characters (the length of "BEGIN_FILE") past start, so the
                // loop always moves forward.
                yield
                    return file;
            }
        }

        /// <summary>
        /// Download
        /// </summary>
        /// <param name="typeByteMap"></param>
        /// <returns></returns>
        private async Task<CommResponse> DownloadTask(string logGuid, string typeByteMap)
        {
            CommResponse result;
            System.Runtime.ExceptionServices.ExceptionDispatchInfo errorData = null;

            try
            {
                result = await HttpGetDownloadTask(logGuid, typeByteMap);
            }
            catch (Exception error)
            {
                errorData = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error);
                result = new CommResponse();
                result.Result = new Result();
                result.Result.ResultCode = -1;
                result.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in Download.DownloadTask: Message = \"{1}\"", logGuid, error.Message);
            }

            if (errorData != null && errorData.SourceException != null)
                await _ftxLogger.FatalExceptionTask(_logType, errorData.SourceException, "LogGuid = \"{0}\" Exception in Download.DownloadTask: ", logGuid);

            return result;
        }

        /// <summary>
        /// Requests the file list with the session id, the bitmap and p_file_status, which is 0
        /// when _allFiles is set and 1 otherwise. On code 0, Data is the text between BEGIN_DATA
        /// and END_DATA, which ExecuteTask saves and passes to GetFiles. On a non-zero code, Data
        /// stays unset and the description holds the ERROR_MSG text or a default.
        /// </summary>
        private async Task<CommResponse> HttpGetDownloadTask(string logGuid, string typeByteMap)
        {
            const string _DownloadJspFile = "/ef/secure/fsw/onl_kdl_file.sw_file_list_get";
            string _DownloadUrl = "https://" + _sellazaParams.Host;

            string downloadUrl = string.Format("{0}{1}", _DownloadUrl, _DownloadJspFile);

            string requestMessage = string.Format(@"{0}?p_sess_id={1}&p_file_type={2}&p_file_status={3}",
                                                    downloadUrl,
                                                    _sessionId,
                                                    typeByteMap,
                                                    _allFiles ? 0 : 1);

            // the html query URL request will be logged.
            await _ftxLogger.InfoTask(_logType,
                                        "LogGuid = \"{0}\" RequestMessage = \"{1}\"",
                                        logGuid,
                                        MaskSessionId(requestMessage));

            var encoding = Encoding.GetEncoding("ISO-8859-15");
            
            var httpRequestData = new XHttpWebRequestPar()
                                    {
                                        Method = HttpMethod.GET,
                                        Url = requestMessage,
                                        Accept = "*/*",
                                        ContentType = "text/plain; charset=ISO-8859-15",
                                        Message = string.Empty,
                                        RequestEncoding = encoding,
                                        ResponseEncoding = encoding
                                    };


            // The request goes through the platform's Post call, with Method set to GET in the
            // parameters.
            var apiResult = await _specificPlatform.HttpWebRequest.Post(httpRequestData);
            string xmlResponse = apiResult != null ? apiResult.XmlData : string.Empty;

            // a complete XML response will be logged
            await _ftxLogger.InfoTask(_logType,
                                        "LogGuid = \"{0}\" XmlResponse = \"{1}\"",
                                        logGuid,
                                        xmlResponse);

            // The initial code 0 is always overwritten below, either by 99 or by the host's parsed
            // code.
            var downloadResult = new CommResponse() { Result = new Result() { ResultCode = 0 } };
                
            string errorCodeStr = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_NUMB", "END_ERROR_NUMB");
            if (string.IsNullOrEmpty(errorCodeStr))
            {
                downloadResult.Result.ResultCode = 99;
                downloadResult.Result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return downloadResult;
            }

            int errorCode;

            if (!Int32.TryParse(errorCodeStr, out errorCode))
            {
                downloadResult.Result.ResultCode = 99;
                downloadResult.Result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return downloadResult;
            }

            downloadResult.Result.ResultCode = errorCode;

            if (downloadResult.Result.ResultCode != 0)
            {
                // falls ein Fehler beim Downoad auftritt
                // Error Message extrahieren
                downloadResult.Result.ResultDescription = StringUtil.ExtractSubString(xmlResponse, "BEGIN_ERROR_MSG", "END_ERROR_MSG");

                if (String.IsNullOrWhiteSpace(downloadResult.Result.ResultDescription))
                    downloadResult.Result.ResultDescription = "unknown error. (default error text)";
            }
            else
            {
                downloadResult.Data = StringUtil.ExtractSubString(xmlResponse, "BEGIN_DATA", "END_DATA");
            }

            return downloadResult;
        }
        
        public bool SetSessionInactive { get; private set; }

    }
}

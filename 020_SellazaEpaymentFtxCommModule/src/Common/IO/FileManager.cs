/*
 * Bridges local file storage and the FtxIntra file service for a communication module. Through the
 * platform IFileManager it reads, writes, appends and deletes local files, and through
 * IFtxIntraService it registers, downloads, attaches and confirms files that belong to contracts
 * and batch log items. Registration follows a fixed order: CreateEmptyFile yields a file id,
 * GetFilePath turns that id into a path, content is written there, and UpdateFile is called
 * afterwards, as AddFile2BatchLogItem and ConfirmReceivedFile show. GetFileDef and
 * GetDefaultFileExtension map a session type to the name and extension used when downloaded
 * content is registered. Most methods capture exceptions, log them after the catch block and
 * return false, null or an empty value. The argument checks throw, and
 * DownloadFileFromIntraServiceTask, GenerateResponseFileNameTask, GetIniFilePath and
 * EmptyTempFolder let exceptions through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Common.IO
{
    /// <summary>
    /// Holds no state beyond the injected services, so one instance can handle any number of files;
    /// the log type given to the constructor tags every message written through _ftxLogger.
    /// </summary>
    public class FileManager
    {
        /// <summary>
        /// Platform logger, used only by GetFileContent, Write2File and Write2FileAsBin; every
        /// other method logs through _ftxLogger.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// The platform's file manager, taken from specificPlatform.FileManager;
        /// GenerateResponseFileNameTask reads the same property through _specificPlatform instead
        /// of using this field.
        /// </summary>
        private readonly IFileManager _fileManager;
        /// <summary>
        /// Client for the intra file service, which creates file entries, maps file ids to paths,
        /// attaches files and stores batch log items.
        /// </summary>
        private readonly IFtxIntraService _ftxIntra;
        private readonly IHelperManager _specificPlatform;
        /// <summary>
        /// Assigned only in the constructor; every _ftxLogger call passes _logType as its first
        /// argument.
        /// </summary>
        private IFtxLogManager _ftxLogger;
        private LogType _logType;

        /// <summary>
        /// specificPlatform is dereferenced here and must not be null; the other arguments are
        /// stored without checks.
        /// </summary>
        public FileManager(IHelperManager specificPlatform, IFtxIntraService ftxIntra,  IFtxLogManager ftxLogger, LogType logType)
        {
            _ftxIntra = ftxIntra;
            // The logger is named after the full type name of this class.
            _logger = specificPlatform.LogManager.GetLogger(typeof(FileManager).FullName);
            _fileManager = specificPlatform.FileManager;

            _specificPlatform = specificPlatform;
            _ftxLogger = ftxLogger;
            _logType = logType;
        }

        /// <summary>
        /// Deterministic method, gets a pretty well defined file 
        /// Contains hard-coded constants
        /// </summary>
        /// <param name="sessionType"></param>
        /// <param name="contractDetail"></param>
        /// <returns>FileDef</returns>
        private static FileDef GetFileDef(SessionTypeDTO sessionType, ContractDetailDTO contractDetail)
        {
            // The extension is filled from GetDefaultFileExtension before the switch, so cases
            // that set only FileName inherit it; for example InMt940 yields extension "940" with
            // name "MT940.txt". Because contractDetail is passed on, it must not be null for
            // InEDoc.
            var result = new FileDef();
            result.FileExtension = GetDefaultFileExtension(sessionType, contractDetail);
            switch (sessionType)
            {
                //common traffic
                case SessionTypeDTO.InMt940:
                    result.FileName = "MT940.txt";
                    return result;
                case SessionTypeDTO.InEsr:
                    result.FileName = "ESRBVR.txt";
                    return result;
                case SessionTypeDTO.InDdPf:
                    result.FileName = "DD-Response.txt";
                    return result;
                case SessionTypeDTO.InMt571:
                    result.FileName = "MT571.txt";
                    return result;
                case SessionTypeDTO.InEuroEsr:
                    result.FileName = "EuroESR.txt";
                    return result;
                case SessionTypeDTO.InAvisPf:
                    result.FileName = "Avis.tar.gz";
                    return result;
                case SessionTypeDTO.InExch:
                    result.FileName = "ExchRate.Del";
                    return result;
                case SessionTypeDTO.InDtaPtk:
                    result.FileName = "Ptk.txt";
                    return result;
                case SessionTypeDTO.InMt942Intra:
                    result.FileName = "MT942Int.txt";
                    return result;
                case SessionTypeDTO.InKtoXml:
                    result.FileName = "AccS.tar.gz";
                    return result;
                case SessionTypeDTO.InMt942Vm:
                    result.FileName = "MT942Vm.txt";
                    return result;
                case SessionTypeDTO.InEDoc:
                    // For InEDoc the extension comes from the contract type through
                    // GetDefaultFileExtension and may be empty; only Avaloq switches the name to
                    // the PDF variant.
                    result.FileName = "Content.xml"; //default value
                    if (contractDetail.Type == ContractTypeDTO.Avaloq)
                    {
                        result.FileName = "Content.pdf";
                    }
                    return result;
                case SessionTypeDTO.InMt513:
                    // From here on each case sets the extension explicitly, to the same value
                    // GetDefaultFileExtension returns for that session type, except InAck; a
                    // change in one table needs the matching change in the other.
                    result.FileExtension = "513";
                    result.FileName = "MT513.txt";
                    return result;
                case SessionTypeDTO.InMt515:
                    result.FileExtension = "515";
                    result.FileName = "MT514.txt";
                    return result;
                case SessionTypeDTO.InMt535:
                    result.FileExtension = "535";
                    result.FileName = "MT535.txt";
                    return result;
                case SessionTypeDTO.InMt536:
                    result.FileExtension = "536";
                    result.FileName = "MT536.txt";
                    return result;
                case SessionTypeDTO.InMt940Multi:
                    result.FileExtension = "940";
                    result.FileName = "MT940Multi.txt";
                    return result;
                case SessionTypeDTO.InMt942Multi:
                    result.FileExtension = "942";
                    result.FileName = "MT942Multi.txt";
                    return result;
                case SessionTypeDTO.InRecBle:
                    result.FileExtension = "RDT";
                    result.FileName = "RecDataTypes.xml";
                    return result;
                case SessionTypeDTO.InDocOv:
                    result.FileExtension = "DOV";
                    result.FileName = "DocOverwiew.xml";
                    return result;
                case SessionTypeDTO.InSendFiles:
                    result.FileExtension = "SFL";
                    result.FileName = "SentFiles.xml";
                    return result;
                case SessionTypeDTO.InMailMsgs:
                    result.FileExtension = "ELINK.MSG";
                    result.FileName = "Message.txt";
                    return result;
                case SessionTypeDTO.InProtMulti:
                    result.FileExtension = "PTKMULTI";
                    result.FileName = "ProtMulti.xml";
                    return result;
                case SessionTypeDTO.InP002:
                    result.FileExtension = "PAIN.002";
                    result.FileName = "Pain002.xml";
                    return result;
                case SessionTypeDTO.InC053:
                    result.FileExtension = "CAMT.053";
                    result.FileName = "Camt053.xml";
                    return result;
                case SessionTypeDTO.InC054:
                    result.FileExtension = "CAMT.054";
                    result.FileName = "Camt054.xml";
                    return result;
                case SessionTypeDTO.InC052:
                    result.FileExtension = "CAMT.052";
                    result.FileName = "Camt052.xml";
                    return result;
                // InAck has no entry in GetDefaultFileExtension, so this is the only place its ACK
                // extension is set.
                case SessionTypeDTO.InAck:
                    result.FileExtension = "ACK";
                    result.FileName = "Ack.txt";
                    return result;
                default:
                    // Every other session type gets extension TXT and a name built from the enum's
                    // integer value, including the InMt566 to InMt300 types that
                    // GetDefaultFileExtension does map. A session type whose value is 42 would
                    // give "Receive.Session.42.Txt".
                    result.FileExtension = "TXT";
                    result.FileName = string.Format("Receive.Session.{0}.Txt", (int)sessionType);
                    break;
            }
            // Reached only from the default branch; every listed case has already returned, so the
            // result is never null.
            return result;
        }

        /// <summary>
        /// Returns an empty string for any session type not listed below, and for some contract
        /// types. Callers that pass the result to CreateFile4DownloadedContentTask get an
        /// ArgumentNullException when it is empty. contractDetail is dereferenced for EDoc and for
        /// no other session type, so it must not be null for EDoc.
        /// </summary>
        public static string GetDefaultFileExtension(SessionTypeDTO sessionType, ContractDetailDTO contractDetail)
        {
            // Starts empty so that unmapped session types and unmapped EDoc contract types return
            // an empty string rather than null.
            string result = string.Empty;
            switch (sessionType)
            {
                //common traffic
                case SessionTypeDTO.InMt940:
                    // InMt940 and InMt940Multi both map to "940", so the extension alone does not
                    // tell the two apart.
                    result = "940";
                    break;
                case SessionTypeDTO.InEsr:
                    result = "ESR";
                    break;
                case SessionTypeDTO.InDdPf:
                    result = "DDA";
                    break;
                case SessionTypeDTO.InMt571:
                    result = "571";
                    break;
                case SessionTypeDTO.InEuroEsr:
                    result = "EUROESR";
                    break;
                case SessionTypeDTO.InAvisPf:
                    result = "AVIS.TAR.GZ";
                    break;
                case SessionTypeDTO.InExch:
                    result = "EXCH";
                    break;
                case SessionTypeDTO.InDtaPtk:
                    result = "PTK";
                    break;
                case SessionTypeDTO.InMt942Intra:
                    result = "942.INT";
                    break;
                case SessionTypeDTO.InKtoXml:
                    result = "ACCSTMTS.XML.TAR.GZ";
                    break;
                case SessionTypeDTO.InMt942Vm:
                    result = "942.VM";
                    break;
                case SessionTypeDTO.InEDoc:
                    // Contract types not named here leave the extension empty.
                    switch (contractDetail.Type)
                    {
                        case ContractTypeDTO.SellazaEBanking:
                            result = "EDOC.CONTENT.SELLAZA";
                            break;
                        case ContractTypeDTO.EFinance:
                            result = "PF.PDF";
                            break;
                        case ContractTypeDTO.InterSystem:
                            // The explicit cast throws InvalidCastException when the runtime
                            // object is not a ContractDTO; otherwise a BankId of "1" selects
                            // PF.PDF and any other value, null included, selects EDOC.CONTENT.CS.
                            result =  ((ContractDTO)contractDetail).BankId == "1" ? "PF.PDF" : "EDOC.CONTENT.CS";
                            break;
                        case ContractTypeDTO.DirectNet:
                            result = "DXI.PDF";
                            break;
                        case ContractTypeDTO.Avaloq:
                            result = "AQ.PDF";
                            break;
                        case ContractTypeDTO.Finnova:
                            result = "EDOC.CONTENT.FINNOVA";
                            break;
                    }
                    break;
                case SessionTypeDTO.InMt513:
                    result = "513";
                    break;
                case SessionTypeDTO.InMt515:
                    result = "515";
                    break;
                case SessionTypeDTO.InMt535:
                    result = "535";
                    break;
                case SessionTypeDTO.InMt536:
                    result = "536";
                    break;
                case SessionTypeDTO.InMt940Multi:
                    result = "940";
                    break;
                case SessionTypeDTO.InMt942Multi:
                    result = "942";
                    break;
                case SessionTypeDTO.InRecBle:
                    result = "RDT";
                    break;
                case SessionTypeDTO.InDocOv:
                    result = "DOV";
                    break;
                case SessionTypeDTO.InSendFiles:
                    result = "SFL";
                    break;
                case SessionTypeDTO.InMailMsgs:
                    result = "ELINK.MSG";
                    break;
                case SessionTypeDTO.InProtMulti:
                    result = "PTKMULTI";
                    break;
                case SessionTypeDTO.InP002:
                    result = "PAIN.002";
                    break;
                case SessionTypeDTO.InC053:
                    result = "CAMT.053";
                    break;
                case SessionTypeDTO.InC054:
                    result = "CAMT.054";
                    break;
                case SessionTypeDTO.InC052:
                    result = "CAMT.052";
                    break;
                // The session types from InMt566 down to InMt300 have extensions here but fall
                // into the default branch of GetFileDef, which replaces them with TXT.
                case SessionTypeDTO.InMt566:
                    result = "566";
                    break;
                case SessionTypeDTO.InMt320:
                    result = "320";
                    break;
                case SessionTypeDTO.InMt330:
                    result = "330";
                    break;
                case SessionTypeDTO.InMt350:
                    result = "350";
                    break;
                case SessionTypeDTO.InMt590:
                    result = "590";
                    break;
                case SessionTypeDTO.InMt900:
                    result = "900";
                    break;
                case SessionTypeDTO.InMt910:
                    result = "910";
                    break;
                case SessionTypeDTO.InMt300:
                    result = "300";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Get the content of the file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public async Task<string> GetFileContent(string fileName)
        {
            // Logged before the existence check, so every call leaves a debug entry, even for a
            // missing file.
            await _logger.Debug(string.Format("Entered GetFileContent: FileName = {0}", fileName));
            ExceptionDispatchInfo capturedException = null;
            var result = string.Empty;
            try
            {
                // A missing file produces an error log and an empty string, not an exception, so
                // the return value alone does not distinguish it from an empty file.
                var isExists = await _fileManager.Exists(fileName);
                if (!isExists)
                {
                    await _logger.Error(string.Format("Exit GetFileContent: File {0} not exists!", fileName));
                    return string.Empty;
                }
                using (Stream stream = await _fileManager.OpenFile(fileName))
                {
                    // Reads the whole file as UTF-8; this StreamReader constructor still honours a
                    // byte order mark, which would select another encoding if present and is not
                    // part of the returned text.
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        result = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged below; the method returns whatever result held,
                // which is empty unless ReadToEnd had already finished.
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if(capturedException != null)
            {
                await _logger.FatalException(string.Format("Exception in GetFileContent: Not possible to read from file {0}!", fileName), capturedException.SourceException);
            }
            return result;
        }

        /// <summary>
        /// Text overload: creates a missing file, writes the text through the platform Write, and
        /// returns false on any exception.
        /// </summary>
        public async Task<bool> Write2File(string fileName, string content)
        {
            await _logger.Debug(string.Format("Entered Write2File: FileName = {0}", fileName));
            ExceptionDispatchInfo capturedException = null;
            bool result = false;
            try
            {
                // A missing file is created first, and the empty using block disposes its stream
                // at once, so the handle is closed before Write opens the file.
                var isExists = await _fileManager.Exists(fileName);
                if (!isExists)
                {
                    // Logged at error level even though the missing file is then created and the
                    // write goes ahead normally.
                    await _logger.Error(string.Format("GetFileContent: File {0} not exists! Creating...", fileName));
                    using (Stream file = await _fileManager.CreateFile(fileName, true))
                    {
                    }
                }
                // The result is whatever the platform Write reports; an exception anywhere in the
                // try turns it into false after logging.
                bool isWritten = await _fileManager.Write(fileName, content);
                result = isWritten;
                await _logger.Debug(string.Format("Exit Write2File: FileName = {0} IsWritten = {1}", fileName, result));
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if(capturedException != null)
            {
                await _logger.FatalException(string.Format("Exception in Write2File: Not possible to write into {0}", fileName), capturedException.SourceException);
                // Forces false even when a write had already reported success before a later step,
                // such as the exit log, threw.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Byte overload with the same create-then-write sequence; the array goes to WriteBytes
        /// unchanged.
        /// </summary>
        public async Task<bool> Write2File(string fileName, byte[] content)
        {
            await _logger.Debug(string.Format("Entered Write2File: FileName = {0}", fileName));
            ExceptionDispatchInfo capturedException = null;
            bool result = false;
            try
            {
                var isExists = await _fileManager.Exists(fileName);
                if (!isExists)
                {
                    await _logger.Error(string.Format("GetFileContent: File {0} not exists! Creating...", fileName));
                    using (Stream file = await _fileManager.CreateFile(fileName, true))
                    {
                    }
                }
                bool isWritten = await _fileManager.WriteBytes(fileName, content);
                result = isWritten;
                await _logger.Debug(string.Format("Exit Write2File: FileName = {0} IsWritten = {1}", fileName, result));
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if(capturedException != null)
            {
                await _logger.FatalException(string.Format("Exception in Write2File: Not possible to write into {0}", fileName), capturedException.SourceException);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Overload
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        public async Task<bool> Write2FileAsBin(string fileName, string content)
        {
            await _logger.Debug(string.Format("Entered Write2FileAsBin: FileName = {0}", fileName));
            bool result = false;
            ExceptionDispatchInfo capturedException = null;
            try
            {
                var isExists = await _fileManager.Exists(fileName);
                if (!isExists)
                {
                    await _logger.Error(string.Format("GetFileContent: File {0} not exists! Creating...", fileName));
                    using (Stream file = await _fileManager.CreateFile(fileName, true))
                    {
                    }
                }
                // Encoding.UTF8.GetBytes emits no byte order mark, so the file receives the plain
                // UTF-8 bytes; a null content throws here and is reported as false.
                var bt = System.Text.Encoding.UTF8.GetBytes(content);
                bool isWritten = await _fileManager.WriteBytes(fileName, bt);
                result = isWritten;
                await _logger.Debug(string.Format("Exit Write2FileAsBin: FileName = {0} IsWritten = {1}", fileName, result));
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if(capturedException != null)
            {
                await _logger.FatalException(string.Format("Exception in Write2File: Not possible to write into {0}", fileName), capturedException.SourceException);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Appends text followed by newline to HostCom.ifx file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        public async Task<bool> AppendLineTask(string fileName, string content)
        {
            // A fresh GUID ties together the entry, exit and exception log lines of a single call.
            var logGuid = Guid.NewGuid().ToString();
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered FileManager.AppendLineTask: FileName = \"{1}\"", logGuid, fileName);
            ExceptionDispatchInfo capturedException = null;
            bool result = false;
            try
            {
                var fileExist = await _fileManager.Exists(fileName);
                if (!fileExist)
                {
                    // Creates a missing file and closes it immediately, so the append runs against
                    // an existing file.
                    using (var fs = await _fileManager.CreateFile(fileName, true))
                    {
                    }
                }
                // Normalises every line break to Environment.NewLine; \r\n? matches CRLF as one
                // unit before a lone CR, so "a\r\nb\rc\nd" becomes a, b, c and d separated by
                // exactly one platform newline each. A null content throws here and is reported as
                // false.
                var text = System.Text.RegularExpressions.Regex.Replace(content, @"\r\n?|\n", System.Environment.NewLine);
                result = await _fileManager.AppendLineTask(fileName, false, text);
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit FileManager.AppendLineTask: IsWritten = {1}", logGuid, result);
            }
            catch(Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if(capturedException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, capturedException.SourceException, "LogGuid = \"{0}\" Exception in FileManager.AppendLineTask: }", logGuid);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Uses the Append to append the source
        /// with file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public async Task<bool> AppendText(string fileName, string content)
        {
            // Works like AppendLineTask except that the content's line breaks are kept as given
            // and the text goes to AppendAllTextTask; its log lines carry the AppendLineTask
            // label.
            var logGuid = Guid.NewGuid().ToString();
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered FileManager.AppendLineTask: FileName = \"{1}\"", logGuid, fileName);
            ExceptionDispatchInfo capturedException = null;
            bool result = false;
            try
            {
                var fileExist = await _fileManager.Exists(fileName);
                if (!fileExist)
                {
                    using (Stream file = await _fileManager.CreateFile(fileName, true))
                    {
                    }
                }
                // Receives the same false flag that AppendLineTask passes, together with the
                // unmodified content.
                result = await _fileManager.AppendAllTextTask(fileName, false, content);
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit FileManager.AppendLineTask: IsWritten = {1}", logGuid, result);
            }
            catch(Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if(capturedException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, capturedException.SourceException, "LogGuid = \"{0}\" Exception in FileManager.AppendLineTask: }", logGuid);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="fileName"></param>
        public async Task<bool> DeleteFileTask(string fileName)
        {
            // Returns false without an error log when the file does not exist, and true only when
            // the platform DeleteFile reports success.
            var logGuid = Guid.NewGuid().ToString();
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered FileManager.DeleteFileTask: FileName = \"{1}\"", logGuid, fileName);
            ExceptionDispatchInfo capturedException = null;
            bool result = false;
            try
            {
                var fileExist = await _fileManager.Exists(fileName);
                if (fileExist)
                {
                    result = await _fileManager.DeleteFile(fileName);
                    await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit FileManager.DeleteFileTask: IsDeleted = \"{1}\"", logGuid, fileName, result);
                }
            }
            catch(Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if(capturedException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, capturedException.SourceException, "LogGuid = \"{0}\" Exception in FileManager.DeleteFileTask: }", logGuid);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Download file from FtxIntra by fileId and return it to the caller
        /// fileId is taken from the batch logitem
        /// </summary>
        /// <param name="batchLogItem"></param>
        /// <param name="extension"></param>
        /// <returns></returns>
        public async Task<FileInfoExt> DownloadFileFromIntraServiceTask(BatchLogItemDTO batchLogItem, FileExtension extension)
        {
            // batchLogItem is dereferenced here without a null check, and nothing in this method
            // catches exceptions, so service failures reach the caller.
            await _ftxLogger.DebugTask(_logType, "Entered FileManager.DownloadFileFromIntraServiceTask: BatchLogItemDTO.Type = \"{0}\" BatchLogItemDTO.Id = \"{1}\"", batchLogItem.Type, batchLogItem.Id);
            // No file ids means nothing to download; the caller gets null, the same value returned
            // when no file matches the extension.
            if(batchLogItem.FileIds == null || batchLogItem.FileIds.Count == 0)
            {
                await _ftxLogger.ErrorTask(_logType, "Exit FileManager.DownloadFileTask: Message = \"BatchLogItemDTO.FileIds is NULL or Empty!\"");
                return null;
            }
            FileInfoDTO fileInfo;
            // With exactly one file id, the extension argument is ignored and that file is
            // downloaded whatever its format.
            if(batchLogItem.FileIds.Count == 1)
            {
                await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.GetFileInfo: FileId = \"{0}\"", batchLogItem.FileIds[0]);
                FileInfoDTO fInfo = await _ftxIntra.GetFileInfo(batchLogItem.FileIds[0]);
                fileInfo = fInfo;
                return await GetFileInfoExt(batchLogItem.FileIds[0], fileInfo);
            }
            // With several ids, file infos are fetched one at a time in list order and the first
            // match is downloaded; ids after the match are never queried.
            foreach(Guid fileId in batchLogItem.FileIds)
            {
                await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.GetFileInfo: FileId = \"{0}\"", fileId);
                FileInfoDTO fInfo = await _ftxIntra.GetFileInfo(fileId);
                fileInfo = fInfo;
                // The service format is upper-cased and stripped of leading dots, then compared
                // with the upper-cased enum member name; a Format of ".pdf" becomes "PDF" and
                // matches a member whose name upper-cases to PDF. A null Format throws.
                string fileFormat = fileInfo.Format.ToUpper().TrimStart('.');
                await _ftxLogger.DebugTask(_logType, "FtxIntraService.GetFileInfo returned: Format = \"{0}\" FtxFilename = \"{1}\"", fileFormat, fileInfo.FtxFilename);
                if(fileFormat == extension.ToString().ToUpper())
                {
                    return await GetFileInfoExt(fileId, fileInfo);
                }
            }
            // Reached when two or more ids exist and none has the requested format; this is logged
            // at debug level, not as an error.
            await _ftxLogger.DebugTask(_logType, "Exit FileManager.DownloadFileTask: Message = \"BatchLogItemDTO hasn't got files with selected extension!\"");
            return null;
        }

        /// <summary>
        /// Download file from FtxIntra by fileId and return it to the caller
        /// FileId is taken from the parameter
        /// </summary>
        /// <param name="fileId"></param>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        private async Task<FileInfoExt> GetFileInfoExt(Guid fileId, FileInfoDTO fileInfo)
        {
            // Builds the result from the id and the info that were already fetched, then downloads
            // the content in a single call.
            FileInfoExt result = new FileInfoExt();
            result.FileId = fileId;
            result.FtxFileInfo = fileInfo;
            await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.DownloadFile: FileId = \"{0}\" OriginalFileSize = \"{1}\"", fileId, fileInfo.OriginalFileSize);
            // DownloadFile receives 0 and the OriginalFileSize reported by GetFileInfo; fileInfo
            // is dereferenced here and must not be null.
            result.ContentBytes = await _ftxIntra.DownloadFile(fileId, 0, fileInfo.OriginalFileSize);
            await _ftxLogger.DebugTask(_logType, "Exit FileManager.DownloadFileTask: FtxFilename = \"{0}\" OriginalPath = \"{1}\"", result.FtxFileInfo != null ? result.FtxFileInfo.FtxFilename : string.Empty, result.FtxFileInfo != null ? result.FtxFileInfo.OriginalPath: string.Empty);
            return result;
        }

        /// <summary>
        /// Method adds the File to the
        /// BatchLogItem. The protocol is slightly
        /// different depending on session
        /// this is why we use the SessionTypeDTO
        /// Uploads file to FtxIntra.
        /// Adds file ids to batch log item.
        /// 
        /// Asynchronous method
        /// </summary>
        /// <param name="batchLogItem"></param>
        /// <param name="contractDetail"></param>
        /// <param name="fileName"></param>
        /// <param name="fileContent"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public async Task<bool> AddFile2BatchLogItem(BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetail, string fileName, string fileContent, string fileType)
        {
            // Returns false when the content write reports false; the file is then not added to
            // the item.
            var logGuid = Guid.NewGuid().ToString();
            ExceptionDispatchInfo ed = null;
            // Starts true, so the only ways to false are the failed write below and a caught
            // exception.
            bool result = true;
            try
            {
                await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.CreateEmptyFile BatchLogItemDTO.Id = \"{0}\" FileName = \"{1}\" Format = \"{2}\"", batchLogItem.Id, fileName, fileType);
                // Registers an empty file for the contract and batch item, with fileName in both
                // name fields, "recData" in both path fields and fileType as the extension; a null
                // contractDetail or batchLogItem throws inside the try and is reported as false.
                Guid newFile = await _ftxIntra.CreateEmptyFile(contractDetail.Id, batchLogItem.Id, fileName, "recData", fileName, "recData", fileType);
                await _ftxLogger.DebugTask(_logType,  "FtxIntraService.CreateEmptyFile returned: FileId = \"{0}\"", newFile);
                await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.GetFilePath: FileId = \"{0}\"", newFile);
                string fullFilePath = await _ftxIntra.GetFilePath(newFile);
                await _ftxLogger.DebugTask(_logType, "FtxIntraService.GetFilePath returned: FilePath = \"{0}\"", fullFilePath);
                await _ftxLogger.DebugTask(_logType, "Write file content");
                // The content goes to the path the service assigned, not to a local name chosen
                // here.
                bool isWritten = await _fileManager.Write(fullFilePath, fileContent);
                if (!isWritten)
                {
                    await _ftxLogger.ErrorTask(_logType, "Error in FileManager.AddFile2BatchLogItem: The content is NOT written!");
                    // This early return also skips the exit log; nothing here removes the file
                    // entry created above, and its id is not added to the batch log item.
                    return false;
                }
                // The id is added only after the content is written; FileIds must already be
                // non-null, otherwise the exception comes after the write and the method still
                // returns false.
                batchLogItem.FileIds.Add(newFile);
                await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.UpdateFile: FileId = \"{0}\"", newFile);
                // UpdateFile runs once the content is on disk, and SaveBatchLogItem comes last, so
                // the item is saved with the new id already in FileIds.
                await _ftxIntra.UpdateFile(newFile);
                await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.SaveBatchLogItem");
                await _ftxIntra.SaveBatchLogItem(batchLogItem);
            }
            catch (Exception ex)
            {
                ed = ExceptionDispatchInfo.Capture(ex);
            }
            if(ed != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, ed.SourceException, "Exception in FileManager.AddFile2BatchLogItem: ");
                result = false;
            }
            await _ftxLogger.DebugTask(_logType, "Exit FileManager.AddFile2BatchLogItem: IsOk = {0}", result);
            return result;
        }
        
        /// <summary>
        /// Resolves the name and extension from batchLogItem.Type through GetFileDef, then
        /// delegates to the overload below with "recData" for both paths; invalid arguments throw
        /// after a fatal log instead of returning null.
        /// </summary>
        public async Task<CommModuleFileInfo> CreateFile4DownloadedContentTask(ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            if (batchLogItem == null)
            {
                await _ftxLogger.FatalTask(_logType, "ArgumentNullException in FileManager.CreateFile4DownloadedContenTask: BatchLogItemDTO is mandatory!");
                throw new ArgumentNullException("batchLogItem", "BatchLogItemDTO is mandatory parameter!");
            }
            if (contractDetail == null)
            {
                await _ftxLogger.FatalTask(_logType, "ArgumentNullException in FileManager.CreateFile4DownloadedContenTask: ContractDetailDTO is mandatory!");
                throw new ArgumentNullException("contractDetail", "ContractDetailDTO is mandatory parameter!");
            }
            // batchLogItem.Type serves as the session type; for InEDoc, the contract type also
            // decides the name and the extension.
            var fileDef = GetFileDef(batchLogItem.Type, contractDetail);
            
            if (fileDef == null)
            {
                await _ftxLogger.FatalTask(_logType, "Exception in FileManager.CreateFile4DownloadedContenTask:  Message = \"Not possible to get file name and extension!\"");
                throw new Exception("Not possible to get file name and extension!");
            }
            return await CreateFile4DownloadedContentTask(fileDef.FileName, fileDef.FileExtension, "recData", "recData", contractDetail.Id, batchLogItem.Id);
        }

        /// <summary>
        /// Writes file to LS and adds it to FtxIntra
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="extension"></param>
        /// <param name="origPath"></param>
        /// <param name="origPathShort"></param>
        /// <param name="contractId"></param>
        /// <param name="batchLogItemId"></param>
        /// <returns></returns>
        public async Task<CommModuleFileInfo> CreateFile4DownloadedContentTask(string fileName, string extension, string origPath, 
            string origPathShort, Guid contractId, Guid batchLogItemId)
        {
            // Both checks reject an empty string as well as null, and in either case throw
            // ArgumentNullException after a fatal log.
            if (string.IsNullOrEmpty(fileName))
            {
                await _ftxLogger.FatalTask(_logType, "ArgumentNullException in FileManager.CreateFile4DownloadedContenTask: FileName is mandatory!");
                throw new ArgumentNullException("fileName", "FileName is mandatory parameter!");
            }
            if (string.IsNullOrEmpty(extension))
            {
                await _ftxLogger.FatalTask(_logType, "ArgumentNullException in FileManager.CreateFile4DownloadedContenTask: Extension is mandatory!");
                throw new ArgumentNullException("extension", "Extension is mandatory parameter!");
            }
            // Only registers the file and resolves its path; no content is written here, and
            // ConfirmReceivedFile later takes such an object and checks that its FullFilePath
            // exists.
            CommModuleFileInfo result = new CommModuleFileInfo();
            ExceptionDispatchInfo ed = null;
            try
            {
                await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.CreateEmptyFile batchLogItemId = \"{0}\"", batchLogItemId);
                await _ftxLogger.DebugTask(_logType, "Logging relevant info, prior call to _ftxIntra.CreateEmptyFile , origPath=\"{0}\", fileName=\"{1}\", extension=\"{2}\" ", origPath, fileName, extension);
                CommModuleFileInfo fileInfo = result;
                // origPath and origPathShort go to the service as the two path fields, with
                // fileName in both name fields.
                System.Guid guid = await _ftxIntra.CreateEmptyFile(contractId,
                    batchLogItemId, fileName, origPath, fileName, origPathShort, extension);
                fileInfo.FileId = guid;
                fileInfo = null;
                await _ftxLogger.DebugTask(_logType, "FtxIntraService.CreateEmptyFile returned: FileId = \"{0}\"", result.FileId);
                await _ftxLogger.DebugTask(_logType, "Call FtxIntraService.GetFilePath FileId = \"{0}\" ", result.FileId); 
                fileInfo = result;
                string fullFilePath = await _ftxIntra.GetFilePath(result.FileId);
                fileInfo.FullFilePath = fullFilePath;
                fileInfo = null;
                await _ftxLogger.DebugTask(_logType, "FtxIntraService.GetFilePath returned: FullFilePath = \"{0}\"", result.FullFilePath);
            }
            catch (Exception ex)
            {
                ed = ExceptionDispatchInfo.Capture(ex);
            }
            // Any failure, including a GetFilePath error after CreateEmptyFile succeeded, makes
            // the method return null, so the FileId already obtained is not passed back.
            if(ed != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, ed.SourceException, "Exception in FileManager.CreateFile4DownloadedContenTask batchLogItemId = \"{0}\"", batchLogItemId);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Attaches document to contract
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileExtension"></param>
        /// <param name="parentId"></param>
        /// <param name="contractDetail"></param>
        /// <param name="batchLogItem"></param>
        /// <returns></returns>
        public async Task<CommModuleFileInfo> AttachDocumentTask(string fileName, string fileExtension, Guid parentId, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // Unlike the create overload above, this method does not check fileName and
            // fileExtension; they go to CreateEmptyFile as given.
            if (batchLogItem == null)
            {
                await _ftxLogger.FatalTask(_logType, "ArgumentNullException in FileManager.AttachDocumentTask: BatchLogItemDTO is mandatory!");
                throw new ArgumentNullException("batchLogItem", "BatchLogItemDTO is mandatory parameter!");
            }
            if (contractDetail == null)
            {
                await _ftxLogger.FatalTask(_logType, "ArgumentNullException in FileManager.AttachDocumentTask: ContractDetailDTO is mandatory!");
                throw new ArgumentNullException("contractDetail", "ContractDetailDTO is mandatory parameter!");
            }
            var logGuid = Guid.NewGuid().ToString();
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered FileManager.AttachDocumentTask: FileName = \"{1}\" FileExtension =\"{2}\" BatchLogItemDTO.Id = \"{3}\"  ContractDetailDTO.Number = \"{4}\""
                , logGuid, fileName, fileExtension, batchLogItem.Id, contractDetail.Number);
            CommModuleFileInfo fileInfo = new CommModuleFileInfo();
            ExceptionDispatchInfo ed = null;
            try
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" FileName = \"{1}\" FileExtension = \"{2}\"", logGuid, fileName, fileExtension);
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\"Call FtxIntraService.CreateEmptyFile", logGuid);
                CommModuleFileInfo commModuleFileInfo = fileInfo;
                // Same registration as CreateFile4DownloadedContentTask, with fixed "recData"
                // paths and the caller's name and extension.
                System.Guid guid = await _ftxIntra.CreateEmptyFile(contractDetail.Id, batchLogItem.Id, fileName, "recData", fileName, "recData", fileExtension);
                commModuleFileInfo.FileId = guid;
                commModuleFileInfo = null;
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" FtxIntraService.CreateEmptyFile returned: FileId = \"{1}\"", logGuid, fileInfo.FileId);
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\"Call FtxIntraService.GetFilePath", logGuid);
                commModuleFileInfo = fileInfo;
                string fullFilePath = await _ftxIntra.GetFilePath(fileInfo.FileId);
                commModuleFileInfo.FullFilePath = fullFilePath;
                commModuleFileInfo = null;
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" FtxIntraService.GetFilePath returned: FullFilePath = \"{1}\"", logGuid, fileInfo.FullFilePath);
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\"Call FtxIntraService.AttachFile", logGuid);
                // Attaches the new file to parentId under the fixed tag "DXI-EDoc"; an attach
                // failure returns null even though FileId and FullFilePath were already set.
                await _ftxIntra.AttachFile(parentId, fileInfo.FileId, "DXI-EDoc");
            }
            catch (Exception ex)
            {
                ed = ExceptionDispatchInfo.Capture(ex);
            }
            if(ed != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, ed.SourceException, "LogGuid = \"{0}\" Exception in FileManager.AttachDocumentTask: ", logGuid);
                // Returns null directly on failure, so the exit debug log is written only on
                // success.
                return null;
            }
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\"  Exit FileManager.AttachDocumentTask", logGuid);
            return fileInfo;
        }

        /// <param name="logGuid"></param>
        /// <param name="fileInfo"></param>
        /// <returns></returns>
        public async Task<Result> ConfirmReceivedFile(string logGuid, CommModuleFileInfo fileInfo)
        {
            ExceptionDispatchInfo ed = null;
            // ResultCode 0 means success and 99 means the local file is missing; after an
            // exception ResultCode stays 0 and only ResultDescription carries the message, so
            // callers must read both.
            var result = new Result();
            result.ResultCode = 0;
            try
            {
                // fileInfo is dereferenced inside the try, so a null fileInfo becomes a logged
                // exception with ResultCode 0.
                var isExist = await _fileManager.Exists(fileInfo.FullFilePath);
                if (!isExist)
                {
                    // A missing file returns at once with a description, without logging and
                    // without touching the service entry.
                    result.ResultCode = 99;
                    result.ResultDescription = string.Format("LogGuid = \"{0}\" Message = \"ConfirmReceivedFile - file does not exist - done\"", logGuid);
                    return result;
                }
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Call FtxIntraService.UpdateFile: FileId = \"{1}\"", logGuid, fileInfo.FileId);
                await _ftxIntra.UpdateFile(fileInfo.FileId);
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Call FtxIntraService.GetFileInfo: FileId = \"{1}\"", logGuid, fileInfo.FileId); 
                // The file info is read after UpdateFile, so the size checked is the one the
                // service reports after the update.
                var fi = await _ftxIntra.GetFileInfo(fileInfo.FileId);
                // An OriginalFileSize of zero deletes the service entry, and the result still
                // reports success.
                if (fi.OriginalFileSize == 0)
                {
                    await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" OriginalFileSize == 0 - Call FtxIntraService.DeleteFile: FileId = \"{1}\"", logGuid, fileInfo.FileId);
                    await _ftxIntra.DeleteFile(fileInfo.FileId);
                }
            }
            catch (Exception ex)
            {
                ed = ExceptionDispatchInfo.Capture(ex);
            }
            if (ed != null && ed.SourceException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, ed.SourceException, "LogGuid = \"{0}\" Exception in FileManager.ConfirmReceivedFile: ", logGuid);
                result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in FileManager.ConfirmReceivedFile: ExceptionMessage = \"{1}\"", logGuid, ed.SourceException.Message);
            }
            return result;
        }


        public async Task<string> GenerateResponseFileNameTask(string prefix, string fileName, string ext)
        {
            var logGuid = Guid.NewGuid().ToString();
            await _ftxLogger.DebugTask(_logType, "Entered GenerateResponseLogFileNameTask FileName = \"{0}\"", fileName);
            // The counter is formatted with D3, which pads to at least three digits: 7 gives "007"
            // and 1234 gives "1234".
            int i = 0;
            // prefix and fileName become part of a composite format string, so a brace in either
            // makes string.Format throw or misread it; for prefix "R", fileName "A" and ext "LOG"
            // the candidates are R.A.000.LOG, R.A.001.LOG and so on.
            string filePath = prefix + "." + fileName + ".{0}." + ext;
            do
            {
                fileName = string.Format(filePath, i.ToString("D3"));
                // Each candidate costs one Exists call; the first name not found ends the loop,
                // and no file is created for it.
                if (await _specificPlatform.FileManager.Exists(fileName))
                {
                    i++;
                    continue;
                }
                break;
            }
            while (i <= 999999);
            // i exceeds 999999 only after all 1,000,000 candidates from 000 to 999999 exist; that
            // case throws instead of returning a name.
            if (i > 999999)
            {
                var message = string.Format("Exception in GenerateResponseLogFileNameTask: Message = \"Not possible to generate a file name!\"");
                await _ftxLogger.DebugTask(_logType, message);
                throw new Exception(message);
            }
            await _ftxLogger.DebugTask(_logType, "Exit GenerateResponseLogFileNameTask Result = \"{0}\"", fileName);
            return fileName;
        }

        public async Task<bool> CopyStreamToLocalStorage(Stream sourceStream, string fileName, bool deleteIfExists = false)
        {
            var logGuid = Guid.NewGuid().ToString();
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered FileManager.CopyStreamToLocalStorage: FileName = \"{1}\", DeleteIfExists = \"{2}\"", logGuid, fileName, deleteIfExists);
            // With deleteIfExists set, DeleteFileTask runs first; its result is only logged, so a
            // failed or skipped delete does not stop the copy.
            if (deleteIfExists)
            {
                var res = await DeleteFileTask(fileName);
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered FileManager.CopyStreamToLocalStorage: Fie = \"{1}\", DeleteIfExists = \"{2}\"", logGuid, fileName, res);
            }
            ExceptionDispatchInfo ed = null;
            try
            {
                // Returns the platform's flag straight from the try; any exception is logged below
                // and reported as false.
                var saved = await _fileManager.CopyStreamToLocalStorage(sourceStream, fileName);
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit FileManager.CopyStreamToLocalStorage: Saved = \"{1}\"", logGuid, fileName, saved);
                return saved;
            }
            catch (Exception ex)
            {
                ed = ExceptionDispatchInfo.Capture(ex);
            }
            if(ed != null && ed.SourceException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, ed.SourceException, "LogGuid = \"{0}\" Exception in FileManager.CopyStreamToLocalStorage: ", logGuid); 
            }
            return false;
        }

        /// <summary>
        /// Gets the path of the ini file attached to the contract by tag
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="contractDetail"></param>
        /// <param name="iniTag"></param>
        /// <returns></returns>
        public async Task<string> GetIniFilePath(string logGuid, ContractDetailDTO contractDetail, string iniTag)
        {
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Call FtxIntraService.GetAttachedFilesByTag: ContractDetailDTO.Id = \"{1}\" Tag = \"{2}\"", logGuid, contractDetail.Id, iniTag);
            // A null result and an empty list both lead to creating a new file; when several files
            // carry the tag, the first in the list is used.
            var varFilesList = await _ftxIntra.GetAttachedFilesByTag(contractDetail.Id, iniTag);
            Guid fileId;
            if (varFilesList != null && varFilesList.List.Count > 0)
            {
                fileId = varFilesList.List.First().Id;
            }
            else
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Call FtxIntraService.CreateEmptyFile: ContractDetailDTO.Id = \"{1}\" OrigName = \"{2}\"", logGuid, contractDetail.Id, iniTag);
                // The new INI entry is registered under a freshly generated batch log item id, so
                // it is tied to no existing item, and is then attached to the contract under
                // iniTag.
                fileId = await _ftxIntra.CreateEmptyFile(contractDetail.Id, Guid.NewGuid(), iniTag, @"c:\FTX NG\Internal", iniTag, @"c:\FTX NG\Internal", "INI");
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Call FtxIntraService.AttachFile: ContractDetailDTO.Id = \"{1}\" FileId = \"{2}\" Tag = \"{3}\"", logGuid, contractDetail.Id, fileId, iniTag);
                await _ftxIntra.AttachFile(contractDetail.Id, fileId, iniTag);
            }
            // Both branches end with the path of the chosen file id; nothing here catches
            // exceptions, and contractDetail must not be null.
            return await _ftxIntra.GetFilePath(fileId);
        }

        /// <summary>
        /// EmptyTempFolder
        /// </summary>
        /// <param name="varFileKey"></param>
        /// <returns></returns>
        public async Task EmptyTempFolder(string varFileKey = null)
        {
            // Forwards varFileKey unchanged, null included; the platform file manager decides
            // which files are removed.
            await _fileManager.EmptyTempFolder(varFileKey);
        }

    }
}

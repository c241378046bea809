/*
 * Uploads a PAIN001 payment file to the bank over the UBS OFX version 2.11 protocol and turns the
 * bank's reply into a job result. DoUploadTask fetches the file, has GetPain001UploadRequest
 * compress it and wrap it as Base64 in an OFX request, and sends that through UploadTask. It then
 * parses the reply into an acknowledgement and attaches the raw reply to the batch log item. The
 * transaction counter lives in the session data passed to the constructor, so each request built
 * here takes the next transaction id in that session. The remaining helpers do in-memory GZip
 * compression and a range check on characters.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.Pain001
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using ZalviRia.ServiceContracts;
    using Sellaza.Epayment.Ftx.CommModule.Common;
    using Sellaza.Epayment.Ftx.CommModule.Common.Util;
    using Sellaza.Epayment.Common.DataContracts;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.DTA;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.PAIN001;
    using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes.DTA;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using Sellaza.Epayment.Ftx.ServiceContracts;
    using Ionic.Zlib;
    using System.Text;
    using System.Runtime.ExceptionServices;

    public class Pain001UploadHandler : DtaUploadHandler
    {
        public Pain001UploadHandler(
                IFtxIntraService ftxIntraService,
                IHelperManager specificPlatform,
                IFtxLogManager ftxLogger,
                LogType logType,
                UbsOfxParams ubsOfxParams,
                SessionSharedData sharedData
            )
                : base(ftxIntraService, specificPlatform, ftxLogger, logType, ubsOfxParams, sharedData)
        {
            // Sets the response manager that DoUploadTask uses to turn the bank's XML reply into
            // an acknowledgement code and description.
            _responseManager = new Pain001ResponseManager(ftxLogger, logType);
        }

        public override async Task<ExeResult> DoUploadTask(
                string logGuid, 
                ContractDetailDTO contractDetail, 
                BatchLogItemDTO batchLogItem)
        {
            // The result is filled in along one of four exits: missing file, failed compression,
            // failed transport, or a parsed acknowledgement.
            var result = new ExeResult();

            // PAIN001 file
            FileInfoExt fileInfoExt = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.P001);

            if (fileInfoExt == null)
            {
                // Each early failure returns IspFatalError with code 1, so nothing is posted to
                // the bank.
                result.Status = ExeStatus.IspFatalError;
                result.Result.ResultCode = 1;
                result.Result.ResultDescription = "Cannot find PAIN001 file";
                return result;
            }

            // request
            var adviceCode = BatchLogUtil.GetAdviceTypeCodeStr(batchLogItem);
            var request = await GetPain001UploadRequest(adviceCode, contractDetail.Number, fileInfoExt);
            if (request == null)
            {
                result.Status = ExeStatus.IspFatalError;
                result.Result.ResultCode = 1;
                result.Result.ResultDescription = "Cannot compress PAIN001 file";
                return result;
            }

            // upload 
            var response = await UploadTask(logGuid, request);
            // A nonzero code here comes from UploadTask, which sets -1 on any exception, so the
            // reply is never parsed or stored on transport failure.
            if (response.Result.ResultCode != 0)
            {
                result.Result.ResultCode = response.Result.ResultCode;
                result.Result.ResultDescription = response.Result.ResultDescription;
                result.Status = ExeStatus.IspFatalError;
                return result;
            }

            // ACK
            var ack = await _responseManager.GetResult(logGuid, response.XmlResponse, request.UbsPain001MsgsRqV1.UbsPainUploadRequest.PainUploadRequest.UbsPainFileName);

            // file to be returned
            var responseFileName = await _fileManager.GenerateResponseFileNameTask("OFX", fileInfoExt.FtxFileInfo.OriginalName, "txt");
            // Failing to attach the reply file does not change the status; the note is only
            // appended to the acknowledgement text.
            if (await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, responseFileName, response.XmlResponse, "AUTO.PTK.OFX") == false)
            {
                await FtxLogger.ErrorTask(LogType, "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"", logGuid);
                ack.ResultDescription = ack.ResultDescription + "; Response file is NOT added to BatchLogItemDTO";
            }

            result.Result.ResultCode = ack.ResultCode;
            result.Result.ResultDescription = ack.ResultDescription;
            // Only an acknowledgement code of 0 lets the job continue; any other code, for example
            // 3, becomes IspFatalError.
            result.Status = ack.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspFatalError;

            return result;
        }

        /// <summary>
        /// Builds the sign-on and PAIN upload parts of the OFX request, compresses the stored file
        /// on disk, and deletes the zip and the source file once the request holds the data.
        /// Returns null if the compressed bytes could not be obtained.
        /// </summary>
        private async Task<OfxPainUploadRequest> GetPain001UploadRequest(
                string adviceCode,
                string contractNumber,
                FileInfoExt fileInfoExt 
                )
        {
            //Validate adviceNUmber to confirm contains no letters
            int result = Int32.Parse(adviceCode);

            var request = new OfxPainUploadRequest();
            request.SignOnMsgsRqV1 = new SignonRequestMessageSetV1();
            request.SignOnMsgsRqV1.SignOnRequest = new SignonRequest(contractNumber, _ubsOfxParams, false);

            // Advancing the shared counter before reading it means the first upload in a fresh
            // session uses the counter's initial value plus one.
            _sharedData.TransactionIdCounter++; //1

            request.UbsPain001MsgsRqV1 = new UBS_PAINMSGSRQV1();
            request.UbsPain001MsgsRqV1.UbsPainUploadRequest = new UBS_PAINULTRNRQ();
            request.UbsPain001MsgsRqV1.UbsPainUploadRequest.TransactionUID = _sharedData.GetTransactionId(_sharedData.TransactionIdCounter);

            request.UbsPain001MsgsRqV1.UbsPainUploadRequest.PainUploadRequest = new UBS_PAINULRQ();
            // Order type XE2 is sent for every PAIN001 upload built here.
            request.UbsPain001MsgsRqV1.UbsPainUploadRequest.PainUploadRequest.UbsPainOrderType = "XE2";

            byte[] responseFileBytes = null;
            string painFileContent = Encoding.UTF8.GetString(fileInfoExt.ContentBytes, 0, fileInfoExt.ContentBytes.Length);

            // Compression works on the file's path in storage, not on the downloaded bytes, so the
            // path is resolved first.
            var painFileName = await FtxIntra.GetFilePath(fileInfoExt.FileId);
            var directoryName = Path.GetDirectoryName(painFileName);



            // The zip is written next to the source file under a fixed name, so a zip left from an
            // earlier run in the same folder is overwritten by CompressFile or the later delete.
            var destinationPath = Path.Combine(directoryName, "pain001.zip");
            

            // Makes sure a "compress" subfolder exists next to the file and empties it of any
            // files before compressing.
            bool okFolder = await SpecificPlatform.FolderManager.AnyFolderExists(Path.Combine(directoryName, "compress"));
            if (!okFolder)
                await SpecificPlatform.FolderManager.CreateFreeFolder(Path.Combine(directoryName, "compress"));

            var files = await SpecificPlatform.FolderManager.GetFiles(Path.Combine(directoryName, "compress"));

            if (files.Length > 0)
            {
                foreach (var svcFile in files)
                {
                    var deleted = await _fileManager.DeleteFileTask(svcFile);
                }
            }

            // CompressFile runs synchronously and reports success as a bool instead of throwing.
            var compressSuccess = SpecificPlatform.FileCompression.CompressFile(painFileName, destinationPath);


            if (compressSuccess)
            {
                // Open the stream and read it back.
                responseFileBytes = await SpecificPlatform.FileManager.ReadAllBytes(destinationPath);
            }
            // If compression fails, responseFileBytes stays null and no request is built.
            if (responseFileBytes == null)
                return null;
            // Base64 turns every 3 bytes into 4 characters, so a 3,000-byte zip becomes 4,000
            // characters in the XML.
            request.UbsPain001MsgsRqV1.UbsPainUploadRequest.PainUploadRequest.UbsPain001 = Convert.ToBase64String(responseFileBytes); 
            // The file name sent here is also what DoUploadTask passes to the response manager to
            // match the acknowledgement.
            request.UbsPain001MsgsRqV1.UbsPainUploadRequest.PainUploadRequest.UbsPainFileName = fileInfoExt.FtxFileInfo.FtxFilename;

            // Both deletes are reached only after a successful compression; the null return above
            // leaves the files in place.
            var endFirst = await SpecificPlatform.FileManager.DeleteFile(destinationPath);
            var end = await SpecificPlatform.FileManager.DeleteFile(painFileName);

            return request;
        }

        /// <summary>
        /// Serializes the request, posts it, and always returns a response object; exceptions are
        /// caught, turned into code -1 with their message, and logged instead of being rethrown.
        /// </summary>
        protected async Task<FileUploadResponse> UploadTask(
                string logGuid,
                OfxPainUploadRequest request)
        {
            ExceptionDispatchInfo exInfo = null;

            var response = new FileUploadResponse();
            response.Result.ResultCode = 0;

            string requestXml = XmlUtil.Serialize(request, Encoding.UTF8);
            var testUrl = _url.Remove(_url.Length - 1) + "_iso/";
            _url = testUrl;

            var responsePartner = response;

            try
            {
                string xmlResponse = await Post2BankTask(logGuid, requestXml);
                responsePartner.XmlResponse = xmlResponse;

                responsePartner = null;
            }
            catch (System.Net.WebException webEx)
            {
                exInfo = ExceptionDispatchInfo.Capture(webEx);
                response.Result.ResultCode = -1;
                response.Result.ResultDescription = string.Format("WebException in Pain001UploadHandler.UploadTask: Message = \"{0}\"", webEx.Message);
            }
            catch (Exception ex)
            {
                exInfo = ExceptionDispatchInfo.Capture(ex);
                response.Result.ResultCode = -1;
                response.Result.ResultDescription = string.Format("Exception in Pain001UploadHandler.UploadTask: Message = \"{0}\"", ex.Message);
            }

            // Logging happens after both catch blocks so the captured exception is reported once,
            // whichever handler ran.
            if (exInfo != null && exInfo.SourceException != null)
                await FtxLogger.FatalExceptionTask(LogType, exInfo.SourceException, "Exception in Pain001UploadHandler.UploadTask: ");

            return response;
        }

        /// <summary>
        /// Compresses the UTF-8 bytes of the text with GZip entirely in memory. The GZip stream is
        /// disposed before ToArray so its final block and trailer are written into the output.
        /// </summary>
        protected byte[] getCompressedString(string painFileContent)
        {
            var bytesToCompress = System.Text.Encoding.UTF8.GetBytes(painFileContent);
            using (var inMemoryStreamToCompress = new MemoryStream(bytesToCompress))
            using (var compressedStream = new MemoryStream())
            {
                using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
                {
                    copyTo(inMemoryStreamToCompress, zipStream);
                }
                return compressedStream.ToArray();
            }
        }

        /// <summary>
        /// Compresses the text with GZip, hands the stream to platform storage as pain001.zip
        /// beside the given path, and reads the stored bytes back. Any exception is logged and the
        /// method returns null.
        /// </summary>
        protected async Task<byte[]> compressPainFile(string painFileName, string painFileContent)
        {
            byte[] compressedBytes = null;

            var bytesToCompress = System.Text.Encoding.UTF8.GetBytes(painFileContent);
            var directoryName = Path.GetDirectoryName(painFileName);

            var destinationPath = Path.Combine(directoryName, "pain001.zip");

            try
            {
                using (var inMemoryStreamToCompress = new MemoryStream(bytesToCompress))
                using (var compressStream = new MemoryStream())
                using (var zipStream = new GZipStream(compressStream, CompressionMode.Compress))
                {
                    copyTo(inMemoryStreamToCompress, zipStream);
                    await SpecificPlatform.FileManager.CopyStreamToLocalStorage(zipStream, destinationPath);
                }
                compressedBytes = await SpecificPlatform.FileManager.ReadAllBytes(destinationPath);
            }
            catch (Exception ex)
            {
                await FtxLogger.ErrorTask(LogType, "Exception when compressing pain001 file", ex);
            }

            return compressedBytes;
        }

        /// <summary>
        /// Copies in 4 KB chunks until Read returns 0; for a 10,000-byte source the writes are
        /// 4,096, 4,096 and 1,808 bytes.
        /// </summary>
        protected void copyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Accepts codes 32 (space) through 127 inclusive, so 'A' (65) passes and tab (9) or 'é'
        /// (233) fail.
        /// </summary>
        private bool IsPrintableCharacter(char candidate)
        {
            return ' ' <= candidate && candidate <= 127;
        }
    }
}

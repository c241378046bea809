/*
 * Uploads a DTA payment file to the Sobaco bank and keeps the bank's answer with the batch.
 * ExecuteTask gets the file through the file manager and hands it to UploadDtaTask. UploadDtaTask
 * builds a multipart form with GetMultipartMessageTask, posts it through the base class's
 * PostTask, then checks the general result and the contract-specific answer. Unless the upload
 * failed with no reply body, the reply is saved as a response file on the batch log item. The
 * resulting status decides whether the batch continues.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco.SessionTypes
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using System.Threading.Tasks;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.IO;

    using Sellaza.Epayment.Ftx.InternalContracts;
    using ZalviRia.ServiceContracts;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco;
    using SessionSharedData = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco.SessionSharedData;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.DataContracts;
    using CommModule.Common.IO;

    #endregion Using Directives

    /// <summary>
    /// Session handler class.
    /// </summary>
    public class DtaUploadHandler : SobacoBaseService, ISessionHandler
    {
        #region Constants And Static Fields

        /// <summary>
        /// The one constant sets both the separator inside the multipart body and the boundary in
        /// the Content-Type header, so the two always match.
        /// </summary>
        private const string _BOUNDARY = "xxx_mp_boundary_xxx";

        #endregion Constants And Static Fields

        #region Constructors

        public DtaUploadHandler(
                    IFtxIntraService ftxIntraService,
                    IHelperManager specificPlatform,
                    IFtxLogManager ftxLogger,
                    LogType logType,
                    FileManager fileManager,
                    SobacoParams sobacoParams,
                    SessionSharedData sharedData
                    ) : 
            base(ftxIntraService, specificPlatform, ftxLogger, logType, sobacoParams, sharedData)
        {
            _fileManager = fileManager;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The returned status is IspContinue only when the bank's answer for the contract is
        /// Success; every other outcome ends as IspFatalError.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            ExeResult result = new ExeResult();
            FileInfoExt fileInfo = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.DTA);
            // Without a DTA file the bank is never contacted.
            if(fileInfo == null)
            {
                result.Status = ExeStatus.IspFatalError;
                result.Result.ResultCode = (int)ResultCode.GeneralError;
                result.Result.ResultDescription = "Cannot find DTA file";
                return result;
            }
            CommResponse commResponse = await UploadDtaTask(logGuid, fileInfo, contractDetail.Number);

            result.Result.ResultCode = commResponse.Result.ResultCode;
            result.Result.ResultDescription = commResponse.Result.ResultDescription;
            // A failure that still carries a reply body goes on to store that body, so the bank's
            // answer is kept even though the status ends as fatal.
            if (commResponse.Result.ResultCode != (int)ResultCode.Success && string.IsNullOrEmpty(commResponse.Data))
            {
                result.Status = ExeStatus.IspFatalError;
                return result;
            }
            // The response file name comes from the "SBC." prefix and the uploaded file's original
            // name, with a txt extension.
            string addedFileName = await _fileManager.GenerateResponseFileNameTask("SBC.", fileInfo.FtxFileInfo.OriginalName, "txt");
            // Failing to attach the reply only logs and extends the description; the status is
            // still set from the bank's result below.
            if (!await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, addedFileName, commResponse.Data, "AUTO.PTK.SBO"))
            {
                await FtxLogger.ErrorTask(LogType, "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"", logGuid);
                result.Result.ResultDescription = result.Result.ResultDescription + "; Response file is NOT added to BatchLogItemDTO";
            }

            result.Status = commResponse.Result.ResultCode == (int)ResultCode.Success ? ExeStatus.IspContinue : ExeStatus.IspFatalError;
            return result;
        }

        private async Task<CommResponse> UploadDtaTask(string logGuid, FileInfoExt fileInfoExt, string contract)
        {
            CommResponse commResponse = new CommResponse();
            string content = await GetMultipartMessageTask(fileInfoExt);
            string url = string.Format("https://{0}/controlCC/transferDta", SobacoParams.Url);
            string contentType = "Content-Type: multipart/form-data; boundary=" + _BOUNDARY;
            // The body is posted in ISO-8859-1, the same encoding GetMultipartMessageTask used to
            // turn its bytes into a string.
            commResponse = await PostTask(logGuid, url, content, contentType, System.Text.Encoding.GetEncoding("ISO-8859-1"));
            // The call time is recorded after every post, whether it succeeded or not.
            SharedData.LastCall = DateTime.Now;

            // Three checks run in turn: the transport result, the general result parsed from the
            // body, and finally the answer for this contract number.
            if (commResponse.Result.ResultCode != (int)ResultCode.Success) return commResponse;
            commResponse.Result = GetGeneralResult(commResponse.Data);
            if (commResponse.Result.ResultCode != (int)ResultCode.Success) return commResponse;

            // Check actual result values
            Response response = GetServerAnswer(commResponse.Data, contract);
            commResponse.Result = response.Result;
            return commResponse;
        }

        private async Task<string> GetMultipartMessageTask(FileInfoExt fileInfoExt)
        {
            // Backslashes become slashes so Windows and Unix paths both split correctly; with no
            // slash, lastSlash is -1 and the whole path is used as the name.
            int lastSlash = fileInfoExt.FtxFileInfo.OriginalPath.Replace('\\', '/').LastIndexOf('/');
            string filename = fileInfoExt.FtxFileInfo.OriginalPath.Replace('\\', '/').Substring(lastSlash + 1);
            // Only the last 30 characters are kept; a 35-character name loses its first 5.
            if (filename.Length > 30) filename = filename.Substring(filename.Length - 30, 30);
            
            MultipartFormDataContent multipartContent = new MultipartFormDataContent(_BOUNDARY);
            multipartContent.Add(new StringContent(filename), "alias");
            multipartContent.Add(new StringContent("sendFile"), "func");
            StreamContent fileContent = new StreamContent(new MemoryStream(fileInfoExt.ContentBytes));
            // The default content type of the file part is replaced with text/plain.
            fileContent.Headers.Remove("Content-Type");
            fileContent.Headers.Add("Content-Type", "text/plain");
            multipartContent.Add(fileContent, "dtaFile", filename);

            // The body's bytes are kept one for one as ISO-8859-1 characters, and posted in that
            // encoding, so the file's bytes reach the bank unchanged.
            return System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(await multipartContent.ReadAsByteArrayAsync());
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// This handler never asks for the session to be marked inactive.
        /// </summary>
        public bool SetSessionInactive
        {
            get
            {
                return false;
            }
        }

        #endregion Properties

        /// <summary>
        /// Set only in the constructor; it is used both to fetch the DTA file and to attach the
        /// response file.
        /// </summary>
        private FileManager _fileManager;
    }
}

/*
 * Builds the body of a pain.001 file upload as a multipart form and returns it as ISO-8859-15
 * text. It sends FUNCTION=SENDPAIN001, the bank's short name, LANGUAGE=german, the contract number
 * and the file's bytes. The contract is not a parameter of the message builder, so ExecuteTask
 * records it in a field before running the base upload, and GetHttpMessageTask reads it from
 * there. The field therefore has to be set by ExecuteTask before a message is built.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;

using ZalviRia.ServiceContracts;

using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.SessionTypes
{
    public class PainUploadHandler : DtaUploadHandler
    {
        /// <summary>
        /// Hold the arguments of the latest ExecuteTask call; each call overwrites them.
        /// </summary>
        private ContractDetailDTO _currentContract;
        private BatchLogItemDTO _currentBatchLogItem;
        public PainUploadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams) 
            : base(ftxIntraService, specificPlatform, ftxLogger, logType, finnovaParams)
        {
        }

        public async override Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // Stored before the base run, so GetHttpMessageTask reads this call's contract
            // whenever it runs during that run.
            _currentContract = contractDetail;
            _currentBatchLogItem = batchLogItem;
            return await base.ExecuteTask(logGuid, contractDetail, batchLogItem);
        }

        protected async override Task<string> GetHttpMessageTask(FileInfoExt fileInfoExt, bool isDtaOhne, string adviceCode)
        {
            string fileName = fileInfoExt.FtxFileInfo.FtxFilename;
            // Backslashes become forward slashes because this path is sent as the file part's file
            // name.
            string filePath = fileInfoExt.FtxFileInfo.OriginalPath.Replace('\\', '/');
            string fileAlias = GetFileAlias(fileName);
            
            // A fixed boundary makes every body built here use the same separator line.
            var multipartContent = new MultipartFormDataContent("---------------------------0123456789012");

            multipartContent.Add(new StringContent("SENDPAIN001"), "\"FUNCTION\"");
            multipartContent.Add(new StringContent(_finnovaParams.BankShortName), "\"BANK\"");
            multipartContent.Add(new StringContent("german"), "\"LANGUAGE\"");
            // Read from the field set in ExecuteTask; it is null until ExecuteTask has run at
            // least once.
            multipartContent.Add(new StringContent(_currentContract.Number), "\"CONTRACT\"");

            var streamContent = new StreamContent(new MemoryStream(fileInfoExt.ContentBytes));
            // The default content type is removed first, so the part carries only this one
            // Content-Type value.
            streamContent.Headers.Remove("Content-Type");
            streamContent.Headers.Add("Content-Type", "Application/octet-stream");
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = "\"FILE\"",
                FileName = "\"" + fileInfoExt.FtxFileInfo.OriginalPath + "\""
            };

            multipartContent.Add(streamContent, "\"FILE\"", filePath);

            // Each byte of the body becomes one character, because ISO-8859-15 is a single-byte
            // encoding.
            return System.Text.Encoding.GetEncoding("ISO-8859-15").GetString(await multipartContent.ReadAsByteArrayAsync());
        }        
    }
}

/*
 * Builds the body of an LSV file upload as a multipart form and returns it as text. The form has
 * FUNCTION=LSVSEND, the bank's short name, LANGUAGE=german and the file's bytes as octet-stream
 * content.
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
    public class LSVUploadHandler : DtaUploadHandler
    {
        public LSVUploadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType, finnovaParams)
        {
        }

        /// <summary>
        /// Returns the whole multipart body as a string, its bytes read as ISO-8859-15, the encoding
        /// it is posted in.
        /// </summary>
        protected async override Task<string> GetHttpMessageTask(FileInfoExt fileInfoExt, bool isDtaOhne, string adviceCode)
        {
            string fileName = fileInfoExt.FtxFileInfo.FtxFilename;
            // Backslashes become forward slashes because this path is sent as the file part's file
            // name.
            string filePath = fileInfoExt.FtxFileInfo.OriginalPath.Replace('\\', '/');
            string fileAlias = GetFileAlias(fileName);
            
            // A fixed boundary makes every body built here use the same separator line.
            var multipartContent = new MultipartFormDataContent("---------------------------0123456789012");

            multipartContent.Add(new StringContent("LSVSEND"), "\"FUNCTION\"");
            multipartContent.Add(new StringContent(_finnovaParams.BankShortName), "\"BANK\"");
            multipartContent.Add(new StringContent("german"), "\"LANGUAGE\"");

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

            // ISO-8859-15 is a single-byte encoding, so each byte of the body becomes one
            // character of the returned string.
            return System.Text.Encoding.GetEncoding("ISO-8859-15").GetString(await multipartContent.ReadAsByteArrayAsync());
        }
       
    }
}

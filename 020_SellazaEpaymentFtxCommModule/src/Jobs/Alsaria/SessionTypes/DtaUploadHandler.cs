/*
 * Uploads one DTA payment file to the bank as an HTTPS multipart form post and turns the bank's
 * reply into an execution result. ExecuteTask gets the ini path and the DTA file through
 * FileManager, then UploadTask builds the body and posts it. The body holds cleaned lines padded
 * to 128 characters and a date-based alias whose counter is kept in the ini file.
 * GetUploadResponse reads the STATUS, ERR_MSG, FILE and SID tags from the reply. The shared login
 * result supplies the session id for the request and takes the SID from a successful reply, so
 * later requests use the new one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts.Data;
using ZalviRia.ServiceContracts;
using HttpMethod = ZalviRia.ServiceContracts.Data.HttpMethod;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria.SessionTypes
{
    /// <summary>
    /// Handles a single DTA upload session; each instance holds the contract, bank parameters and
    /// login result it posts with.
    /// </summary>
    public class DtaUploadHandler : ISessionHandler
    {
        #region Fields

        private readonly IHelperManager _specificPlatform;
        private readonly FileManager _fileManager;
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly AlsariaParams _sellazaParams;
        private readonly AlsariaContractDTO _contract;
        /// <summary>
        /// Shared login state: its SessionId is sent as VTX_SID, masked in logs, and overwritten
        /// after a successful upload.
        /// </summary>
        private readonly BaseLoginResult _loginResult;
        private readonly string _languageCode;
        /// <summary>
        /// Used both when the multipart body is built and in the Content-Type header of the post;
        /// the two must match or the server cannot split the parts.
        /// </summary>
        private const string Boundary = "xxx_mp_boundary_xxx";

        #endregion

        #region Constructors

        public DtaUploadHandler(IHelperManager specificPlatform, IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, LogType logType
            , AlsariaParams sellazaParams, SessionTypeDTO sessionType, AlsariaContractDTO contract, BaseLoginResult loginResult
            , string languageCode)
        {
            _specificPlatform = specificPlatform;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _sellazaParams = sellazaParams;
            _contract = contract;
            _loginResult = loginResult;
            _languageCode = languageCode;

            _specificPlatform = specificPlatform;
            _ftxLogger = ftxLogger;
            _logType = logType;

            // Supplies the ini path, the downloaded DTA file and the storage of the response file.
            _fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);
        }

        #endregion

        #region Properties

        public bool SetSessionInactive { get; private set; }

        #endregion

        #region Methods

        #region ExecuteTask

        /// <summary>
        /// Result code 0 maps to IspContinue; any other code, including -1 from a caught exception
        /// and 9 from an unreadable reply, maps to IspError.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            var iniFilePath = await _fileManager.GetIniFilePath(logGuid, contractDetail, "Alsaria.ini");
            var exeResult = new ExeResult();

            var fileInfo = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.DTA);

            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Do upload\"", logGuid);

            var uploadResponse = await UploadTask(logGuid, fileInfo, iniFilePath, contractDetail.Number);

            // This branch only logs; the returned result is built the same way whether or not the
            // upload succeeded.
            if (uploadResponse.Result.ResultCode == 0) // Upload is successful
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Upload is successful - out of the loop\"", logGuid);
            }

            //-- Add response to BatchLogItemDTO: -----------------------------------------
            if (!string.IsNullOrEmpty(uploadResponse.XmlResponse))
            {
                // After a success, XmlResponse holds only the FILE acknowledgement text; otherwise
                // it holds the full reply. After an exception it is null, so no response file is
                // written.
                var ack = await _fileManager.GenerateResponseFileNameTask("ALSARIA", fileInfo.FtxFileInfo.OriginalName, "txt");
                var isSuccess = await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, ack, uploadResponse.XmlResponse, "AUTO.PTK.SELLAZA");
                if (!isSuccess)
                {
                    await _ftxLogger.ErrorTask(_logType, "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"", logGuid);
                    // A failed attach leaves the result code unchanged and only extends the
                    // description.
                    uploadResponse.Result.ResultDescription += "; Response file is NOT added to BatchLogItemDTO";
                }
            }

            exeResult.Result.ResultCode = uploadResponse.Result.ResultCode;
            exeResult.Result.ResultDescription = uploadResponse.Result.ResultDescription;
            exeResult.Status = uploadResponse.Result.ResultCode != 0 ? ExeStatus.IspError : ExeStatus.IspContinue;

            return exeResult;
        }

        #endregion

        #region UploadTask
        /// <summary>
        /// Turns any exception from building or posting the request into a result with code -1 and
        /// the exception message. The saved exception is logged once, after the try block.
        /// </summary>
        private async Task<UploadResponse> UploadTask(string logGuid, FileInfoExt fileInfoExt, string iniFilePath, string contractNumber)
        {
            UploadResponse uploadResponse;
            Exception uploadException = null;
            try
            {
                var uploadContext = await HttpPostTask(logGuid, fileInfoExt, iniFilePath, contractNumber);
                uploadResponse = GetUploadResponse(logGuid, uploadContext);
            }
            catch (WebException webEx)
            {
                uploadException = webEx;
                uploadResponse = new UploadResponse
                {
                    Result = new Result
                    {
                        ResultCode = -1,
                        ResultDescription = string.Format("LogGuid = \"{0}\" WebException in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, webEx.Message)
                    }
                };
            }
            catch(Exception exception)
            {
                uploadException = exception;
                uploadResponse = new UploadResponse
                {
                    Result = new Result
                    {
                        ResultCode = -1,
                        ResultDescription = string.Format("LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: Message = \"{1}\"", logGuid, exception.Message)
                    }
                };
            }

            if (uploadException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, uploadException, "LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: ", logGuid);
            }

            return uploadResponse;
        }

        /// <summary>
        /// Maps the reply to a result code. For example, STATUS "p0000" gives "0000", which is 0
        /// and counts as success; "p0123" gives code 123 with ERR_MSG as the description. A missing
        /// tag, "ok" (wrong length) or "pABCD" (not numeric) all give code 9. The first character
        /// is never checked.
        /// </summary>
        private UploadResponse GetUploadResponse(string logGuid, UploadContext context)
        {
            var uploadResponse = new UploadResponse
            {
                Result = new Result(),
                XmlResponse = context.XmlResponse,
                Request = context.Request
            };

            #region Check innerXml

            var innerXml = context.XmlResponse;

             // Check status code - 'pXXXX'
            string statusCode = StringUtil.ExtractSubString(innerXml, "<STATUS>", "</STATUS>");
            if (string.IsNullOrWhiteSpace(statusCode))
            {
                uploadResponse.Result.ResultCode = 9;
                uploadResponse.Result.ResultDescription = "Unexpected page received. (ALSARIA::GetKtoOverview)";
                return uploadResponse;
            }

            if (statusCode.Length != 5)
            {
                uploadResponse.Result.ResultDescription = string.Format("Unknown STATUS: '{0}'", statusCode);
                uploadResponse.Result.ResultCode = 9;
                return uploadResponse;
            }

            int statusNr;
            // Only the four characters after the first are parsed as the status number.
            if (!int.TryParse(statusCode.Substring(1), out statusNr))
            {
                uploadResponse.Result.ResultDescription = string.Format("Unknown STATUS: '{0}'", statusCode);
                uploadResponse.Result.ResultCode = 9;
                return uploadResponse;
            }

            var errorMessage = StringUtil.ExtractSubString(innerXml, "<ERR_MSG>", "</ERR_MSG>");
            var acknowledgeFile = StringUtil.ExtractSubString(innerXml, "<FILE>", "</FILE>");
            var sessionId = StringUtil.ExtractSubString(innerXml, "<SID>", "</SID>");
            
            uploadResponse.Result.ResultCode = statusNr;
            

            // Only a successful reply updates the shared session id and swaps the stored reply for
            // the FILE content.
            if (statusNr == 0)
            {
                uploadResponse.XmlResponse = acknowledgeFile;
                _loginResult.SessionId = sessionId;
            }
            else
            {
                uploadResponse.Result.ResultDescription = errorMessage;
            }

            #endregion
            
            return uploadResponse;
        }

        /// <summary>
        /// Builds the whole multipart body as a string, then posts it.
        /// </summary>
        private async Task<UploadContext> HttpPostTask(string logGuid, FileInfoExt fileInfoExt, string iniFilePath, string contractNumber)
        {
            var httpBody = await GetHttpMessageTask(fileInfoExt, iniFilePath, contractNumber);
            var response = await HttpPostTask(logGuid,httpBody);
            return response;
        }

        /// <summary>
        /// The alias is taken, and written to the ini file, before the body is built, so an upload
        /// that later fails still uses up that number. The five text parts have their content type
        /// removed, so each carries only its form-data disposition. The body is read back as a
        /// string because the post takes the message as text and encodes it as ISO-8859-1.
        /// </summary>
        private async Task<string> GetHttpMessageTask(FileInfoExt fileInfoExt, string iniFilePath, string contractNumber )
        {
            // As a semi-unique identifier, use the current date and increment it with the last DTA ID (for this date).
            var uniqueId = GetUniqueDtaAlias(iniFilePath, contractNumber);
            var content = GetContent(fileInfoExt.ContentBytes);

            var fileContent = new MultipartFormDataContent(Boundary)
            {
                {
                    new StringContent("DTASEND")
                    {
                        Headers = { ContentType = null }
                    }, "\"FUNCTION\""
                },
                {
                    new StringContent(_sellazaParams.BankName)
                    {
                        Headers = { ContentType = null }
                    }, "\"BANK\""
                },
                {
                    new StringContent(_languageCode)
                    {
                        Headers = { ContentType = null }
                    }, "\"LANGUAGE\""
                },
                {
                    new StringContent(_loginResult.SessionId)
                    {
                        Headers = { ContentType = null }
                    }, "\"VTX_SID\""
                },
                {
                    new StringContent(uniqueId)
                    {
                        Headers = { ContentType = null }
                    }, "\"ALIAS\""
                },
                {
                    new StreamContent(new MemoryStream(Encoding.GetEncoding("ISO-8859-1").GetBytes(content)))
                    {
                        Headers =
                        {
                            ContentType = new MediaTypeHeaderValue("text/plain"),
                            ContentDisposition = new ContentDispositionHeaderValue("form-data")
                            {
                                Name = "\"FILE\"",
                                FileName = "\"" + uniqueId + "\""
                            }
                        }
                    },
                    "\"FILE\"", uniqueId
                }
            };

            // Turns the built parts into one string, with the fixed boundary between them.
            var httBody = await fileContent.ReadAsStringAsync();
            return httBody;
        }

        /// <summary>
        /// Reads the file as windows-1252 and splits it only on CRLF, dropping empty entries. Blank
        /// lines therefore vanish, and a file with bare LF endings stays a single line. Each line
        /// is cleaned, right-padded with spaces to 128 characters and appended with no separator,
        /// giving a run of fixed-width records. A 100-character line gets 28 spaces; longer lines
        /// are not cut.
        /// </summary>
        private string GetContent(byte[] contentBytes)
        {
            // Get a list of all lines
            var lines = new StreamReader(new MemoryStream(contentBytes), Encoding.GetEncoding("windows-1252")).ReadToEnd().Split(new[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            
            // Build the content from the cleaned lines
            var sb = new StringBuilder();
            foreach (var line in lines)
            {
                var chars = line.ToCharArray();
                var newLine = ReplaceCharacters(chars);

                // Line must be 128 characters in length
                while (newLine.Length < 128)
                {
                    newLine += " ";
                }

                sb.Append(newLine);
            }
            return sb.ToString();
        }
        
        /// <summary>Replaces invalid characters in the DTA file with valid ones.</summary>
        /// <param name="line">The line in the DTA file which contains invalid characters.</param>
        /// <returns>Line with replaced characters.</returns>
        private string ReplaceCharacters(char[] line)
        {
            // Works in place on the array, so the line keeps its length. A character found in the
            // first string becomes the character at the same position in the second string. The
            // two strings are paired by position, so an edit to one must be mirrored in the other.
            // Any other character outside the allowed letters, digits and punctuation becomes a
            // space.
            for (var i = 0; i < line.Length; i++ )
            {
                // Replace invalid characters with a valid ones
                var index = "š™Ž\u0081”„‚Š\u00A0…Œ‡ˆ“!\"$%&*;=@€ƒ†‰\u008D‹\u008F\u0090•–—˜¡¢£¤¥".IndexOf(line[i]);
                if (index >= 0)
                {
                    line[i] = "UOAuoaeeaaiceo    +    CaaeiiAEouuyiounN"[index];
                }
                else if (("ABCDEFGHIJKLMNOPQRSTUVWXYZ" +
                    "abcdefghijklmnopqrstuvwxyz" +
                    "0123456789 '()+,-./:?").IndexOf(line[i]) < 0)
                {
                    // Replace all unspecified invalid characters with a space.
                    line[i] = ' ';
                }
            }

            return new string(line);
        }
        
        /// <summary>
        /// Builds the alias "key.NNN", where the key is the current hour as eight digits (yyMMddHH)
        /// and the counters are stored per bank and contract under "BankId|contractNumber". If the
        /// stored lastDtaId equals the current key and lastDtaNr is "004", the alias is key +
        /// ".005". If the key differs, as on a new hour or a first run, the number restarts at 000.
        /// </summary>
        private string GetUniqueDtaAlias(string iniFilePath, string contractNumber)
        {
            var currentDate = DateTime.Now.ToString("yyMMddHH");
            var profileName = string.Format("{0}|{1}", _sellazaParams.BankId, contractNumber);

            var lastNr = 0; // default
            var lastId = _specificPlatform.ConfigManager.GetProfileValue(profileName, "lastDtaId", "", iniFilePath);
            if (currentDate == lastId)
            {
                // Get last stored DTA Id and increment it
                lastId = _specificPlatform.ConfigManager.GetProfileValue(profileName, "lastDtaNr", "0", iniFilePath);
                // A stored value that is not numeric makes int.Parse throw; UploadTask catches
                // this and returns code -1.
                lastNr = int.Parse(lastId) + 1;
            }
            // D3 pads to at least three digits, so 7 becomes "007"; values above 999 just get
            // longer.
            var paddedNr = string.Format("{0:D3}", lastNr);

            // Write the current date and the last DTA Id
            _specificPlatform.ConfigManager.WriteProfileValue(profileName, "lastDtaId", currentDate, iniFilePath);
            _specificPlatform.ConfigManager.WriteProfileValue(profileName, "lastDtaNr", paddedNr, iniFilePath);

            return string.Format("{0}.{1:D3}", currentDate, lastNr);
        }

        /// <summary>
        /// Sends the prepared body through the platform's HTTP helper and returns the request
        /// together with the raw reply text. Proxy credentials are set only when a proxy user is
        /// configured.
        /// </summary>
        private async Task<UploadContext> HttpPostTask(string logGuid, string httpBody)
        {
            var uploadResponse = new UploadContext { Request = httpBody };

            var proxyCredentials = default(ICredentials);
            if (!string.IsNullOrEmpty(_sellazaParams.HttpProxyUser))
            {
                proxyCredentials = new NetworkCredential(_sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
            }
            
            var url = string.Format("https://{0}{1}", _sellazaParams.BaseUrl, _sellazaParams.Url);
            // String.Replace throws on an empty search value, so masking is skipped when there is
            // no session id.
            var loggedBody = string.IsNullOrEmpty(_loginResult.SessionId) ? httpBody : httpBody.Replace(_loginResult.SessionId, "***");
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" Url = \"{1}\" RequestMessage = \"{2}\"", logGuid, url, loggedBody);

            var requestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                Url = url,
                ProxyUrl = _sellazaParams.HttpProxy,
                ProxyCredentials = proxyCredentials,
                Timeout = null,
                UserAgent = _sellazaParams.UserAgent,
                ContentType = "multipart/form-data; boundary=" + Boundary,
                RequestEncoding = Encoding.GetEncoding("ISO-8859-1"),
                ResponseEncoding = Encoding.GetEncoding("ISO-8859-1"),
                Message = httpBody,
                Accept = "*/*",
                Expect100Continue = false
            };

            var requestResults = await _specificPlatform.HttpWebRequest.Post(requestPar);
            // A null result from the helper is treated as an empty reply, which GetUploadResponse
            // then rejects as having no status.
            var xmlData = requestResults != null ? requestResults.XmlData : string.Empty;

            // The lazy match with Singleline hides each SID value up to its own closing tag, even
            // across line breaks, before the reply is logged; the unmasked text is kept for
            // parsing.
            var loggedResponse = string.IsNullOrEmpty(xmlData) ? xmlData : Regex.Replace(xmlData, "<SID>.*?</SID>", "<SID>***</SID>", RegexOptions.Singleline);
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, loggedResponse);

            uploadResponse.XmlResponse = xmlData;

            return uploadResponse;
        }


        #endregion

        #endregion
    }
}

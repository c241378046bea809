/*
 * Downloads a file from the server for one command and returns its bytes with a status code and
 * message. BuildRequest turns COMMAND_URL into the full address, and ExecuteCommand then adds the
 * filled-in filter fields as query parameters and sends a GET. A 200 reply with
 * Content-Disposition is saved to disk and read back into ResultData, and a 200 reply without it
 * is read as a JSON error. A 422 reply means no data, and any other status or any exception gives
 * -1.
 */
using System;
using System.IO;
using System.Web;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Avaloq.Commands
{
    public class DownloadCommand : BaseCommand
    {
        public string Command;
        /// <summary>
        /// When non-empty, Start, End, Lang and IBAN become the query parameters dateFrom, dateTo,
        /// afp-lang and accountNumber.
        /// </summary>
        public string Start;
        public string End;
        public string OnlyNew;
        public string Lang;
        public string Portfolio;
        public string IBAN;
        /// <summary>
        /// A full file path used as-is; when empty, the file goes under Download\&lt;Command&gt;\
        /// in the current directory.
        /// </summary>
        public string DownloadPath;

        public override async Task<IAvaloqResult> ExecuteCommand(HttpClient client)
        {
            await Logger.Debug("Entered DownloadCommand.ExecuteCommand");
            IAvaloqResult result_ = new AvaloqResult();
            // Parse URL
            UriBuilder builder = new UriBuilder(COMMAND_URL);
            // A port of -1 leaves the port out of the built URL, so any port given in COMMAND_URL
            // is dropped and the scheme's default port is used.
            builder.Port = -1;
            // Parameters already in COMMAND_URL are kept, empty fields add nothing, and ToString
            // URL-encodes the values.
            var queryParameters = HttpUtility.ParseQueryString(builder.Query);
            if (!string.IsNullOrEmpty(Start))
            {
                queryParameters["dateFrom"] = Start;
            }
            if (!string.IsNullOrEmpty(End))
            {
                queryParameters["dateTo"] = End;
            }
            if (!string.IsNullOrEmpty(Lang))
            {
                queryParameters["afp-lang"] = Lang;
            }
            if (!string.IsNullOrEmpty(IBAN))
            {
                queryParameters["accountNumber"] = IBAN;
            }
            builder.Query = queryParameters.ToString();
            
            string fullUrl_ = builder.ToString();

            await Logger.Debug("Full download URL :" + fullUrl_);
            try
            {
                // HttpClient refuses a Timeout change once it has sent a request, so a reused
                // client throws here into the catch with -1. A request running over three minutes
                // is cancelled and ends there too.
                client.Timeout = new TimeSpan(0, 3, 0); //3 mins
                HttpResponseMessage response_ = await client.GetAsync(fullUrl_);
                if (response_.StatusCode == HttpStatusCode.OK)
                {
                    Stream stream_ = await response_.Content.ReadAsStreamAsync();
                    var header_ = response_.Content.Headers;
                    // Content-Disposition marks a file reply; without it the 200 body is treated
                    // as a JSON error.
                    if (header_.ContentDisposition != null)
                    {
                        string filePath = string.Empty;
                        if (string.IsNullOrEmpty(DownloadPath))
                        {
                            var folder_ = Path.Combine(Directory.GetCurrentDirectory(), "Download\\" + Command + "\\");
                            if (!Directory.Exists(folder_))
                            {
                                Directory.CreateDirectory(folder_);
                            }
                            // Fallback name from the current tick count; it carries no folder, so
                            // it lands in the current directory, not in folder_.
                            filePath = DateTime.Now.Ticks.ToString() + ".txt";
                            if (header_.ContentDisposition != null)
                            {
                                // Quotes become spaces and Path.GetFileName drops any directory
                                // part, so a quoted a.pdf gives " a.pdf " with its spaces kept. A
                                // name made only of dots and spaces keeps the tick-based name.
                                var fileName_ = Path.GetFileName((header_.ContentDisposition.FileName ?? string.Empty).Replace('"', ' '));
                                if (fileName_.Trim('.', ' ').Length > 0)
                                {
                                    filePath = Path.Combine(folder_, fileName_);
                                }
                            }
                        }
                        else
                        {
                            filePath = DownloadPath;
                        }

                        using (var fileStream = File.Create(filePath))
                        {
                            long nSize = 0;
                            // Disposing the reader at the end of this block also closes the
                            // response stream.
                            using (var sr = new StreamReader(stream_))
                            {
                                stream_.CopyTo(fileStream);
                                nSize = fileStream.Length;
                                if (result_.ResultData == null)
                                {
                                    result_.ResultData = new byte[nSize];
                                }
                                // The file is read back from its start so ResultData holds exactly
                                // the saved bytes; nSize is cast to int, so the file must fit in
                                // one array.
                                fileStream.Seek(0, SeekOrigin.Begin);
                                await fileStream.ReadAsync(result_.ResultData, 0, (int)nSize);

                                fileStream.Flush();
                                fileStream.Close();
                                result_.StatusCode = 200;
                                result_.Message = "OK";
                            }

                            await Logger.Debug("Downloaded response : " + response_.Content.ReadAsStringAsync());

                            // An exception from here on, such as File.Move finding the target name
                            // taken, lets the catch replace the 200 and OK with -1 while the file
                            // and ResultData stay filled.
                            if (Command == "EDOC")
                            {
                                XFileCompression compressor = new XFileCompression();
                                // A non-zip EDOC reply is renamed to .pdf and that path is passed
                                // to CompressFile as both source and target; a zip is only renamed
                                // to .zip.
                                if (!compressor.IsValidZipArchive(filePath))
                                {
                                    string pdfFile = changeFileExtension(filePath, ".pdf");
                                    compressor.CompressFile(pdfFile, pdfFile);
                                }
                                else
                                {
                                    changeFileExtension(filePath, ".zip");
                                }
                            }
                        }
                    }
                    else
                    {
                        string stringContents = await response_.Content.ReadAsStringAsync();

                        if (!string.IsNullOrEmpty(stringContents))
                        {
                            await Logger.Debug("Response from the server: " + stringContents);

                            // A six-character prefix placed before the JSON is removed so it can
                            // be parsed.
                            if(stringContents.StartsWith(")]}',\n"))
                            {
                                stringContents = stringContents.Remove(0, 6);
                            }
                            dynamic respObj = JsonConvert.DeserializeObject(stringContents);
                            
                            // A body that is not a JSON object makes these lookups throw into the
                            // catch. Otherwise the first notification gives a message such as
                            // ERROR:text from {"severity":"ERROR","message":"text"}.
                            if (respObj["notifications"] != null &&
                                respObj["notifications"].First != null)
                            {
                                result_.Message = respObj["notifications"].First["severity"] + ":" + respObj["notifications"].First["message"];
                            }
                            else
                            {
                                await Logger.Debug("Can't parse response string from the server, response is : " + stringContents);
                            }
                            result_.StatusCode = (int)response_.StatusCode;
                            await Logger.Debug("Failed to download :" + stringContents);
                        }
                        else
                        {
                            // StatusCode and Message stay as the new AvaloqResult set them.
                            await Logger.Debug("Download failed. The server response had empty content.");
                        }
                    }
                }
                else if (response_.StatusCode == (HttpStatusCode)422)
                {
                    // 422 is reported as status 1 with the message No data, kept apart from the -1
                    // of other failures.
                    result_.StatusCode = 1;
                    result_.Message = "No data";
                }
                else
                {
                    result_.StatusCode = -1;
                    result_.Message = StringResource.Error;
                    await Logger.Debug("Response from the server was : " + response_.StatusCode.ToString() + " " + response_.ToString());
                    await Logger.Debug("Failed to download");
                }
            }
            catch (Exception ex)
            {
                result_.StatusCode = -1;
                result_.Message = ex.Message;
                await Logger.DebugException("Error in DownloadCommand.ExecuteCommand ", ex);
            }
            await Logger.Debug("Exited DownloadCommand.ExecuteCommand");
            return result_;
        }

        protected string changeFileExtension(string filePath, string extension)
        {
            // For a relative fallback name such as 123.txt the directory is empty, so the result
            // is 123.pdf in the same place; File.Move throws if the new name already exists.
            string parentFolder = Path.GetDirectoryName(filePath);
            string onlyFileName = Path.GetFileNameWithoutExtension(filePath);
            string newFilePath = Path.Combine(parentFolder, onlyFileName + extension);
            File.Move(filePath, newFilePath);

            return newFilePath;
        }

        /// <summary>
        /// The base class calls the one-argument overload below, which prefixes COMMAND_URL.
        /// </summary>
        public override WebRequestHandler BuildRequest(string baseUrl, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            return base.BuildRequest(baseUrl, certificate);
        }

        public override WebRequestHandler BuildRequest(string baseUrl)
        {
            // Prefixes the base address onto COMMAND_URL in place, so each further call adds it
            // again; ExecuteCommand then parses the result.
            COMMAND_URL = baseUrl + COMMAND_URL;
            return base.BuildRequest(COMMAND_URL);
        }

    }


}

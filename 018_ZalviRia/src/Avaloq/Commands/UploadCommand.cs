/*
 * Uploads a file to the bank's command endpoint as multipart form data and turns the HTTP reply
 * into an IAvaloqResult. The bytes come from FileContents if it is set. Otherwise they are read
 * from FullPath, after its line endings are normalized on disk. BuildRequest prefixes COMMAND_URL
 * with the base URL, and ExecuteCommand then posts to that URL with the language added as a query
 * parameter. A 200 reply returns the body. Other replies keep the body and build a message, and
 * any exception becomes status -1.
 */
namespace ZalviRia.Avaloq.Commands
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Cryptography.X509Certificates;
    using ServiceContracts;
    using ZalviRia.Avaloq.Types;

    public class UploadCommand : BaseCommand
    {
        /// <summary>
        /// Path of the file to upload, used only when FileContents is null; the file is rewritten
        /// in place with LF line endings before it is read.
        /// </summary>
        public string FullPath;

        /// <summary>
        /// Sent as the "adviceOption" form field of the multipart body.
        /// </summary>
        public string AdviceOption { get; set; }

        /// <summary>
        /// Destination for storeBankResponse, which writes the decoded response text there.
        /// </summary>
        public string ResponseFilePath;

        private byte[] fileContents_;

        /// <summary>
        /// When set before ExecuteCommand, these bytes are sent as-is under the name "Upload.dta"
        /// and FullPath is not touched.
        /// </summary>
        public byte[] FileContents
        {
            get
            {
                return fileContents_;
            }
            set
            {
                fileContents_ = value;
            }
        }

        /// <summary>
        /// Appended unescaped as the afp-lang query parameter.
        /// </summary>
        public string Language;

        X509Certificate2 _certificate;

        public async override System.Threading.Tasks.Task<IAvaloqResult> ExecuteCommand(System.Net.Http.HttpClient request)
        {
            await Logger.Debug("Entered UploadCommand.ExecuteCommand");

            IAvaloqResult result_ = new AvaloqResult();
            // Default part file name, kept only when the caller supplied FileContents; a file read
            // from disk uploads under its own name.
            string fileName = "Upload.dta";

            if (FileContents == null)
            {
                // Converts CRLF to LF on disk before the read, so the uploaded bytes and the
                // source file both end up with LF endings.
                removeCRLF(FullPath);
                var fileInfo = new FileInfo(FullPath);
                fileName = fileInfo.Name; 
                fileContents_ = File.ReadAllBytes(fileInfo.FullName);
            }

            HttpRequestMessage requestMessage = new HttpRequestMessage(System.Net.Http.HttpMethod.Post, COMMAND_URL);
            request.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            request.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));

            request.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "multipart/form-data");
            request.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                request.DefaultRequestHeaders.TryAddWithoutValidation("Cookie", AuthenticationCookie.Value);
            
            var requestContent = new MultipartFormDataContent();

            // The quotes make the part name appear quoted in the part's Content-Disposition
            // header.
            requestContent.Add(new StringContent(AdviceOption), "\"adviceOption\"");

                var fileStreamContent = new ByteArrayContent(fileContents_);
                fileStreamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                fileStreamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { FileName = "\"" + fileName + "\"", Name = "\"data\"" };

                requestContent.Add(fileStreamContent, "data", fileName);
            

            requestMessage.Method = HttpMethod.Post;
            requestMessage.Content = requestContent;
            // Example: COMMAND_URL "/upload" and Language "de" give "/upload?afp-lang=de".
            string testUrl_ = COMMAND_URL + "?afp-lang=" + Language;

            await Logger.Debug("Request: " + await requestMessage.Content.ReadAsStringAsync());
            try
            {
                // Posts only the multipart content through the shared client, so the default
                // headers set above go with it.
                var httpResult = await request.PostAsync(testUrl_, requestMessage.Content);

                var statusCode = httpResult.StatusCode;
                var responseContent = httpResult.Content;
                await Logger.Debug("Response: " + await responseContent.ReadAsStringAsync());

                if (statusCode == HttpStatusCode.OK)
                {
                    await Logger.Debug("Response OK");
                    result_.Message = "OK";
                    result_.StatusCode = (int)statusCode;
                    // The body is decoded with the response's charset and re-encoded as UTF-8
                    // bytes.
                    result_.ResultData = System.Text.Encoding.UTF8.GetBytes(bankResponseToString(responseContent));
                }
                else if (responseContent != null)
                {
                    var resultString_ = bankResponseToString(responseContent);

                    // Error bodies other than 400 are parsed as JSON with a "notifications" array,
                    // and the message becomes "severity:message" from its first entry. A parse
                    // failure lands in the catch and yields -1.
                    if (statusCode != HttpStatusCode.BadRequest)
                    {
                        dynamic error_ = Newtonsoft.Json.JsonConvert.DeserializeObject(resultString_);
                        var notifications_ = error_["notifications"];
                        result_.Message = notifications_.First["severity"] + ":" + notifications_.First["message"];
                    }
                    else
                    {
                        // A 400 reply keeps its body in ResultData, but the message is only the
                        // status name "BadRequest".
                        result_.Message = statusCode.ToString();
                    }

                    result_.StatusCode = (int)statusCode;
                    result_.ResultData = System.Text.Encoding.UTF8.GetBytes(resultString_);

                    await Logger.Debug("Response is not OK : " + resultString_);
                }
                else
                {
                    await Logger.Debug("Response is not OK, and contents are empty ");

                    result_.StatusCode = (int)statusCode;
                    // Falls back to the shared error string when the server sent no reason phrase.
                    result_.Message = String.IsNullOrEmpty(httpResult.ReasonPhrase) ? ZalviRia.StringResource.Error : httpResult.ReasonPhrase;

                    await Logger.Debug("The contents of server's response "+result_.Message);
                }

            }
            catch (Exception ex)
            {
                // -1 sets transport or parsing failures apart from every real HTTP status.
                result_.StatusCode = -1;
                result_.Message = ex.Message;
                await Logger.DebugException("Error in AvaloqProtocol.UploadFile", ex);
            }

            await Logger.Debug("Exited UploadCommand.ExecuteCommand");

            return result_;
        }

        public override WebRequestHandler BuildRequest(string baseUrl, X509Certificate2 certificate)
        {
            // The base class calls the one-argument overload below, which prefixes the base URL
            // onto COMMAND_URL in place, so calling BuildRequest twice on one command doubles the
            // prefix.
            var digitalCertificateWebRequestHandler =  base.BuildRequest(baseUrl, certificate);
            _certificate = certificate;
            return digitalCertificateWebRequestHandler;
        }

        public override WebRequestHandler BuildRequest(string baseUrl)
        {
            COMMAND_URL = baseUrl + COMMAND_URL;
            return base.BuildRequest(COMMAND_URL);
        }

        protected void storeBankResponse(HttpContent responseContent)
        {
            File.WriteAllText(ResponseFilePath, bankResponseToString(responseContent));
        }

        protected string bankResponseToString(HttpContent responseContent)
        {
            // Blocks on the asynchronous read so callers get the body text synchronously.
            return responseContent.ReadAsStringAsync().Result;
        }

        protected void removeCRLF(string fullPath)
        {
             var txt = File.ReadAllText(fullPath);
            // Only CRLF pairs are converted, so lone CR characters stay; WriteAllText writes the
            // text back as UTF-8 without a BOM.
            txt =  txt.Replace("\r\n", "\n");
            File.WriteAllText(fullPath, txt);
        }

    }
}

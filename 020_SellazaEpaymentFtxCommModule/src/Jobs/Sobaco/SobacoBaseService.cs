/*
 * Sends HTTP POST requests for the Sobaco bank protocol and parses the plain-text replies, whose
 * values sit between BEGIN_x and END_x markers. PostTask wraps the inherited HttpTask and catches
 * exceptions from the request, reporting them as result code 99 and logging them as fatal.
 * GetGeneralResult checks that a reply is framed by transmission markers. GetServerAnswer uses
 * GetAnswerTagsValue to pull out the next URL, which it maps to a numeric step code, plus the
 * session id, error message, chosen contract and file. Derived services reach the proxy settings
 * and the shared session data through protected fields set by the constructor.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco;
using SessionSharedData = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco.SessionSharedData;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.InternalContracts;
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco
{
    public class SobacoBaseService : BaseService
    {
        /// <summary>
        /// Supplies the HttpProxy that every POST here goes through.
        /// </summary>
        protected SobacoParams SobacoParams;
        /// <summary>
        /// Kept for derived services; nothing in this class reads it.
        /// </summary>
        protected SessionSharedData SharedData;

        public SobacoBaseService(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, SobacoParams sobacoParams, SessionSharedData sharedData)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            this.SobacoParams = sobacoParams;
            this.SharedData = sharedData;
        }

        /// <summary>
        /// Returns the reply body in Data with ResultCode 0, or ResultCode 99 and a description
        /// that carries logGuid when the request throws.
        /// </summary>
        protected async Task<CommResponse> PostTask(string logGuid, string url, string httpBody, string contentType, System.Text.Encoding requestEncoding = null)
        {
            ExceptionDispatchInfo capturedException = null;
            CommResponse commResp = new CommResponse();

            commResp.Result = new Result();
            try
            {
                // A null Timeout leaves the timeout to HttpTask's own default. The request is
                // encoded as UTF-8 unless the caller names another encoding, the reply as UTF-8.
                var xReqPar = new XHttpWebRequestPar
                {
                    Method = HttpMethod.POST,
                    Url = url,
                    ProxyUrl = this.SobacoParams.HttpProxy,
                    Timeout = null,
                    ContentType = contentType,
                    Message = httpBody,
                    RequestEncoding = requestEncoding ?? System.Text.Encoding.UTF8,
                    ResponseEncoding = System.Text.Encoding.UTF8,
                    UserAgent = "FTXClient",
                    Accept = "*/*",
                };
                // commRespText is the same object as commResp, so Data lands on the returned
                // response.
                var commRespText = commResp;
                commRespText.Data = await this.HttpTask(logGuid, xReqPar);
                commResp.Result.ResultCode = 0;
            }
            catch (WebException webException)
            {
                // The exception is captured so it can be logged after the try/catch. That log call
                // is the only place left that can still throw out of this method.
                capturedException = ExceptionDispatchInfo.Capture(webException);
                commResp.Result.ResultCode = 99;
                commResp.Result.ResultDescription = String.Format("LogGuid = \"{0}\" WebException in LoginManager.PostTask: Message = \"{1}\"", logGuid, webException.Message);
            }
            catch (Exception ex)
            {
                capturedException = ExceptionDispatchInfo.Capture(ex);
                commResp.Result.ResultCode = 99;
                commResp.Result.ResultDescription = String.Format("LogGuid = \"{0}\" Exception in LoginManager.PostTask: Message = \"{1}\"", logGuid, ex.Message);
            }

            // Only a failed request sets capturedException, so success writes no fatal log.
            if (capturedException != null && capturedException.SourceException != null)
            {
                await this.FtxLogger.FatalExceptionTask(this.LogType, capturedException.SourceException, "LogGuid = \"{0}\" Exception in LoginManager.PostTask: ", logGuid);
            }

            return commResp;
        }


        /// <summary>
        /// Posts with a fixed form-urlencoded content-type string and the default UTF-8 request
        /// encoding.
        /// </summary>
        protected async Task<CommResponse> PostTask(string logGuid, string url, string httpBody)
        {
            CommResponse commResp = null;

            var contentType = "Content-Type: application/x-www-form-urlencoded; boundary=";
            commResp = await this.PostTask(logGuid, url, httpBody, contentType);

            return commResp;
        }


        /// <summary>
        /// Both markers are searched case-insensitively anywhere in the text, and their order is
        /// not checked. A missing BEGIN_TRANSMISSION is reported before a missing END_TRANSMISSION,
        /// and both cases give code 9.
        /// </summary>
        public Result GetGeneralResult(string serverPlainResponse)
        {
            Result res = new Result();

            if (serverPlainResponse.IndexOf("BEGIN_TRANSMISSION", 0, StringComparison.OrdinalIgnoreCase) < 0)
            {
                res.ResultCode = 9;
                res.ResultDescription = "Tag 'BEGIN_TRANSMISSION' not found.";
                return res;
            }

            if (serverPlainResponse.IndexOf("END_TRANSMISSION", 0, StringComparison.OrdinalIgnoreCase) < 0)
            {
                res.ResultCode = 9;
                res.ResultDescription = "Tag 'END_TRANSMISSION' not found.";
                return res;
            }

            res.ResultCode = 0;
            res.ResultDescription = String.Empty;

            return res;
        }

        /// <summary>
        /// Result codes: 1 means no URL, 2 an unknown URL, 3 no session id, 9 a server error
        /// message, and a failed contract lookup passes on its own result.
        /// </summary>
        public Response GetServerAnswer(string serverPlainResponse, string contract)
        {
            Response resp = new Response();
            resp.Result.ResultCode = 0;

            resp.NextUrl = GetAnswerTagsValue(serverPlainResponse, "BEGIN_URL", "END_URL");
            if (String.IsNullOrEmpty(resp.NextUrl))
            {
                resp.Result.ResultCode = 1;
                resp.Result.ResultDescription = "'Tag 'BEGIN_URL/END_URL' not found.";
                return resp;
            }

            // The URL is stored uppercased. A keyword only matches when IndexOf is above 0, so a
            // URL that starts with the keyword gets no code from it.
            resp.NextUrl = resp.NextUrl.ToUpper();
            // Order matters because the checks are substring tests. "LOGIN" also occurs in
            // LOGINNEXTCODE and LOGINNEWPASSWORD, so it is tested last. For example,
            // ".../LOGINNEXTCODE" gets code 4, not 0.
            if (resp.NextUrl.IndexOf("MOBILENEXTTOKEN", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 1;
            }
            else if (resp.NextUrl.IndexOf("CONTRACT", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 2;
            }
            else if (resp.NextUrl.IndexOf("ENTERAPPLICATION", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 3;
            }
            else if (resp.NextUrl.IndexOf("LOGINNEXTCODE", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 4;
            }
            else if (resp.NextUrl.IndexOf("LOGINNEWPASSWORD", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 5;
            }
            else if (resp.NextUrl.IndexOf("MOBILENEWPIN", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 6;
            }
            else if (resp.NextUrl.IndexOf("DOWNLOADMT940", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 7;
            }
            else if (resp.NextUrl.IndexOf("DOWNLOADBESR", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 8;
            }
            else if (resp.NextUrl.IndexOf("TRANSFERDTA", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 9;
            }
            else if (resp.NextUrl.IndexOf("LOGOUT", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 10;
            }
            else if (resp.NextUrl.IndexOf("LOGIN", 0, StringComparison.OrdinalIgnoreCase) > 0)
            {
                resp.NextUrlCode = 0;
            }
            else
            {
                resp.Result.ResultDescription = String.Format("Unknown next-url: {0}", resp.NextUrl);
                resp.Result.ResultCode = 2;
                return resp;
            }

            resp.SessionId = GetAnswerTagsValue(serverPlainResponse, "BEGIN_SESSION_ID", "END_SESSION_ID");
            if (String.IsNullOrEmpty(resp.SessionId))
            {
                resp.Result.ResultDescription = "'Tag 'BEGIN_SESSION_ID/END_SESSION_ID' not found.";
                resp.Result.ResultCode = 3;
            }

            resp.Result.ResultDescription = GetAnswerTagsValue(serverPlainResponse, "BEGIN_ERROR_MSG", "END_ERROR_MSG");
            if (!String.IsNullOrEmpty(resp.Result.ResultDescription))
            {
                resp.Result.ResultCode = 9;
                return resp;
            }

            // Without a GOBANKING_DATA section the response returns with neither Contract nor File
            // filled.
            string goBankingData = GetAnswerTagsValue(serverPlainResponse, "BEGIN_GOBANKING_DATA", "END_GOBANKING_DATA");
            if (String.IsNullOrEmpty(goBankingData))
            {
                return resp;
            }

            if (resp.NextUrlCode == 2)
            {
                var commRes = SelectContractList(goBankingData, contract);
                // Contract is assigned before the result is checked, so it is set even when the
                // lookup fails.
                resp.Contract = commRes.Data;
                if (commRes.Result.ResultCode != 0)
                {
                    resp.Result = commRes.Result;
                    return resp;
                }
            }

            resp.File = GetAnswerTagsValue(serverPlainResponse, "BEGIN_FILE", "END_FILE");
            return resp;
        }

        /// <summary>
        /// Looks for CONTRACT_ID="&lt;contract&gt;" followed by a space, ignoring case. It returns
        /// the text that follows from the uppercased copy, as long as the requested contract.
        /// Example: contract "ab12" found in contract_id="Ab12" gives "AB12".
        /// </summary>
        CommResponse SelectContractList(string sobacoContractList, string contract)
        {
            CommResponse commRes = new CommResponse();
            commRes.Result = new Result();

            string sobacoContractListUp = sobacoContractList.ToUpper();      

            string s = String.Format("CONTRACT_ID=\"{0}\" ", contract);
            int posBegin = sobacoContractList.IndexOf(s, StringComparison.OrdinalIgnoreCase);
            if (posBegin < 0)
            {
                commRes.Result.ResultCode = 1;
                commRes.Result.ResultDescription = String.Format("Cannot find '{0}' in contract list.", contract);
                return commRes;
            }

            commRes.Result.ResultCode = 0;
            // Skips the 13 characters of CONTRACT_ID=" so the substring starts at the id itself.
            posBegin += "CONTRACT_ID=\"".Length;
            commRes.Data = sobacoContractListUp.Substring(posBegin, contract.Length);
            return commRes;
        }

        /// <summary>
        /// Returns null when the begin tag is missing, or when no end tag comes after it. Only the
        /// first begin tag and the first end tag after it count.
        /// </summary>
        protected string GetAnswerTagsValue(string response, string beginTag, string endTag)
        {
            int posBegin = response.IndexOf(beginTag, 0, StringComparison.OrdinalIgnoreCase);
            if (posBegin < 0)
            {
                return null;
            }

            // The search starts after the begin tag, so an end tag placed earlier in the text is
            // ignored.
            int posEnd = response.IndexOf(endTag, posBegin + beginTag.Length, StringComparison.OrdinalIgnoreCase);
            if (posEnd < 0)
            {
                return null;
            }

            string valueTemp01 = response.Substring(posBegin + beginTag.Length, posEnd - posBegin - beginTag.Length);
            // Removes only lowercase "<br>", because Replace is case-sensitive.
            string valueTemp02 = valueTemp01.Replace("<br>", "");

            string value;
            // Values are trimmed, but file content keeps its whitespace. Example: " abc<br> "
            // becomes "abc" for a session id, while a file body stays untrimmed.
            if (beginTag != "BEGIN_FILE")
            {
                value = valueTemp02.Trim();
            }
            else
            {
                value = valueTemp02;
            }

            return value;
        }
    }


}

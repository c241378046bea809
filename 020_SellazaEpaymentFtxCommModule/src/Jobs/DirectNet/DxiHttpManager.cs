/*
 * Sends XML requests to a remote banking service by HTTP POST and turns the replies into typed
 * results. Each public task method calls PostHttpWebRequestTask, which picks the endpoint path by
 * request type, serializes the matching payload, logs it, form-encodes it and posts it through the
 * helper manager's HTTP client. The raw reply is then checked by XmlResponseHandler.IsValid, and
 * some methods also parse it into file lists, a file or tokens. ExecuteHandledTask can wrap any of
 * these methods through PostRequestDelegate so that exceptions become a failed result. Every
 * request shares the proxy, the proxy credentials, the log type and OverrideUrl.
 */
#region

using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files.Request;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login.Request;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Resources;

using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

#endregion

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet
{
    public class DxiHttpManager
    {
        /// <summary>
        /// Path used by every login step: user id and password, token selection, challenge, initial
        /// password change and contract collection selection.
        /// </summary>
        private const string DnUrlLogin = "dn/c/cls/dxi21/xmlauth";
        /// <summary>
        /// Path used for file lists, file downloads, DTA uploads and file status updates.
        /// </summary>
        private const string DnUrl = "dn/c/d/dxi20/serviceinterface.do";
        /// <summary>
        /// Path used only for Logoff, which is posted with an empty body.
        /// </summary>
        private const string DnUrlLogout = "dn/c/d/logout.do";
        /// <summary>
        /// Joined with one of the paths above into an https URL unless OverrideUrl is set.
        /// </summary>
        private const string DnHost = "offlineclient.directnet.com";
        private readonly IHelperManager _helperManager;
        private readonly IFtxLogManager _logger;
        /// <summary>
        /// Passed as ProxyCredentials, so it authenticates against the proxy and is not sent as a
        /// login to the endpoint.
        /// </summary>
        private readonly NetworkCredential _networkCredential;
        private readonly string _httpProxy;
        /// <summary>
        /// Log category passed to every log call in this class; only the constructor sets it.
        /// </summary>
        private LogType _logType;

        public DxiHttpManager(IHelperManager helperManager, IFtxLogManager ftxLogger, string httpProxy, NetworkCredential networkCredential, LogType logType)
        {
            _helperManager = helperManager;
            _logger = ftxLogger;
            _httpProxy = httpProxy;
            _networkCredential = networkCredential;
            _logType = logType;
        }

        private string _overrideUrl;
        /// <summary>
        /// When non-empty, it is used as the whole URL for every request type, replacing both
        /// DnHost and the per-type path.
        /// </summary>
        public string OverrideUrl
        {
            get
            {
                return _overrideUrl;
            }
            set
            {
                _overrideUrl = value;
            }
        }

        /// <summary>
        /// Awaits the delegate and converts any WebException or other exception into a DxiResponse
        /// with ResultCode Unknown, IsOk false and Data left at its default. Exceptions raised
        /// inside PostHttpWebRequestTask are caught here, including NotSupportedException for
        /// unhandled request types. The two messages differ only in their prefix, which tells a
        /// network failure apart from any other error.
        /// </summary>
        public async Task<DxiResponse<T>> ExecuteHandledTask<T>(string logGuid, PostRequestDelegate<T> del, DxiRequest request)
        {
            try
            {
                return await del(request);
            }
            catch (WebException exception)
            {
                return new DxiResponse<T>
                {
                    Result = new TransactionResult
                    {
                        ResultDescription =
                            string.Format("WebException in DxiHttpManager - RequestType = {0} ExceptionMessage = {1}", request.Type, exception.Message),
                        ResultCode = (int)DxiResultCode.Unknown,
                        IsOk = false
                    }
                };
            }
            catch (Exception exception)
            {
                return new DxiResponse<T>
                {
                    Result = new TransactionResult
                    {
                        ResultDescription =
                            string.Format("Exception in DxiHttpManager - RequestType {0} ExceptionMessage = {1}", request.Type, exception.Message),
                        ResultCode = (int)DxiResultCode.Unknown,
                        IsOk = false
                    }
                };
            }
        }

        /// <summary>
        /// Posts the request and takes IsOk, the result code and the description straight from
        /// XmlResponseHandler.IsValid. The unparsed reply is kept in Data, so callers can parse it
        /// further.
        /// </summary>
        public async Task<DxiResponse<string>> BasicRequestTask(DxiRequest request)
        {
            var ret = new DxiResponse<string>();
            ret.Data = await PostHttpWebRequestTask(request);

            ret.Result = new TransactionResult();

            string description;
            int resultCode;
            ret.Result.IsOk = XmlResponseHandler.IsValid(ret.Data, request.Type, out resultCode, out description);
            ret.Result.ResultCode = resultCode;
            ret.Result.ResultDescription = description;

            return ret;
        }

        /// <summary>
        /// Any failure from BasicRequestTask is kept unless the parsed list is null or empty. In
        /// that case the result is replaced by NoMt940Files with the DirectNetNoData text. For
        /// example, a valid reply with zero entries gives ResultCode NoMt940Files even though
        /// IsValid succeeded.
        /// </summary>
        public async Task<DxiResponse<List<FileListEntry>>> GetMt940FileListTask(DxiRequest request)
        {
            var list = await BasicRequestTask(request);
            DxiResponse<List<FileListEntry>> ret;
            var mt940FileList = XmlResponseHandler.GetMt940FileList(list.Data);
            ret = new DxiResponse<List<FileListEntry>>();
            ret.Result = list.Result;
            ret.Data = mt940FileList;

            if (mt940FileList == null || mt940FileList.Count == 0)
            {
                ret.Result = new TransactionResult { ResultCode = (int)DxiResultCode.NoMt940Files, ResultDescription = StringResource.DirectNetNoData };
            }

            return ret;
        }

        /// <summary>
        /// The result is replaced with code 102 only when a file response was parsed and reports
        /// NumberOfFiles == 0. If parsing yields null, the BasicRequestTask result stays and Data
        /// is null.
        /// </summary>
        public async Task<DxiResponse<DxFileResponse>> GetMt940FileTask(DxiRequest request)
        {
            var parse = await BasicRequestTask(request);
            DxiResponse<DxFileResponse> ret;
            var mt940File = XmlResponseHandler.GetMt940File(parse.Data);
            ret = new DxiResponse<DxFileResponse>();
            ret.Result = parse.Result;
            ret.Data = mt940File;

            if (mt940File != null && mt940File.NumberOfFiles == 0)
            {
                ret.Result = new TransactionResult { ResultCode = 102, ResultDescription = "no data" };
            }

            return ret;
        }

        /// <summary>
        /// Unlike the MT940 list, only a non-null empty list triggers the "no data" result, which
        /// also uses the NoMt940Files code. A null list keeps the BasicRequestTask result with Data
        /// null.
        /// </summary>
        public async Task<DxiResponse<List<FileListEntry>>> GetEsrFileListTask(DxiRequest request)
        {
            var list = await BasicRequestTask(request);
            DxiResponse<List<FileListEntry>> ret;
            var esrFileList = XmlResponseHandler.GetEsrFileList(list.Data);
            ret = new DxiResponse<List<FileListEntry>>();
            ret.Result = list.Result;
            ret.Data = esrFileList;

            if (esrFileList != null && esrFileList.Count == 0)
            {
                ret.Result = new TransactionResult { ResultCode = (int)DxiResultCode.NoMt940Files, ResultDescription = "no data" };
            }

            return ret;
        }

        /// <summary>
        /// A valid reply alone is not enough here. IsOk also requires ResultCode
        /// UserAuthorizedItemChoice, meaning the service answered with items to choose from. Tokens
        /// are parsed whether or not that holds. ret.Result is the same object as list.Result, so
        /// narrowing IsOk changes both.
        /// </summary>
        public async Task<DxiResponse<List<Token>>> LoginByUserIdAndPwdRequestTask(DxiRequest request)
        {
            var list = await BasicRequestTask(request);
            var tokenList = XmlResponseHandler.GetTokenList(list.Data);
            var ret = new DxiResponse<List<Token>>();
            ret.Result = list.Result;
            ret.Result.IsOk = ret.Result.IsOk && ret.Result.ResultCode == (int)DxiResultCode.UserAuthorizedItemChoice;
            ret.Data = tokenList;
            return ret;
        }

        /// <summary>
        /// Calls PostHttpWebRequestTask directly rather than BasicRequestTask. IsOk is true only
        /// when IsValid passes and the code is 3 or TransactionProcessed.
        /// </summary>
        public async Task<DxiResponse<string>> LoginBySecureId(DxiRequest request)
        {
            var ret = new DxiResponse<string>();
            ret.Data = await PostHttpWebRequestTask(request);

            ret.Result = new TransactionResult();

            string description;
            int resultCode;
            var isOk = XmlResponseHandler.IsValid(ret.Data, request.Type, out resultCode, out description);
            ret.Result.IsOk = isOk && (resultCode == 3 || resultCode == (int)DxiResultCode.TransactionProcessed);
            ret.Result.ResultCode = resultCode;
            ret.Result.ResultDescription = description;

            return ret;
        }


        /// <summary>
        /// Keeps the IsValid outcome unchanged and attaches whatever tokens the reply contains.
        /// </summary>
        public async Task<DxiResponse<List<Token>>> LoginByChallengeResponseCodeTask(DxiRequest request)
        {
            var list = await BasicRequestTask(request);
            var tokenList = XmlResponseHandler.GetTokenList(list.Data);
            var ret = new DxiResponse<List<Token>> { Result = list.Result, Data = tokenList };
            return ret;
        }

        /// <summary>
        /// Succeeds only when IsValid passes and the code is TransactionProcessed; any other valid
        /// code is reported as a failure with that code.
        /// </summary>
        public async Task<DxiResponse<string>> SetContractSelectionTask(DxiRequest request)
        {
            var ret = new DxiResponse<string>();
            ret.Data = await PostHttpWebRequestTask(request);

            ret.Result = new TransactionResult();

            string description;
            int resultCode;
            ret.Result.IsOk = XmlResponseHandler.IsValid(ret.Data, request.Type, out resultCode, out description) && resultCode == (int)DxiResultCode.TransactionProcessed;
            ret.Result.ResultCode = resultCode;
            ret.Result.ResultDescription = description;

            return ret;
        }

        /// <summary>
        /// Same success rule as contract selection: a valid reply with any code other than
        /// TransactionProcessed counts as failed.
        /// </summary>
        public async Task<DxiResponse<string>> DtaUploadRequestTask(DxiRequest request)
        {
            var ret = new DxiResponse<string>();
            ret.Data = await PostHttpWebRequestTask(request);

            ret.Result = new TransactionResult();

            string description;
            int resultCode;
            ret.Result.IsOk = XmlResponseHandler.IsValid(ret.Data, request.Type, out resultCode, out description) && resultCode == (int)DxiResultCode.TransactionProcessed;
            ret.Result.ResultCode = resultCode;
            ret.Result.ResultDescription = description;

            return ret;
        }

        /// <summary>
        /// The reply is not inspected, so once the POST returns the result is always success with
        /// TransactionProcessed. Errors from the POST itself still propagate unless the call goes
        /// through ExecuteHandledTask.
        /// </summary>
        public async Task<DxiResponse<string>> LogoutRequestTask(DxiRequest request)
        {
            var ret = new DxiResponse<string>();
            ret.Data = await PostHttpWebRequestTask(request);

            ret.Result = new TransactionResult();
            ret.Result.IsOk = true;
            ret.Result.ResultCode = (int)DxiResultCode.TransactionProcessed;
            ret.Result.ResultDescription = string.Empty;
            return ret;
        }

        /// <summary>
        /// Each case sets the endpoint path and the serialized body. Some cases log selected fields
        /// before serializing, while others log the whole serialized XML. Any type outside the
        /// handled cases throws before anything is sent.
        /// </summary>
        private async Task<string> PostHttpWebRequestTask(DxiRequest request)
        {
            string path;
            string requestXmlMessage;
            switch (request.Type)
            {
                case RequestType.DxiUserIdPwdLoginRequest:
                    {
                        path = DnUrlLogin;
                        // Logs identifying fields only; the login parameters other than IdentId do
                        // not appear in the log.
                        await _logger.InfoTask(_logType, "{0} Language = \"{1}\" Transaction = \"{2}\" TransactionId = \"{3}\" IdentId = \"{4}\"", request.Type, request.LoginByUserIdAndPwd.Header.Language, request.LoginByUserIdAndPwd.RequestContent.Transaction, request.LoginByUserIdAndPwd.RequestContent.TransactionId, request.LoginByUserIdAndPwd.RequestContent.LoginRequestParams.IdentId);
                        requestXmlMessage = XmlUtil.Serialize(request.LoginByUserIdAndPwd);
                    }
                    break;
                case RequestType.DxiLoginTokenSelectionRequest:
                    {
                        path = DnUrlLogin;
                        requestXmlMessage = XmlUtil.Serialize(request.TokenSelectionRequest);
                        await _logger.InfoTask(_logType, "{0} XmlMessage = \"{1}\"", request.Type, requestXmlMessage);
                    }
                    break;
                case RequestType.DxiLoginChallengeRequest:
                    {
                        path = DnUrlLogin;
                        // The secret is logged as asterisks when present and as an empty string
                        // when absent. The log therefore shows whether one was supplied but never
                        // its value.
                        await _logger.InfoTask(_logType, "{0} Language = \"{1}\" Transaction = \"{2}\" TransactionId = \"{3}\" Secret = \"{4}\"", request.Type, request.LoginByChallenge.Header.Language, request.LoginByChallenge.RequestContent.Transaction, request.LoginByChallenge.RequestContent.TransactionId, string.IsNullOrEmpty(request.LoginByChallenge.RequestContent.LoginRequestParams.Secret) ? string.Empty : "*******");
                        requestXmlMessage = XmlUtil.Serialize(request.LoginByChallenge);
                    }
                    break;
                case RequestType.DxiLoginChangeInitialPasswordRequest:
                    {
                        path = DnUrlLogin;
                        // Each of the three password fields is masked the same way, so the log
                        // shows only which of them were filled.
                        await _logger.InfoTask(_logType, "{0} Language = \"{1}\" Transaction = \"{2}\" TransactionId = \"{3}\" NewPassword1 = \"{4}\" NewPassword2 = \"{5}\" Password = \"{6}\"", request.Type, request.LoginChangeInitialPassword.Header.Language, request.LoginChangeInitialPassword.RequestContent.Transaction, request.LoginChangeInitialPassword.RequestContent.TransactionId, string.IsNullOrEmpty(request.LoginChangeInitialPassword.RequestContent.LoginRequestParams.NewPassword1) ? string.Empty : "*******", string.IsNullOrEmpty(request.LoginChangeInitialPassword.RequestContent.LoginRequestParams.NewPassword2) ? string.Empty : "*******", string.IsNullOrEmpty(request.LoginChangeInitialPassword.RequestContent.LoginRequestParams.Password) ? string.Empty : "*******");
                        requestXmlMessage = XmlUtil.Serialize(request.LoginChangeInitialPassword);
                    }
                    break;
                case RequestType.DxiLoginContractCollectionSelectionRequest:
                    {
                        path = DnUrlLogin;
                        requestXmlMessage = XmlUtil.Serialize(request.LoginByContractCollectionSelection);
                        await _logger.InfoTask(_logType, "{0} XmlMessage = \"{1}\"", request.Type, requestXmlMessage);
                    }
                    break;
                case RequestType.DownloadEsrFileList:
                    {
                        path = DnUrl;
                        requestXmlMessage = XmlUtil.Serialize(request.DownloadEsrFileList);
                        await _logger.InfoTask(_logType, "{0} XmlMessage = \"{1}\"", request.Type, requestXmlMessage);
                    }
                    break;
                case RequestType.DownloadBesr:
                    {
                        path = DnUrl;
                        requestXmlMessage = XmlUtil.Serialize(request.DownloadEsrFile);
                        await _logger.InfoTask(_logType, "{0} XmlMessage = \"{1}\"", request.Type, requestXmlMessage);
                    }
                    break;
                case RequestType.DownloadMt940FileList:
                    {
                        path = DnUrl;
                        requestXmlMessage = XmlUtil.Serialize(request.DownloadMT940FileList);
                        await _logger.InfoTask(_logType, "{0} XmlMessage = \"{1}\"", request.Type, requestXmlMessage);
                    }
                    break;
                case RequestType.DownloadMt940:
                    {
                        path = DnUrl;
                        requestXmlMessage = XmlUtil.Serialize(request.DownloadMT940File);
                        await _logger.InfoTask(_logType, "{0} XmlMessage = \"{1}\"", request.Type, requestXmlMessage);
                    }
                    break;
                case RequestType.Logoff:
                    {
                        path = DnUrlLogout;
                        requestXmlMessage = string.Empty;
                    }
                    break;
                case RequestType.UploadDta:
                    {
                        path = DnUrl;
                        var message = request.DtaUploadFileRequest.RequestContent.DtaUploadFileRequestParams.DtaContent;
                        // Content without an XML declaration is serialized normally, so the
                        // serializer escapes any markup characters.
                        if (!message.Contains(@"<?xml"))
                        {
                            requestXmlMessage = XmlUtil.Serialize(request.DtaUploadFileRequest);
                        }
                        else
                        {
                            // XML content is swapped for the placeholder "CONTENT" before
                            // serializing, and the placeholder is then replaced by the content
                            // wrapped in CDATA. This carries the embedded document verbatim
                            // instead of entity-escaped. The request object is changed too: its
                            // DtaContent remains "CONTENT" after this call.
                            request.DtaUploadFileRequest.RequestContent.DtaUploadFileRequestParams.DtaContent = "CONTENT";
                            requestXmlMessage = XmlUtil.Serialize(request.DtaUploadFileRequest);
                            message = "<![CDATA[" + message + "]]>";
                            requestXmlMessage = requestXmlMessage.Replace("CONTENT", message);
                        }
                        await _logger.InfoTask(_logType, "{0} XmlMessage = \"{1}\"", request.Type, requestXmlMessage);
                    }
                    break;
                case RequestType.UpdateEsrFileStatus:
                    {
                        path = DnUrl;
                        requestXmlMessage = XmlUtil.Serialize(request.EsrStatusUpdateRequest);
                        await _logger.InfoTask(_logType, "{0} XmlMessage = \"{1}\"", request.Type, requestXmlMessage);
                    }
                    break;
                case RequestType.UpdateMt940FileStatus:
                    {
                        path = DnUrl;
                        requestXmlMessage = XmlUtil.Serialize(request.Mt940StatusUpdateRequest);
                        await _logger.InfoTask(_logType, "{0} XmlMessage = \"{1}\"", request.Type, requestXmlMessage);
                    }
                    break;
                case RequestType.DownloadEDocsFileList:
                    {
                        // Rejected explicitly with its own message before the default case is
                        // reached.
                        throw new NotSupportedException("RequestType.DownloadEDocsFileList is not supported!");
                    }
                default:
                    throw new NotSupportedException(string.Format("Request type {0} is not supported!", request.Type));
            }

            // Timeout is passed as null, leaving it to whatever the helper's HTTP client does
            // without a value.
            int? timeout = null;
            const string userAgent = "SELLAZA.FTX/1.0";
            var url = string.IsNullOrEmpty(OverrideUrl) ? string.Format("https://{0}/{1}", DnHost, path) : OverrideUrl;
            await _logger.InfoTask(_logType, "POST Url = \"{0}\" HttpProxy = \"{1}\"", url, _httpProxy);

            // The XML is form-encoded under the field requestXML to match the content type set
            // below. For example, "<a/>" becomes "requestXML=%3Ca%2F%3E".
            if (request.Type != RequestType.Logoff)
            {
                requestXmlMessage = "requestXML=" + WebUtility.UrlEncode(requestXmlMessage);
            }

            // POST with UTF-8 in both directions, the proxy and its credentials, a fixed user
            // agent and no client certificate.
            var xHttpWebRequestPar = new XHttpWebRequestPar
                {
                    Method = HttpMethod.Post,
                    Url = url,
                    ProxyUrl = _httpProxy,
                    ProxyCredentials = _networkCredential,
                    Timeout = timeout,
                    UserAgent = userAgent,
                    ContentType = "application/x-www-form-urlencoded",
                    Message = requestXmlMessage,
                    Certificate = null,
                    RequestEncoding = Encoding.UTF8,
                    ResponseEncoding = Encoding.UTF8
                };

            // Only XmlData from the response is used; status checks on its content are left to the
            // calling task methods.
            var xHttpWebResponse = await _helperManager.HttpWebRequest.Post(xHttpWebRequestPar);

            // Every reply except the logout reply is written to the log in full.
            if (request.Type != RequestType.Logoff)
            {
                await _logger.InfoTask(_logType, "Response = \"{0}\"", xHttpWebResponse.XmlData);
            }

            return xHttpWebResponse.XmlData;
        }

        /// <summary>
        /// Matches the signature of the public task methods so that any of them can be passed to
        /// ExecuteHandledTask.
        /// </summary>
        public delegate Task<DxiResponse<T>> PostRequestDelegate<T>(DxiRequest request);
    }
}

/*
 * Logs a contract into the bank's OFX endpoint by challenge and response, then keeps the session's
 * account list. LoginTask posts a challenge request and shows the returned challenge to the user
 * through the dialog manager. It then posts an account-list request whose signon block carries the
 * challenge, the user's code and the session id, so that one request both signs on and fetches the
 * accounts. The signon block, the transaction counter, the account list and any redirect URL are
 * written to the shared session data. IsLoginRequiredTask reuses that stored signon block, so it
 * needs a prior LoginTask. Responses are read line by line by tag prefix rather than by an XML
 * parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.Login
{
    public class LoginManager : UbsBase15
    {
        #region Private fields

        /// <summary>
        /// Responses are split on "\n" only; a CRLF response leaves a trailing "\r" on each line,
        /// which the Trim calls in the parsers remove.
        /// </summary>
        private const string _NEW_LINE = "\n";

        /// <summary>
        /// Session state shared with other jobs: connection parameters including the URL, the
        /// signon block, the transaction counter and the account list. This class both reads and
        /// writes it.
        /// </summary>
        private UbsOfxSessionSharedData _sharedData;
        private DialogManager _dialogManager;
        private IFtxIntraService _ftxIntra;

        #endregion

        #region Constructors

        public LoginManager(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, UbsOfxSessionSharedData sharedData, DialogManager dialogManager, IFtxIntraService ftxIntra)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            _sharedData = sharedData;
            _dialogManager = dialogManager;
            // Kept apart from the service given to the base class; it is used only to mark the
            // batch log once the user's code has been used.
            _ftxIntra = ftxIntra;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs the whole login: challenge request, user prompt, account-list request. A failed
        /// challenge gives IspFatalError with the bank's code, a missing or cancelled user code
        /// gives IspTerminate with code 99, and otherwise the account-list result code picks
        /// IspContinue (0) or IspFatalError.
        /// </summary>
        public async Task<ExeResult> LoginTask(string logGuid, ContractDetailDTO contract, BatchLogDTO batchLog)
        {
            var exeResult = new ExeResult();
            var ubsChallengeRequest = GetChallengeRequest(contract.Number);
            var ubsChallengersResult = await SendChallengeRequest(logGuid, ubsChallengeRequest);

            // ResultCode is the STATUS CODE from the bank, or 99 when the post threw or the page
            // lacked an expected tag, so any non-zero value skips the prompt.
            if (ubsChallengersResult.Result.ResultCode == 0)
            {
                // The prompt shows the challenge twice: once formatted by FormatLongChallengeCode
                // for the reader device and once raw in brackets.
                var challengeCode = StringUtil.FormatLongChallengeCode(ubsChallengersResult.Response.UbsChallenge);
                var message = string.Format("Eingabe für Lesegerät: '{0}'. Bitte geben Sie den Code ein. [{1}]", challengeCode, ubsChallengersResult.Response.UbsChallenge);
                var codeResponse = await _dialogManager.GetCodeTask(QuestionType.MatrixTan, contract, batchLog, message, Guid.Empty);
                // A null response and a cancelled one give the same status and description; only
                // the log text tells them apart.
                if (codeResponse == null || codeResponse.IsCanceled)
                {
                    await FtxLogger.ErrorTask(LogType, "LogGuid = \"{0}\" Message = \"{1}\"", logGuid, codeResponse == null ? "TAN / CODE not received!" : "Session canceled by the user!");
                    exeResult.Status = ExeStatus.IspTerminate;
                    exeResult.Result.ResultDescription = "172*Session cancelled by the user.";
                    exeResult.Result.ResultCode = 99;

                    return exeResult;
                }

                // One timestamp is used both for DtAccTup and for the signon DtClient, so the two
                // fields always match within a request.
                var dateString = DateTime.Now.ToString("yyyyMMddHHmmss");
                var accountListRequest = new AccountListRequest();
                accountListRequest.DtAccTup = dateString;
                accountListRequest.SignOnRequest.ApplicationId = _sharedData.UbsOfxParams.VendorApplication;
                accountListRequest.SignOnRequest.ApplicationVersion = _sharedData.UbsOfxParams.VendorVersion;
                accountListRequest.SignOnRequest.DtClient = dateString;
                accountListRequest.SignOnRequest.LanguageCode = _sharedData.UbsOfxParams.LanguageCode;
                accountListRequest.SignOnRequest.UbsChallenge = ubsChallengersResult.Response.UbsChallenge;
                // The code is sent with spaces removed, so a user entry of "12 34 56" goes out as
                // "123456".
                accountListRequest.SignOnRequest.UbsResponse = codeResponse.Code.Replace(" ", ""); //from 2013-04-18 remove space chars
                accountListRequest.SignOnRequest.UbsSessionId = ubsChallengersResult.Response.UbsSessionId;
                accountListRequest.SignOnRequest.UserId = contract.Number;
                accountListRequest.SignOnRequest.UserPass = "**";
                // The signon block is stored before the request is sent, so IsLoginRequiredTask
                // can reuse it even when this account-list call fails.
                _sharedData.SignOnRequest = accountListRequest.SignOnRequest;
                // The counter is incremented before it is turned into an id, so each request takes
                // a new value: a counter at 4 becomes 5 and GetTransactionId(5) is sent.
                _sharedData.TransactionIdCounter++;
                accountListRequest.TransactionId = _sharedData.GetTransactionId(_sharedData.TransactionIdCounter);

                var accountListResult = await GetAccountList(logGuid, accountListRequest);

                exeResult.Result.ResultCode = accountListResult.Result.ResultCode;
                exeResult.Result.ResultDescription = accountListResult.Result.ResultDescription;
                exeResult.Status = accountListResult.Result.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspFatalError;
                // AccountList becomes null when the post threw or the page lacked OFX, STATUS or
                // CODE, because no Response object is built in those cases.
                _sharedData.AccountList = accountListResult.Response != null ? accountListResult.Response.AcctInfoList : null;

                // Runs after the account-list call whatever its result, but not on the cancel path
                // or when the challenge failed.
                await BatchLogUtil.SetNoMoreUserInteractionTask(LogType, batchLog, _ftxIntra, FtxLogger);
            }
            else
            {
                exeResult.Result.ResultCode = ubsChallengersResult.Result.ResultCode;
                exeResult.Result.ResultDescription = ubsChallengersResult.Result.ResultDescription;
                exeResult.Status = ExeStatus.IspFatalError;
            }

            return exeResult;
        }

        /// <summary>
        /// Probes the session by sending another account-list request with the stored signon block,
        /// and returns true when the bank answers with any non-zero code. Exceptions and malformed
        /// pages also give code 99 and so report that a login is required.
        /// </summary>
        public async Task<bool> IsLoginRequiredTask(string logGuid)
        {
            var dateString = DateTime.Now.ToString("yyyyMMddHHmmss");
            var accountListRequest = new AccountListRequest();
            accountListRequest.DtAccTup = dateString;
            // This takes the stored object itself, so setting DtClient on the next line changes
            // the shared signon block in place; LoginTask must have set it first.
            accountListRequest.SignOnRequest = _sharedData.SignOnRequest;
            accountListRequest.SignOnRequest.DtClient = dateString;
            _sharedData.SignOnRequest = accountListRequest.SignOnRequest;
            _sharedData.TransactionIdCounter++;
            accountListRequest.TransactionId = _sharedData.GetTransactionId(_sharedData.TransactionIdCounter);

            var accountListResult = await GetAccountList(logGuid, accountListRequest);

            return accountListResult.Result.ResultCode != 0;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Posts the challenge request and parses the reply. Any exception from posting or parsing,
        /// including int.Parse failing on the CODE value, becomes a result with code 99 and the
        /// exception message. The fatal log is written after the catch block, using the captured
        /// exception.
        /// </summary>
        private async Task<UbsGetChallengersResult> SendChallengeRequest(string logGuid, ChallengeRequest request)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionInfo = null;
            UbsGetChallengersResult result;
            try
            {
                var message = await Post2BankChallengeRequest(logGuid, request);
                result = GetChallengeResponse(message);
            }
            catch (Exception ex)
            {
                exceptionInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);

                result = new UbsGetChallengersResult();
                result.Result = new Result();
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in LoginManager.SendChallengeRequest: Message = \"{1}\"", logGuid, ex.Message);
            }

            if (exceptionInfo != null && exceptionInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionInfo.SourceException, "LogGuid = \"{0}\" Exception in LoginManager.SendChallengeRequest: ", logGuid);
            }

            return result;
        }

        /// <summary>
        /// Reads the challenge reply by tag prefix. OFX, STATUS and CODE must all be present or the
        /// result is code 99 with a description naming the missing tag. A non-zero CODE is returned
        /// as is, with the status filled in but no challenge or session id. Only a zero CODE goes
        /// on to read UBS.CHALLENGE and UBS.SESSIONID, and each missing one again gives 99.
        /// </summary>
        private UbsGetChallengersResult GetChallengeResponse(string xml)
        {
            var challengersResult = new UbsGetChallengersResult();
            challengersResult.Result = new Result();

            var ofxNode = StringUtil.ExtractSubString(xml, "<OFX>", "</OFX>");
            if (string.IsNullOrEmpty(ofxNode))
            {
                challengersResult.Result.ResultCode = 99;
                challengersResult.Result.ResultDescription = "Unexpected page received! (<OFX>)";

                return challengersResult;
            }

            // STATUS is searched in the whole reply, not inside the OFX block, so the OFX check
            // above only proves that the block is present.
            var statusNode = StringUtil.ExtractSubString(xml, "<STATUS>", "</STATUS>");
            if (string.IsNullOrEmpty(statusNode))
            {
                challengersResult.Result.ResultCode = 99;
                challengersResult.Result.ResultDescription = "Unexpected page received! (<STATUS>)";

                return challengersResult;
            }

            // Values are taken as the text after an opening tag on its own line, as in "<CODE>0".
            // A line such as "<CODE>0</CODE>" would keep "</CODE>" after the Replace, and
            // int.Parse would throw; the catch in SendChallengeRequest then turns that into code
            // 99.
            var lines = statusNode.Split(new string[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();

            var codeElement = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<CODE>"));
            if (string.IsNullOrEmpty(codeElement))
            {
                challengersResult.Result.ResultCode = 99;
                challengersResult.Result.ResultDescription = "Unexpected page received! (<CODE>)";

                return challengersResult;
            }

            challengersResult.Response = new UbsGetChallengers();
            challengersResult.Response.Status = new STATUS();
            var messageElement = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<MESSAGE>"));
            if (!string.IsNullOrEmpty(messageElement))
            {
                challengersResult.Response.Status.MESSAGE = messageElement.Trim().Replace("<MESSAGE>", "");
            }

            var severityElement = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<SEVERITY>"));
            if (!string.IsNullOrEmpty(severityElement))
            {
                challengersResult.Response.Status.SEVERITY = severityElement.Trim().Replace("<SEVERITY>", "");
            }

            var codeMarker = codeElement.Trim().Replace("<CODE>", "");
            // One assignment stores the parsed code both in the response status and in the result
            // code, so callers can branch on Result.ResultCode alone.
            challengersResult.Response.Status.CODE = challengersResult.Result.ResultCode = int.Parse(codeMarker);
            if (challengersResult.Result.ResultCode != 0)
            {
                return challengersResult;
            }

            // Like STATUS, this block is searched in the whole reply; only its lines are then
            // scanned for the challenge and the session id.
            var challengersNode = StringUtil.ExtractSubString(xml, "<UBS.GETCHALLENGERS>", "</UBS.GETCHALLENGERS>");
            if (string.IsNullOrEmpty(challengersNode))
            {
                challengersResult.Result.ResultCode = 99;
                challengersResult.Result.ResultDescription = "Unexpected page received! (<UBS.GETCHALLENGERS>)";

                return challengersResult;
            }

            lines = challengersNode.Split(new string[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var challengeElement = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.CHALLENGE>"));
            if (string.IsNullOrEmpty(challengeElement))
            {
                challengersResult.Result.ResultCode = 99;
                challengersResult.Result.ResultDescription = "Unexpected page received! (<UBS.CHALLENGE>)";

                return challengersResult;
            }

            challengersResult.Response.UbsChallenge = challengeElement.Trim().Replace("<UBS.CHALLENGE>", "");

            var sessionIdElement = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.SESSIONID>"));
            if (string.IsNullOrEmpty(sessionIdElement))
            {
                challengersResult.Result.ResultCode = 99;
                challengersResult.Result.ResultDescription = "Unexpected page received! (<UBS.SESSIONID>)";

                return challengersResult;
            }

            challengersResult.Response.UbsSessionId = sessionIdElement.Trim().Replace("<UBS.SESSIONID>", "");

            return challengersResult;
        }

        /// <summary>
        /// Builds the challenge request from the shared vendor parameters and the contract number,
        /// which LoginTask also uses as the signon UserId.
        /// </summary>
        private ChallengeRequest GetChallengeRequest(string contractNumber)
        {
            return new ChallengeRequest()
            {
                ApplicationCode = _sharedData.UbsOfxParams.VendorApplication,
                ApplicationVersion = _sharedData.UbsOfxParams.VendorVersion,
                Contract = contractNumber,
                LanguageCode = _sharedData.UbsOfxParams.LanguageCode
            };
        }

        /// <summary>
        /// Posts the account-list request and parses the reply. The result object exists before the
        /// try, so the catch can fill in code 99 and the message. On success it is replaced by the
        /// parsed result, and its Response stays null only in the exception case or on the
        /// early-exit paths in GetAccountListResponse.
        /// </summary>
        private async Task<AccountListResult> GetAccountList(string logGuid, AccountListRequest request)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo exceptionInfo = null;
            var accountListResult = new AccountListResult();
            try
            {
                var message = await Post2BankAccountListRequest(logGuid, request);
                accountListResult = GetAccountListResponse(message);
            }
            catch (Exception ex)
            {
                exceptionInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);

                accountListResult.Result = new Result();
                accountListResult.Result.ResultCode = 99;
                accountListResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in LoginManager.RequestAccountList: Message = \"{1}\"", logGuid, ex.Message);
            }

            if (exceptionInfo != null && exceptionInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionInfo.SourceException, "LogGuid = \"{0}\" Exception in LoginManager.RequestAccountList: ", logGuid);
            }

            return accountListResult;
        }

        /// <summary>
        /// Parses the account-list reply with the same OFX, STATUS and CODE checks as the challenge
        /// parser, then collects every ACCTINFO block only when CODE is 0. With a non-zero CODE the
        /// Response holds only the status, and the account list is never assigned.
        /// </summary>
        private static AccountListResult GetAccountListResponse(string xml)
        {
            var accountListResult = new AccountListResult();
            accountListResult.Result = new Result();

            var ofxNode = StringUtil.ExtractSubString(xml, "<OFX>", "</OFX>");
            if (string.IsNullOrEmpty(ofxNode))
            {
                accountListResult.Result.ResultCode = 99;
                accountListResult.Result.ResultDescription = "Unexpected page received! (<OFX>)";

                return accountListResult;
            }

            var statusNode = StringUtil.ExtractSubString(xml, "<STATUS>", "</STATUS>");
            if (string.IsNullOrEmpty(statusNode))
            {
                accountListResult.Result.ResultCode = 99;
                accountListResult.Result.ResultDescription = "Unexpected page received! (<STATUS>)";

                return accountListResult;
            }

            var lines = statusNode.Split(new string[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var codeElement = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<CODE>"));
            if (string.IsNullOrEmpty(codeElement))
            {
                accountListResult.Result.ResultCode = 99;
                accountListResult.Result.ResultDescription = "Unexpected page received! (<CODE>)";

                return accountListResult;
            }

            accountListResult.Response = new AccountListResponse();
            accountListResult.Response.Status = new STATUS();
            var messageElement = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<MESSAGE>"));
            if (!string.IsNullOrEmpty(messageElement))
            {
                accountListResult.Response.Status.MESSAGE = messageElement.Trim().Replace("<MESSAGE>", "");
            }

            var severityElement = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<SEVERITY>"));
            if (!string.IsNullOrEmpty(severityElement))
            {
                accountListResult.Response.Status.SEVERITY = severityElement.Trim().Replace("<SEVERITY>", "");
            }

            var codeMarker = codeElement.Trim().Replace("<CODE>", "");
            accountListResult.Response.Status.CODE = accountListResult.Result.ResultCode = int.Parse(codeMarker);
            if (accountListResult.Result.ResultCode != 0)
            {
                return accountListResult;
            }

            // The lazy *? ends each match at the nearest closing ACCTINFO tag, so two accounts in
            // a row give two matches instead of one spanning both. [\S\s] together with Singleline
            // lets a match cross line breaks, and IgnoreCase also accepts lower-case tags.
            var acctInfoRegex = new Regex("<ACCTINFO\\>[\\S\\s]*?\\<\\/ACCTINFO\\>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var acctInfoList = new List<AcctInfo>();
            foreach (Match match in acctInfoRegex.Matches(xml))
            {
                if (match.Success)
                {
                    var acctInfo = new AcctInfo();

                    // DESC is the first DESC line anywhere in this account block, so it may come
                    // from any nested element.
                    lines = match.Value.Split(new string[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var descElement = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<DESC>"));
                    if (!string.IsNullOrEmpty(descElement))
                    {
                        acctInfo.Desc = descElement.Trim().Replace("<DESC>", "");
                    }

                    // Fields are read only from the BANKACCTFROM part of the block, so tags of the
                    // same name elsewhere in the account are not picked up.
                    lines = StringUtil.ExtractSubString(match.Value, "<BANKACCTFROM>", "</BANKACCTFROM>").Split(new string[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    acctInfo.BankAcctInfo = new BankAcctInfo();
                    acctInfo.BankAcctInfo.BankAcctFrom = new BankAcctFrom();

                    // Any tag missing from the block gives an empty string through GetLineValue,
                    // not null, so each account always has every field set.
                    acctInfo.BankAcctInfo.BankAcctFrom.UbsCurDef = GetLineValue(lines, "<UBS.CURDEF>");
                    acctInfo.BankAcctInfo.BankAcctFrom.BankId = GetLineValue(lines, "<BANKID>");
                    acctInfo.BankAcctInfo.BankAcctFrom.AcctId = GetLineValue(lines, "<ACCTID>");
                    acctInfo.BankAcctInfo.BankAcctFrom.AcctType2 = GetLineValue(lines, "<ACCTTYPE2>");

                    // Name and the two balances come from the UBS.BANKACCOUNTINFO part and stay
                    // the raw strings from the reply; nothing here parses them as numbers or
                    // dates.
                    lines = StringUtil.ExtractSubString(match.Value, "<UBS.BANKACCOUNTINFO>", "</UBS.BANKACCOUNTINFO>").Split(new string[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();

                    acctInfo.BankAcctInfo.UbsBankAccount = new UbsBankAccount();

                    acctInfo.BankAcctInfo.UbsBankAccount.Name = GetLineValue(lines, "<NAME>");
                    acctInfo.BankAcctInfo.UbsBankAccount.UbsCurrentBalance = GetLineValue(lines, "<UBS.CURRENTBALANCE>");
                    acctInfo.BankAcctInfo.UbsBankAccount.UbsBalOnValueDate = GetLineValue(lines, "<UBS.BALONVALUEDATE>");

                    acctInfoList.Add(acctInfo);
                }
            }

            accountListResult.Response.AcctInfoList = acctInfoList;

            return accountListResult;
        }

        /// <summary>
        /// Returns the text of the first line whose trimmed start is the tag, with the line trimmed
        /// and every copy of the tag removed. For example "   &lt;ACCTID&gt;123\r" gives "123".
        /// When no line matches it returns an empty string.
        /// </summary>
        private static string GetLineValue(List<string> lines, string tagName)
        {
            var element = lines.FirstOrDefault(s => s.TrimStart().StartsWith(tagName));
            if (!string.IsNullOrEmpty(element))
            {
                return element.Trim().Replace(tagName, "");
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the OFX header plus the challenge request and posts it as UTF-8 application/x-ofx
        /// with redirects turned off. A null HTTP response gives an empty string, which the parser
        /// then reports as a page without the OFX tag.
        /// </summary>
        private async Task<string> Post2BankChallengeRequest(string logGuid, ChallengeRequest request)
        {
            var xml = GetOfxHeader();
            xml += request.ToString();
            // The RequestMessage logged for the challenge request is this empty string, so the log
            // shows the target URL and proxy but not the body sent.
            var requestMessage = string.Empty;

            // A null timeout is passed on to the platform request as is.
            int? timeout = null;
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\" HttpProxy = \"{2}\" HttpProxyUser = \"{3}\" UserAgent = \"{4}\" RequestMessage = \"{5}\"",
                logGuid, _sharedData.UbsOfxParams.Url, _sharedData.UbsOfxParams.HttpProxy, _sharedData.UbsOfxParams.HttpProxyUser, _sharedData.UbsOfxParams.UserAgent ?? string.Empty, requestMessage);
            var httpWebRequestPar = new XHttpWebRequestPar()
            {
                Method = HttpMethod.POST,
                AllowAutoRedirect = false,
                Url = _sharedData.UbsOfxParams.Url,
                ProxyUrl = _sharedData.UbsOfxParams.HttpProxy,
                Timeout = timeout,
                ContentType = "application/x-ofx",
                Message = xml,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _sharedData.UbsOfxParams.UserAgent
            };
            var httpWebResponse = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestPar);
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\" RedirectUrl = \"{2}\"", logGuid, httpWebResponse == null ? string.Empty : httpWebResponse.XmlData, httpWebResponse == null ? string.Empty : httpWebResponse.RedirectUrl);
            var str = httpWebResponse == null ? string.Empty : httpWebResponse.XmlData;

            // With automatic redirects off, a redirect URL replaces the shared URL, so this and
            // later posts in the session, such as the account-list request, go to the new address.
            if (httpWebResponse != null && !string.IsNullOrEmpty(httpWebResponse.RedirectUrl))
            {
                _sharedData.UbsOfxParams.Url = httpWebResponse.RedirectUrl;
            }

            return str;
        }

        /// <summary>
        /// Same post as the challenge request, except that the log gets the header plus
        /// request.ToLogString() while the body sent uses request.ToString(). The two strings are
        /// built from the same header, so the logged text can differ from the body only in the
        /// request part.
        /// </summary>
        private async Task<string> Post2BankAccountListRequest(string logGuid, AccountListRequest request)
        {
            var xml = GetOfxHeader();
            var requestMessage = xml + request.ToLogString();
            xml += request.ToString();

            int? timeout = null;
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\" HttpProxy = \"{2}\" HttpProxyUser = \"{3}\" UserAgent = \"{4}\" RequestMessage = \"{5}\"",
                logGuid, _sharedData.UbsOfxParams.Url, _sharedData.UbsOfxParams.HttpProxy, _sharedData.UbsOfxParams.HttpProxyUser, _sharedData.UbsOfxParams.UserAgent ?? string.Empty, requestMessage);
            var httpWebRequestPar = new XHttpWebRequestPar()
            {
                Method = HttpMethod.POST,
                AllowAutoRedirect = false,
                Url = _sharedData.UbsOfxParams.Url,
                ProxyUrl = _sharedData.UbsOfxParams.HttpProxy,
                Timeout = timeout,
                ContentType = "application/x-ofx",
                Message = xml,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _sharedData.UbsOfxParams.UserAgent
            };
            var httpWebResponse = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestPar);
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"  RedirectUrl = \"{2}\"", logGuid, httpWebResponse == null ? string.Empty : httpWebResponse.XmlData, httpWebResponse == null ? string.Empty : httpWebResponse.RedirectUrl);
            var str = httpWebResponse == null ? string.Empty : httpWebResponse.XmlData;

            // As for the challenge post, a redirect URL replaces the shared URL for all later
            // requests in this session, including the next IsLoginRequiredTask probe.
            if (httpWebResponse != null && !string.IsNullOrEmpty(httpWebResponse.RedirectUrl))
            {
                _sharedData.UbsOfxParams.Url = httpWebResponse.RedirectUrl;
            }

            return str;
        }
        #endregion
    }
}

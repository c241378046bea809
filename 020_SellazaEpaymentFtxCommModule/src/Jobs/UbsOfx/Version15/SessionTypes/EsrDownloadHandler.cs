/*
 * Downloads ESR files for every account in the shared session data and writes them into one
 * downloaded-content file. DoDownloadTask first asks the bank for each account's file list through
 * GetBesrFileListTask. Each request is posted by a Post2Bank method and its reply is parsed into
 * UBS_BESRINFO items by plain string extraction. Only after all lists are in does it fetch each
 * file through GetOneBesr, join the bodies, append them to the file and confirm receipt. Every
 * request bumps the shared transaction counter and restamps the shared sign-on time, and a
 * redirect URL from the bank replaces the shared URL for all later posts.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.Besr;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

#endregion

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes
{
    /// <summary>
    /// Session handler for the ESR download step; besides the file manager, all of its state lives
    /// in the shared session data, which each request reads and updates.
    /// </summary>
    public class EsrDownloadHandler : UbsBase15, ISessionHandler
    {
        #region Private Consts

        /// <summary>
        /// Separator for the line-prefix parsing below, and also appended after each downloaded
        /// file body. Only "\n" is split on, so with "\r\n" replies each line keeps a trailing
        /// "\r", which the Trim() before tag removal strips.
        /// </summary>
        private const string _NEW_LINE = "\n";

        #endregion



        #region Private Fields

        /// <summary>
        /// Creates the output file, appends the joined ESR content to it and confirms the received
        /// file; it is used only at the end of DoDownloadTask.
        /// </summary>
        private readonly FileManager _fileManager;

        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;

        /// <summary>
        /// DoDownloadTask checks this and its AccountList for null before anything else; the
        /// request methods below dereference it without checks, so they rely on that guard having
        /// passed.
        /// </summary>
        private UbsOfxSessionSharedData _sharedData = null;

        #endregion






        #region Constructors

        /// <summary>
        /// Main Constructor
        /// </summary>
        /// <param name="ftxIntraService"></param>
        /// <param name="specificPlatform"></param>
        /// <param name="ftxLogger"></param>
        /// <param name="logType"></param>
        /// <param name="sharedData"></param>
        public EsrDownloadHandler(IFtxIntraService ftxIntraService, ZalviRia.ServiceContracts.IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, UbsOfxSessionSharedData sharedData)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            // Kept for ExecuteHandledTask; the request methods log through the base class's
            // FtxLogger and LogType instead.
            _ftxLogger = ftxLogger;
            _logType = logType;

            _ftxLogger = ftxLogger;
            _logType = logType;

            // Built from the same platform, intra service and logger as the base class.
            _fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);            

            // Held for the handler's lifetime; the counter, DtClient and Url changes made below
            // are made on this instance.
            _sharedData = sharedData;
        }

        #endregion

        /// <summary>
        /// Entry point of the handler: runs DoDownloadTask inside the base class's
        /// ExecuteHandledTask, with a label and logger for that wrapper.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, Sellaza.Epayment.Ftx.DataContracts.ContractDetailDTO contractDetail, Sellaza.Epayment.Ftx.DataContracts.BatchLogItemDTO batchLogItem)
        {
            return await ExecuteHandledTask(async () => await DoDownloadTask(logGuid, contractDetail, batchLogItem),
                                                "EsrDownloadHendler.ExecuteTask",
                                                _ftxLogger,
                                                _logType);
        }

        /// <summary>
        /// The handler never asks for the session to be made inactive.
        /// </summary>
        public bool SetSessionInactive => false;

        #region private Task<ExeResult> DoDownloadTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)

        /// <summary>
        /// Lists ESR files for every account, downloads them, stores them in one file and maps each
        /// outcome to an ExeStatus and result code.
        /// </summary>
        private async Task<ExeResult> DoDownloadTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // The result starts as IspFatalError with code 9, so an early return that changes only
            // the description still reports failure.
            var exeResult = new ExeResult();
            exeResult.Status = ExeStatus.IspFatalError;
            exeResult.Result.ResultCode = 9;
            exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" DoDownloadTask faild!", logGuid);

            // Missing shared data or account list: code 1, still IspFatalError, with the reason
            // appended to the preset description without a separator.
            if (_sharedData == null || _sharedData.AccountList == null)
            {
                exeResult.Result.ResultCode = 1;
                exeResult.Result.ResultDescription += "No AccountList found.";

                return exeResult;
            }
            // An empty list replaces the description instead of appending, but keeps the fatal
            // status.
            if (_sharedData.AccountList.Count == 0)
            {
                exeResult.Result.ResultCode = 1;
                exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" AccountList is empty!", logGuid); ;

                return exeResult;
            }

            var bankFileList = new List<BesrFileList>();
            // Accounts are handled in list order. A failure on any account returns at once, so no
            // file is downloaded even for accounts already listed.
            foreach (var acct in _sharedData.AccountList)
            {
                // Here the code stays 9 and only the text is appended, giving e.g.
                // "...DoDownloadTask faild!BANKACCTFROM is NULL".
                if (acct.BankAcctInfo == null || acct.BankAcctInfo.BankAcctFrom == null)
                {
                    exeResult.Result.ResultDescription += "BANKACCTFROM is NULL";

                    return exeResult;
                }

                var getListResult = await GetBesrFileListTask(acct.BankAcctInfo.BankAcctFrom.AcctId, acct.BankAcctInfo.BankAcctFrom.BankId);
                // Any non-zero code from the list call is passed through as the handler's code.
                // That includes 99 for an unreadable reply or exception, and the bank's own status
                // code.
                if (getListResult.Result.ResultCode != 0)
                {
                    exeResult.Status = ExeStatus.IspFatalError;
                    exeResult.Result.ResultCode = getListResult.Result.ResultCode;
                    exeResult.Result.ResultDescription = string.Format("GetBesrFileListTask failed: AcctId = \"{0}\" BankId = \"{1}\" ResultCode = \"{2}\" ResultDescription = \"{3}\"",
                                                                        acct.BankAcctInfo.BankAcctFrom.AcctId,
                                                                        acct.BankAcctInfo.BankAcctFrom.BankId,
                                                                        getListResult.Result.ResultCode,
                                                                        getListResult.Result.ResultDescription);

                    return exeResult;
                }

                // Keeps the account and bank ids next to the list; only BesrInfoList is read again
                // below.
                var item = new BesrFileList();
                item.BankId = acct.BankAcctInfo.BankAcctFrom.BankId;
                item.AccountId = acct.BankAcctInfo.BankAcctFrom.AcctId;
                item.BesrInfoList = getListResult.BesrInfoList;

                bankFileList.Add(item);
            }

            // Counts items over all accounts, with a null list counting as zero. For example,
            // lists of null, 0 and 0 items give 0, which returns IspNoMoreData with code 1.
            if (bankFileList.Sum(l => l.BesrInfoList != null ? l.BesrInfoList.Count : 0) == 0)
            {
                exeResult.Status = ExeStatus.IspNoMoreData;

                exeResult.Result.ResultCode = 1;
                exeResult.Result.ResultDescription = "ESR list is empty";

                return exeResult;
            }

            // Bodies are collected in account order and then in list order within each account.
            var besrFileList = new List<string>();
            foreach (var l in bankFileList)
            {
                if (l.BesrInfoList == null)
                    continue;

                foreach (var i in l.BesrInfoList)
                {
                    var besrDownloadResult = await GetOneBesr(logGuid, i.UBS_BESRID);
                    // On the first failed download the rest of that account's items are skipped,
                    // but the loop goes on with the next account. The failure's code and text are
                    // not put into the result.
                    if (besrDownloadResult.Result.ResultCode == 0)
                    {
                        besrFileList.Add(besrDownloadResult.UBS_BESRFILE);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Reached when every attempted download failed. It is reported as IspNoMoreData with
            // code 0, not as an error, and no file is created.
            if (besrFileList.Count == 0)
            {
                exeResult.Result.ResultCode = 0;
                exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" No data", logGuid);
                exeResult.Status = ExeStatus.IspNoMoreData;

                return exeResult;
            }

            // The bodies are joined with no separator because each already ends with _NEW_LINE. So
            // "A" and "B" become "A\nB\n" in a single append.
            var createdFile = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);
            var appendFileContent = await _fileManager.AppendLineTask(createdFile.FullFilePath, string.Join("", besrFileList.ToArray()));
            // A failed append returns code 1097 with IspTerminate and skips the receipt
            // confirmation.
            if (!appendFileContent)
            {
                exeResult.Result.ResultCode = 1097;
                exeResult.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Cannot write in FullFilePath = \"{1}\"",
                                                                    logGuid,
                                                                    createdFile.FullFilePath);
                exeResult.Status = ExeStatus.IspTerminate;

                return exeResult;
            }

            // Success is set before confirming. The confirmation's outcome only adds text and
            // never changes the status or code, e.g. "3 ESR files are successfully downloaded; "
            // followed by its description.
            exeResult.Status = ExeStatus.IspContinue;
            exeResult.Result.ResultCode = 0;
            exeResult.Result.ResultDescription = string.Format("{0} ESR files are successfully downloaded", besrFileList.Count);

            var receiveConfirm = await _fileManager.ConfirmReceivedFile(logGuid, createdFile);
            if (!string.IsNullOrEmpty(receiveConfirm.ResultDescription))
            {
                exeResult.Result.ResultDescription += "; " + receiveConfirm.ResultDescription;
            }

            return exeResult;
        }

        #endregion

        #region Respond an ESR List
        #region public Task<BesrFileListResponse> GetBesrFileListTask(string accountId, string bankId)

        /// <summary>
        /// Builds the list request for one account under a fresh log GUID, then hands it to the
        /// overload that posts and parses it.
        /// </summary>
        public async Task<BesrFileListResponse> GetBesrFileListTask(string accountId, string bankId)
        {
            string logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType,
                                            "LogGuid = \"{0}\" Entered EsrDownloadHendler.GetBesrFileListTask: accountId = \"{1}\" bankId = \"{2}\"",
                                            logGuid,
                                            accountId, bankId);

            BesrFileListRequest request = new BesrFileListRequest();
            // The shared sign-on request is restamped with local time as yyyyMMddHHmmss (fourteen
            // digits) and reused in the request, not copied.
            _sharedData.SignOnRequest.DtClient = DateTime.Now.ToString("yyyyMMddHHmmss");
            request.SignOnRequest = _sharedData.SignOnRequest;

            // The counter is incremented before the id is built, so a counter at 0 gives this
            // request the id for 1. Every later list or file request gets the next value.
            _sharedData.TransactionIdCounter++;
            request.TOKEN2 = _sharedData.GetTransactionId(_sharedData.TransactionIdCounter);
            // Fixed filter value sent to the bank for the list type.
            request.UBS_BESRTYPE = "NO_TRANSMITTED";

            request.BANKACCTFROM = new BANKACCTFROM();
            request.BANKACCTFROM.ACCTID = accountId;
            request.BANKACCTFROM.BANKID = bankId;
            // The account type is always sent as "CHECKING", whatever the account is.
            request.BANKACCTFROM.ACCTTYPE2 = "CHECKING";

            var res = await GetBesrFileListTask(logGuid, request);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit EsrDownloadHendler.GetBesrFileListTask");

            return res;
        }

        #endregion
        #region private Task<BesrFileListResponse> GetBesrFileListTask(string logGuid, BesrFileListRequest request)

        /// <summary>
        /// Turns any exception from posting or parsing into a response with code 99 and the
        /// exception message, so callers only ever inspect Result. The captured exception is logged
        /// after the try/catch and never rethrown.
        /// </summary>
        private async Task<BesrFileListResponse> GetBesrFileListTask(string logGuid, BesrFileListRequest request)
        {
            ExceptionDispatchInfo edi = null;
            var response = new BesrFileListResponse();

            try
            {
                // This includes FormatException or OverflowException from Int32.Parse in the
                // parser when the CODE line holds more than a plain number.
                var xmlResponse = await Post2BankBesrFileListRequest(logGuid, request);

                // The parser's response replaces the empty one created above, so its Result is
                // always set on this path.
                response = GetBesrFileListResponse(xmlResponse);
            }
            catch (Exception e)
            {
                edi = ExceptionDispatchInfo.Capture(e);

                response.Result = new Result();
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in EsrDownloadHendler.DoBesrFileListDownload: Message = \"{1}\"",
                                                                    logGuid,
                                                                    e.Message);
            }

            if (edi != null && edi.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, edi.SourceException, "LogGuid = \"{0}\" Exception in EsrDownloadHendler.DoBesrFileListDownload: ", logGuid);
            }

            return response;
        }

        #endregion
        #region Post2BankBesrFileListRequest

        /// <summary>
        /// Posts the OFX header plus the request body to the current shared URL and returns the raw
        /// reply text.
        /// </summary>
        private async Task<string> Post2BankBesrFileListRequest(string logGuid, BesrFileListRequest request)
        {
            var responseXmlString = string.Empty;

            var ofxHeader = GetOfxHeader();
            // The logged text comes from ToLogString, while the text sent comes from ToString;
            // both carry the same header.
            var xmlLogRequest = ofxHeader + request.ToLogString();
            var xmlRequest = ofxHeader + request.ToString();
            // Left null, so no explicit timeout is passed to the platform request.
            int? timeout = null;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\" HttpProxy = \"{2}\" HttpProxyUser = \"{3}\" UserAgent = \"{4}\" RequestMessage = \"{5}\"",
                                            logGuid,
                                            _sharedData.UbsOfxParams.Url,
                                            _sharedData.UbsOfxParams.HttpProxy, _sharedData.UbsOfxParams.HttpProxyUser, _sharedData.UbsOfxParams.UserAgent ?? string.Empty,
                                            xmlLogRequest);

            // Automatic redirects are off. A redirect shows up as RedirectUrl in the reply and is
            // handled below.
            var xPar = new ZalviRia.ServiceContracts.Data.XHttpWebRequestPar
            {
                Method = ZalviRia.ServiceContracts.Data.HttpMethod.POST,
                AllowAutoRedirect = false,
                Url = _sharedData.UbsOfxParams.Url,
                ProxyUrl = _sharedData.UbsOfxParams.HttpProxy,
                Timeout = timeout,
                ContentType = "application/x-ofx",
                Message = xmlRequest,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = Jobs.UbsOfx.UbsOfxConstants.USER_AGENT
            };
            var xResponse = await SpecificPlatform.HttpWebRequest.Post(xPar);

            await FtxLogger.InfoTask(LogType,
                                            "LogGuid = \"{0}\" XmlResponse = \"{1}\" RedirectUrl = \"{2}\"",
                                            logGuid,
                                            xResponse != null ? xResponse.XmlData : string.Empty,
                                            xResponse != null ? xResponse.RedirectUrl : string.Empty);

            // A redirect URL becomes the shared URL, so the next list or file request goes there.
            // This request's XmlData is still returned.
            if (xResponse != null
                && !string.IsNullOrEmpty(xResponse.RedirectUrl))
            {
                _sharedData.UbsOfxParams.Url = xResponse.RedirectUrl;
            }

            // A null reply yields an empty string, which the parser then receives.
            responseXmlString = xResponse != null ? xResponse.XmlData : string.Empty;

            return responseXmlString;
        }

        #endregion

        #region GetBesrFileListResponse

        /// <summary>
        /// Parses the list reply in stages: OFX block, then STATUS block, then the CODE line. Each
        /// missing stage returns code 99 naming the tag that was not found.
        /// </summary>
        private static BesrFileListResponse GetBesrFileListResponse(string xml)
        {
            BesrFileListResponse response = new BesrFileListResponse();
            response.Result = new Result();

            var ofx = StringUtil.ExtractSubString(xml, "<OFX>", "</OFX>", 0);
            if (string.IsNullOrEmpty(ofx))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<OFX>)";

                return response;
            }

            var status = StringUtil.ExtractSubString(ofx, "<STATUS>", "</STATUS>", 0);
            if (string.IsNullOrEmpty(status))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<STATUS>)";

                return response;
            }

            // Lines are matched by prefix after leading whitespace, so "  <CODE>0" is found, but a
            // tag that does not start its own line is not.
            var lines = status.Split(new[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();

            string statusCode = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<CODE>"));
            if (string.IsNullOrEmpty(statusCode))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<CODE>)";

                return response;
            }

            // A fresh Result replaces the one above; its description stays unset unless a MESSAGE
            // line exists.
            response.Result = new Result();
            string statusMessage = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<MESSAGE>"));
            if (!string.IsNullOrEmpty(statusMessage))
            {
                response.Result.ResultDescription = statusMessage.Trim().Replace("<MESSAGE>", "");
            }

            // The tag is removed after trimming. "<CODE>0" parses to 0, while "<CODE>0</CODE>"
            // makes Int32.Parse throw, and the caller turns that into code 99.
            var statusCodeStr = statusCode.Trim().Replace("<CODE>", "");
            response.Result.ResultCode = Int32.Parse(statusCodeStr);
            // A non-zero bank code is returned together with the bank's message, and no list is
            // parsed.
            if (response.Result.ResultCode != 0)
                return response;

            // The item list is read from the PMTSYNCRS section. It is built only when that section
            // is non-empty and has no line starting with SYNCERROR; otherwise BesrInfoList is left
            // unset and counts as zero items later.
            var bankSynchro = StringUtil.ExtractSubString(ofx, "<PMTSYNCRS>", "</PMTSYNCRS>", 0);
            var bankSyncError = bankSynchro.Split(new[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList().FirstOrDefault(s => s.TrimStart().StartsWith("<SYNCERROR>"));

            if (!string.IsNullOrEmpty(bankSynchro) && string.IsNullOrEmpty(bankSyncError))
            {
                response.BesrInfoList = GetBesrInfoList(bankSynchro);
            }

            return response;
        }

        #endregion
        #region private static List<UBS_BESRINFO> GetBesrInfoList(string besrInfoListTag)

        /// <summary>
        /// Splits the sync section into one UBS_BESRINFO per item block. An empty or null input
        /// returns null rather than an empty list.
        /// </summary>
        private static List<UBS_BESRINFO> GetBesrInfoList(string besrInfoListTag)
        {
            List<UBS_BESRINFO> res = null;
            if (!string.IsNullOrEmpty(besrInfoListTag))
            {
                res = new List<UBS_BESRINFO>();

                // The lazy [\S\s]*? ends each match at the nearest closing tag, so adjacent blocks
                // give separate items even across lines. The unescaped "." in the tag name matches
                // any character there.
                Regex rx = new Regex(@"<UBS.BESRINFO\>[\S\s]*?\<\/UBS.BESRINFO\>", RegexOptions.Multiline | RegexOptions.CultureInvariant);
                foreach (var m in rx.Matches(besrInfoListTag))
                {
                    if (((Match)m).Success)
                    {
                        UBS_BESRINFO matchRes = GetUBS_BESRINFO(((Match)m).Value);
                        // GetUBS_BESRINFO only returns null for empty text, which a regex match
                        // here does not produce.
                        if (matchRes != null)
                        {
                            res.Add(matchRes);
                        }
                    }
                }
            }
            return res;
        }

        #endregion
        #region private static UBS_BESRINFO GetUBS_BESRINFO(string ubsBesrInfoTag)

        /// <summary>
        /// Fills one item from the first line starting with each tag, stripping the opening tag
        /// after trimming. Tags that are absent leave their field unset.
        /// </summary>
        private static UBS_BESRINFO GetUBS_BESRINFO(string ubsBesrInfoTag)
        {
            UBS_BESRINFO res = null;
            if (!string.IsNullOrEmpty(ubsBesrInfoTag))
            {
                res = new UBS_BESRINFO();

                var lines = ubsBesrInfoTag.Split(new[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();
                string statementLine = null;

                statementLine = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<TRNAMT>"));
                if (!string.IsNullOrEmpty(statementLine))
                    res.TRNAMT = statementLine.Trim().Replace("<TRNAMT>", "");

                statementLine = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<DTSTART>"));
                if (!string.IsNullOrEmpty(statementLine))
                    res.DTSTART = statementLine.Trim().Replace("<DTSTART>", "");

                statementLine = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<DTEND>"));
                if (!string.IsNullOrEmpty(statementLine))
                    res.DTEND = statementLine.Trim().Replace("<DTEND>", "");

                statementLine = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.BESRNAME>"));
                if (!string.IsNullOrEmpty(statementLine))
                    res.UBS_BESRNAME = statementLine.Trim().Replace("<UBS.BESRNAME>", "");

                // The id is a nested multi-line block, so it is cut out by its opening and closing
                // tags instead of by line prefix.
                var besrId = StringUtil.ExtractSubString(ubsBesrInfoTag, "<UBS.BESRID>", "</UBS.BESRID>", 0);
                res.UBS_BESRID = GetUbsBesrId(besrId);
            }
            return res;
        }

        #endregion
        #region private static UBS_BESRID GetUbsBesrId(string besrIdTag)

        /// <summary>
        /// Builds the file identifier that is later sent back to the bank in GetOneBesr. An empty
        /// block yields null, and that null is then sent as-is.
        /// </summary>
        private static UBS_BESRID GetUbsBesrId(string besrIdTag)
        {
            UBS_BESRID ubsBesrId = null;
            if (!string.IsNullOrEmpty(besrIdTag))
            {
                ubsBesrId = new UBS_BESRID();

                var lines = besrIdTag.Split(new[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();
                string statementLine = null;

                statementLine = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.BESRTYPE>"));
                if (!string.IsNullOrEmpty(statementLine))
                    ubsBesrId.UBS_BESRTYPE = statementLine.Trim().Replace("<UBS.BESRTYPE>", "");

                statementLine = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.BESRFILENAME>"));
                if (!string.IsNullOrEmpty(statementLine))
                    ubsBesrId.UBS_BESRFILENAME = statementLine.Trim().Replace("<UBS.BESRFILENAME>", "");

                statementLine = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.BESRDATE>"));
                if (!string.IsNullOrEmpty(statementLine))
                    ubsBesrId.UBS_BESRDATE = statementLine.Trim().Replace("<UBS.BESRDATE>", "");

                statementLine = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<UBS.BESRNUM>"));
                if (!string.IsNullOrEmpty(statementLine))
                    ubsBesrId.UBS_BESRNUM = statementLine.Trim().Replace("<UBS.BESRNUM>", "");

                // The nested account block is parsed by BANKACCTFROM's own helper.
                var bankAcctFrom = StringUtil.ExtractSubString(besrIdTag, "<BANKACCTFROM>", "</BANKACCTFROM>", 0);
                ubsBesrId.BANKACCTFROM = BANKACCTFROM.GetBankAcctFrom(bankAcctFrom);
            }

            return ubsBesrId;
        }

        #endregion
        #endregion

        #region Getting ESR One by One
        #region private Task<BesrFileResponse> GetOneBesr(string logGuid, UBS_BESRID besrId)

        /// <summary>
        /// Wraps one item's identifier in a file request. For example, with the counter at 2 after
        /// two list requests, the first file request gets the id for 3.
        /// </summary>
        private async Task<BesrFileResponse> GetOneBesr(string logGuid, UBS_BESRID besrId)
        {
            BesrFileRequest request = new BesrFileRequest();
            _sharedData.TransactionIdCounter++;
            // The id comes from the base class's GetTransactionId, whereas the list request uses
            // the shared data's method.
            request.TRNUID = GetTransactionId(_sharedData.TransactionIdCounter);
            _sharedData.SignOnRequest.DtClient = DateTime.Now.ToString("yyyyMMddHHmmss");
            request.SignOnRequest = _sharedData.SignOnRequest;
            request.UBS_BESRID = besrId;

            var response = await GetOneBesr(logGuid, request);

            return response;
        }

        #endregion
        #region private Task<BesrFileResponse> GetOneBesr(string logGuid, BesrFileRequest request)

        /// <summary>
        /// Same exception handling as the list overload: any failure becomes code 99 with the
        /// message, is logged after the catch, and is never rethrown.
        /// </summary>
        private async Task<BesrFileResponse> GetOneBesr(string logGuid, BesrFileRequest request)
        {
            ExceptionDispatchInfo edi = null;
            var response = new BesrFileResponse();

            try
            {
                var xmlResponse = await Post2BankBesrFileRequest(logGuid, request);

                response = GetOneBesrResponse(xmlResponse);
            }
            catch (Exception e)
            {
                edi = ExceptionDispatchInfo.Capture(e);

                response.Result = new Result();
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in EsrDownloadHendler.GetOneBesr: Message = \"{1}\"",
                                                                    logGuid,
                                                                    e.Message);
            }

            if (edi != null && edi.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, edi.SourceException, "LogGuid = \"{0}\" Exception in EsrDownloadHendler.GetOneBesr: ", logGuid);
            }

            return response;
        }

        #endregion
        #region Post2BankBesrFileRequest

        /// <summary>
        /// Same post-and-redirect handling as the list post. It differs in sending an empty content
        /// type and setting no user agent.
        /// </summary>
        private async Task<string> Post2BankBesrFileRequest(string logGuid, BesrFileRequest request)
        {
            var responseXmlString = string.Empty;

            var ofxHeader = GetOfxHeader();
            var xmlLogRequest = ofxHeader + request.ToLogString();
            var xmlRequest = ofxHeader + request.ToString();
            int? timeout = null;
            // Empty string, passed as the ContentType below.
            var httpHeaders = string.Empty;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\" HttpProxy = \"{2}\" HttpProxyUser = \"{3}\" UserAgent = \"{4}\" RequestMessage = \"{5}\"",
                                            logGuid,
                                            _sharedData.UbsOfxParams.Url,
                                            _sharedData.UbsOfxParams.HttpProxy, _sharedData.UbsOfxParams.HttpProxyUser, _sharedData.UbsOfxParams.UserAgent ?? string.Empty,
                                            xmlLogRequest);

            var xPar = new ZalviRia.ServiceContracts.Data.XHttpWebRequestPar
            {
                Method = ZalviRia.ServiceContracts.Data.HttpMethod.POST,
                AllowAutoRedirect = false,
                Url = _sharedData.UbsOfxParams.Url,
                ProxyUrl = _sharedData.UbsOfxParams.HttpProxy,
                Timeout = timeout,
                ContentType = httpHeaders,
                Message = xmlRequest,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8
            };
            var xResponse = await SpecificPlatform.HttpWebRequest.Post(xPar);

            await FtxLogger.InfoTask(LogType,
                                            "LogGuid = \"{0}\" XmlResponse = \"{1}\" RedirectUrl = \"{2}\"",
                                            logGuid,
                                            xResponse != null ? xResponse.XmlData : string.Empty,
                                            xResponse != null ? xResponse.RedirectUrl : string.Empty);

            // As with the list post, a redirect changes the URL used by the next file request in
            // DoDownloadTask's loop.
            if (xResponse != null
                && !string.IsNullOrEmpty(xResponse.RedirectUrl))
            {
                _sharedData.UbsOfxParams.Url = xResponse.RedirectUrl;
            }

            responseXmlString = xResponse != null ? xResponse.XmlData : string.Empty;

            return responseXmlString;
        }

        #endregion
        #region private static BesrFileResponse GetOneBesrResponse(string xml)

        /// <summary>
        /// Checks OFX, STATUS and CODE in the same stages and with the same code 99 results as the
        /// list parser, then extracts the file body.
        /// </summary>
        private static BesrFileResponse GetOneBesrResponse(string xml)
        {
            BesrFileResponse response = new BesrFileResponse();
            response.Result = new Result();

            var ofx = StringUtil.ExtractSubString(xml, "<OFX>", "</OFX>", 0);
            if (string.IsNullOrEmpty(ofx))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<OFX>)";

                return response;
            }

            var status = StringUtil.ExtractSubString(ofx, "<STATUS>", "</STATUS>", 0);
            if (string.IsNullOrEmpty(status))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<STATUS>)";

                return response;
            }

            var lines = status.Split(new[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();

            string statusCode = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<CODE>"));
            if (string.IsNullOrEmpty(statusCode))
            {
                response.Result.ResultCode = 99;
                response.Result.ResultDescription = "Unexpected page received! (<CODE>)";

                return response;
            }

            response.Result = new Result();
            string statusMessage = lines.FirstOrDefault(s => s.TrimStart().StartsWith("<MESSAGE>"));
            if (!string.IsNullOrEmpty(statusMessage))
            {
                response.Result.ResultDescription = statusMessage.Trim().Replace("<MESSAGE>", "");
            }

            var statusCodeStr = statusCode.Trim().Replace("<CODE>", "");
            response.Result.ResultCode = Int32.Parse(statusCodeStr);
            if (response.Result.ResultCode != 0)
                return response;

            // The body is whatever ExtractSubString returns between the opening file tag and the
            // next "RN". A newline is appended so the bodies stay separated when DoDownloadTask
            // joins them.
            var ubsBesrFile = StringUtil.ExtractSubString(ofx, "<UBS.BESRFILE>", "RN", 0);
            // If the extraction returns null, concatenation still gives "\n", so a reply with code
            // 0 and no body counts as one downloaded file.
            response.UBS_BESRFILE = ubsBesrFile + _NEW_LINE;

            return response;   
        }

        #endregion
        #endregion
    }
}

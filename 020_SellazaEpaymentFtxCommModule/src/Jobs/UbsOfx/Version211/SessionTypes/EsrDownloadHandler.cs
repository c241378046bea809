/*
 * Downloads ESR files for a set of bank accounts over OFX and stores their combined text as one
 * received file. ExecuteTask hands DoDownloadTask to the base class's ExecuteHandledTask.
 * DoDownloadTask first asks the bank for a file list per account, then downloads each listed file
 * by its id, decodes it, joins all contents, writes them through FileManager and confirms the
 * file. Both phases post XML over HTTP, deserialize the reply and run it through a GetOfxResult
 * overload that turns missing nodes or status codes into a Result. Each request takes a fresh
 * transaction id from the counter held in the SessionSharedData passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;

using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.SessionTypes {
    /// <summary>
    /// Session handler for the ESR download step. Its SetSessionInactive property is fixed at
    /// false, and ExecuteTask is its single public entry point.
    /// </summary>
    public class EsrDownloadHandler : UbsBase, ISessionHandler {
        #region Fields

        /// <summary>
        /// Contract number placed into every list and download request built by this handler.
        /// </summary>
        string _contractNumber;
        /// <summary>
        /// Built in the constructor and used after the download phase to create the output file,
        /// write to it and confirm it.
        /// </summary>
        readonly FileManager _fileManager;
        readonly IFtxLogManager _ftxLogger;
        readonly LogType _logType;
        /// <summary>
        /// Supplies the bank Url and HttpProxy for every POST, and is also passed into each request
        /// object's constructor.
        /// </summary>
        UbsOfxParams _ubsOfxParams;
        /// <summary>
        /// Its TransactionIdCounter is incremented before every request, and GetTransactionId turns
        /// the new value into the request's transaction id.
        /// </summary>
        SessionSharedData _sharedData;
        /// <summary>
        /// Accounts whose ESR files are listed. DoDownloadTask rejects a null or empty list before
        /// any request is sent.
        /// </summary>
        List<AccountInfo> _accounts;

        #endregion //Fields

        #region Constructors
        /// <summary>
        /// Passes the platform, logger and log type to the base class and keeps its own references.
        /// DoDownloadTask logs through the _ftxLogger and _logType fields, while the private
        /// helpers use the base class's FtxLogger and LogType properties.
        /// </summary>
        public EsrDownloadHandler(IFtxIntraService ftxIntraService,
                                  ZalviRia.ServiceContracts.IHelperManager specificPlatform,
                                  IFtxLogManager ftxLogger,
                                  LogType logType,
                                  UbsOfxParams ubsOfxParams,
                                  SessionSharedData sharedData,
                                  string contractNumber,
                                  List<AccountInfo> accounts) : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            this._ftxLogger = ftxLogger;
            this._logType = logType;
            this._ftxLogger = ftxLogger;

            // The file manager gets the same platform, service, logger and log type as this
            // handler.
            this._fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);

            this._ubsOfxParams = ubsOfxParams;
            this._sharedData = sharedData;
            this._accounts = accounts;

            this._contractNumber = contractNumber;
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        /// Always false.
        /// </summary>
        public bool SetSessionInactive {
            get {
                return false;
            }
        }
        #endregion //Properties

        #region PublicMethods
        /// <summary>
        /// DoDownloadTask runs through the base class's ExecuteHandledTask together with a label,
        /// the logger and the log type. Whatever that call returns is returned unchanged.
        /// </summary>
        public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem) {
            return await this.ExecuteHandledTask(() => this.DoDownloadTask(logGuid, contractDetail, batchLogItem),
                                                 "EsrDownloadHandler.ExecuteTask", this._ftxLogger, this._logType);
        }
        #endregion //PublicMethods

        #region PrivateMethods

        /// <summary>
        /// The status tells the caller how to go on. Success leaves IspContinue with ResultCode 0.
        /// No files gives IspNoMoreData with ResultCode 1. Bad input gives IspError, a failed list
        /// request gives IspFatalError, and a failed write gives IspTerminate with ResultCode 1097.
        /// </summary>
        async Task<ExeResult> DoDownloadTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem) {
            var result = new ExeResult();
            // Starting values for the success path. Each early return below overwrites them.
            result.Status = ExeStatus.IspContinue;
            result.Result.ResultCode = 0;

            // A null list returns IspError with ResultCode 1. The description is appended with +=
            // rather than assigned.
            if (this._accounts == null) {
                result.Status = ExeStatus.IspError;
                result.Result.ResultCode = 1;
                result.Result.ResultDescription += "No AccountList found.";
                return result;
            }
            // An empty list returns IspError with ResultCode 1 before any request is sent.
            if (this._accounts.Count == 0) {
                result.Status = ExeStatus.IspError;
                result.Result.ResultCode = 1;
                result.Result.ResultDescription = $"LogGuid = \"{logGuid}\" AccountList is empty!";
                return result;
            }

            //Get ESR file list...
            List<UbsBesrListResponse> listUbsBesrListRsList = new List<UbsBesrListResponse>();
            // List phase. One request per account collects the bank's ESR file lists. An account
            // without BankAcctInfo or BankAcctFrom ends the whole task with IspError, even when
            // earlier accounts have already been queried.
            foreach (var account in this._accounts) {
                if (account.BankAcctInfo == null || account.BankAcctInfo.BankAcctFrom == null) {
                    result.Status = ExeStatus.IspError;
                    result.Result.ResultCode = 1;
                    result.Result.ResultDescription += " BANKACCTFROM is NULL.";
                    return result;
                }

                // The counter goes up before the id is built. With a counter of 4, this request
                // uses the id for 5 and the counter stays at 5.
                this._sharedData.TransactionIdCounter++;
                string transactionId = this._sharedData.GetTransactionId(this._sharedData.TransactionIdCounter);

                // Builds the list request from the account's AcctId and BankId, with the literal
                // account type "CHECKING" and the same transaction id produced just above.
                var request = new Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.Besr.OfxBesrFileListRequest(
                                                                                                     this._contractNumber,
                                                                                                     this._ubsOfxParams,
                                                                                                     false,
                                                                                                     account.BankAcctInfo.BankAcctFrom.AcctId,
                                                                                                     account.BankAcctInfo.BankAcctFrom.BankId,
                                                                                                     "CHECKING", 
                                                                                                     true,
                                                                                                     false,
                                                                                                     transactionId);

                // A transport failure, meaning a non-zero code from GetBesrFileListFromBankTask,
                // aborts with IspFatalError. Lists already collected from earlier accounts are
                // dropped and nothing is downloaded.
                var cres = await this.GetBesrFileListFromBankTask(logGuid, request);
                if (cres.Result.ResultCode != 0) {
                    result.Status = ExeStatus.IspFatalError;
                    result.Result.ResultCode = cres.Result.ResultCode;
                    result.Result.ResultDescription = $"GetBesrFileListFromBankTask failed: AcctId = \"{account.BankAcctInfo.BankAcctFrom.AcctId}\" BankId = \"{account.BankAcctInfo.BankAcctFrom.BankId}\" ResultCode = \"{cres.Result.ResultCode}\" ResultDescription = \"{cres.Result.ResultDescription}\"";
                    await this._ftxLogger.FatalTask(this._logType, "GetBesrFileListFromBankTask failed: AcctId = \"{0}\" BankId = \"{1}\" ResultCode = \"{2}\" ResultDescription = \"{3}\"", account.BankAcctInfo.BankAcctFrom.AcctId, account.BankAcctInfo.BankAcctFrom.BankId, cres.Result.ResultCode, cres.Result.ResultDescription);
                    return result;
                }

                // Deserialization returns null when parsing fails, and GetOfxResult then reports
                // 99. A non-zero code here is only logged, and that account adds nothing to the
                // collected lists.
                var dres = await this.DeserializeOfxBesrFileListResponse(logGuid, cres.Data);
                var ofxres = this.GetOfxResult(dres);
                if (ofxres.ResultCode != 0) {
                    await this._ftxLogger.ErrorTask(this._logType, "DeserializeOfxBesrFileListResponse resulted with error: AcctId = \"{0}\" BankId = \"{1}\" ResultCode = \"{2}\" ResultDescription = \"{3}\"", account.BankAcctInfo.BankAcctFrom.AcctId, account.BankAcctInfo.BankAcctFrom.BankId, ofxres.ResultCode, ofxres.ResultDescription);
                }
                // GetOfxResult returns 0 only after it has found UbsBesrMsgsRsV1 and
                // UbsBesrListTrnRs, so this chain is reached only when both exist. UbsBesrListRs
                // itself may still be null, and that account is then skipped.
                if (ofxres.ResultCode == 0 && dres.UbsBesrMsgsRsV1.UbsBesrListTrnRs.UbsBesrListRs != null) {
                    listUbsBesrListRsList.Add(dres.UbsBesrMsgsRsV1.UbsBesrListTrnRs.UbsBesrListRs);
                }
            } //foreach (var acc...

            // Counts all listed entries across accounts, and a null entry list counts as 0. With
            // lists of 3 entries and null the sum is 3 and the task goes on. With 0 and null it
            // ends with IspNoMoreData and ResultCode 1.
            if (listUbsBesrListRsList.Sum(l => (l.UbsBesrInfoList != null) ? l.UbsBesrInfoList.Count : 0) == 0) {
                result.Status = ExeStatus.IspNoMoreData;
                result.Result.ResultCode = 1;
                result.Result.ResultDescription = $"No data.";
                return result;
            }


            //Download ESR contents...
            List<string> downloadedContentList = new List<string>();
            // Download phase. Each listed entry is fetched by its UbsBesrId. A transport or status
            // failure for one entry is logged and skipped, so the other entries are still
            // downloaded.
            foreach (var rsp in listUbsBesrListRsList) {
                // Lists without entries were counted as 0 above and are skipped here.
                if (rsp.UbsBesrInfoList == null) {
                    continue;
                }
                foreach (var listInfo in rsp.UbsBesrInfoList) {
                    // A fresh transaction id for each download, taken from the same counter as the
                    // list phase.
                    this._sharedData.TransactionIdCounter++;
                    string requestId = this._sharedData.GetTransactionId(this._sharedData.TransactionIdCounter);

                    // The download request identifies the file only by the UbsBesrId from the list
                    // entry, together with the contract number and the OFX parameters.
                    var request = new OfxBesrDownloadRequest(
                                                         this._contractNumber,
                                                         this._ubsOfxParams,
                                                         false,
                                                         listInfo.UbsBesrId,
                                                         requestId);

                    // The log message formats the whole Result object of the failed call.
                    var cres = await this.GetBesrFileFromBankTask(logGuid, request);
                    if (cres.Result.ResultCode != 0) {
                        await this._ftxLogger.ErrorTask(this._logType, "LogGuid = \"{0}\" GetBesrFileFromBankTask failed for BesrId = \"{1}\": {2} ", logGuid, listInfo.UbsBesrId, cres.Result);
                            continue;
                    }


                    // Same pattern as the list phase. A null or malformed reply makes GetOfxResult
                    // report a non-zero code, and the entry is skipped.
                    var dres = await this.DeserializeOfxBesrFileResponseTask(logGuid, cres.Data);
                    var ofxres = this.GetOfxResult(dres);
                    if (ofxres.ResultCode != 0) {
                        await this._ftxLogger.ErrorTask(this._logType, "LogGuid = \"{0}\" DeserializeOfxBesrFileResponseTask failed for BesrId = \"{1}\": {2} ", logGuid, listInfo.UbsBesrId, ofxres);
                        continue;
                    }

                    // The file body arrives as base64 text in UbsBesr. The decoded bytes are read
                    // as text using UbsOfxConstants.ENCODING.
                    var besr = Convert.FromBase64String(dres.UbsBesrMsgsRsV1.UbsBesrDlTrnRs.UbsBesrDlRs.UbsBesr);
                    var content = Encoding.GetEncoding(UbsOfxConstants.ENCODING).GetString(besr, 0, besr.Length);
                    downloadedContentList.Add(content);
                }
            }
            // The lists had entries but every download failed or was skipped. The task ends with
            // IspNoMoreData and ResultCode 1, and no file is created.
            if (downloadedContentList.Count == 0) {
                result.Result.ResultCode = 1;
                result.Result.ResultDescription = "No data";
                result.Status = ExeStatus.IspNoMoreData;
                return result;
            }
            else {
                // With 3 successful downloads the description reads "3 ESR files are successfully
                // downloaded". Later messages are appended to it.
                result.Result.ResultDescription = $"{downloadedContentList.Count} ESR files are successfully downloaded";
            }

            //Create DownloadFile...
            var fullFile = await this._fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);

            //Write content on FullFilePath...
            var configFileStr = String.Join("", downloadedContentList.ToArray());
            // All content is written in a single AppendLineTask call. If it fails, the task
            // returns 1097 with IspTerminate, and the file is not confirmed.
            bool isWrite = await this._fileManager.AppendLineTask(fullFile.FullFilePath, configFileStr);
            if (!isWrite) {
                result.Result.ResultCode = 1097;
                result.Result.ResultDescription = $"LogGuid = \"{logGuid}\" Cannot write in FullFilePath = \"{fullFile.FullFilePath}\"";
                result.Status = ExeStatus.IspTerminate;
                return result;
            }

            //Confirm...
            var confirmResult = await this._fileManager.ConfirmReceivedFile(logGuid, fullFile);
            if (!String.IsNullOrEmpty(confirmResult.ResultDescription)) {
                result.Result.ResultDescription += $"; {confirmResult.ResultDescription}";
            }


            return result;
        }



        /// <summary>
        /// Checks a list reply in two layers. Sign-on status comes first, then the list transaction
        /// status. A missing node or a non-integer code gives 99 with a message naming the missing
        /// element path. Otherwise the status code is used as ResultCode, and the description is
        /// "Severity: Message", or just Message when Severity is empty. For example, Code "7",
        /// Severity "ERROR" and Message "Bad" give 7 and "ERROR: Bad".
        /// </summary>
        Result GetOfxResult(OfxBesrFileListResponse response) {
            var res = new Result();
            // Null is how DeserializeOfxBesrFileListResponse reports a reply it could not parse.
            if (response == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<OFX>) - Not possible to deserialize response";
                return res;
            }
            if (response.SignOnMsgsRsV1 == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1>)";
                return res;
            }
            if (response.SignOnMsgsRsV1.SignOnResponse == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1><SONRS>)";
                return res;
            }
            if (response.SignOnMsgsRsV1.SignOnResponse.Status == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1><SONRS><STATUS>)";
                return res;
            }

            int code = 0;
            if (!int.TryParse(response.SignOnMsgsRsV1.SignOnResponse.Status.Code, out code)) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1><SONRS><STATUS><CODE>) - Not an integer.";
                return res;
            }
            // The sign-on code and message are stored first. A non-zero sign-on code is returned
            // at once, so the transaction status is not read.
            res.ResultCode = code;
            res.ResultDescription = (String.IsNullOrEmpty(response.SignOnMsgsRsV1.SignOnResponse.Status.Severity) ? String.Empty: response.SignOnMsgsRsV1.SignOnResponse.Status.Severity + ": ") + response.SignOnMsgsRsV1.SignOnResponse.Status.Message;
            if (code != 0) {
                return res;
            }

            // From here on, the sign-on layer has reported code 0, and the list transaction status
            // decides the result.
            if (response.UbsBesrMsgsRsV1 == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<UBS.BESRMSGSRSV1>)";
                return res;
            }
            if (response.UbsBesrMsgsRsV1.UbsBesrListTrnRs == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<UBS.BESRMSGSRSV1><UBS.BESRLISTTRNRS>)";
                return res;
            }
            if (response.UbsBesrMsgsRsV1.UbsBesrListTrnRs.Status == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<UBS.BESRMSGSRSV1><UBS.BESRLISTTRNRS><STATUS>)";
                return res;
            }

            if (!int.TryParse(response.UbsBesrMsgsRsV1.UbsBesrListTrnRs.Status.Code, out code)) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<UBS.BESRMSGSRSV1><UBS.BESRLISTTRNRS><STATUS><CODE>) - Not integer.";
                return res;
            }
            // Overwrites the sign-on code and description with the transaction status. A result of
            // 0 therefore means both layers reported 0.
            res.ResultCode = code;
            res.ResultDescription = (String.IsNullOrEmpty(response.UbsBesrMsgsRsV1.UbsBesrListTrnRs.Status.Severity) ? String.Empty : response.UbsBesrMsgsRsV1.UbsBesrListTrnRs.Status.Severity + ": ") + response.UbsBesrMsgsRsV1.UbsBesrListTrnRs.Status.Message;

            return res;
        }

        /// <summary>
        /// Any deserialization exception is caught and logged as fatal together with the logGuid.
        /// The method then returns null instead of throwing, and GetOfxResult turns that null into
        /// 99.
        /// </summary>
        async Task<OfxBesrFileListResponse> DeserializeOfxBesrFileListResponse(string logGuid, string xmlResponse) {
            OfxBesrFileListResponse ret = null;

            ExceptionDispatchInfo edi = null;
            try {
                ret = XmlUtil.Deserialize<OfxBesrFileListResponse>(xmlResponse,
                                                                   string.Empty,
                                                                   string.Empty);
            } catch (Exception exc) {
                edi = ExceptionDispatchInfo.Capture(exc);
            }

            if (edi != null && edi.SourceException != null) {
                await this.FtxLogger.FatalExceptionTask(this.LogType, edi.SourceException, "LogGuid = \"{0}\" Not possible to deserialize response!", logGuid);
            }

            return ret;
        }

        /// <summary>
        /// Wraps Post2Bank so the caller gets a CommResponse instead of an exception. On success,
        /// ResultCode is 0 and Data holds the reply text, which may be empty. On any exception,
        /// Result is replaced by code 99 with the exception message, and the exception is logged as
        /// fatal once the try/catch has finished.
        /// </summary>
        async Task<CommResponse> GetBesrFileListFromBankTask(string logGuid, OfxBesrFileListRequest request) {
            ExceptionDispatchInfo edi = null;
            CommResponse ret = new CommResponse();
            ret.Result = new Result();
            ret.Result.ResultCode = 0;

            try {
                // tmp refers to the same object as ret, so setting Data here fills in the returned
                // response.
                var tmp = ret;
                string responseMessage = await this.Post2Bank(logGuid, request);
                tmp.Data = responseMessage;
            } catch (Exception exc) {
                edi = ExceptionDispatchInfo.Capture(exc);
                ret.Result = new Result();
                ret.Result.ResultCode = 99;
                ret.Result.ResultDescription = $"LogGuid = \"{logGuid}\" Exception in EsrDownloadHandler.GetBesrFileListFromBankTask: Message = \"{exc.Message}\"";
            }

            if (edi != null && edi.SourceException != null) {
                await this.FtxLogger.FatalExceptionTask(this.LogType, edi.SourceException, "LogGuid = \"{0}\" Exception in EsrDownloadHandler.GetBesrFileListFromBankTask: ", logGuid);
            }

            return ret;
        }

        /// <summary>
        /// Serializes the list request as UTF-8 XML and logs it with the Url and proxy settings. It
        /// then POSTs it with content type application/x-ofx and returns the response's XmlData. A
        /// null response gives an empty string, which then goes to deserialization.
        /// </summary>
        async Task<string> Post2Bank(string logGuid, OfxBesrFileListRequest request) {
            string responseXml = string.Empty;


            string xmlRequest = XmlUtil.Serialize<OfxBesrFileListRequest>(request, Encoding.UTF8);

            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Url = \"{1}\" HttpProxy = \"{2}\" HttpProxyUser = \"{3}\" RequestMessage = \"{4}\"",
                                                        logGuid, this._ubsOfxParams.Url, this._ubsOfxParams.HttpProxy, this._ubsOfxParams.HttpProxyUser, xmlRequest);

            var par = new XHttpWebRequestPar();
            par.Method = ZalviRia.ServiceContracts.Data.HttpMethod.POST;
            // Redirects are not followed. The response's RedirectUrl is only logged.
            par.AllowAutoRedirect = false;
            par.Url = this._ubsOfxParams.Url;
            par.ProxyUrl = this._ubsOfxParams.HttpProxy;
            // No timeout value is set on the request here.
            par.Timeout = null;
            par.ContentType = "application/x-ofx";
            par.Message = xmlRequest;
            par.RequestEncoding = Encoding.UTF8;
            par.ResponseEncoding = Encoding.UTF8;
            // The same user agent constant is used for list and download requests.
            par.UserAgent = UbsOfxConstants.USER_AGENT;
            XHttpWebResponse resp = await this.SpecificPlatform.HttpWebRequest.Post(par);

            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" RedirectUrl = \"{1}\" XmlResponse = \"{2}\"",
                                                        logGuid, resp != null ? resp.RedirectUrl : string.Empty, resp != null ? resp.XmlData : string.Empty);

            // Falls back to an empty string when the platform call returns no response object.
            responseXml = resp == null ? string.Empty : resp.XmlData;

            return responseXml;
        }




        /// <summary>
        /// Same two-layer check as the list overload. The second layer reads the download
        /// transaction UbsBesrDlTrnRs instead of the list transaction, and the codes, messages and
        /// 99 fallbacks are the same.
        /// </summary>
        Result GetOfxResult(OfxBesrFileDownloadResponse response) {
            var res = new Result();
            if (response == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<OFX>) - Not possible to deserialize response";
                return res;
            }
            if (response.SignOnMsgsRsV1 == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1>)";
                return res;
            }
            if (response.SignOnMsgsRsV1.SignOnResponse == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1><SONRS>)";
                return res;
            }
            if (response.SignOnMsgsRsV1.SignOnResponse.Status == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1><SONRS><STATUS>)";
                return res;
            }

            int code = 0;
            if (!int.TryParse(response.SignOnMsgsRsV1.SignOnResponse.Status.Code, out code)) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1><SONRS><STATUS><CODE>) - Not an integer.";
                return res;
            }
            res.ResultCode = code;
            res.ResultDescription = (String.IsNullOrEmpty(response.SignOnMsgsRsV1.SignOnResponse.Status.Severity) ? String.Empty : response.SignOnMsgsRsV1.SignOnResponse.Status.Severity + ": ") + response.SignOnMsgsRsV1.SignOnResponse.Status.Message;
            // A non-zero sign-on code ends the check here, and the download status is not read.
            if (code != 0) {
                return res;
            }

            if (response.UbsBesrMsgsRsV1 == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<UBS.BESRMSGSRSV1>)";
                return res;
            }
            // The download transaction node must be present before its status can be read.
            // DoDownloadTask relies on this check before reading UbsBesrDlTrnRs.
            if (response.UbsBesrMsgsRsV1.UbsBesrDlTrnRs == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<UBS.BESRMSGSRSV1><UBS.BESRDLTRNRS>)";
                return res;
            }
            if (response.UbsBesrMsgsRsV1.UbsBesrDlTrnRs.Status == null) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<UBS.BESRMSGSRSV1><UBS.BESRDLTRNRS><STATUS>)";
                return res;
            }

            if (!int.TryParse(response.UbsBesrMsgsRsV1.UbsBesrDlTrnRs.Status.Code, out code)) {
                res.ResultCode = 99;
                res.ResultDescription = "Unexpected page received! (<UBS.BESRMSGSRSV1><UBS.BESRDLTRNRS><STATUS><CODE>) - Not integer.";
                return res;
            }
            // Replaces the sign-on values, so a result of 0 means both the sign-on and the
            // download status reported 0.
            res.ResultCode = code;
            res.ResultDescription = (String.IsNullOrEmpty(response.UbsBesrMsgsRsV1.UbsBesrDlTrnRs.Status.Severity) ? String.Empty : response.UbsBesrMsgsRsV1.UbsBesrDlTrnRs.Status.Severity + ": ") + response.UbsBesrMsgsRsV1.UbsBesrDlTrnRs.Status.Message;

            return res;
        }

        /// <summary>
        /// Mirrors DeserializeOfxBesrFileListResponse for download replies. A parse exception is
        /// logged as fatal and null is returned.
        /// </summary>
        async Task<OfxBesrFileDownloadResponse> DeserializeOfxBesrFileResponseTask(string logGuid, string xmlResponse) {
            OfxBesrFileDownloadResponse ret = null;

            ExceptionDispatchInfo edi = null;
            try {
                ret = XmlUtil.Deserialize<OfxBesrFileDownloadResponse>(xmlResponse,
                                                                   string.Empty,
                                                                   string.Empty);
            } catch (Exception exc) {
                edi = ExceptionDispatchInfo.Capture(exc);
            }

            if (edi != null && edi.SourceException != null) {
                await this.FtxLogger.FatalExceptionTask(this.LogType, edi.SourceException, "LogGuid = \"{0}\" Not possible to deserialize response!", logGuid);
            }

            return ret;
        }

        /// <summary>
        /// Mirrors GetBesrFileListFromBankTask for one file download. Exceptions become ResultCode
        /// 99 and are logged as fatal after the try/catch.
        /// </summary>
        async Task<CommResponse> GetBesrFileFromBankTask(string logGuid, OfxBesrDownloadRequest request) {
            ExceptionDispatchInfo edi = null;
            CommResponse ret = new CommResponse();
            ret.Result = new Result();
            ret.Result.ResultCode = 0;

            try {
                // Alias of ret, so the reply text set on it is what the caller receives.
                var tmp = ret;
                string responseMessage = await this.Post2BankTask(logGuid, request);
                tmp.Data = responseMessage;
            } catch (Exception exc) {
                edi = ExceptionDispatchInfo.Capture(exc);
                ret.Result = new Result();
                ret.Result.ResultCode = 99;
                ret.Result.ResultDescription = $"LogGuid = \"{logGuid}\" Exception in EsrDownloadHandler.GetBesrFileFromBankTask: Message = \"{exc.Message}\"";
            }

            if (edi != null && edi.SourceException != null) {
                await this.FtxLogger.FatalExceptionTask(this.LogType, edi.SourceException, "LogGuid = \"{0}\" Exception in EsrDownloadHandler.GetBesrFileFromBankTask: ", logGuid);
            }

            return ret;
        }

        /// <summary>
        /// Identical HTTP exchange to Post2Bank, but it serializes an OfxBesrDownloadRequest
        /// instead of a list request.
        /// </summary>
        async Task<string> Post2BankTask(string logGuid, OfxBesrDownloadRequest request) {
            string responseXml = string.Empty;


            string xmlRequest = XmlUtil.Serialize<OfxBesrDownloadRequest>(request, Encoding.UTF8);

            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Url = \"{1}\" HttpProxy = \"{2}\" HttpProxyUser = \"{3}\" RequestMessage = \"{4}\"",
                                                        logGuid, this._ubsOfxParams.Url, this._ubsOfxParams.HttpProxy, this._ubsOfxParams.HttpProxyUser, xmlRequest);

            var par = new XHttpWebRequestPar();
            par.Method = ZalviRia.ServiceContracts.Data.HttpMethod.POST;
            par.AllowAutoRedirect = false;
            par.Url = this._ubsOfxParams.Url;
            par.ProxyUrl = this._ubsOfxParams.HttpProxy;
            par.Timeout = null;
            par.ContentType = "application/x-ofx";
            par.Message = xmlRequest;
            par.RequestEncoding = Encoding.UTF8;
            par.ResponseEncoding = Encoding.UTF8;
            par.UserAgent = UbsOfxConstants.USER_AGENT;
            XHttpWebResponse resp = await this.SpecificPlatform.HttpWebRequest.Post(par);

            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" RedirectUrl = \"{1}\" XmlResponse = \"{2}\"",
                                                        logGuid, resp != null ? resp.RedirectUrl : string.Empty, resp != null ? resp.XmlData : string.Empty);

            // A missing response becomes an empty string. Deserialization then sees empty input,
            // and GetOfxResult ends up reporting 99 for that file.
            responseXml = resp == null ? string.Empty : resp.XmlData;

            return responseXml;
        }


        #endregion //PrivateMethods
    }
}

/*
 * Fetches an account list and account statements for one contract from an OFX endpoint over HTTP.
 * Each public call takes a fresh transaction id from session data shared with other callers. It
 * builds an OFX request object, serializes it to UTF-8 XML and posts it through the platform's
 * HTTP helper. The reply is deserialized and its nested status codes are turned into a Result.
 * Transport and parse failures are logged and reported as result code 99 rather than thrown, so
 * callers must check ResultCode before using the returned data. Statement downloads outside the
 * MT942 sessions keep a per-account last-fetched day in an INI profile file.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts.Comm;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211
{
    /// <summary>
    /// Each instance is bound to one contract number, one OFX parameter set and one session data
    /// object, all fixed at construction and never reassigned.
    /// </summary>
    public class AccountManager : UbsBase
    {
        #region private variables

            /// <summary>
            /// Shared with the rest of the session. Both public methods increment its
            /// TransactionIdCounter before building a request, so every request sent through it
            /// carries a new counter value.
            /// </summary>
            private SessionSharedData _sharedData;
            /// <summary>
            /// Sent in every account-info and statement request. The constructor guarantees it is
            /// neither null nor empty.
            /// </summary>
            private string _contractNumber;
            /// <summary>
            /// Supplies the endpoint URL, proxy host, proxy user and password, and user agent. It
            /// is also handed into each OFX request object.
            /// </summary>
            private UbsOfxParams _ubsOfxParams;

        #endregion


        /// <summary>
        /// Throws a plain Exception instead of creating an instance whenever the session data or
        /// parameters are null or the contract number is null or empty, so later methods can
        /// dereference the fields without checks.
        /// </summary>
        public AccountManager(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, string contractNumber, SessionSharedData sharedData, UbsOfxParams ubsOfxParams)
            : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
            if (null == sharedData)
            {
                throw new Exception("SessionSharedData is NULL!");
            }

            if (null == ubsOfxParams)
            {
                throw new Exception("UbsOfxParams is NULL!");
            }

            if (null == sharedData)
            {
                throw new Exception("SessionSharedData is NULL!");
            }

            if (string.IsNullOrEmpty(contractNumber))
            {
                throw new Exception("ContractNumber is NULL or empty!");
            }

            _sharedData = sharedData;
            _contractNumber = contractNumber;
            _ubsOfxParams = ubsOfxParams;
        }

        /// <summary>
        /// Returns the accounts visible to the contract. The request passes through
        /// GetAccountsFromBank, DeserializeOfxAccountInfoResponse and GetOfxResult in that order.
        /// Data is filled only when the transport succeeded, the OFX status code is 0 and an
        /// account-info block is present.
        /// </summary>
        public async Task<DataResult<List<AccountInfo>>> GetAccounts() 
        {
            string logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType,"Entered AccountManager.GetAccounts: ContractNumber = \"{0}\"",_contractNumber);

            // Incremented before it is read. If the counter stands at 5, this request uses the id
            // for 6 and the next request in the session uses 7.
            _sharedData.TransactionIdCounter++;
            string transactionId = _sharedData.GetTransactionId(_sharedData.TransactionIdCounter);

            //<DTSERVER>: Maximum length: 14 bytes, Format: YYYYMMDDHHMMSS
            string date = DateTime.Now.ToString("yyyyMMddHHmmss");

            // The request carries the contract number, the parameters, the new transaction id and
            // the local timestamp formatted above.
            OfxAccountInfoRequest request = new OfxAccountInfoRequest(_contractNumber, _ubsOfxParams, false, transactionId, date);

            CommResponse response = await GetAccountsFromBank(logGuid, request);

            DataResult<List<AccountInfo>> dataResult = new DataResult<List<AccountInfo>>();

            // On a transport failure no parsing is attempted, Data is null and the method returns
            // before the exit debug line is logged.
            if (response.Result.ResultCode != 0)
            {
                dataResult.Result = response.Result;
                dataResult.Data = null;

                return dataResult;
            }

            // Null when the body could not be deserialized. GetOfxResult then reports code 99.
            OfxAccountInfoResponse accounts = await DeserializeOfxAccountInfoResponse(logGuid, response.Data);
            dataResult.Result = GetOfxResult(accounts);
            
            // A ResultCode of 0 here means GetOfxResult already found SignUpMsgRsV1, AcctInfoTrnRs
            // and their status non-null. A success without an AcctInfoRs block leaves Data null,
            // so callers can get code 0 with no list.
            if (dataResult.Result.ResultCode == 0 && accounts.SignUpMsgRsV1.AcctInfoTrnRs.AcctInfoRs != null)
            {
                dataResult.Data = accounts.SignUpMsgRsV1.AcctInfoTrnRs.AcctInfoRs.Accounts;
            }

            await FtxLogger.DebugTask(LogType,"Exit AccountManager.GetAccounts");

            return dataResult;
        }

        /// <summary>
        /// The MT942 sessions (InMt942Vm, InMt942Intra) fetch only today and never read or write
        /// the stored LastDay. Every other session type fetches an incremental range that ends
        /// yesterday.
        /// </summary>
        public async Task<AccountStatementResult> GetTransactions(SessionTypeDTO sessionTypeDto, string accountId, string bankId) 
        {
            // A fresh id repeated in this call's log lines so they can be matched across the
            // nested calls.
            string logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered AccountManager.GetAccountStatementTask: accountId = \"{1}\" bankId = \"{2}\"", logGuid, accountId, bankId);

            _sharedData.TransactionIdCounter++;
            string transactionId = _sharedData.GetTransactionId(_sharedData.TransactionIdCounter);

            // MT942 branch: start and end are both today's local date, and the stored LastDay is
            // neither consulted nor updated.
            if (SessionTypeDTO.InMt942Vm == sessionTypeDto || SessionTypeDTO.InMt942Intra == sessionTypeDto)
            {
                string date = DateTime.Now.ToString("yyyyMMdd");

                OfxAccountStatementRequest request2 = new OfxAccountStatementRequest(accountId, bankId, "CHECKING", transactionId, _contractNumber, date, date, "Y", _ubsOfxParams, false);
                AccountStatementResult accountStatementResult2 = await DoAccountStatementDownload(logGuid, request2);

                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit AccountManager.GetAccountStatementTask", logGuid);

                return accountStatementResult2;
            }



            // Yesterday in local time is the end of the range. The fallback start is one year
            // before that, so a run on day D asks for D-1 minus a year through D-1.
            DateTime dt = DateTime.Now.AddDays(-1);
            string dateStart = dt.AddYears(-1).ToString("yyyyMMdd");


            // Profile section per bank and account: bankId "12" and accountId "34" give "B12_K34".
            string bankStatementGuid = string.Format("B{0}_K{1}", bankId, accountId);

            // Reads the day stored by the last successful run, passing dateStart as the default
            // for the key.
            string lastDay = SpecificPlatform.ConfigManager.GetProfileValue(bankStatementGuid, "LastDay", dateStart, ".\\UbsPhoenix.Ini");





            // The start is the previous run's stored end day, so that day is requested again as
            // the first day of this range.
            OfxAccountStatementRequest request = new OfxAccountStatementRequest(accountId, bankId, "CHECKING", transactionId, _contractNumber, lastDay, dt.ToString("yyyyMMdd"), "Y", _ubsOfxParams, false);

            AccountStatementResult accountStatementResult = await DoAccountStatementDownload(logGuid, request);
            // Only a zero result advances the marker to yesterday. After a failure the old value
            // stays, and the next run requests the same start again.
            if (0 == accountStatementResult.Result.ResultCode)
            {
                SpecificPlatform.ConfigManager.WriteProfileValue(bankStatementGuid, "LastDay", dt.ToString("yyyyMMdd"), ".\\UbsPhoenix.Ini");
            }

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit AccountManager.GetAccountStatementTask", logGuid);

            return accountStatementResult;
        }

        #region private methods

            /// <summary>
            /// Validates the account-info reply in two stages. Structural gaps give 99. A non-zero
            /// sign-on code is returned as is. Otherwise the account-info transaction status code
            /// is returned, including zero.
            /// </summary>
            private Result GetOfxResult(OfxAccountInfoResponse accounts)
            {
                Result result = new Result();

                if (null == accounts)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<OFX>) - Not possible to deserialize response";

                    return result;
                }

                if (null == accounts.SignOnMsgsRsqV1)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1>)";

                    return result;
                }

                if (null == accounts.SignUpMsgRsV1)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SIGNUPMSGSRSV1>)";

                    return result;
                }

                if (null == accounts.SignOnMsgsRsqV1.SignOnResponse)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SONRS>)";

                    return result;
                }

                if (null == accounts.SignOnMsgsRsqV1.SignOnResponse.Status)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SONRS><STATUS>)";

                    return result;
                }

                int resultCode;

                // A null or non-numeric code such as "" or "OK" fails TryParse and is reported as
                // 99 instead of a bank code.
                if (!Int32.TryParse(accounts.SignOnMsgsRsqV1.SignOnResponse.Status.Code, out resultCode))
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SONRS><STATUS><CODE>) - Not an integer.";

                    return result;
                }



                // A sign-on rejection stops here. The description is the severity and ": " before
                // the message, so "ERROR" and "Bad login" give "ERROR: Bad login". An empty
                // severity gives the message alone.
                if (0 != resultCode)
                {
                    // From OFX doc:
                    //   0    No error.
                    //   1    No OFX samples returned due to some other reason or reason not specified.
                    //   2    Signon error and cannot continue.
                    //   3    Logins are not allowed at this time.
                    //   4    An unknown error occurred.
                    //   5    Invalid date format, must be YYYYMMDD
                    //   6    The interchange account is not valid.


                    result.ResultCode = resultCode;
                    result.ResultDescription = (String.IsNullOrEmpty(accounts.SignOnMsgsRsqV1.SignOnResponse.Status.Severity) ? string.Empty : accounts.SignOnMsgsRsqV1.SignOnResponse.Status.Severity + ": ") + accounts.SignOnMsgsRsqV1.SignOnResponse.Status.Message;

                    return result;
                }


                if (null == accounts.SignUpMsgRsV1.AcctInfoTrnRs)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SIGNUPMSGSRSV1><ACCTINFOTRNRS>)";

                    return result;
                }

                if (null == accounts.SignUpMsgRsV1.AcctInfoTrnRs.Status)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SIGNUPMSGSRSV1><ACCTINFOTRNRS><STATUS>)";

                    return result;
                }

                if (!Int32.TryParse(accounts.SignUpMsgRsV1.AcctInfoTrnRs.Status.Code, out resultCode))
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SIGNUPMSGSRSV1><ACCTINFOTRNRS><STATUS><CODE>) - Not integer.";

                    return result;
                }


                // Set even on success, with the description built the same way. Severity "INFO"
                // and message "Done" give "INFO: Done", and a null severity and message
                // concatenate to an empty string.
                result.ResultCode = resultCode;
                result.ResultDescription = (String.IsNullOrEmpty(accounts.SignUpMsgRsV1.AcctInfoTrnRs.Status.Severity) ? string.Empty : accounts.SignUpMsgRsV1.AcctInfoTrnRs.Status.Severity + ": ") + accounts.SignUpMsgRsV1.AcctInfoTrnRs.Status.Message;

                // From OFX doc:
                //   0    No error.
                //   5    Invalid date format, must be YYYYMMDD.
                //   8    Invalid dtstart value (dtstart is later than dtend).
                //   13   Account not found. The server cannot find the specified account.
                //   14   Account closed.
                //   15   Unable to convert from the requested to the stored language.

                
                return result;
            }

            /// <summary>
            /// Catches any deserialization exception, logs it as fatal with the call's log id after
            /// the catch block and returns null. An empty body goes straight to the deserializer
            /// here.
            /// </summary>
            private async Task<OfxAccountInfoResponse> DeserializeOfxAccountInfoResponse(string logGuid, string xmlResponse)
            {
                OfxAccountInfoResponse response = null;
                ExceptionDispatchInfo edi = null;

                try
                {
                    response = XmlUtil.Deserialize<OfxAccountInfoResponse>(xmlResponse, string.Empty, string.Empty);
                }
                catch (Exception e)
                {
                    edi = ExceptionDispatchInfo.Capture(e);
                }

                if (null != edi && null != edi.SourceException)
                {
                    await FtxLogger.FatalExceptionTask(LogType, edi.SourceException, "LogGuid = \"{0}\" Not possible to deserialize response!", logGuid);
                }

                return response;
            }

            /// <summary>
            /// Wraps Post2Bank so callers receive a CommResponse instead of an exception.
            /// ResultCode starts at 0, so the success path needs no further assignment.
            /// </summary>
            private async Task<CommResponse> GetAccountsFromBank(string logGuid, OfxAccountInfoRequest request)
            {
                ExceptionDispatchInfo edi = null;
                CommResponse commResponse = new CommResponse();
                commResponse.Result = new Result();
                commResponse.Result.ResultCode = 0;

                try
                {
                    commResponse.Data = await Post2Bank(logGuid, request);
                }
                catch (Exception e)
                {
                    // Captures the exception so it can be logged with its original stack trace
                    // after the catch block. The result is replaced with code 99 and the exception
                    // message.
                    edi = ExceptionDispatchInfo.Capture(e);

                    commResponse.Result = new Result();
                    commResponse.Result.ResultCode = 99;
                    commResponse.Result.ResultDescription = string.Format("Exception in AccountManager.GetAccounts: Message = \"{0}\"", e.Message);
                }

                // Logging happens only when the catch block ran, because edi stays null on
                // success.
                if (null != edi && null != edi.SourceException)
                {
                    await FtxLogger.FatalExceptionTask(LogType, edi.SourceException, "Exception in AccountManager.GetAccounts: ");
                }

                return commResponse;
            }

            /// <summary>
            /// The request body, which holds credentials inside the OFX message, is not written to
            /// the info log. The proxy password is kept out as well.
            /// </summary>
            private async Task<string> Post2Bank(string logGuid, OfxAccountInfoRequest request)
            {
                // Serialized as UTF-8 to match the RequestEncoding set on the HTTP parameters.
                string messageToBank = XmlUtil.Serialize(request, Encoding.UTF8);

                await FtxLogger.InfoTask(LogType, "POST Url = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\"", _ubsOfxParams.Url, _ubsOfxParams.HttpProxy ?? String.Empty, _ubsOfxParams.HttpProxyUser ?? string.Empty, _ubsOfxParams.UserAgent ?? string.Empty);



                ICredentials proxyCred = null;

                // Proxy credentials are built only when a proxy user is configured. The password
                // is passed through even if it is null. Otherwise ProxyCredentials stays null.
                if (!String.IsNullOrEmpty(_ubsOfxParams.HttpProxyUser))
                {
                    proxyCred = new System.Net.NetworkCredential(_ubsOfxParams.HttpProxyUser, _ubsOfxParams.HttpProxyPassword);
                }

                // AllowAutoRedirect is false, so a redirect is not followed. The response's
                // RedirectUrl is only written to the log below.
                XHttpWebRequestPar httpParm = new XHttpWebRequestPar
                {
                    Method = HttpMethod.Post,
                    ProxyUrl = _ubsOfxParams.HttpProxy,
                    ProxyCredentials = proxyCred,
                    AllowAutoRedirect = false,
                    Url = _ubsOfxParams.Url,
                    Timeout = null,
                    ContentType = "application/x-ofx",
                    RequestEncoding = Encoding.UTF8,
                    ResponseEncoding = Encoding.UTF8,
                    UserAgent = _ubsOfxParams.UserAgent,
                    Message = messageToBank
                };
                var response = await SpecificPlatform.HttpWebRequest.Post(httpParm);

                await FtxLogger.InfoTask(LogType, "RedirectUrl = \"{0}\" Response = \"{1}\"", response == null ? string.Empty : response.RedirectUrl, response == null ? string.Empty : response.XmlData);

                // A null response becomes an empty string. GetAccounts then passes it to
                // deserialization, which leads to result code 99.
                return response == null ? string.Empty : response.XmlData;
            }

            /// <summary>
            /// Combines the transport and parse stages for statements. A transport failure returns
            /// that result with no statement attached. Otherwise the deserialized response is
            /// attached and the result is replaced by GetResult's verdict.
            /// </summary>
            private async Task<AccountStatementResult> DoAccountStatementDownload(string logGuid, OfxAccountStatementRequest request)
            {
                AccountStatementResult accountStatementResult = new AccountStatementResult();
                CommResponse commOfxResponse = await GetAccountStatementTask(logGuid, request);

                accountStatementResult.Result = commOfxResponse.Result;
                if (commOfxResponse.Result.ResultCode != 0)
                {
                    return accountStatementResult;
                }

                // Names the same object as accountStatementResult, so the response assigned
                // through it is the one GetResult reads on the next line.
                AccountStatementResult accountStatementResult2 = accountStatementResult;
                OfxAccountStatementResponse newOfxAccountStatementResponse = await DeserializeOfxAccountStatementResponse(logGuid, commOfxResponse.Data);
                accountStatementResult2.OfxAccountStatementResponse = newOfxAccountStatementResponse;
                // Replaces the transport result, so a parse failure or a bank rejection overrides
                // the earlier code 0.
                accountStatementResult.Result = GetResult(accountStatementResult.OfxAccountStatementResponse);

                return accountStatementResult;
            }

            /// <summary>
            /// Judges a statement reply by presence checks and the sign-on status code. Its result
            /// is the parsed sign-on code, or 99 for a missing element or non-integer code.
            /// </summary>
            private Result GetResult(OfxAccountStatementResponse response)
            {
                Result result = new Result();

                if (null == response)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<OFX>) - Not possible to deserialize response";

                    return result;
                }

                if (null == response.SignOnMsgsRsV1)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1>)";

                    return result;
                }

                // The bank-message block is only checked for presence. None of its contents affect
                // the result code.
                if (null == response.BankMsgsRsV1)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<BANKMSGSRSV1>)";

                    return result;
                }

                if (null == response.SignOnMsgsRsV1.SignOnResponse)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1><SONRS>)";

                    return result;
                }

                if (null == response.SignOnMsgsRsV1.SignOnResponse.Status)
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1><SONRS><STATUS>)";

                    return result;
                }

                int resultId;

                if (!Int32.TryParse(response.SignOnMsgsRsV1.SignOnResponse.Status.Code, out resultId))
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "Unexpected page received! (<SIGNONMSGSRSV1><SONRS><STATUS><CODE>) - Not an integer.";

                    return result;
                }


                // A zero code leaves ResultDescription unset. A non-zero code gets the same
                // "severity: message" text as GetOfxResult.
                result.ResultCode = resultId; ;
                if (0 != resultId)
                {
                    result.ResultDescription = (String.IsNullOrEmpty(response.SignOnMsgsRsV1.SignOnResponse.Status.Severity) ? string.Empty : response.SignOnMsgsRsV1.SignOnResponse.Status.Severity + ": ") + response.SignOnMsgsRsV1.SignOnResponse.Status.Message;
                }

                return result;
            }

            /// <summary>
            /// Returns null without logging for a null or empty body, so an empty HTTP reply
            /// becomes code 99 in GetResult. A deserialization exception is logged as fatal and
            /// also yields null.
            /// </summary>
            private async Task<OfxAccountStatementResponse> DeserializeOfxAccountStatementResponse(string logGuid, string xmlResponse)
            {
                OfxAccountStatementResponse response = null;
                ExceptionDispatchInfo edi = null;
                
                if (String.IsNullOrEmpty(xmlResponse))
                {
                    return response;
                }

                try
                {
                    response = XmlUtil.Deserialize<OfxAccountStatementResponse>(xmlResponse, string.Empty, string.Empty);
                }
                catch (Exception e)
                {
                    edi = ExceptionDispatchInfo.Capture(e);
                }

                if (null != edi && null != edi.SourceException)
                {
                    await FtxLogger.FatalExceptionTask(LogType, edi.SourceException, "LogGuid = \"{0}\" Not possible to deserialize response!", logGuid);
                }

                return response;
            }

            /// <summary>
            /// Same contract as GetAccountsFromBank: exceptions from the statement post become code
            /// 99, and the description includes the log id so the failure can be matched to the
            /// logged exception.
            /// </summary>
            private async Task<CommResponse> GetAccountStatementTask(string logGuid, OfxAccountStatementRequest request)
            {
                ExceptionDispatchInfo edi = null;
                CommResponse commResponse = new CommResponse();
                commResponse.Result = new Result();
                commResponse.Result.ResultCode = 0;

                try
                {
                    commResponse.Data = await Post2Bank(logGuid, request);
                }
                catch (Exception e)
                {
                    edi = ExceptionDispatchInfo.Capture(e);

                    commResponse.Result = new Result();
                    commResponse.Result.ResultCode = 99;
                    commResponse.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in AccountManager.GetAccountStatement: Message = \"{1}\"", logGuid, e.Message);
                }

                if (null != edi && null != edi.SourceException)
                {
                    await FtxLogger.FatalExceptionTask(LogType, edi.SourceException, "LogGuid = \"{0}\" Exception in AccountManager.GetAccountStatement: ", logGuid);
                }

                return commResponse;
            }

            /// <summary>
            /// Unlike the account-list post, this one uses the fixed user agent constant instead of
            /// the configured one. The proxy URL is set, with proxy credentials when a proxy user
            /// is configured. As for the account list, the request body is not logged.
            /// </summary>
            private async Task<string> Post2Bank(string logGuid, OfxAccountStatementRequest request)
            {
                // The statement request is serialized as UTF-8, matching the encodings set on the
                // HTTP parameters.
                string messageToBank = XmlUtil.Serialize(request, Encoding.UTF8);

                await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\" HttpProxy = \"{2}\" HttpProxyUser = \"{3}\"", logGuid, _ubsOfxParams.Url, _ubsOfxParams.HttpProxy, _ubsOfxParams.HttpProxyUser);

                ICredentials proxyCred = null;

                // As in the account-list post, proxy credentials are built only when a proxy user
                // is configured. The password is passed through even if it is null.
                if (!String.IsNullOrEmpty(_ubsOfxParams.HttpProxyUser))
                {
                    proxyCred = new System.Net.NetworkCredential(_ubsOfxParams.HttpProxyUser, _ubsOfxParams.HttpProxyPassword);
                }

                XHttpWebRequestPar httpParm = new XHttpWebRequestPar
                {
                    Method = HttpMethod.Post,
                    AllowAutoRedirect = false,
                    Url = _ubsOfxParams.Url,
                    ProxyUrl = _ubsOfxParams.HttpProxy,
                    ProxyCredentials = proxyCred,
                    Timeout = null,
                    ContentType = "application/x-ofx",
                    Message = messageToBank,
                    RequestEncoding = Encoding.UTF8,
                    ResponseEncoding = Encoding.UTF8,
                    UserAgent = UbsOfxConstants.USER_AGENT
                };

                // Redirects are not followed here either. The reply body and any redirect URL are
                // written to the info log together with the log id.
                var response = await SpecificPlatform.HttpWebRequest.Post(httpParm);

                await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" RedirectUrl = \"{1}\" XmlResponse = \"{2}\"", logGuid, response == null ? String.Empty : response.RedirectUrl, response == null ? String.Empty : response.XmlData);

                // A null response becomes an empty string, which the statement deserializer turns
                // into null and GetResult into code 99.
                return response == null ? string.Empty : response.XmlData;
            }

        #endregion
    }
}

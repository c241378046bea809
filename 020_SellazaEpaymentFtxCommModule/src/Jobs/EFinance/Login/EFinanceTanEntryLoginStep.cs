/*
 * Runs the TAN step of an e-finance login as an IStep. Execute asks the user, through the dialog
 * manager, for the code that belongs to the challenge ID in the previous login result. It posts
 * that code with the previous session ID to the bank's login URL and reads the marker-delimited
 * response into an EFinanaceLoginResult, including the e-bill accounts listed there. The previous
 * step must have filled ChellangeId and SessionId on lastLoginResult. A null dialog answer, a
 * cancel, a transport exception or an error code in the page each end in a status other than
 * IspContinue.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EFinance;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.Login
{
    public class EFinanceTanEntryLoginStep : IStep
    {
        private readonly DialogManager _dialogManager;
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly EFinanceContractDTO _eFinanceContractDto;
        private readonly string _languageCode;
        private readonly string _swCode;
        private readonly string _swVersion;
        private readonly SellazaParams _sellazaParams;
        private readonly IHelperManager _specificPlatform;

        public EFinanceTanEntryLoginStep(
            DialogManager dialogManager,
            IFtxLogManager ftxLogger,
            LogType logType,
            EFinanceContractDTO eFinanceContractDto,
            string languageCode,
            string swCode,
            string swVersion,
            SellazaParams sellazaParams,
            IHelperManager specificPlatform)
        {
            _dialogManager = dialogManager;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _eFinanceContractDto = eFinanceContractDto;
            _languageCode = languageCode;
            _swCode = swCode;
            _swVersion = swVersion;
            _sellazaParams = sellazaParams;
            _specificPlatform = specificPlatform;
        }


		/// <summary>
		/// Entry point of the step; the status it returns tells the caller whether to go on
		/// (IspContinue), stop on user request (IspTerminate) or treat the login as failed
		/// (IspError).
		/// </summary>
		public async Task<BaseLoginResult> Execute(
			string logGuid,
			string password,
			ContractDetailDTO contractDetailDto,
			BatchLogDTO batchLogDto,
			BatchLogItemDTO batchLogItem,
			FileInfoDTO certInfo,
			string certPassword, 
            BaseLoginResult lastLoginResult)
        {
            BaseLoginResult loginResult = new BaseLoginResult();
            // GetTan can return null when no code was received; that case is reported as an error
            // before the IsCanceled check, because it runs outside the try block in LoginWithTanTask.
            CodeResponse tanEntered = await GetTan(logGuid, contractDetailDto, batchLogDto, batchLogItem, lastLoginResult);

            if (tanEntered == null)
            {
                loginResult.Result = new Result { ResultCode = -1, ResultDescription = string.Format("LogGuid = \"{0}\" TAN / CODE not received!", logGuid) };
                loginResult.Status = ExeStatus.IspError;
                return loginResult;
            }

            if (tanEntered.IsCanceled)
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Session cancelled by the user.\"", logGuid);

                loginResult.Status = ExeStatus.IspTerminate;
                return loginResult;
            }

            // Only the entered code is passed on; lastLoginResult supplies the session ID for the
            // request.
            BaseLoginResult loginWithCodeResult = await LoginWithTanTask(logGuid, contractDetailDto, tanEntered.Code, lastLoginResult);

            return loginWithCodeResult;
        }

        /// <summary>
        /// Wraps the HTTP post and the response parsing so that any exception becomes a result with
        /// ResultCode -1 and is logged as fatal instead of propagating to Execute.
        /// </summary>
        private async Task<BaseLoginResult> LoginWithTanTask(
            string logGuid, 
            ContractDetailDTO contractDetailDto, 
            string code, 
            BaseLoginResult lastLoginMessage)
        {
            BaseLoginResult loginResult = new BaseLoginResult();

            try
            {
                string xmlResponse = await Post2BankTan(logGuid, contractDetailDto.Number, code, lastLoginMessage);
                loginResult = GetResponse(xmlResponse);

                // This overrides any Status that GetResponse set, so only ResultCode decides: 0
                // means continue, for example ResultCode 99 from an unexpected page gives
                // IspError.
                loginResult.Status = loginResult.Result.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspError;

            }
            catch (Exception exp)
            {
                loginResult.Result = new Result { ResultCode = -1, ResultDescription = string.Format("LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithTanTask: Message = \"{1}\"", logGuid, exp.Message) };

                await _ftxLogger.FatalExceptionTask(_logType, exp, "LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithTanTask: ", logGuid);
            }

            return loginResult;
        }

        /// <summary>
        /// Sends the passcode and the temporary session ID as query parameters of a POST with an
        /// empty body, and returns the raw response text, or an empty string when the platform
        /// returns no response.
        /// </summary>
        private async Task<string> Post2BankTan(string logGuid, string number, string code, BaseLoginResult lastLoginMessage)
        { 
            string url = string.Format("https://{0}/ef/secure/fsw/onl_kdl_sess.sw_login_b", _sellazaParams.Host);
            string urlString = string.Format("{0}?p_passcode={1}&p_sess_temp_id={2}", url, code, lastLoginMessage.SessionId);
            // Builds a second URL with the passcode replaced by "xxxx", so the request can be
            // logged without the code the user entered.
            string urlStringForDisplay = string.Format("{0}?p_passcode={1}&p_sess_temp_id={2}", url, "xxxx", lastLoginMessage.SessionId);

            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"", logGuid, _sellazaParams.HttpProxy, _sellazaParams.HttpProxyUser, _sellazaParams.UserAgent ?? string.Empty, urlStringForDisplay);

            System.Net.ICredentials httpProxyCredential = null;
            // Proxy credentials are only created when a proxy user name is set; otherwise the
            // request goes out without them.
            if (!string.IsNullOrEmpty(_sellazaParams.HttpProxyUser))
            {
                httpProxyCredential = new System.Net.NetworkCredential(_sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
            }

            // A null timeout, an empty content type and an empty message are passed to the
            // request; the data travels only in the URL.
            int? httpTimeOut = null;
            string contentType = string.Empty;
            string messageRequest = string.Empty;
            // Request and response both use ISO-8859-1, so characters outside that set in the page
            // are not read as in other encodings.
            Encoding encodingIso8859 = Encoding.GetEncoding("ISO-8859-1");
            var param = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                Url = urlString,
                ProxyUrl = _sellazaParams.HttpProxy,
                ProxyCredentials = httpProxyCredential,
                Timeout = httpTimeOut,
                UserAgent = _sellazaParams.UserAgent,
                ContentType = contentType,
                Message = messageRequest,
                RequestEncoding = encodingIso8859,
                ResponseEncoding = encodingIso8859
            };

            XHttpWebResponse response = await _specificPlatform.HttpWebRequest.Post(param);

            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, response != null ? response.XmlData : string. Empty);

            return response != null ? response.XmlData : string.Empty;
        }

        /// <summary>
        /// Reads the page by cutting text between BEGIN_/END_ marker pairs rather than by XML
        /// parsing. A missing or non-integer error number, or a missing or non-integer account
        /// count, gives ResultCode 99 and ends parsing early.
        /// </summary>
        private BaseLoginResult GetResponse(string xmlRes)
        {
            var res = new EFinanaceLoginResult { Result = new Result() };
            string str = StringUtil.ExtractSubString(xmlRes, "BEGIN_ERROR_NUMB", "END_ERROR_NUMB");
            if (string.IsNullOrEmpty(str))
            {
                res.Result.ResultCode = 99;
                res.Result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return res;
            }

            int rt_code;
            if(!int.TryParse(str, out rt_code))
            {
                res.Result.ResultCode = 99;
                res.Result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return res;
            }

            res.Result.ResultCode = rt_code;

            // A nonzero bank error code keeps that code and its message but parsing goes on, so
            // data, session ID and accounts are still read; a missing account count later still
            // replaces the code with 99.
            if (res.Result.ResultCode != 0)
            {
                res.Result.ResultDescription = StringUtil.ExtractSubString(xmlRes, "BEGIN_ERROR_MSG", "END_ERROR_MSG");
                if (string.IsNullOrWhiteSpace(res.Result.ResultDescription))
                {
                    res.Result.ResultDescription = "unknown error. (default error text)";
                }
                res.Status = ExeStatus.IspError;
            }

            res.Data = StringUtil.ExtractSubString(xmlRes, "BEGIN_MSG", "END_MSG");

            // Line breaks are removed from the session ID so it can be used unchanged in a later
            // request URL.
            res.SessionId = StringUtil.ExtractSubString(xmlRes, "BEGIN_SESS_ID", "END_SESS_ID").Replace("\r", "").Replace("\n", "");

            string nbrOfAccounts = StringUtil.ExtractSubString(xmlRes, "BEGIN_NBR_OF_EBILL_ACCOUNTS", "END_NBR_OF_EBILL_ACCOUNTS");
            if (string.IsNullOrEmpty(nbrOfAccounts))
            {
                res.Result.ResultCode = 99;
                res.Result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return res;
            }

            int numberOfAccounts;
            if (!int.TryParse(nbrOfAccounts, out numberOfAccounts))
            {
                res.Result.ResultCode = 99;
                res.Result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return res;
            }

            // Accounts are read only once the count has parsed; the count decides how many account
            // blocks are searched for.
            GetAccountIds(xmlRes, res, numberOfAccounts);

            // The message text from the page is stored through the platform file manager on each
            // parse that gets this far, replacing whatever the write target held.
            _specificPlatform.FileManager.Write("Volatile.Txt.EFINMSG.TXT", res.Data);

            return res;
        }

        /// <summary>
        /// Walks the response from the start, finding one BEGIN_EBILL_ACCOUNT_ID marker per
        /// iteration and reading the ID and name that follow it. The loop stops at the declared
        /// count or at the first missing marker, blank ID or blank name, so EBillAccounts can hold
        /// fewer entries than NumberOfEbillAccounts: with a count of 3 and only two complete
        /// blocks, the list has 2 entries while the count stays 3.
        /// </summary>
        private static void GetAccountIds(string xmlRes, EFinanaceLoginResult res, int numberOfAccounts)
        {
            res.NumberOfEbillAccounts = numberOfAccounts;
            res.EBillAccounts = new List<EFinanceEBillAccountData>();

            int nextStartIndex = 0;
            for (int i = 0; i < numberOfAccounts; i++)
            { 
                nextStartIndex = xmlRes.IndexOf("BEGIN_EBILL_ACCOUNT_ID", nextStartIndex, StringComparison.Ordinal);
                if(nextStartIndex < 0)
                {
                    break;
                }

                // Extraction works on the text from the current marker onward, so the ID and name
                // are taken from this block and not from an earlier one.
                string remaining = xmlRes.Substring(nextStartIndex);

                string accountId = StringUtil.ExtractSubString(remaining, "BEGIN_EBILL_ACCOUNT_ID", "END_EBILL_ACCOUNT_ID");

                if (string.IsNullOrWhiteSpace(accountId))
                { 
                    break;
                }

                string accountName = StringUtil.ExtractSubString(remaining, "BEGIN_EBILL_ACCOUNT_NAME", "END_EBILL_ACCOUNT_NAME");

                if (string.IsNullOrWhiteSpace(accountName))
                {
                    break;
                }

                res.EBillAccounts.Add(new EFinanceEBillAccountData 
                { 
                    AccountId = accountId.Trim(),
                    AccountName = accountName.Trim()
                });

                // 22 is the length of "BEGIN_EBILL_ACCOUNT_ID", so the next search starts just
                // past this marker; without the step IndexOf would find the same block again and
                // repeat the first account.
                nextStartIndex += 22;
            }
        }
        
        /// <summary>
        /// Shows a MatrixTan dialog whose German prompt includes the challenge ID from the previous
        /// login result, then returns the answer unchanged. Null and cancel are only logged here,
        /// and Execute decides what they mean.
        /// </summary>
        private async Task<CodeResponse> GetTan(string logGuid, ContractDetailDTO contractDetail, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, BaseLoginResult loginResult)
        {
            string questionText = string.Format("Eingabe für Lesegerät: '{0}'. Bitte geben Sie den Code ein.", loginResult.ChellangeId);

            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Entered SellazaLoginCode.GetCodeTask", logGuid);

            // Guid.Empty is passed as the last argument and the batch log item is not passed on to
            // the dialog.
            CodeResponse tanEntered = await _dialogManager.GetCodeTask(QuestionType.MatrixTan, contractDetail, batchLog, questionText, Guid.Empty);

            if (tanEntered == null)
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"TAN / CODE not received!\"", logGuid);
            }
            else if (tanEntered.IsCanceled)
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Session canceled by the user!\"", logGuid);
            }

            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Exit SellazaLoginCode.GetCodeTask", logGuid);

            return tanEntered;
        }
    }
}

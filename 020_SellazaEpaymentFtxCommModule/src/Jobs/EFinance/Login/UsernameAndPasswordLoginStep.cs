/*
 * Logs in to a bank's online service with the contract number and a user id and password that the
 * user types into a dialog. Execute runs up to five rounds. Each round asks the dialog for
 * credentials, sends them in a GET query to the configured host, and reads marker-delimited fields
 * from the reply into a BaseLoginResult. A zero result code ends the loop and carries the
 * challenge and session id onward; a non-zero code feeds its description into the next dialog's
 * header. Cancelling the dialog ends the step with a terminate status.
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.Login
{
    /// <summary>
    /// Holds only readonly collaborators and settings given at construction, so separate Execute
    /// calls share no login state.
    /// </summary>
    public class UsernameAndPasswordLoginStep : IStep
    {
        private readonly DialogManager _dialogManager;
        #region Log Variablen
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        #endregion
        private readonly EFinanceContractDTO _eFinanceContractDto;
        private readonly string _languageCode;
        private readonly string _application;
        private readonly string _version;
        private readonly SellazaParams _sellazaParams;
        private readonly IHelperManager _specificPlatform;

        public UsernameAndPasswordLoginStep(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType, EFinanceContractDTO eFinanceContractDto, string languageCode, string application, string version, SellazaParams sellazaParams, IHelperManager specificPlatform)
        {
            _dialogManager = dialogManager;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _eFinanceContractDto = eFinanceContractDto;
            _languageCode = languageCode;
            _application = application;
            _version = version;
            _sellazaParams = sellazaParams;
            _specificPlatform = specificPlatform;
        }

        /// <summary>
        /// The retry count lives only in the local loop, so each call allows five fresh attempts.
        /// On cancel in round 0 a fresh result is returned; on a later cancel the previous failed
        /// result is returned with its status changed to IspTerminate.
        /// </summary>
        public async Task<BaseLoginResult> Execute(string logGuid, string password, ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem, FileInfoDTO certInfo, string certPassword, BaseLoginResult lastLoginErrorMessage)
        {
            BaseLoginResult sellazaLoginResponse = new BaseLoginResult();
            for (int loginAttemptNo = 0; loginAttemptNo < 5; loginAttemptNo++)
            {
                // The previous error description goes to the dialog header. In round 0 it is
                // passed but not shown, because the first-attempt header has no placeholder for
                // it.
                UserCredentialResponse userCredential = await GetUsernameAndPassword(logGuid, contractDetailDto, batchLogDto, loginAttemptNo, lastLoginErrorMessage != null ? lastLoginErrorMessage.Result.ResultDescription : null, sellazaLoginResponse);
                if (userCredential == null || userCredential.IsCanceled)
                {
                    await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Session cancelled by the user.\"", logGuid);
                    sellazaLoginResponse.Status = ExeStatus.IspTerminate;
                    return sellazaLoginResponse;
                }
                BaseLoginResult result = await LoginWithContractAndPasswordTask(userCredential, logGuid, contractDetailDto, batchLogItem);
                // The status is already IspContinue here, because LoginWithContractAndPasswordTask
                // sets it from this code.
                if (result.Result.ResultCode == 0)
                {
                    return result;
                }
                sellazaLoginResponse = result;
                // Keeping the failure here puts its bank text into the header of the next round.
                lastLoginErrorMessage = result;
            }
            // Reached only after five attempts without a zero code: the last bank reply, an error,
            // is returned.
            return sellazaLoginResponse;
        }

        /// <summary>
        /// Turns any exception from the request or the parsing into code -1 with the exception
        /// message. Because -1 is non-zero, Execute treats it like a bank rejection and prompts
        /// again.
        /// </summary>
        private async Task<BaseLoginResult> LoginWithContractAndPasswordTask(UserCredentialResponse userCredential, string logGuid, ContractDetailDTO contractDetailDto, BatchLogItemDTO batchLogItem)
        {
            var baseLogin = new BaseLoginResult();
            try
            {
                var xmlRes = await Post2BankContractAndPwd(logGuid, contractDetailDto.Number, userCredential.Password, batchLogItem, userCredential.UserId);
                baseLogin = GetContractAndPasswordResponse(xmlRes);
                // The status is derived only from the code: 0 gives IspContinue and any other
                // value gives IspError.
                baseLogin.Status = baseLogin.Result.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspError;
            }
            catch (Exception ex)
            {
                baseLogin.Result = new Result { ResultCode = -1, ResultDescription = string.Format("LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithContractAndPasswordTask: Message = \"{1}\"", logGuid, ex.Message) };
                await _ftxLogger.FatalExceptionTask(_logType, ex, "LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithContractAndPasswordTask: ", logGuid);
            }
            return baseLogin;
        }

        /// <summary>
        /// Reads the error number between BEGIN_ERROR_NUMB and END_ERROR_NUMB. If that text is
        /// missing or not an integer, the result is code 99 and the challenge and session id are
        /// not read. For example, the text "12" gives ResultCode 12, with the description taken
        /// from the ERROR_MSG markers or a default text when blank.
        /// </summary>
        private BaseLoginResult GetContractAndPasswordResponse(string xmlRes)
        {
            var result = new BaseLoginResult { Result = new Result { ResultCode = 0 } };
            var str = StringUtil.ExtractSubString(xmlRes, "BEGIN_ERROR_NUMB", "END_ERROR_NUMB", 0);
            if (string.IsNullOrEmpty(str))
            {
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return result;
            }

            int errCode;
            if (!Int32.TryParse(str, out errCode))
            {
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return result;
            }

            result.Result.ResultCode = errCode;
            if (result.Result.ResultCode != 0)
            {
                result.Result.ResultDescription = StringUtil.ExtractSubString(xmlRes, "BEGIN_ERROR_MSG", "END_ERROR_MSG", 0);
                if (string.IsNullOrWhiteSpace(result.Result.ResultDescription))
                {
                    result.Result.ResultDescription = "unknown error. (default error text)";
                }
                result.Status = ExeStatus.IspError;
            }

            // Challenge and session id are extracted for failures too; embedded line breaks are
            // stripped so the values can be reused as single tokens.
            result.ChellangeId = StringUtil.ExtractSubString(xmlRes, "BEGIN_CHALLENGE", "END_CHALLENGE", 0).Replace("\r", "").Replace("\n", "");
            result.SessionId = StringUtil.ExtractSubString(xmlRes, "BEGIN_SESS_TEMP_ID", "END_SESS_TEMP_ID", 0).Replace("\r", "").Replace("\n", "");

            return result;
        }

        /// <summary>
        /// Sends a single GET and returns the raw reply text, or an empty string when no response
        /// object comes back.
        /// </summary>
        private async Task<string> Post2BankContractAndPwd(string logGuid, string number, string password, BatchLogItemDTO batchLogItem, string userId)
        {
            #region Erzeuge Request
            // The password and the user id are percent-encoded before being placed in the query
            // string. They can hold characters such as & or = that would otherwise split the
            // parameters.
            var passwordEscaped = Uri.EscapeDataString(password);
            // Only the host comes from the parameters; the path is fixed.
            var url = string.Format("https://{0}/ef/secure/fsw/onl_kdl_sess.sw_login_a", _sellazaParams.Host);
            // Software code and version are read from the batch item's parameter XML, with the
            // constructor's application and version passed as the fallback argument.
            var ursprung = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "efinanceswcode", "value", _application);
            var ursprungVers = XmlUtil.GetAttributeValue(batchLogItem.Parameter, "efinanceswversion", "value", _version);
            // The major and minor fields are fixed values, not taken from any setting.
            var request = string.Format("{0}?p_etn_nr={1}&p_userid={2}&p_passw={3}&p_spr_cd={4}&p_ursprung={5}&p_ursprung_vers={6}&p_ss_vers_major={7}&p_ss_vers_minor={8}", url, number, Uri.EscapeDataString(userId ?? string.Empty), passwordEscaped, _languageCode, ursprung, ursprungVers, "7", "4");
            // The logged copy masks the password as "xxx", leaves the user id unescaped, and shows
            // the constructor's application and version. It can therefore differ from the query
            // actually sent.
            var requestLog = string.Format("{0}?p_etn_nr={1}&p_userid={2}&p_passw={3}&p_spr_cd={4}&p_ursprung={5}&p_ursprung_vers={6}&p_ss_vers_major={7}&p_ss_vers_minor={8}", url, number, userId, "xxx", _languageCode, _application, _version, "7", "4");

            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"", logGuid, _sellazaParams.HttpProxy, _sellazaParams.HttpProxyUser, _sellazaParams.UserAgent ?? String.Empty, requestLog);
            #endregion
            #region Hole Response
            ICredentials credentials = null;
            // Proxy credentials are built only when a proxy user name is set; otherwise null is
            // passed.
            if (!String.IsNullOrEmpty(_sellazaParams.HttpProxyUser))
            {
                credentials = new NetworkCredential(_sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
            }

            // No timeout is set here; null is handed on to the request helper.
            int? timeout = null;

            var contentType = String.Empty;
            var message = String.Empty;
            // ISO-8859-1 is used for both the request and the response text.
            var reqEnc = Encoding.GetEncoding("ISO-8859-1");
            var respEnc = Encoding.GetEncoding("ISO-8859-1");
            #region XHttpWebRequestPar
            var requestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.GET,
                Url = request,
                ProxyUrl = _sellazaParams.HttpProxy,
                ProxyCredentials = credentials,
                Timeout = timeout,
                UserAgent = _sellazaParams.UserAgent,
                ContentType = contentType,
                Message = message,
                RequestEncoding = reqEnc,
                ResponseEncoding = respEnc
            };
            #endregion
            // The helper is named Post, but the request descriptor above selects GET.
            XHttpWebResponse httpWebResponse = await _specificPlatform.HttpWebRequest.Post(requestPar);
            #endregion

            // The full reply is logged; only the outgoing request has its password masked.
            await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, httpWebResponse != null ? httpWebResponse.XmlData : string.Empty);

            return httpWebResponse != null ? httpWebResponse.XmlData : string.Empty;
        }

        /// <summary>
        /// The number in the header equals the count of failed rounds so far. After the first
        /// rejection, for example, loginAttemptNo is 1 and the text reads "Der 1. Login-Versuch".
        /// </summary>
        private async Task<UserCredentialResponse> GetUsernameAndPassword(string logGuid, ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto, int loginAttemptNo, string lastLoginErrorMessage, BaseLoginResult result)
        {
            string headerText;
            if (loginAttemptNo > 0)
            {
                headerText = String.Format("Der {0}. Login-Versuch war nicht erfolgreich. Rückmeldung der Bank: '{1}'. Bitte geben sie die fehlenden Vertragdaten erneut ein. Diese werden nicht gespeichert.", loginAttemptNo, lastLoginErrorMessage);
            }
            else
            {
                headerText = "Bitte geben sie die fehlenden Vertragsdaten ein. Diese werden nicht gespeichert.";
            }
            // The dialog's reply is returned as is; Execute treats a null reply or one flagged
            // IsCanceled as a cancel.
            var login = await _dialogManager.GetUserIdAccountAndPasswordTask(_logType, loginAttemptNo, headerText, contractDetailDto, batchLogDto);
            return login;
        }
    }
}

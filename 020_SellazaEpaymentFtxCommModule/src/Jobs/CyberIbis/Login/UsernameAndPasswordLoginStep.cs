/*
 * Performs the first login step against a CyberIbis bank server. It gets a user id and password
 * from a dialog and caches them across calls, posts the contract number and password to the bank's
 * first-step login URL, and turns a status comment in the returned page into a login result.
 * Execute is the entry point and may be called repeatedly on one instance; each call raises the
 * attempt counter that shapes the dialog message. A status of 1 clears the cached credentials so
 * the next call prompts again. Codes 0, 1 and 4711 let the login continue, while all other codes
 * and any exception terminate it.
 */
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.CyberIbis.Login
{
    /// <summary>
    ///     Issues the SEH first step login page which requests Contract and password
    ///     The user is prompted using a native dialog.
    /// </summary>
    public class UsernameAndPasswordLoginStep: IStep
    {
        /// <summary>
        /// Starts at -1 so the first Execute raises it to 0, which GetUsernameAndPassword treats as
        /// the first attempt; it is never reset, so it counts every call on this instance.
        /// </summary>
        private int _loginAttemptNo;

        private readonly DialogManager _dialogManager;
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly CyberIbisContractDTO _cyberIbisContractDto;
        private readonly string _languageCode;
        private readonly string _application;
        private readonly string _version;
        private readonly CyberIbisParams _sellazaParams;
        private readonly IHelperManager _specificPlatform;        
        /// <summary>
        /// Kept between Execute calls; set from the dialog and cleared only when the bank reports
        /// status 1, which makes the next Execute prompt again.
        /// </summary>
        private UserCredentialResponse _userCredential;

        public UsernameAndPasswordLoginStep(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType,
            CyberIbisContractDTO cyberIbisContractDto, string languageCode, string application, string version, CyberIbisParams sellazaParams, IHelperManager specificPlatform)
        {
            _dialogManager = dialogManager;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _cyberIbisContractDto = cyberIbisContractDto;
            _languageCode = languageCode;
            _application = application;
            _version = version;
            _sellazaParams = sellazaParams;
            _specificPlatform = specificPlatform;
            _loginAttemptNo = -1;
        }

        /// <summary>
        /// Returns IspTerminate without contacting the bank when the user cancels or no credentials
        /// come back; otherwise returns the result of posting the credentials.
        /// </summary>
        public async Task<BaseLoginResult> Execute(string logGuid, string password,
            ContractDetailDTO contractDetailDto, 
            BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem,
            FileInfoDTO certInfo, string certPassword,
            BaseLoginResult lastLoginResult)
        {
            // First call: -1 becomes 0; after a status-1 retry the second call sees 1, and so on.
            _loginAttemptNo += 1;

            var userNameAndPwdLoginResult = new BaseLoginResult();

            // The credentials are requested only while none are cached
            if (_userCredential == null)
            {
                // lastLoginResult supplies the bank's previous description for the retry message;
                // when it is null, no description is passed. Only the Status of
                // userNameAndPwdLoginResult is set afterwards in this method.
                _userCredential = await GetUsernameAndPassword(logGuid, contractDetailDto, batchLogDto,
                    _loginAttemptNo,
                    lastLoginResult != null ? lastLoginResult.Result.ResultDescription : null,
                    userNameAndPwdLoginResult);               
            }

            // Null covers a dialog that returned nothing; both it and an explicit cancel end the
            // session with IspTerminate.
            if (_userCredential == null || _userCredential.IsCanceled)
            {
                await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Session cancelled by the user.\"",
                    logGuid);
                
                userNameAndPwdLoginResult.Status = ExeStatus.IspTerminate;
                return userNameAndPwdLoginResult;
            }

            // The cached credentials are reused here even when the dialog was skipped on this
            // call.
            return await LoginWithContractAndPasswordTask(_userCredential, logGuid, contractDetailDto, batchLogItem);
        }

        private async Task<BaseLoginResult> LoginWithContractAndPasswordTask(UserCredentialResponse userCredential, string logGuid,
            ContractDetailDTO contractDetailDto, BatchLogItemDTO batchLogItem)
        {
            var loginResult = new BaseLoginResult();
            ExceptionDispatchInfo capturedException = null;
            try
            {
                // The contract number comes from contractDetailDto, while the password and user id
                // come from the cached credentials.
                var xmlRes = await Post2BankContractAndPwd(logGuid, contractDetailDto.Number, userCredential.Password,
                    batchLogItem, userCredential.UserId);


                loginResult = GetContractAndPasswordResponse(xmlRes);
                // For example, a page with STATUS=0 and both OTP values parses to code 0 and
                // continues; STATUS=2 keeps code 2 and terminates.
                loginResult.Status = (loginResult.Result.ResultCode == 0 ||
                                      loginResult.Result.ResultCode == 4711 ||
                                      loginResult.Result.ResultCode == 1) // pin is corrected so login repeat
                    ? ExeStatus.IspContinue
                    : ExeStatus.IspTerminate;
            }
            catch (Exception ex)
            {
                // The exception is captured so it can be logged after the catch block; it is never
                // rethrown, so callers see only the -1 result.
                capturedException = ExceptionDispatchInfo.Capture(ex);

                loginResult.Result = new Result()
                {
                    ResultCode = -1,
                    ResultDescription =
                        string.Format("LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithContractAndPasswordTask: Message = \"{1}\"",
                            logGuid, ex.Message)
                };
                // -1 is none of the codes that go on, as above: the login ends.
                loginResult.Status = ExeStatus.IspTerminate;
            }

            // Set only on the catch path, so a normal parse logs nothing here.
            if (capturedException != null && capturedException.SourceException != null)
            {
                await _ftxLogger.FatalExceptionTask(_logType, capturedException.SourceException, "LogGuid = \"{0}\" Exception in SellazaLoginCode.LoginWithContractAndPasswordTask: ",
                    logGuid);
            }
            return loginResult;
        }

        /// <summary>
        /// Builds a CyberIbisLoginResult whose code starts at 0 and is overwritten at the first
        /// problem; every early return hands back the object as filled so far.
        /// </summary>
        private BaseLoginResult GetContractAndPasswordResponse(string xmlRes)
        {
            var returnDTO = new CyberIbisLoginResult()
            {
                Result = new Result() {ResultCode = 0}
            };

            // Every field is searched from this marker onward; a page without it is reported as
            // code 9, which terminates.
            var indexOfComfortlink = xmlRes.IndexOf("<!-- COMFORTLINK STATUS=");
            if (indexOfComfortlink < 0)
            {
                returnDTO.Result.ResultCode = 9;
                returnDTO.Result.ResultDescription = "Error: Unexpected page received.";
                return returnDTO;
            }

            // Asks StringUtil.ExtractSubString for the text after 'STATUS=' ending at a space,
            // starting at the marker's index.
            string statusString = StringUtil.ExtractSubString(xmlRes, "STATUS=", " ", indexOfComfortlink);
            if (string.IsNullOrEmpty(statusString))
            {
                returnDTO.Result.ResultCode = 99;
                returnDTO.Result.ResultDescription = "Error: Cannot find tag 'STATUS'.";
                return returnDTO;
            }

            int status;
            if (!int.TryParse(statusString, out status))
            {
                returnDTO.Result.ResultCode = 99;
                returnDTO.Result.ResultDescription = "Unexpected page received! 'STATUS' Not an integer.";
                return returnDTO;
            }

            // The bank's status becomes the result code directly, so any value other than 0 or 1
            // terminates the login in the caller.
            returnDTO.Result.ResultCode = status;
            switch (status)
            {
                case 1:
                    returnDTO.Result.ResultDescription = "Error: Fehlerhafte Autorisierung.";
                    // Clearing the cache here is what makes the next Execute show the dialog
                    // again; together with code 1 counting as continue, this forms the retry loop.
                    _userCredential = null;
                    break;

                case 2:
                    returnDTO.Result.ResultDescription = "Error: Vertrag gesperrt.";
                    break;

                case 3:
                    returnDTO.Result.ResultDescription = "Error: Allgemeiner fataler Fehler.";
                    break;

                case 0:
                    break;
                default:
                    returnDTO.Result.ResultDescription = string.Format("Error: Fehler Nr. {0}. (Fehlertext unbekannt)", status);
                    break;
            }

            // The OTP fields are read only on a successful status.
            if (status != 0)
                return returnDTO;

            var otpPositionString = StringUtil.ExtractSubString(xmlRes, "OTPPOSITION=", " ", indexOfComfortlink);
            if (string.IsNullOrEmpty(otpPositionString))
            {
                // A missing OTPPOSITION is reported as 4711, one of the codes the caller lets
                // continue, whereas a present but non-numeric value gives 9 and terminates.
                returnDTO.Result.ResultCode = 4711;
                returnDTO.Result.ResultDescription = "Error: Cannot find tag 'OTPPOSITION'.";
                return returnDTO;
            }
            int otpPosition;
            if (!int.TryParse(otpPositionString, out otpPosition))
            {
                returnDTO.Result.ResultCode = 9;
                returnDTO.Result.ResultDescription = "Unexpected page received! 'OTPPOSITION' Not an integer.";
                return returnDTO;
            }
            returnDTO.OtpPosition = otpPosition;



            // If OTPLISTID is missing or invalid, OtpPosition has already been set on the returned
            // object.
            var listIdstring = StringUtil.ExtractSubString(xmlRes, "OTPLISTID=", " ", indexOfComfortlink);
            if (string.IsNullOrEmpty(listIdstring))
            {
                returnDTO.Result.ResultCode = 4711;
                returnDTO.Result.ResultDescription = "Error: Cannot find tag 'OTPLISTID'.";
                return returnDTO;
            }
            int listId;
            if (!int.TryParse(listIdstring, out listId))
            {
                returnDTO.Result.ResultCode = 9;
                returnDTO.Result.ResultDescription = "Unexpected page received! 'OTPLISTID' Not an integer.";
                return returnDTO;
            }
            returnDTO.ListId = listId;

            return returnDTO;
        }

        /// <summary>
        ///     Posts Contract and Password
        /// </summary>
        /// <param name="logGuid"></param>
        /// <param name="batchLogItem"></param>
        private async Task<string> Post2BankContractAndPwd(string logGuid, string number, string password,
            BatchLogItemDTO batchLogItem, string userId)
        {
            // The password is percent-encoded because it travels in the query string; a null
            // password stays null and string.Format renders it as an empty value.
            string urlEncPassword = (password == null) ? null : Uri.EscapeDataString(password);

            // _sellazaParams.Url is placed directly before 'login.firststep.jspa' with no
            // separator, so it must carry host and path up to that point, ending in a slash if one
            // is needed.
            string baseUrl = string.Format("https://{0}login.firststep.jspa", _sellazaParams.Url);
            string firstStepUrl = string.Format("{0}?lang={1}&bank={2}&contractId={3}&password={4}",
                baseUrl, _languageCode, _sellazaParams.CyberIbisId, number, urlEncPassword);
            // Same URL with the password replaced by 'xxx', used only for the log entry below.
            string firstStepUrlToLog = string.Format("{0}?lang={1}&bank={2}&contractId={3}&password={4}",
                baseUrl, _languageCode, _sellazaParams.CyberIbisId, number,"xxx");

            await
                _ftxLogger.InfoTask(
                    _logType, "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"",
                    logGuid,
                    _sellazaParams.HttpProxy,
                    _sellazaParams.HttpProxyUser,
                    _sellazaParams.UserAgent ?? string.Empty,
                    firstStepUrlToLog);

            // Proxy credentials are built only when a proxy user is configured.
            ICredentials proxyCredentials = null;
            if (!string.IsNullOrEmpty(_sellazaParams.HttpProxyUser))
            {
                proxyCredentials = new System.Net.NetworkCredential(
                    _sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
            }
            // The request carries an empty body and content type, because all login data is in the
            // URL; the timeout is left null.
            int? httpRequestTimeout = null;
            var contentType = string.Empty;
            var message = string.Empty;
            // Both request and response use ISO-8859-1.
            var contractEncoding = Encoding.GetEncoding("ISO-8859-1");

            var data = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                Url = firstStepUrl,
                ProxyUrl = _sellazaParams.HttpProxy,
                ProxyCredentials = proxyCredentials,
                Timeout = httpRequestTimeout,
                UserAgent = _sellazaParams.UserAgent,
                ContentType = contentType,
                Message = message,
                RequestEncoding = contractEncoding,
                ResponseEncoding = contractEncoding
            };

            XHttpWebResponse httpResponse = await _specificPlatform.HttpWebRequest.Post(data);

            await
                _ftxLogger.InfoTask(
                    _logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"",
                    logGuid,
                    httpResponse != null ? httpResponse.XmlData : string.Empty);

            // A null response becomes an empty string, which GetContractAndPasswordResponse then
            // reports as code 9 for the missing marker.
            var xmlRes = httpResponse != null ? httpResponse.XmlData : string.Empty;
            return xmlRes;
        }
        
        
        private async Task<UserCredentialResponse> GetUsernameAndPassword(string logGuid,
            ContractDetailDTO contractDetailDto,
            BatchLogDTO batchLogDto,
            int loginAttemptNo,
            string lastLoginErrorMessage, 
            BaseLoginResult result)
        {
            var message = string.Empty;
            // Example: the third Execute passes loginAttemptNo 2 and shows 'Der 2. Login-Versuch
            // ...' with the bank's last description; the first call, with 0, shows the plain
            // request.
            if (loginAttemptNo > 0)
            {
                message =
                    $"Der {loginAttemptNo}. Login-Versuch war nicht erfolgreich. Rückmeldung der Bank: '{lastLoginErrorMessage}'. Bitte geben sie die fehlenden Vertragdaten erneut ein. Diese werden nicht gespeichert.";
            }
            else
            {
                message = "Bitte geben sie die fehlenden Vertragsdaten ein. Diese werden nicht gespeichert.";
            }

            // Returns whatever the dialog manager yields, which Execute checks for null or cancel
            // before posting.
            return await
                _dialogManager.GetUserIdAndPasswordTask(_logType, loginAttemptNo, message, contractDetailDto, batchLogDto);
        }
    }
}

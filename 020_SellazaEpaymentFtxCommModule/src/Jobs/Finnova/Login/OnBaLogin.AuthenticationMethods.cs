/*
 * Manages a Finnova e-banking session: checking whether a session is still valid, collecting
 * contract credentials from the user, and logging off. The session check runs from
 * IsLoginRequiredTask through GetSessionStatusTask to HttpGetBankSessionStatus, which posts an
 * account-overview request whose response GetSessionStatusResponse turns into a Result; any
 * nonzero ResultCode means a login is needed. LoginTask does not contact the bank. It only fills
 * the LoginContext with the user's input or marks the run for termination. Both HTTP calls build
 * their URL from FinnovaParams and use ISO-8859-1 for the request and the response.
 */
#region Using Directives
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using System;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts.Data;
#endregion Using Directives

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login
{
    public partial class OnBaLogin : LoginBase
    {
        #region Authentication Methods

        #region Authentication Methods ---> LogoutTask

        /// <summary>
        /// Logout failures never reach the caller: any exception from the post is logged as fatal
        /// and the method returns normally. The response body is discarded.
        /// </summary>
        public override async Task LogoutTask()
        {
            var logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered OnBaLogin.LogoutTask", logGuid)
                .ConfigureAwait(false);

            // Holds the caught exception so that logging happens after the try/catch and the exit
            // debug entry is still written.
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            try
            {
                await Post2BankLogout(logGuid)
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);
            }

            // Non-null only when Post2BankLogout threw.
            if (exceptionDispatchInfo?.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException,
                        "LogGuid = \"{0}\" Exception in OnBaLogin.LogoutTask: ", logGuid)
                    .ConfigureAwait(false);
            }

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit OnBaLogin.LogoutTask", logGuid)
                .ConfigureAwait(false);
        }

        #endregion Authentication Methods ---> LogoutTask

        #region Authentication Methods ---> Post2BankLogout

        /// <summary>
        ///     Does a POST-request to log out.
        /// </summary>
        private async Task<string> Post2BankLogout(string logGuid)
        {
            // The scheme comes from IsHttps. FinnovaParams.Url is inserted after "://", so it must
            // hold only the host part, without a scheme.
            var protocol = "http";

            if (FinnovaParams.IsHttps)
            {
                protocol = "https";
            }

            var url = string.Format("{0}://{1}/ebanking/extInterface.file?FUNCTION=LOGOFF", protocol, FinnovaParams.Url);
            var encoding = Encoding.GetEncoding("ISO-8859-1");
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\"", logGuid, url)
                .ConfigureAwait(false);

            // The body is empty; the LOGOFF function travels only in the query string.
            var requestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                Url = url,
                Message = string.Empty,
                RequestEncoding = encoding,
                ResponseEncoding = encoding
            };


            var response = await SpecificPlatform.HttpWebRequest.Post(requestPar)
                .ConfigureAwait(false);

            // A null response becomes an empty string.
            return response?.XmlData ?? string.Empty;
        }

        #endregion Authentication Methods ---> Post2BankLogout

        #region Authentication Methods ---> LoginTask

        /// <summary>
        /// Only gathers credentials into the context; logGuid is supplied by the caller rather than
        /// generated here.
        /// </summary>
        public override async Task LoginTask(LoginContext context, string logGuid)
        {
            var message = string.Empty;
            // A positive attempt number means an earlier attempt failed. For attempt 2, the prompt
            // starts "Der 2. Login-Versuch…" and quotes LastLoginErrorMessage.
            if (context.LoginAttemptNo > 0)
            {
                message =
                    string.Format(
                        "Der {0}. Login-Versuch war nicht erfolgreich. Rückmeldung der Bank: '{1}'. Bitte geben sie die fehlenden Vertragdaten erneut ein. Diese werden nicht gespeichert.",
                        context.LoginAttemptNo, context.LastLoginErrorMessage);
            }
            else
            {
                message = "Bitte geben sie die fehlenden Vertragsdaten ein. Diese werden nicht gespeichert.";
            }
            // The dialog receives the attempt number, the contract detail and the batch log along
            // with the prompt text.
            var userCredentialResponse = await _dialogManager.GetUserIdAndPasswordTask(LogType, context.LoginAttemptNo,
                    message,
                    context.ContractDetail, context.BatchLog)
                .ConfigureAwait(false);

            // A null response is treated like a cancel. ExeStatus becomes IspTerminate and the
            // context's Password and ContractNumber are left untouched.
            if (userCredentialResponse == null || userCredentialResponse.IsCanceled)
            {
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"Session cancelled by the user.\"",
                        logGuid)
                    .ConfigureAwait(false);

                context.ExeStatus = ExeStatus.IspTerminate;
            }
            else
            {
                // The entered user id is stored as the contract number.
                context.Password = userCredentialResponse.Password;
                context.ContractNumber = userCredentialResponse.UserId;
            }
        }

        #endregion Authentication Methods ---> LoginTask

        #region Authentication Methods ---> IsLoginRequiredTask

        public override async Task<bool> IsLoginRequiredTask()
        {
            var logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered OnBaLogin.IsLoginRequiredTask", logGuid)
                .ConfigureAwait(false);

            // GetSessionStatusTask does not throw, so this call always yields a Result.
            var sessionStatusResponse = await GetSessionStatusTask(logGuid)
                .ConfigureAwait(false);

            // Any nonzero code counts, including the -1 produced when the status request fails. A
            // network error therefore leads to a login prompt rather than an exception.
            var isLoginRequired = sessionStatusResponse.ResultCode != 0;

            await FtxLogger.DebugTask(LogType,
                    "LogGuid = \"{0}\" Exit OnBaLogin.IsLoginRequiredTask: IsLoginRequired = \"{1}\"", logGuid,
                    isLoginRequired)
                .ConfigureAwait(false);

            return isLoginRequired;
        }

        #endregion Authentication Methods ---> IsLoginRequiredTask

        #region Authentication Methods ---> GetSessionStatusTask

        /// <summary>
        ///     Returns the session status.
        /// </summary>
        private async Task<Result> GetSessionStatusTask(string logGuid)
        {
            // Exceptions are turned into a Result with ResultCode -1 instead of being rethrown.
            // The description carries the LogGuid and the exception message.
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            Result result;
            try
            {
                var response = await HttpGetBankSessionStatus(logGuid)
                    .ConfigureAwait(false);

                // Parsing of the raw response is delegated to GetSessionStatusResponse; exceptions
                // it throws take the same -1 path.
                result = GetSessionStatusResponse(response);
            }
            catch (Exception ex)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);

                result = new Result();
                result.ResultCode = -1;
                result.ResultDescription = string.Format(
                    "LogGuid = \"{0}\" Exception in OnBaLogin.GetSessionStatusTask: Message = \"{1}\"", logGuid,
                    ex.Message);
            }

            // Set only on the failure path; the fatal log is written after the Result has been
            // built.
            if (exceptionDispatchInfo?.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException,
                        "LogGuid = \"{0}\" Exception in OnBaLogin.GetSessionStatusTask: ", logGuid)
                    .ConfigureAwait(false);
            }

            return result;
        }

        #endregion Authentication Methods ---> GetSessionStatusTask

        #region Authentication Methods ---> HttpGetBankSessionStatus

        /// <summary>
        ///     Does a POST-request for the account overview to check the session status.
        /// </summary>
        private async Task<string> HttpGetBankSessionStatus(string logGuid)
        {
            var protocol = "http";

            if (FinnovaParams.IsHttps)
            {
                protocol = "https";
            }

            // The account-overview function (KTOUEBERSICHT) serves as the session probe.
            // BankShortName is inserted without URL escaping, and the language is fixed to german.
            var parameters = string.Format("FUNCTION=KTOUEBERSICHT&BANK={0}&LANGUAGE=german", FinnovaParams.BankShortName);
            var url = string.Format("{0}://{1}/ebanking/extInterface.file?{2}", protocol, FinnovaParams.Url, parameters);
            var encoding = Encoding.GetEncoding("ISO-8859-1");

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\"", logGuid, url)
                .ConfigureAwait(false);

            // Same settings as the logout request: a POST with an empty body and ISO-8859-1 both
            // ways.
            var requestPar = new XHttpWebRequestPar();
            requestPar.Method = HttpMethod.Post;
            requestPar.Url = url;
            requestPar.Message = string.Empty;
            requestPar.RequestEncoding = encoding;
            requestPar.ResponseEncoding = encoding;

            var response = await SpecificPlatform.HttpWebRequest.Post(requestPar)
                .ConfigureAwait(false);

            // Logs the whole response body at info level, or an empty string when there is no
            // response.
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid,
                    response?.XmlData ?? string.Empty)
                .ConfigureAwait(false);

            // A null response becomes an empty string, which is what GetSessionStatusResponse then
            // receives.
            return response?.XmlData ?? string.Empty;
        }

        #endregion Authentication Methods ---> HttpGetBankSessionStatus

        #endregion Authentication Methods
    }
}

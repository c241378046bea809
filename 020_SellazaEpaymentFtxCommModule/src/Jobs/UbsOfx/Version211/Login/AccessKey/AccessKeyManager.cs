/*
 * Logs in to a bank's OFX 2.1.1 interface through a local access-key proxy process. Before each
 * login it clears out any running instance: it terminates the window, logs off and polls until the
 * window is gone. It then starts the executable and polls for the localhost port it listens on.
 * LoginTask writes that port into the shared _ubsOfxParams.Url and LogoffUrl, which the GET and
 * logout helpers read. It then runs four HTTP phases, each one feeding the GuiXml of the previous
 * response into the next: open the dialog, send the contract number and PIN, confirm, then check
 * the final redirect. Every phase turns exceptions into result code 99 instead of throwing.
 */
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.AccessKey;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.AccessKey.Results;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using System;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.AccessKey
{
    /// <summary>
    /// Implements ILogin on top of UbsBase, which provides SpecificPlatform, FtxLogger, LogType and
    /// FtxIntra. All process, window and port access goes through SpecificPlatform.UbsUsbManager.
    /// </summary>
    public class AccessKeyManager : UbsBase, ILogin
    {
        /// <summary>
        /// Supplies the PIN prompt in LoginTask; it is the only user interaction this class starts.
        /// </summary>
        private DialogManager _dialogManager;
        /// <summary>
        /// Set only by InitAccessKey when the executable is found on a drive, and then handed to
        /// StartAndWait4Redirector.
        /// </summary>
        private string _serviceExePath;
        /// <summary>
        /// Written by InitAccessKey: true when a running window is found or the executable is
        /// located, false when the drive search fails.
        /// </summary>
        private bool _isAccessKeyInUse;
        private const string UrlTemplate = "http://localhost:{0}/ofx/2_1_1/";
        /// <summary>
        /// Same base as UrlTemplate with the logout query appended; Post2BankLogoutTask sends a GET
        /// to it.
        /// </summary>
        private const string LogoffUrlTemplate = "http://localhost:{0}/ofx/2_1_1/?logout";
        /// <summary>
        /// Only the firmware-update request uses this host. The target from the firmware dialog is
        /// appended to it directly, so the request leaves localhost.
        /// </summary>
        private const string FirmwareUpdateUrl = "https://ofxch.ubs.com";
        /// <summary>
        /// Holds the proxy, user agent and language settings used by every request, plus the Url
        /// and LogoffUrl that LoginTask fills in once the port is known.
        /// </summary>
        private UbsOfxParams _ubsOfxParams;

        /// <summary>
        /// Stores the dialog manager and OFX parameters and passes the platform, logging and
        /// intra-service dependencies to UbsBase.
        /// </summary>
        public AccessKeyManager(IHelperManager specificPlatform, Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO.IFtxLogManager ftxLogger, Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO.LogType logType, UbsOfxParams ubsOfxParams, DialogManager dialogManager, IFtxIntraService ftxIntra)
			: base(ftxIntra, specificPlatform, ftxLogger, logType)
        {
			_dialogManager = dialogManager;
            _ubsOfxParams = ubsOfxParams;
        }

		/// <summary>
		/// Makes sure a fresh proxy is running and returns its port. On failure it returns status
		/// IspFatalError with code 9. On success it returns IspContinue, code 0 and the port, which
		/// LoginTask puts into both URL templates.
		/// </summary>
		private async Task<ProxyStatus> StartAccessKeyProxy(string logGuid, ContractDetailDTO contract)
		{
			var proxyStatus = new ProxyStatus();

			// Start Online Service and check it is running
			var exeFound = FindUak();
			// Shared retry counter for the two wait loops below; it is reset to zero before each
			// loop.
			var count = 0;

			// A window that still exists here is treated as left over from an earlier session, so
			// it is terminated before a new login starts.
			if (exeFound)
			{
				//Cleanup before new login, in case previous attempts for retrieving some ofx information crashed, and UAK didn't log off.
				TerminateAccessKey();

				// Waits 500 between checks. Because ++count <= 6 is tested only while the window
				// is still found, the loop delays at most 7 times (about 3.5 seconds) before
				// giving up.
				do
				{
					await Task.Delay(500);
				} while ((exeFound = FindUak()) && ++count <= 6);
			}

			// If termination did not remove the window, a logoff is tried as a second route to
			// close it.
			if (exeFound)
			{
			    // LogoutTask uses whatever LogoffUrl _ubsOfxParams holds at this moment and logs
			    // any exception instead of throwing.
			    await LogoutTask(contract);

                count = 0;

                // Same bounded wait as above, again at most 7 delays of 500. Whatever this loop
                // leaves in exeFound, control goes on to InitAccessKey.
                do
				{
					await Task.Delay(500);
				} while ((exeFound = FindUak()) && ++count <= 6);
			}

			// Returns true without starting anything if the window is already present; otherwise
			// it searches for and launches the executable.
			var initResult = await InitAccessKey();

		    // The description text here differs from the one used when the port cannot be read, so
		    // the two failure causes can be told apart.
		    if (!initResult)
		    {
		        proxyStatus.Result.Status = ExeStatus.IspFatalError;
		        proxyStatus.Result.Result.ResultCode = 9;
		        proxyStatus.Result.Result.ResultDescription = "Cannot start Start Online Service";
                return proxyStatus;
		    }

		    // Polls GetUakPort up to 50 times with a 500 delay after each miss, about 25 seconds
		    // at most. Any value above zero counts as a valid port and stops the loop at once.
		    int port = 0;
		    count = 0;
			do
			{
                port = GetUakPort();
                if (port > 0)
                    break;
			    count++;
                await Task.Delay(500);
			} while (count < 50);

		    // A zero or negative port after every attempt means the proxy never reported one. Only
		    // the logGuid is logged, and the user-facing text comes from StringResource.UBS_UAK.
		    if (port <= 0)
		    {
                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\"",  logGuid);
                proxyStatus.Result.Result.ResultCode = 9;
                proxyStatus.Result.Result.ResultDescription = StringResource.UBS_UAK;
                proxyStatus.Result.Status = ExeStatus.IspFatalError;
                return proxyStatus;
            }

		    // Only this path sets Port, so callers must read it only when Status is IspContinue.
		    proxyStatus.Port = port;
		    proxyStatus.Result.Result.ResultCode = 0;
            proxyStatus.Result.Status = ExeStatus.IspContinue;

			return proxyStatus;
		}

		/// <summary>
		/// Runs the full login. It starts the proxy, builds the URLs, then runs phases 1 to 4 in
		/// order; each phase consumes the Dialog.GuiXml returned by the previous one. The first
		/// non-zero result code ends the call with IspFatalError. A missing or cancelled PIN ends
		/// it with IspTerminate. Status IspContinue is returned only when phase 4 yields code 0.
		/// </summary>
		public async Task<ExeResult> LoginTask(ContractDetailDTO contract, BatchLogDTO batchLog)
		{
			// One GUID per login ties together all log lines written by the proxy start and the
			// four phases.
			var logGuid = Guid.NewGuid().ToString();

			// Any status other than IspContinue is handed straight back to the caller, so no URLs
			// are set and no request is sent.
			var proxyStatus = await StartAccessKeyProxy(logGuid, contract);

		    if (proxyStatus.Result.Status != ExeStatus.IspContinue)
		        return proxyStatus.Result;

		    // These must be set before phase 1, because Post2Bank and Post2BankLogoutTask read the
		    // URLs from _ubsOfxParams rather than taking them as arguments.
		    _ubsOfxParams.Url = string.Format(UrlTemplate, proxyStatus.Port);
		    _ubsOfxParams.LogoffUrl = string.Format(LogoffUrlTemplate, proxyStatus.Port);

		    var exeResult = new ExeResult();

		    // Phase 1 sends a GET to the local URL. Its Dialog carries the GuiXml that phase 2
		    // fills with the contract number and PIN.
		    var establishConnexionResult = await AccessKeyLoginPhase1Task(logGuid);

		    var result = establishConnexionResult.GetResult();

		    var dialog = establishConnexionResult.Dialog;

		    // The dialog can be null, for example after a caught exception, so an empty name keeps
		    // the firmware check below from dereferencing it.
		    var dialogName = dialog != null ? dialog.GetDialogName() : string.Empty;

		    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"AccessKeyLoginPhase1Task\" ResultCode = \"{1}\" ResultDescription = \"{2}\"", logGuid, result.ResultCode, result.ResultDescription);

		    #region FirmwareUpdate

		    // Any phase-1 failure ends the login, including the firmware case. Code -10 together
		    // with dialog name ZticFWUpdate triggers the update request first, and that request's
		    // code and description replace the phase-1 ones.
		    if (result.ResultCode != 0)
		    {
		        // The access key asks for a firmware update
                if (result.ResultCode == -10 && dialogName == "ZticFWUpdate")
		        {
                    // The firmware dialog's GuiXml supplies the target path, which Post2Bank
                    // appends to FirmwareUpdateUrl.
                    var firmwareUpdateResult = await FirmwareUpdateTask(logGuid, new PseudoDialogFirmware(dialog.GuiXml));

		            var procResult = firmwareUpdateResult.GetResult();

		            exeResult.Result.ResultCode = procResult.ResultCode;
		            exeResult.Result.ResultDescription = procResult.ResultDescription;
		        }
		        else
		        {
                    exeResult.Result.ResultCode = result.ResultCode;
                    exeResult.Result.ResultDescription = result.ResultDescription;
		        }

                // Set after either branch, so even a successful firmware update returns
                // IspFatalError and the caller has to start a new login.
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }

            #endregion //FirmwareUpdate
            
            // The PIN is requested only after phase 1 succeeded, so the user is not prompted when
            // the proxy or dialog is unavailable.
            var code = await _dialogManager.GetCodeTask(QuestionType.Password, contract, batchLog, StringResource.CardPinDialogText, Guid.Empty);

		    // A null reply and an explicit cancel are both reported to the caller as a user
		    // cancellation; only the log line tells them apart.
		    if (code == null || code.IsCanceled)
		    {
                await FtxLogger.ErrorTask(LogType, "LogGuid = \"{0}\" Message = \"{1}\"", logGuid, code == null ? "PIN not received!" : "Session canceled by the user!");

                exeResult.Status = ExeStatus.IspTerminate;
		        // Returned as IspTerminate rather than IspFatalError, with code 99. The
		        // description is passed on exactly as written.
		        exeResult.Result.ResultDescription = "172*Session cancelled by the user.";
                exeResult.Result.ResultCode = 99;
                return exeResult;
            }
                
            // Uses the phase-1 dialog's GuiXml together with the raw contract number; phase 2
            // trims the contract number itself.
            var accessKeyLoginPhase2TaskResult = await AccessKeyLoginPhase2Task(logGuid, dialog.GuiXml, contract.Number, code.Code);

		    var procResult2 = accessKeyLoginPhase2TaskResult.GetResult();

		    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"AccessKeyLoginPhase2Task\" ResultCode = \"{1}\" ResultDescription = \"{2}\"", logGuid, procResult2.ResultCode, procResult2.ResultDescription);

		    if (procResult2.ResultCode != 0)
		    {
                exeResult.Result.ResultCode = procResult2.ResultCode;
                exeResult.Result.ResultDescription = procResult2.ResultDescription;
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }

		    // Phase 3 is built from the GuiXml of the dialog phase 2 returned, not from the
		    // phase-1 dialog.
		    var confirmContractAndPinResult = await AccessKeyLoginPhase3Task(logGuid, accessKeyLoginPhase2TaskResult.Dialog.GuiXml);

		    var procResult3 = confirmContractAndPinResult.GetResult();

		    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"AccessKeyLoginPhase3Task\" ResultCode = \"{1}\" ResultDescription = \"{2}\"", logGuid, procResult3.ResultCode, procResult3.ResultDescription);

		    if (procResult3.ResultCode != 0)
		    {
                exeResult.Result.ResultCode = procResult3.ResultCode;
                exeResult.Result.ResultDescription = procResult3.ResultDescription;
                exeResult.Status = ExeStatus.IspFatalError;
                return exeResult;
            }

		    // Phase 4 returns a plain Result rather than a wrapper with a Dialog, because it
		    // decides success from the HTTP status and redirect instead of a new dialog.
		    var accessKeyLoginPhase4Result = await AccessKeyLoginPhase4(logGuid, confirmContractAndPinResult.Dialog.GuiXml);

		    var procResult4 = accessKeyLoginPhase4Result;

		    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"AccessKeyLoginPhase4\" ResultCode = \"{1}\" ResultDescription = \"{2}\"", logGuid, procResult4.ResultCode, procResult4.ResultDescription);

		    exeResult.Result.ResultCode = procResult4.ResultCode;
		    exeResult.Result.ResultDescription = procResult4.ResultDescription;
		    // Only code 0 from phase 4 counts as logged in; any other code, including 9 and 99,
		    // maps to IspFatalError.
		    exeResult.Status = procResult4.ResultCode == 0 ?  ExeStatus.IspContinue : ExeStatus.IspFatalError;

		    // Reached after phase 4 whatever its result, marking the batch as needing no further
		    // user input. The earlier returns skip this call.
		    await BatchLogUtil.SetNoMoreUserInteractionTask(LogType, batchLog, FtxIntra, FtxLogger);
		    return exeResult;
		}
        #region Logout
        /// <summary>
        /// Sends the logoff GET and never throws: any exception is logged as fatal and swallowed.
        /// The response text is not inspected, so callers cannot tell whether the logoff worked.
        /// </summary>
        public async Task LogoutTask(ContractDetailDTO contract)
        {
            var logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered AccessKeyManager.LogoutTask", logGuid);
            // The returned XML is assigned but not used; only whether the call throws affects the
            // logging.
            try
            {
                var logoff = await Post2BankLogoutTask(logGuid);
            }
            catch (Exception exception)
            {
                // Capturing the exception only gives access to SourceException for logging; it is
                // never rethrown.
                var exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
                if (exceptionDispatchInfo.SourceException != null)
                {
                    await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "LogGuid = \"{0}\" Exception in AccessKeyManager.LogoutTask: ", logGuid);
                }
            }

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit AccessKeyManager.LogoutTask", logGuid);
        }

        /// <summary>
        /// Sends a GET to LogoffUrl with the same headers as the phase-1 request and returns the
        /// response's XmlData, or an empty string when the platform returns no response.
        /// </summary>
        private async Task<string> Post2BankLogoutTask(string logGuid)
        {
            var xml = string.Empty;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" GET Url = \"{1}\"", logGuid, _ubsOfxParams.LogoffUrl);

            var languageCode = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);

            // Method is Get with an empty Message; the platform call below is named Post but sends
            // whatever Method holds here.
            var httpWebRequestParLogout = new XHttpWebRequestPar
            {
                Method = HttpMethod.Get,
                AllowAutoRedirect = false,
                Url = _ubsOfxParams.LogoffUrl,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                ContentType = "application/x-www-form-urlencoded",
                Message = string.Empty,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _ubsOfxParams.UserAgent,
                Accept = "*/*",
                AcceptLanguage = languageCode,
                Expect100Continue = false
            };

            // Exceptions from the platform are not caught here; LogoutTask handles them.
            var xHttpWebResponseLogout = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestParLogout);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Response =\"{1}\"", logGuid, xHttpWebResponseLogout != null ? xHttpWebResponseLogout.XmlData : string.Empty);

            // A null response is logged as an empty body and returned as an empty string, never as
            // null.
            if (xHttpWebResponseLogout != null)
                xml = xHttpWebResponseLogout.XmlData;

            return xml;
        }
        #endregion //Logout

        #region AccessKeyLoginPhase1Task
        /// <summary>
        /// Wraps the phase-1 GET. On success the response string is parsed by
        /// EstablishConnectionResult. On any exception it returns a wrapper built from an empty
        /// string whose Result is replaced with code 99 and a description containing the logGuid
        /// and exception message.
        /// </summary>
        private async Task<EstablishConnectionResult> AccessKeyLoginPhase1Task(string logGuid)
        {
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            var procResult = new Contracts.BankProtocols.Result();

            try
            {
                var response = await Post2Bank(logGuid);
                // Returning inside the try means the logging and fallback below run only on the
                // exception paths.
                return new EstablishConnectionResult(response);
            }
            catch (WebException webException)
            {
                // WebException gets its own branch only so that its description names it; both
                // branches set code 99.
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(webException);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" WebException in AccessKeyManager.AccessKeyLoginPhase1Task: Message = \"{1}\"", logGuid, webException.Message);
            }
            catch (Exception exception)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in AccessKeyManager.AccessKeyLoginPhase1Task: Message = \"{1}\"", logGuid, exception.Message);
            }

            // Logged after the catch blocks so the exception and its stack appear once under the
            // logGuid, whichever branch caught it.
            if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "LogGuid = \"{0}\" Exception in AccessKeyManager.AccessKeyLoginPhase1Task: ", logGuid);
            }

            // The empty string gives the result object something to parse, and the object
            // initializer then replaces its Result, so GetResult() in LoginTask sees code 99.
            return new EstablishConnectionResult(string.Empty)
                        {
                            Result = procResult
                        };
        }
        #endregion //AccessKeyLoginPhase1Task

        #region FirmwareUpdate
        /// <summary>
        /// Same error-wrapping pattern as phase 1, but it sends the firmware dialog's target
        /// request and parses the reply as FirmwareUpdateResult. Exceptions become code 99 with a
        /// FirmwareUpdate description.
        /// </summary>
        private async Task<FirmwareUpdateResult> FirmwareUpdateTask(string logGuid, PseudoDialogFirmware dialog)
        {
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            var procResult = new Contracts.BankProtocols.Result();

            try
            {
                var response = await Post2Bank(logGuid, dialog);
                return new FirmwareUpdateResult(response);
            }
            catch (WebException webException)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(webException);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" WebException in AccessKeyManager.FirmwareUpdate: Message = \"{1}\"", logGuid, webException.Message);
            }
            catch (Exception exception)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in AccessKeyManager.FirmwareUpdate: Message = \"{1}\"", logGuid, exception.Message);
            }

            if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "LogGuid = \"{0}\" Exception in AccessKeyManager.FirmwareUpdate: ", logGuid);
            }

            return new FirmwareUpdateResult(string.Empty)
            {
                Result = procResult
            };
        }
        #endregion //FirmwareUpdate

        #region Post2Bank

        /// <summary>
        /// Phase-1 request: a GET to _ubsOfxParams.Url with an empty body. It returns the response
        /// XmlData, or an empty string when the platform returns null.
        /// </summary>
        private async Task<string> Post2Bank(string logGuid)
        {
            var xml = string.Empty;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" GET Url = \"{1}\"", logGuid, _ubsOfxParams.Url);

            var languageCode = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);

            // Automatic redirects are off, so a redirect reply comes back as is instead of being
            // followed to another page.
            var httpWebRequestParAccessKey = new XHttpWebRequestPar
            {
                Method = HttpMethod.Get,
                AllowAutoRedirect = false,
                Url = _ubsOfxParams.Url,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                ContentType = "application/x-www-form-urlencoded",
                Message = string.Empty,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _ubsOfxParams.UserAgent,
                Accept = "*/*",
                AcceptLanguage = languageCode,
                Expect100Continue = false
            };

            var xHttpWebResponseAccessKey = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestParAccessKey);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Response =\"{1}\"", logGuid, xHttpWebResponseAccessKey != null ? xHttpWebResponseAccessKey.XmlData : string.Empty);

            // Null responses are kept as an empty string, so EstablishConnectionResult always
            // receives non-null text.
            if (xHttpWebResponseAccessKey != null)
                xml = xHttpWebResponseAccessKey.XmlData;

            return xml;
        }

        /// <summary>
        /// Firmware variant of Post2Bank; it differs from the local GET only in the URL, which
        /// points at FirmwareUpdateUrl instead of the proxy port.
        /// </summary>
        private async Task<string> Post2Bank(string logGuid, PseudoDialogFirmware dialog)
        {
            var xml = string.Empty;

            // Plain string concatenation: if GetTarget returned /update, the URL would be
            // FirmwareUpdateUrl followed directly by /update, with no separator added.
            var url = FirmwareUpdateUrl + dialog.GetTarget();

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" GET Url = \"{1}\"", logGuid, url);

            var languageCode = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);

            var httpWebRequestParAccessKey = new XHttpWebRequestPar
            {
                Method = HttpMethod.Get,
                AllowAutoRedirect = false,
                Url = url,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                ContentType = "application/x-www-form-urlencoded",
                Message = string.Empty,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _ubsOfxParams.UserAgent,
                Accept = "*/*",
                AcceptLanguage = languageCode,
                Expect100Continue = false
            };

            var xHttpWebResponseAccessKey = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestParAccessKey);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Response =\"{1}\"", logGuid, xHttpWebResponseAccessKey != null ? xHttpWebResponseAccessKey.XmlData : string.Empty);

            if (xHttpWebResponseAccessKey != null)
                xml = xHttpWebResponseAccessKey.XmlData;

            return xml;
        }
        #endregion //Post2Bank

        #region AccessKeyLoginPhase2Task
        /// <summary>
        /// Phase 2 posts the contract number and PIN into the phase-1 dialog's form and parses the
        /// reply as SendContractNoAndPinResult. Exceptions inside the try become code 99 as in the
        /// other phases.
        /// </summary>
        private async Task<SendContractNoAndPinResult> AccessKeyLoginPhase2Task(string logGuid, string guiXml, string contractNumber, string cardPin)
        {
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            var procResult = new Contracts.BankProtocols.Result();

            // Strips whitespace from both ends of the contract number. This runs before the try
            // block, so a null contract number throws to LoginTask instead of becoming code 99.
            contractNumber = contractNumber.TrimStart().TrimEnd();

            try
            {
                var response = await Post2BankTask(logGuid, guiXml, contractNumber, cardPin);
                return new SendContractNoAndPinResult(response);
            }
            catch (WebException webException)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(webException);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" WebException in AccessKeyManager.AccessKeyLoginPhase2Task: Message = \"{1}\"", logGuid, webException.Message);
            }
            catch (Exception exception)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in AccessKeyManager.AccessKeyLoginPhase2Task: Message = \"{1}\"", logGuid, exception.Message);
            }

            if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "LogGuid = \"{0}\" Exception in AccessKeyManager.AccessKeyLoginPhase2Task: ", logGuid);
            }

            return new SendContractNoAndPinResult(string.Empty)
                        {
                            Result = procResult
                        };
        }

        /// <summary>
        /// Builds and sends the phase-2 POST. The request body carries the real contract number and
        /// PIN, while the log gets a masked copy.
        /// </summary>
        private async Task<string> Post2BankTask(string logGuid, string guiXml, string contractNumber, string cardPin)
        {
            var xml = string.Empty;

            // Target URL and form body both come from the dialog XML, so the post goes to whatever
            // address the previous response specified.
            var pseudoDialog = new PseudoDialogAccessKey(guiXml);

            var url = pseudoDialog.GetTarget();

            // This body holds the clear PIN; only the Message of the request below uses it, never
            // a log call.
            var contents = pseudoDialog.GetRequest(contractNumber, cardPin);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" POST Url = \"{1}\"", logGuid, url);

            // Masks each non-empty value with five asterisks and leaves empty ones empty, so the
            // log shows whether a value was supplied without revealing it.
            var hiddenContents = pseudoDialog.GetRequest(string.IsNullOrEmpty(contractNumber) ? string.Empty : "*****", string.IsNullOrEmpty(cardPin) ? string.Empty : "*****");

            var languageCode = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" HttpBody =\"{1}\"", logGuid, hiddenContents);

            var httpWebRequestParAccessKey = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                AllowAutoRedirect = false,
                Url = url,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                ContentType = "application/x-www-form-urlencoded",
                Message = contents,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _ubsOfxParams.UserAgent,
                Accept = "*/*",
                AcceptLanguage = languageCode,
                Expect100Continue = false
            };

            var xHttpWebResponseAccessKey = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestParAccessKey);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Response =\"{1}\"", logGuid, xHttpWebResponseAccessKey != null ? xHttpWebResponseAccessKey.XmlData : string.Empty);

            if (xHttpWebResponseAccessKey != null)
                xml = xHttpWebResponseAccessKey.XmlData;

            return xml;
        }
        #endregion// AccessKeyLoginPhase2Task

        #region AccessKeyLoginPhase3Task
        /// <summary>
        /// Phase 3 posts the phase-2 dialog's form with no user values and parses the reply as
        /// ConfirmContractAndPinResult. Its Dialog feeds phase 4.
        /// </summary>
        private async Task<ConfirmContractAndPinResult> AccessKeyLoginPhase3Task(string logGuid, string guiXml)
        {
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            var procResult = new Contracts.BankProtocols.Result();

            try
            {
                var response = await Post2BankTask(logGuid, guiXml);
                return new ConfirmContractAndPinResult(response);
            }
            catch (WebException webException)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(webException);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" WebException in AccessKeyManager.AccessKeyLoginPhase3Task: Message = \"{1}\"", logGuid, webException.Message);
            }
            catch (Exception exception)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in AccessKeyManager.AccessKeyLoginPhase3Task: Message = \"{1}\"", logGuid, exception.Message);
            }

            if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "LogGuid = \"{0}\" Exception in AccessKeyManager.AccessKeyLoginPhase3Task: ", logGuid);
            }

            return new ConfirmContractAndPinResult(string.Empty)
                        {
                            Result = procResult
                        };
        }

        /// <summary>
        /// Overload of the phase-2 sender for dialogs that need no filled-in fields: it posts
        /// GetRequest() as is and returns the XmlData or an empty string.
        /// </summary>
        private async Task<string> Post2BankTask(string logGuid, string guiXml)
        {
            var xml = string.Empty;

            var pseudoDialog = new PseudoDialogAccessKey(guiXml);

            var url = pseudoDialog.GetTarget();

            // No contract number or PIN goes into this body, so the body is logged unmasked below.
            var contents = pseudoDialog.GetRequest();

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" POST Url = \"{1}\"", logGuid, url);

            var languageCode = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);
             
            // Logged in full, unlike the masked body in the phase-2 overload.
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" HttpBody =\"{1}\"", logGuid, contents);

            var httpWebRequestParAccessKey = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                AllowAutoRedirect = false,
                Url = url,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                ContentType = "application/x-www-form-urlencoded",
                Message = contents,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _ubsOfxParams.UserAgent,
                Accept = "*/*",
                AcceptLanguage = languageCode,
                Expect100Continue = false
            };

            var xHttpWebResponseAccessKey = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestParAccessKey);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Response =\"{1}\"", logGuid, xHttpWebResponseAccessKey != null ? xHttpWebResponseAccessKey.XmlData : string.Empty);

            if (xHttpWebResponseAccessKey != null)
                xml = xHttpWebResponseAccessKey.XmlData;

            return xml;
        }
        #endregion //AccessKeyLoginPhase3Task

        #region AccessKeyLoginPhase4
        /// <summary>
        /// Phase 4 posts the phase-3 dialog and judges success from the raw response instead of
        /// parsing XML. A 200 reply with an empty body whose effective URL contains empty.html
        /// gives code 0. A 200 reply with an empty body and any other URL gives code 9. Exceptions
        /// give code 99.
        /// </summary>
        private async Task<Contracts.BankProtocols.Result> AccessKeyLoginPhase4(string logGuid, string guiXml)
        {
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            var procResult = new Contracts.BankProtocols.Result();

            try
            {
                var pseudoDialog = new PseudoDialogAccessKey(guiXml);

                // The dialog is parsed once and shared with the sender so that GetTarget below
                // returns the same URL that was posted to.
                var xHttpWebResponse = await Post2BankPhase4Task(logGuid, pseudoDialog);

                var url = pseudoDialog.GetTarget();

                // A null response throws here and is caught below as code 99.
                var statusCode = xHttpWebResponse.StatusCode;

                // Only an empty 200 reply is evaluated. A non-200 status or a reply with a body
                // falls out of the try and returns procResult without any code or description set
                // here.
                if (statusCode == HttpStatusCode.OK // 200
                        && string.IsNullOrEmpty(xHttpWebResponse.XmlData))
                {
                    // The redirect target, when present, replaces the posted URL as the address to
                    // check. Example: a redirect ending in /empty.html yields success even though
                    // the posted URL does not contain that name.
                    if (!string.IsNullOrEmpty(xHttpWebResponse.RedirectUrl))
                        url = xHttpWebResponse.RedirectUrl;

                    // Ordinal substring match, so case and culture do not change the result; any
                    // URL containing empty.html anywhere passes.
                    if (url.IndexOf("empty.html", StringComparison.Ordinal) >= 0)
                    {
                        await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"AccessKeyLoginPhase4 - Logged in.\" Url = \"{1}\"", logGuid, url);

                        procResult.ResultCode = 0;
                        procResult.ResultDescription = "Logged in.";

                        return procResult;
                    }

                    // An empty 200 reply that does not lead to empty.html is a rejected login;
                    // code 9 makes LoginTask return IspFatalError.
                    procResult.ResultCode = 9;
                    procResult.ResultDescription = "Log in failed.";

                    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Message = \"AccessKeyLoginPhase4 - Log in failed.\" Url = \"{1}\"", logGuid, url);

                    return procResult;
                }
            }
            catch (WebException webException)
            {
                // Same exception mapping as the other phases; LoginTask sees code 99 and reports
                // IspFatalError.
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(webException);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" WebException in AccessKeyManager.AccessKeyLoginPhase4: Message = \"{1}\"", logGuid, webException.Message);
            }
            catch (Exception exception)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(exception);
                procResult.ResultCode = 99;
                procResult.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in AccessKeyManager.AccessKeyLoginPhase4: Message = \"{1}\"", logGuid, exception.Message);
            }

            if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "LogGuid = \"{0}\" Exception in AccessKeyManager.AccessKeyLoginPhase4: ", logGuid);
            }

            // Reached after a caught exception, or when the reply was not an empty 200.
            return procResult;
        }

        /// <summary>
        /// Sends the phase-4 POST and returns the whole XHttpWebResponse, so that the caller can
        /// read StatusCode and RedirectUrl, not just XmlData.
        /// </summary>
        private async Task<XHttpWebResponse> Post2BankPhase4Task(string logGuid, PseudoDialogAccessKey dialog)
        {
            var url = dialog.GetTarget();

            var contents = dialog.GetRequest();

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" POST Url = \"{1}\"", logGuid, url);

            var languageCode = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" HttpBody =\"{1}\"", logGuid, contents);

            var httpWebRequestParAccessKey = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                //it needs to return the last redirect Url so we disable this feature 
                AllowAutoRedirect = false,
                Url = url,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                ContentType = "application/x-www-form-urlencoded",
                Message = contents,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _ubsOfxParams.UserAgent,
                Accept = "*/*",
                AcceptLanguage = languageCode,
                Expect100Continue = false
            };

            // May return null; in that case nothing is logged and the null is passed back to
            // AccessKeyLoginPhase4.
            var xHttpWebResponseAccessKey = await SpecificPlatform.HttpWebRequest.Post(httpWebRequestParAccessKey);

            if (xHttpWebResponseAccessKey != null)
            {
                await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" StatusCode = \"{1}\" RedirectUrl = \"{2}\" XmlData =\"{3}\"", logGuid,
                                            xHttpWebResponseAccessKey.StatusCode, xHttpWebResponseAccessKey.RedirectUrl, xHttpWebResponseAccessKey.XmlData);
            }

            // Unlike the other senders, this one does not turn a null response into an empty
            // value; the caller's exception handling covers it.
            return xHttpWebResponseAccessKey;
        }
        #endregion //AccessKeyLoginPhase4

        /// <summary>
        /// Ensures the proxy is running. If its window already exists it returns true at once.
        /// Otherwise it looks for the executable on successive drive letters, launches the first
        /// one found and waits for the redirector. It returns false when no executable is found,
        /// and otherwise whatever the start-and-wait call returns.
        /// </summary>
        public async Task<bool> InitAccessKey()
        {
            // An existing window is reused as is, so no path is searched and _serviceExePath keeps
            // its earlier value.
            if (!FindUak())
            {
                _isAccessKeyInUse = false;
                var exeList = @"{0}:\Start Online Service.exe";

                // Starts at C and advances one letter per pass, so the first drive holding the
                // executable wins and later drives are never checked.
                var ch = 'C';
                do
                {
                    var searchPath = string.Format(exeList, ch);

                    if (IsExeFoundTask(searchPath))
                    {
                        _serviceExePath = searchPath;
                        _isAccessKeyInUse = true;
                        break;
                    }
                } while (ch++ <= 'Z');

                // No drive matched, so nothing is started and StartAccessKeyProxy reports
                // IspFatalError with code 9.
                if (_isAccessKeyInUse == false)
                {
                    await FtxLogger.FatalTask(LogType, "Cannot find AccessKey ('Start Online Service.exe')");
                    return false;
                }

                // Passes 60000 as the timeout to the platform call, which launches the located
                // executable.
                return StartAndWait4Redirector(60000);
            }

            // Reached only when the window was already present at entry.
            _isAccessKeyInUse = true;
            return true;
        }

        /// <summary>
        /// Thin wrapper that launches _serviceExePath through the platform and reports whether the
        /// redirector came up within the timeout.
        /// </summary>
        private bool StartAndWait4Redirector(int timeout)
        {
            return SpecificPlatform.UbsUsbManager.StartAndWaitForRedirector(_serviceExePath, timeout);
        }

        /// <summary>
        /// The proxy counts as running exactly when the platform finds a window with this class
        /// name; StartAccessKeyProxy and InitAccessKey both rely on this check.
        /// </summary>
        private bool FindUak()
        {
            return SpecificPlatform.UbsUsbManager.FindWindowExt("WC-IBM-ZTIC-WINGUI_msg_only");
        }

        /// <summary>
        /// The platform call's outcome is not checked, so this always returns true;
        /// StartAccessKeyProxy relies on the polling after it to see whether the window went away.
        /// </summary>
        private bool TerminateAccessKey()
        {
            SpecificPlatform.UbsUsbManager.TerminateWindowExt("WC-IBM-ZTIC-WINGUI_msg_only");
            return true;
        }

        /// <summary>
        /// Used only by the drive-letter search in InitAccessKey to test each candidate path.
        /// </summary>
        private bool IsExeFoundTask(string searchPath)
        {
            return SpecificPlatform.UbsUsbManager.FileExists(searchPath);
        }

        /// <summary>
        /// Reads the port from the same window that FindUak looks for. StartAccessKeyProxy treats
        /// any value of zero or below as not ready yet and keeps polling.
        /// </summary>
        public int GetUakPort()
        {
            return SpecificPlatform.UbsUsbManager.GetPort("WC-IBM-ZTIC-WINGUI_msg_only");
        }
    }
}

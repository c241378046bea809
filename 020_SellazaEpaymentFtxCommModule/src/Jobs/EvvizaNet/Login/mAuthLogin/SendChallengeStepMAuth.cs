/*
 * Runs the mobile-app login challenge step. It polls the bank's next-step link for a session while
 * a photo-TAN QR challenge is shown to the user, then combines both outcomes into one login
 * result. Execute starts pollForSession without awaiting it and waits on the dialog. It then uses
 * the dialog's answer to set QuitPooling on the shared EvvizaNetDialogManager, so the poll loop
 * can stop early. The poller writes status, bank response and remaining attempts straight into the
 * EvvizaLoginResult that Execute returns.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login.mAuthLogin
{
    /// <summary>
    /// Login step of type eSendChallenge. The caller sets ChallengeId and LoginTimeout before
    /// calling Execute with the previous step's result, whose NextStepLink is the URL that gets
    /// polled.
    /// </summary>
    public class SendChallengeStepMAuth : LoginStepBase
    {
       #region Class properties
               
        /// <summary>
        /// Passed to GetPhotoTanChallenge to identify the QR challenge shown to the user.
        /// </summary>
        public string ChallengeId
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as a string and parsed with int.Parse in Execute, so a null or non-integer value
        /// throws there; it caps the number of pending replies the poll loop accepts.
        /// </summary>
        public string LoginTimeout
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public SendChallengeStepMAuth(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType, EvvizaNetContractDTO evvizaNetContractDto, string languageCode, string application, string version, EvvizaParams sellazaParams, IHelperManager specificPlatform)
            : base(dialogManager, ftxLogger, logType, evvizaNetContractDto, languageCode, application, version, sellazaParams, specificPlatform)
        {
            // The constructor only records the step type; every other argument goes to
            // LoginStepBase.
            this._stepType = LoginStepType.eSendChallenge;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns success only when polling saw HTTP 204. Otherwise the result carries the
        /// poller's error, which is replaced by a fatal error 99 when the dialog returned nothing,
        /// or by the dialog's own ExeResult when the user did not continue.
        /// </summary>
        public async override Task<EvvizaLoginResult> Execute(StateTransitionInfo info, EvvizaNetContractDTO evvizaContract, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem, EvvizaLoginResult lastLoginResult)
        {
            EvvizaLoginResult loginResult = new EvvizaLoginResult();
            EvvizaNetDialogManager customDialogManager = new EvvizaNetDialogManager(this._dialogManager.FtxIntraService, this._specificPlatform, _ftxLogger, _logType, batchLogDto, this._sellazaParams, lastLoginResult, this._dialogManager);

            await _ftxLogger.DebugTask(_logType, "starting pooling thread,  \"GET\" Url = \"{0}\"", lastLoginResult.NextStepLink);            
            // Not awaited here, so the first request is issued before the dialog opens and polling
            // goes on while the dialog is shown. Any exception from polling only surfaces at the
            // await further down.
            var poolingSessionTask = pollForSession(lastLoginResult.NextStepLink, loginResult, int.Parse(this.LoginTimeout), customDialogManager);

            var  challengeUserInput = await customDialogManager.GetPhotoTanChallenge(this.ChallengeId, "PhotoTan.000.png", evvizaContract.Contract, batchLogItem);
             
            // When the dialog manager reports a background close, QuitPooling is left untouched,
            // so the poll loop runs on until a 204, an error response or the timeout.
            if (!customDialogManager.BackgroundCloseDialog)
            {
                // Null input (scan failed) or any status other than IspContinue (user cancelled)
                // stops the poll loop the next time its while condition is checked. An iteration
                // already in progress still finishes.
                customDialogManager.QuitPooling = challengeUserInput == null || challengeUserInput.ExeResult.Status != ExeStatus.IspContinue;

                if (challengeUserInput == null)
                {
                    await _ftxLogger.FatalTask(_logType, "Not possible to scan QR-code");                    
                }
                else if (challengeUserInput.ExeResult.Status != ExeStatus.IspContinue)
                {
                    await _ftxLogger.DebugTask(_logType, "QR-code scan has been cancelled by the user.");
                }
            }

            // Waits for polling to end, after which loginResult holds the final status. The
            // returned entries are a text trace of requests and responses.
            List<string> entries = await poolingSessionTask;

            if (entries.Count > 0)
            {
                await _ftxLogger.DebugTask(_logType, "Logging the entries from ");                
            }

            // A 204 from the bank wins even if the user cancelled the dialog in the meantime.
            if (loginResult.ExeResult.Status == ExeStatus.IspContinue)
            {
                await this._ftxLogger.DebugTask(this._logType, "Authentication via mobile app was OK");
                return loginResult;
            }
            else
            {
                // Null input overrides any bank response the poller recorded with a fresh fatal
                // error 99. If the user continued but polling failed, for example by timeout, the
                // poller's result is kept as is.
                if (challengeUserInput == null)
                {
                    // Error al escanear el codigo qr
                    loginResult.ExeResult = new ExeResult();
                    loginResult.ExeResult.Status = ExeStatus.IspFatalError;

                    loginResult.ExeResult.Result = new Result();
                    loginResult.ExeResult.Result.ResultCode = 99;
                    loginResult.ExeResult.Result.ResultDescription = "Not possible to scan QR-code.Error!";
                }
                else if (challengeUserInput.ExeResult.Status != ExeStatus.IspContinue)
                {
                    // The user's cancel status and result replace the poller's IspTerminate
                    // result.
                    loginResult.ExeResult = challengeUserInput.ExeResult;
                }
                await _ftxLogger.DebugTask(_logType, "awaited pooling thread");
                return loginResult;
            }
        }

        /// <summary>
        /// Returns eSendChallenge, which is fixed in the constructor.
        /// </summary>
        public override LoginStepType GetStepType()
        {
            return this._stepType;
        }
             
        #endregion

        #region Protected methods

        /// <summary>
        /// Polls poolLink with GET and writes the outcome into loginResult, returning a text trace
        /// of the calls. A 204 means the session exists (IspContinue, code 0). HTTP 550 with bank
        /// id 10024 means the session is still pending and starts a one-second poll loop. Anything
        /// else ends with IspTerminate and code 99, plus the bank's id, message and remaining
        /// attempts when the body deserializes. loginResult.ExeResult and its Result are
        /// dereferenced without being created, so both must already exist.
        /// </summary>
        protected async Task<List<string>> pollForSession(string poolLink, EvvizaLoginResult loginResult, int timeout, EvvizaNetDialogManager customDialogManager)
        {
            List<string> entries = new List<string>();
            entries.Add(String.Format("SignPayment Method = \"GET\" Url = \"{0}\"", poolLink));

            // The same request parameters are reused for every poll.
            var httpPar = EvvizaNetJob.CreateHttpRequest(HttpMethod.Get, poolLink, 1000, String.Empty, this._sellazaParams);
            
            XHttpWebResponse response = await this._specificPlatform.HttpWebRequest.Get(httpPar);
                                    
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent)                //204
            {
                loginResult.ExeResult.Status = ExeStatus.IspContinue;
                loginResult.ExeResult.Result.ResultCode = 0;
                loginResult.ExeResult.Result.ResultDescription = "OK";
                entries.Add("Session created instantly. Returning");
                return entries;
            }
            else
            {
                // This is the default for every non-204 path; only a later 204 inside the loop
                // switches it back to IspContinue.
                loginResult.ExeResult.Status = ExeStatus.IspTerminate;
                loginResult.ExeResult.Result.ResultCode = 99;

                EvvizaResponse evvizaResponse = JsonConvert.DeserializeObject<EvvizaResponse>(response.XmlData);
                // Any status other than 550, or a 550 whose body does not deserialize, ends
                // polling right after the first request.
                if (response.StatusCode != (System.Net.HttpStatusCode)550 || evvizaResponse == null)
                {
                    if (evvizaResponse != null)
                    {
                        loginResult.ExeResult.BankResponse = new BankResponse();
                        loginResult.ExeResult.BankResponse.Code = evvizaResponse.id;
                        loginResult.ExeResult.BankResponse.Message = evvizaResponse.message;

                        if (evvizaResponse.response != null && evvizaResponse.response.authentication != null
                            && !string.IsNullOrEmpty(evvizaResponse.response.authentication.remainingAttempts))
                        {
                            loginResult.RemainingAttempts = evvizaResponse.response.authentication.remainingAttempts;
                        }
                    }
                    else
                    {
                        loginResult.ExeResult.Result.ResultDescription = "Not possible to create a session";
                    }

                    return entries;
                }

                int returnCode;
                entries.Add(String.Format("StatusCode = \"{0}\" Data =\"{1}\"", response.StatusCode.ToString(), response.XmlData));                                

                returnCode = int.Parse(evvizaResponse.id);

                // Only id 10024 is treated as pending and polled again; any other 550 id falls to
                // the else branch below.
                if (returnCode == 10024)
                {
                    int i = 0;
                    // Example: with timeout 3 and the bank answering 550/10024 every time, the
                    // loop runs with i = 0, 1 and 2. It makes three further GETs about a second
                    // apart, reaches i = 3 and exits, so four GETs are sent in all.
                    while (returnCode == 10024 && i < timeout && !customDialogManager.QuitPooling)
                    {
                        await Task.Delay(1000);
                        entries.Add(String.Format(" SignPayment Method = \"GET\" Url = \"{0}\"", poolLink));

                        response = await this._specificPlatform.HttpWebRequest.Get(httpPar);
                                            
                        // On success the method also fills a bank response of "0"/"OK", closes the
                        // "Identification" modal dialog and returns.
                        if (response.StatusCode == System.Net.HttpStatusCode.NoContent)                                //204
                        {
                            loginResult.ExeResult.Status = ExeStatus.IspContinue;
                            loginResult.ExeResult.Result.ResultCode = 0;
                            loginResult.ExeResult.Result.ResultDescription = "OK";
                            loginResult.ExeResult.BankResponse = new BankResponse();
                            loginResult.ExeResult.BankResponse.Code = "0";
                            loginResult.ExeResult.BankResponse.Message = "OK";

                            customDialogManager.CloseModalDialog("Identification");

                            return entries;
                        }
                        else if (response.StatusCode != (System.Net.HttpStatusCode)550)
                        {
                            evvizaResponse = JsonConvert.DeserializeObject<EvvizaResponse>(response.XmlData);
                            if (evvizaResponse != null)
                            {
                                loginResult.ExeResult.BankResponse = new BankResponse();
                                loginResult.ExeResult.BankResponse.Code = evvizaResponse.id;
                                loginResult.ExeResult.BankResponse.Message = evvizaResponse.message;

                                if (evvizaResponse.response != null && evvizaResponse.response.authentication != null
                                    && !string.IsNullOrEmpty(evvizaResponse.response.authentication.remainingAttempts))
                                {
                                    loginResult.RemainingAttempts = evvizaResponse.response.authentication.remainingAttempts;
                                }
                            }
                            else
                            {
                                loginResult.ExeResult.Result.ResultDescription = "Not possible to create a session";
                            }

                            return entries;
                        }
                        else
                        {       
                            // For a 550 reply, its id becomes the new returnCode, so a different
                            // id ends the loop on the next check while its bank details stay in
                            // loginResult. This branch is the only place i advances.
                            evvizaResponse = JsonConvert.DeserializeObject<EvvizaResponse>(response.XmlData);
                            if (evvizaResponse == null)
                            {
                                loginResult.ExeResult.Result.ResultDescription = "Not possible to create a session";
                                return entries;
                            }
                            returnCode = int.Parse(evvizaResponse.id);

                            loginResult.ExeResult.BankResponse = new BankResponse();
                            loginResult.ExeResult.BankResponse.Code = evvizaResponse.id;
                            loginResult.ExeResult.BankResponse.Message = evvizaResponse.message;

                            if (evvizaResponse.response != null && evvizaResponse.response.authentication != null
                                && !string.IsNullOrEmpty(evvizaResponse.response.authentication.remainingAttempts))
                            {
                                loginResult.RemainingAttempts = evvizaResponse.response.authentication.remainingAttempts;
                            }

                            entries.Add(String.Format("StatusCode = \"{0}\" Data =\"{1}\"", response.StatusCode.ToString(), response.XmlData));
                            i++;
                        }
                    }

                    // The timeout description is set only when i has reached timeout. Exits
                    // through QuitPooling or a non-10024 id before that keep IspTerminate with the
                    // last bank response.
                    if (i >= timeout)
                    {
                        loginResult.ExeResult.Result.ResultDescription = "Check challenge during login failed. Timeout reached.";
                        return entries;
                    }
                }
                else
                {
                    // For a 550 with an id other than 10024, the same body is parsed again and its
                    // id and message are stored; the status stays IspTerminate with code 99.
                    evvizaResponse = JsonConvert.DeserializeObject<EvvizaResponse>(response.XmlData);

                    if (evvizaResponse != null)
                    {
                        loginResult.ExeResult.BankResponse = new BankResponse();
                        loginResult.ExeResult.BankResponse.Code = evvizaResponse.id;
                        loginResult.ExeResult.BankResponse.Message = evvizaResponse.message;
                    }
                    else
                    {
                        loginResult.ExeResult.Result.ResultDescription = "Not possible to create a session";
                    }
                }
            }

            return entries;
        }

        #endregion
    }
}

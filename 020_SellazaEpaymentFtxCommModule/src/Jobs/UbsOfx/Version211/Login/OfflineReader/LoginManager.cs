/*
 * Logs a contract into the bank over HTTP in three form-driven steps, using a challenge/response
 * code that the user reads from an offline reader. LoginTask posts an empty form to the configured
 * URL and expects the contract-number form. It then posts the contract number and expects the
 * signing form. It shows the form's challenge to the user through the dialog manager, splits the
 * code the user enters into pairs of characters, and posts them as the final step. Each step
 * returns a LoginResultWithOfflineReader whose Result code decides whether LoginTask goes on. The
 * shared _url field follows each form's target, so LogoutTask posts its OFX request to the last
 * URL the login reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login.OfflineReader;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.UI;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using System.Runtime.ExceptionServices;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;


namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211.Login.OfflineReader
{
    /// <summary>
    /// Implements ILogin for the offline-reader login; errors from the bank steps come back as
    /// result codes, while errors from the user dialog propagate as exceptions.
    /// </summary>
    public class LoginManager : UbsBase, Contracts.BankProtocols.ILogin
    {
        /// <summary>
        /// Shows the challenge page to the user and returns the filled-in page; used only by
        /// GetCodeTask.
        /// </summary>
        private DialogManager _dialogManager;
        /// <summary>
        /// Connection settings: start URL, proxy and proxy credentials, user agent and language
        /// code, read by every request builder.
        /// </summary>
        private UbsOfxParams _ubsOfxParams;      
        /// <summary>
        /// Current post target: set from the parameters, then replaced by each dialog's target in
        /// Post2Bank(dialog, ...) and Post2BankChallenge, and read by SendChallenge and
        /// Post2BankTask.
        /// </summary>
        private string _url;

        /// <summary>
        /// The parameters must not be null, because their Url is read at once.
        /// </summary>
        public LoginManager(IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, UbsOfxParams ubsOfxParams, DialogManager dialogManager, IFtxIntraService ftxIntra)
            : base(ftxIntra, specificPlatform, ftxLogger, logType)
        {
            _ubsOfxParams = ubsOfxParams;
            _url = _ubsOfxParams.Url;
            _dialogManager = dialogManager;

        } // constructor.


        #region - ILogin implementation -

        public Task<Boolean> IsLoginRequiredTask()
        {
            throw new NotImplementedException();

        } // IsLoginRequiredTask.


        /// <summary>
        /// Runs the three login phases in order and stops at the first failure; codes 0, -1, 9 and
        /// 99 from the phases are copied into the result unchanged, together with any form error as
        /// BankResponse.
        /// </summary>
        public async Task<ExeResult> LoginTask(ContractDetailDTO contract, BatchLogDTO batchLog)
        {
            // A new ExeResult is filled in and returned on every path that does not throw; an
            // exception from the user dialog leaves this method.
            ExeResult result = new ExeResult();

            //Establish connection
            _url = _ubsOfxParams.Url;
            // EstablishConnection catches its own exceptions and turns them into code 99, so only
            // a non-zero code has to be checked here.
            LoginResultWithOfflineReader resultWithOfflineReader = await EstablishConnection();

            // Any failure to reach the contract-number form is fatal; the following steps all need
            // its dialog.
            if (resultWithOfflineReader.Result.ResultCode != 0)
            {
                result.Result.ResultCode = resultWithOfflineReader.Result.ResultCode;
                result.Result.ResultDescription = resultWithOfflineReader.Result.ResultDescription;
                result.BankResponse = resultWithOfflineReader.Error;
                result.Status = ExeStatus.IspFatalError;
                return result;
            }

            //Send contract number
            resultWithOfflineReader = await SendContractNumber(resultWithOfflineReader.Dialog, contract.Number);

            if (resultWithOfflineReader.Result.ResultCode != 0)
            {
                result.Result.ResultCode = resultWithOfflineReader.Result.ResultCode;
                result.Result.ResultDescription = resultWithOfflineReader.Result.ResultDescription;
                // -1 is the code used when the bank's form itself reports an error. That case and
                // every other code end the login as a fatal error.
                result.Status = resultWithOfflineReader.Result.ResultCode == -1 ? ExeStatus.IspFatalError : ExeStatus.IspFatalError;
                result.BankResponse = resultWithOfflineReader.Error;
                return result;
            }

            // The next steps read the challenge from this dialog and post to its target, so a
            // missing dialog stops the login with code 9.
            if (resultWithOfflineReader.Dialog == null)
            {
                result.Result.ResultCode = 9;
                result.Result.ResultDescription = "Unexpectedly pseudodialog is NULL.";
                result.Status = ExeStatus.IspFatalError;
                return result;
            }

            //Get challenge form dialog
            var challenge = resultWithOfflineReader.Dialog.GetChallenge();

            // One non-empty challenge part is enough to go on; a missing challenge or three empty
            // parts give code 99.
            if (challenge == null || (String.IsNullOrEmpty(challenge.Challenge1) && String.IsNullOrEmpty(challenge.Challenge2) && String.IsNullOrEmpty(challenge.Challenge3)))
            {
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = "Challenge is not received!";
                result.Status = ExeStatus.IspFatalError;
                return result;
            }

            //Get user input
            CodeResponse codeResponse = await GetCodeTask(contract, batchLog, challenge);

            // A cancel and a missing response both end the session with IspTerminate rather than a
            // fatal error, and are logged with different texts.
            if (codeResponse == null || codeResponse.IsCanceled)
            {
                await FtxLogger.ErrorTask(LogType, (codeResponse == null) ? "TAN / CODE not received!" : "Session canceled by the user!");

                result.Status = ExeStatus.IspTerminate;
                result.Result.ResultDescription = "172*Session cancelled by the user.";
                result.Result.ResultCode = 99;
                return result;
            }

            // Reached when the user pressed OK but the Code field was empty or not found on the
            // returned page.
            if (String.IsNullOrEmpty(codeResponse.Code))
            {
                await FtxLogger.ErrorTask(LogType, "TAN / CODE not received!");

                result.Status = ExeStatus.IspTerminate;
                result.Result.ResultDescription = "TAN / CODE not received!";
                result.Result.ResultCode = 99;
                return result;
            }

            //Get challenge response
            var challengeResponse = GetChallengeResponse(codeResponse.Code);

            //Send challenge and login
            LoginResultWithOfflineReader login = await SendChallenge(resultWithOfflineReader.Dialog, challengeResponse);

            // The code from SendChallenge decides the status: 0 continues the job, and any other
            // code (9, -1 or 99) is IspError, not IspFatalError.
            result.Result.ResultCode = login.Result.ResultCode;
            result.Result.ResultDescription = login.Result.ResultDescription;
            result.Status = login.Result.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspError;
            result.BankResponse = login.Error;



            // Only reached once the user has answered the challenge, whether or not the bank
            // accepted it; every earlier return skips this call.
            await BatchLogUtil.SetNoMoreUserInteractionTask(LogType, batchLog, FtxIntra, FtxLogger);

            return result;

        } // LoginTask.


        /// <summary>
        /// Builds the login page, waits for the user, and returns a CodeResponse holding either the
        /// entered code or IsCanceled; exceptions are logged and then rethrown.
        /// </summary>
        private async Task<CodeResponse> GetCodeTask(ContractDetailDTO contract, BatchLogDTO batchLog, Challenge challenge)
        {
            // The exception is kept so that it can be logged after the catch block and then
            // rethrown with its original stack trace.
            CodeResponse result = null; ExceptionDispatchInfo exceptionDispatchInfo = null;

            // For Challenge1 "12", Challenge2 "34" and Challenge3 "56" this gives "12 34 56" and
            // the second line gives "123456"; a null part adds nothing, so the spaced form may end
            // with blanks.
            String challengeWithSpace = challenge.Challenge1 + " " + challenge.Challenge2 + " " + challenge.Challenge3;
            String challengeWithoutSpace = challenge.Challenge1 + challenge.Challenge2 + challenge.Challenge3;

            // The format string receives the spaced challenge as {0} and the unspaced one as {1}.
            String message = String.Format(StringResource.CardPinDialogText, challengeWithSpace, challengeWithoutSpace);

            var metaXchange = new MetaXchangeDTO();
            // PageName and the item order set up here form the page layout; the input is read back
            // by the BankData and Code property names.
            metaXchange.MetaPage = new MetaDataPageDTO()
            {
                PageName = "Login",
                Title = StringResource.LoginTitleDialogText,
            };

            // Holds the same Item objects that are added to the separate buttons group below, so
            // Cancel and Default point to the same instances in both.
            metaXchange.Buttons = new MetaDataButtonsDTO
            {
                Items = new List<MetaDataChoiceDTO.Item>(),
                UseRadioButtons = false
            };

            metaXchange.MetaPage.Items = new List<MetaDataBaseDTO>();

            // Add Https Communication group
            metaXchange.MetaPage.Items.Add(new MetaDataBaseDTO()
            {
                Label = StringResource.HttpsCommunicationDialogText,
                InfoText = "UBS AG",
                IsReadOnly = true
            });

            // Add CommunicationType group
            metaXchange.MetaPage.Items.Add(new MetaDataBaseDTO()
            {
                Label = StringResource.CommunicationTypeDialogText,
                InfoText = "UBS e-banking",
                IsReadOnly = true
            });


            // Add notification text
            metaXchange.MetaPage.Items.Add(new MetaDataBaseDTO()
            {
                InfoText = StringResource.LoginWithTypeDialogText
            });

            // Add BankData group
            var bankData = new MetaDataGroupDTO()
            {
                Items = new List<MetaDataBaseDTO>(),
                PropertyName = "BankData",
            };
            // A label with no value, placed above the contract row.
            bankData.Items.Add(new MetaDataBaseDTO()
            {
                Label = StringResource.AccessPermissionDialogText
            });
            bankData.Items.Add(new MetaDataBaseDTO()
            {
                Label = StringResource.ContractDialogText,
                InfoText = contract.Number
            });

            // Shows the joined challenge as read-only text inside the input group.
            bankData.Items.Add(new MetaDataStringDTO()
            {
                Label = StringResource.InputDialogText,
                Data = challengeWithoutSpace,
                IsReadOnly = true
            });

            // The only editable field; its PropertyName "Code" is the key used to read the user's
            // answer back.
            bankData.Items.Add(new MetaDataStringDTO()
            {
                Label = StringResource.CodeDialogText,
                PropertyName = "Code",
            });


            // Add BankData group into the page
            metaXchange.MetaPage.Items.Add(bankData);

            // This group is added to the page items, while metaXchange.Buttons carries the same
            // Cancel and Default items for the converter.
            var buttons = new MetaDataButtonsDTO()
            {
                UseRadioButtons = false,
                Items = new List<MetaDataChoiceDTO.Item>()
            };

            var b2 = new MetaDataChoiceDTO.Item();
            // The cancel key is compared with the returned button key in the try block, so both
            // must use the same constant.
            b2.Key = MetaXchangeConverter.BUTTON_CANCEL_KEY;
            b2.Name = StringResource.CancelDialogText;
            buttons.Items.Add(b2);
            buttons.Cancel = b2;
            metaXchange.Buttons.Cancel = b2;

            // The variable is reused; the cancel item stays referenced by the lists and properties
            // it was given to.
            b2 = new MetaDataChoiceDTO.Item();
            b2.Key = MetaXchangeConverter.BUTTON_OK_KEY;
            b2.Name = "OK";
            buttons.Items.Add(b2);
            buttons.Default = b2;
            metaXchange.Buttons.Default = b2;

            // Add buttons group into the page
            metaXchange.MetaPage.Items.Add(buttons);


            // Add CommunicationText group
            {
                // A labelled group that holds only the formatted challenge message.
                var comText = new MetaDataGroupDTO()
                {
                    Items = new List<MetaDataBaseDTO>(),
                    Label = StringResource.Communication
                };

                comText.Items.Add(new MetaDataBaseDTO()
                {
                    InfoText = message
                });

                // Add communication group into the page
                metaXchange.MetaPage.Items.Add(comText);
            }



            MetaXchangeDTO userInput;
            try
            {
                // Returns the page as filled in by the user; Buttons.Data is read below to find
                // the pressed button.
                userInput = await _dialogManager.GetUserInputByFtxIntraTask(metaXchange, batchLog);

                // A missing button choice is treated the same as Cancel, so only an explicit
                // non-cancel choice reads the code.
                if (userInput.Buttons.Data != null && userInput.Buttons.Data.Key != MetaXchangeConverter.BUTTON_CANCEL_KEY)
                {
                    result = new CodeResponse();

                    // First throws when no BankData group comes back, which leads to the logging
                    // and rethrow below; a missing Code field just leaves Code null.
                    var data = userInput.MetaPage.Items.OfType<MetaDataGroupDTO>().First(d => d.PropertyName == "BankData").Items.OfType<MetaDataStringDTO>().FirstOrDefault(d => d.PropertyName == "Code");

                    if (data != null)
                    {
                        result.Code = data.Data;
                    }
                }
                else
                {
                    result = new CodeResponse();
                    result.IsCanceled = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog, including one from reading the page, is stored
                // here and rethrown after logging.
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);
            }

            if (exceptionDispatchInfo != null)
            {
                // Logs by batch log id rather than by this instance's LogType, then rethrows with
                // the original stack trace, so LoginTask gets the exception.
                await FtxLogger.FatalExceptionTask(LogType.LogByBatchLogId, exceptionDispatchInfo.SourceException, "Exception in GetUserInputTask: ");
                exceptionDispatchInfo.Throw();
            }

            await FtxLogger.DebugTask(LogType.LogByBatchLogId, "Exit GetUserInputTask");

            return result;

        } // GetCodeTask.


        /// <summary>
        /// Concatenate all challenges and identify challenge response0 (1 byte) through response3 (1 byte)
        /// </summary>
        private ChallengeResponse GetChallengeResponse(String code)
        {
            // Splits the code into runs of two characters from the start: "12345678" gives "12",
            // "34", "56", "78"; "12345" gives "12", "34" and the last "5" is dropped; a
            // ten-character code keeps only its first four pairs.
            var code2Number = Regex.Matches(code, ".{2}").Cast<System.Text.RegularExpressions.Match>()
                                    .Where(m => m.Success).Select(m => m.Value).ToList();

            // All four responses start as empty strings, so a short code leaves the rest empty
            // rather than null; Post2BankChallenge logs an empty response as empty.
            var challengeResponse = new ChallengeResponse();
            challengeResponse.Response1 = "";
            challengeResponse.Response2 = "";
            challengeResponse.Response3 = "";
            challengeResponse.Response4 = "";

            if (code2Number.Count > 0)
            {
                challengeResponse.Response1 = code2Number[0];
            }
            if (code2Number.Count > 1)
            {
                challengeResponse.Response2 = code2Number[1];
            }

            if (code2Number.Count > 2)
            {
                challengeResponse.Response3 = code2Number[2];
            }

            if (code2Number.Count > 3)
            {
                challengeResponse.Response4 = code2Number[3];
            }

            return challengeResponse;

        }


        /// <summary>
        /// First Phase (1. Establish Connection) of the Login process
        /// </summary>
        private async Task<LoginResultWithOfflineReader> EstablishConnection()
        {
            // Any exception becomes code 99 with the message, is logged once below, and is not
            // rethrown.
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            var result = new Result();

            try
            {
                // The first post has an empty body and goes to the configured URL; a null HTTP
                // response comes back as an empty string.
                var dialogText = await Post2Bank();

                // Built before the empty check, so the dialog is parsed even from an empty text.
                var resultLogin = new LoginResultWithOfflineReader(dialogText);

                // Setting code 99 here does not return; the form-name check still runs and may
                // replace the description with its own.
                if (string.IsNullOrEmpty(dialogText))
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "PseudoDialog is NULL!";
                }

                // Only the contract-number form counts as success; any other form name gives code
                // 99, while the parsed dialog is still returned.
                if (resultLogin.Dialog.GetDialogName() != "AuthGetContractNrDialog")
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "The form AuthGetContractNrDialog NOT received!";
                }

                // When neither check failed, the Result keeps the default code, which LoginTask
                // reads as success only when it is 0.
                resultLogin.Result = result;
                return resultLogin;

            } // try.

            catch (WebException wex)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(wex);

                result.ResultCode = 99;
                result.ResultDescription = string.Format("WebException in LoginManager.EstablishConnection: Message = \"{0}\"", wex.Message);
            }

            catch (Exception ex)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);

                result.ResultCode = 99;
                result.ResultDescription = string.Format("Exception in LoginManager.EstablishConnection: Message = \"{0}\"", ex.Message);
            }


            if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "Exception in LoginManager.EstablishConnection: ");
            }

            // On an exception, the caller gets an empty-text result that holds only the error code
            // and description.
            var error = new LoginResultWithOfflineReader(String.Empty);
            error.Result = result;
            return error;

        } // EstablishConnection.


        /// <summary>
        /// Second phase (2. Send Contract Number / Authorized Signatory number) of the login process
        /// </summary>
        private async Task<LoginResultWithOfflineReader> SendContractNumber(PseudoDialogWithOfflineReader dialog, String contractNumber)
        {
            // Follows the same pattern as EstablishConnection: checks overwrite one another, and
            // exceptions become code 99 without being rethrown.
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            var result = new Result();

            try
            {
                // This call moves _url to the current form's target, so later steps post to where
                // the bank's form points.
                var dialogText = await Post2Bank(dialog, contractNumber);

                if (string.IsNullOrEmpty(dialogText))
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "PseudoDialog is NULL!";
                }

                // Parsed even when the text is empty, so an empty reply may raise an exception
                // that ends in the catch blocks with code 99.
                var loginResult = new LoginResultWithOfflineReader(dialogText);

                if (loginResult.Dialog.GetDialogName() != "AuthSignDialog")
                {
                    result.ResultCode = 99;
                    result.ResultDescription = "The form AuthSignDialog NOT received!";
                }

                // Checked last, so an error reported by the form wins: a wrong form name that also
                // carries an error gives code -1 and the form's error text rather than 99.
                var error = loginResult.Dialog.GetError();
                if (error != null)
                {
                    result.ResultCode = -1;
                    result.ResultDescription = string.Format("ErrorCode = \"{0}\" ErrorMessage = \"{1}\"", error.Code, error.Message);
                    // The error object is kept so that LoginTask can return it to its caller as
                    // BankResponse.
                    loginResult.Error = error;
                }

                loginResult.Result = result;
                return loginResult;

            } // try.

            catch (WebException wex)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(wex);

                result.ResultCode = 99;
                result.ResultDescription = string.Format("WebException in LoginManager.SendContractNumber: Message = \"{0}\"", wex.Message);
            }

            catch (Exception ex)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);

                result.ResultCode = 99;
                result.ResultDescription = string.Format("Exception in LoginManager.SendContractNumber: Message = \"{0}\"", ex.Message);
            }


            if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "Exception in LoginManager.SendContractNumber: ");
            }

            var errorResult = new LoginResultWithOfflineReader(String.Empty);
            errorResult.Result = result;
            return errorResult;

        } // SendContractNumber.


        /// <summary>
        /// Third phase (3. Send the Challenge and log in) of the login process
        /// </summary>
        private async Task<LoginResultWithOfflineReader> SendChallenge(PseudoDialogWithOfflineReader dialog, ChallengeResponse response)
        {
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            // This start value is what the catch blocks fill in when the exception happens before
            // any later assignment.
            var result = new LoginResultWithOfflineReader(String.Empty);

            try
            {
                // Returns the raw HTTP response, not just its body, so that the status code and
                // redirect URL can be read here.
                var httpResponse = await Post2BankChallenge(dialog, response.Response1, response.Response2, response.Response3, response.Response4);

                // A null response means no answer was read, and gives code 9 rather than the 99
                // used for exceptions.
                if (httpResponse == null)
                {
                    result = new LoginResultWithOfflineReader(String.Empty);
                    result.Result = new Result();
                    result.Result.ResultCode = 9;
                    result.Result.ResultDescription = "Internal fatal error.";
                    return result;
                }

                // Success is recognised only by a 200 status with an empty body and a URL
                // containing "empty.html"; every other case goes to the failure block below.
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    if (String.IsNullOrEmpty(httpResponse.XmlData))
                    {
                        // Redirects are not followed by these requests, so the redirect target,
                        // when present, is checked in place of the posted URL.
                        String url = _url;

                        if (!String.IsNullOrEmpty(httpResponse.RedirectUrl))
                        {
                            url = httpResponse.RedirectUrl;
                        }

                        // For example, a redirect to ".../empty.html" with a 200 and no body gives
                        // code 0, "Logged in."
                        if (url.IndexOf("empty.html", StringComparison.Ordinal) != -1)
                        {
                            result = new LoginResultWithOfflineReader(String.Empty);
                            result.Result = new Result();
                            result.Result.ResultCode = 0;
                            result.Result.ResultDescription = "Logged in.";
                            return result;
                        }
                    }
                }

                {
                    // Any other response is a failure with code 9; when its body parses into a
                    // dialog that reports an error, the code becomes -1 with that error text.
                    result = new LoginResultWithOfflineReader(httpResponse.XmlData);
                    result.Result = new Result();
                    result.Result.ResultCode = 9;
                    result.Result.ResultDescription = "Login failed.";

                    if (result.Dialog != null)
                    {
                        // The form's error, if any, is kept in Error so that LoginTask can pass it
                        // on as BankResponse.
                        result.Error = result.Dialog.GetError();

                        if (result.Error != null)
                        {
                            result.Result.ResultCode = -1;
                            result.Result.ResultDescription = string.Format("ErrorCode = \"{0}\" ErrorMessage = \"{1}\"", result.Error.Code, result.Error.Message);
                        }
                    }
                }

                return result;

            } // try.

            catch (WebException wex)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(wex);
                // A new Result replaces whatever was set before the exception, so the returned
                // code is always 99 on this path.
                result.Result = new Result();
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = string.Format("WebException in LoginManager.SendChallenge: Message = \"{0}\"", wex.Message);
            }

            catch (Exception ex)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);
                result.Result = new Result();
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = string.Format("Exception in LoginManager.SendChallenge: Message = \"{0}\"", ex.Message);
            }

            if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "Exception in LoginManager.SendChallenge: ");
            }

            return result;

        } // SendChallenge.


        /// <summary>
        /// To get login html response of the bank server
        /// </summary>
        private async Task<String> Post2Bank()
        {
            // Logs _url, but posts to the configured Url; the two are equal here because LoginTask
            // resets _url just before this call.
            await FtxLogger.InfoTask(LogType, "POST Url = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\"", _url, _ubsOfxParams.HttpProxy, _ubsOfxParams.HttpProxyUser);

            // The Accept-Language value comes from the configured language code and is built the
            // same way for every request in this class.
            var languageHeaderValue = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);

            // Form-encoded POST with an empty body; redirects are not followed and proxy
            // credentials are sent only when a proxy user is set.
            XHttpWebRequestPar request = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                AllowAutoRedirect = false,
                Url = _ubsOfxParams.Url,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                ProxyCredentials = String.IsNullOrEmpty(_ubsOfxParams.HttpProxyUser) ? null : new NetworkCredential(_ubsOfxParams.HttpProxyUser, _ubsOfxParams.HttpProxyPassword),
                Timeout = null,
                ContentType = "application/x-www-form-urlencoded",
                Message = string.Empty,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _ubsOfxParams.UserAgent,
                Accept = "*/*",
                AcceptLanguage = languageHeaderValue,
                KeepAlive = false,
                ProtocolVersion = "Version10",
                ConnectionLimit = Int32.MaxValue
            };

            // The platform's request helper does the HTTP work; a null response is handled below
            // as an empty body.
            var response = await SpecificPlatform.HttpWebRequest.Post(request);

            await FtxLogger.InfoTask(LogType, "StatusCode = \"{0}\" RedirectUrl = \"{1}\" HttpDump = \"{2}\"", response != null ? response.StatusCode.ToString() : String.Empty, response != null ? response.RedirectUrl : String.Empty, response != null ? response.HttpDump : String.Empty);

            // The caller cannot tell a null response from an empty body, since both give an empty
            // string.
            return response != null ? response.XmlData : String.Empty;
        }


        /// <summary>
        /// To get login html response of the bank server
        /// </summary>
        private async Task<String> Post2Bank(PseudoDialogWithOfflineReader dialog, String contractNumber)
        {
            String dialogRequest;
            String languageHeaderValue;

            // Changes the shared _url, so the next challenge post and any later logout go to this
            // form's target unless a later step moves it again.
            _url = dialog.GetTarget();

            // Builds the form body with the real contract number; the logged copy below is built
            // from the same form with a mask.
            dialogRequest = dialog.GetRequest(contractNumber);

            await FtxLogger.InfoTask(LogType, "POST Url = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\"", _url, _ubsOfxParams.HttpProxy, _ubsOfxParams.HttpProxyUser);

            // The masked body puts "*****" in place of a non-empty contract number so that the
            // number does not reach the log; an empty number stays empty.
            String responseToPrint = dialog.GetRequest(string.IsNullOrEmpty(contractNumber) ? string.Empty : "*****");

            languageHeaderValue = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);

            await FtxLogger.InfoTask(LogType, "HttpBody =\"{0}\"", responseToPrint);

            XHttpWebRequestPar request = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                AllowAutoRedirect = false,
                Url = _url,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                ProxyCredentials = String.IsNullOrEmpty(_ubsOfxParams.HttpProxyUser) ? null : new NetworkCredential(_ubsOfxParams.HttpProxyUser, _ubsOfxParams.HttpProxyPassword),
                Timeout = null,
                ContentType = "application/x-www-form-urlencoded",
                Message = dialogRequest,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _ubsOfxParams.UserAgent,
                Accept = "*/*",
                AcceptLanguage = languageHeaderValue,
                KeepAlive = false,
                ProtocolVersion = "Version10",
                ConnectionLimit = Int32.MaxValue
            };

            // The same settings as the first post, but sent to the form's target with the form
            // body.
            var response = await SpecificPlatform.HttpWebRequest.Post(request);

            // Logs the full response body in addition to the status, redirect and dump.
            await FtxLogger.InfoTask(LogType, "StatusCode = \"{0}\" RedirectUrl = \"{1}\" HttpDump = \"{2}\" Response =\"{3}\"", response != null ? response.StatusCode.ToString() : String.Empty, response != null ? response.RedirectUrl : String.Empty, response != null ? response.HttpDump : String.Empty, response != null ? response.XmlData : String.Empty);

            return response != null ? response.XmlData : String.Empty;

        } // Post2Bank.


        /// <summary>
        /// To receive the final response of login html form
        /// </summary>
        private async Task<XHttpWebResponse> Post2BankChallenge(PseudoDialogWithOfflineReader dialog, String response1, String response2, String response3, String response4)
        {
            String dialogRequest;
            String languageHeaderValue;

            // Sets _url to the signing form's target, which SendChallenge uses as a fallback when
            // no redirect URL comes back.
            _url = dialog.GetTarget();

            // The four two-character responses fill the signing form in order; empty ones are
            // passed as empty strings.
            dialogRequest = dialog.GetRequest(response1, response2, response3, response4);

            await FtxLogger.InfoTask(LogType, "POST Url = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\"", _url, _ubsOfxParams.HttpProxy, _ubsOfxParams.HttpProxyUser);

            // Each non-empty response is masked as "****" and each empty one stays empty, so the
            // log shows how many parts were sent without showing them.
            String responseToPrint = dialog.GetRequest(string.IsNullOrEmpty(response1) ? string.Empty : "****",
                string.IsNullOrEmpty(response2) ? string.Empty : "****",
                string.IsNullOrEmpty(response3) ? string.Empty : "****",
                string.IsNullOrEmpty(response4) ? string.Empty : "****");
            languageHeaderValue = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);

            await FtxLogger.InfoTask(LogType, " HttpBody =\"{0}\"", responseToPrint);

            XHttpWebRequestPar request = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                AllowAutoRedirect = false,
                Url = _url,
                ProxyUrl = _ubsOfxParams.HttpProxy,
                ProxyCredentials = String.IsNullOrEmpty(_ubsOfxParams.HttpProxyUser) ? null : new NetworkCredential(_ubsOfxParams.HttpProxyUser, _ubsOfxParams.HttpProxyPassword),
                Timeout = null,
                ContentType = "application/x-www-form-urlencoded",
                Message = dialogRequest,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = _ubsOfxParams.UserAgent,
                Accept = "*/*",
                AcceptLanguage = languageHeaderValue,
                KeepAlive = false,
                ProtocolVersion = "Version10",
                ConnectionLimit = Int32.MaxValue
            };

            // The response is returned whole, even when null, and SendChallenge handles the null
            // case.
            var response = await SpecificPlatform.HttpWebRequest.Post(request);

                        await FtxLogger.InfoTask(LogType, "StatusCode = \"{0}\" RedirectUrl = \"{1}\" HttpDump = \"{2}\" Response =\"{3}\"", response != null ? response.StatusCode.ToString() : String.Empty, response != null ? response.RedirectUrl : String.Empty, response != null ? response.HttpDump : String.Empty, response != null ? response.XmlData : String.Empty);

            return response;

        } // Post2BankChallenge.


        /// <summary>
        /// To get response of logout
        /// </summary>
        private async Task<String> Post2BankTask(OfxLogOutRequest request)
        {
            // The OFX request is serialised as UTF-8 XML and sent as the body with the
            // application/x-ofx content type.
            var xml = XmlUtil.Serialize(request, Encoding.UTF8);
            await FtxLogger.InfoTask(LogType, "POST Url = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" RequestMessage = \"{3}\"", _url, _ubsOfxParams.HttpProxy, _ubsOfxParams.HttpProxyUser, xml);

            var languageHeaderValue = GetLanguageHeaderValue(_ubsOfxParams.LanguageCode);

            // Posts to the current _url, which after a login is the last form target and not the
            // configured start URL; the user agent is the fixed constant, not the configured one.
            XHttpWebRequestPar request2 = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                AllowAutoRedirect = false,
                Url = _url,
                ProxyUrl = _ubsOfxParams.HttpProxy, 
                ProxyCredentials = String.IsNullOrEmpty(_ubsOfxParams.HttpProxyUser) ? null : new NetworkCredential(_ubsOfxParams.HttpProxyUser, _ubsOfxParams.HttpProxyPassword),
                Timeout = null,
                ContentType = "application/x-ofx",
                Message = xml,
                RequestEncoding = Encoding.UTF8,
                ResponseEncoding = Encoding.UTF8,
                UserAgent = UbsOfxConstants.USER_AGENT,
                Accept = "*/*",
                AcceptLanguage = languageHeaderValue,
                KeepAlive = false,
                ProtocolVersion = "Version10",
                ConnectionLimit = Int32.MaxValue
            };

            var response = await SpecificPlatform.HttpWebRequest.Post(request2);

            await FtxLogger.InfoTask(LogType, "StatusCode = \"{0}\" RedirectUrl = \"{1}\" HttpDump = \"{2}\" Response =\"{3}\"", response != null ? response.StatusCode.ToString() : String.Empty, response != null ? response.RedirectUrl : String.Empty, response != null ? response.HttpDump : String.Empty, response != null ? response.XmlData : String.Empty);

            // The logout response body is returned, but LogoutTask discards it.
            return response != null ? response.XmlData : String.Empty;

        } // Post2BankTask.


        /// <summary>
        /// To logout the user
        /// </summary>
        public async Task LogoutTask(ContractDetailDTO contract)
        {
            // Logout never throws from its body: any exception is logged as fatal and then
            // swallowed, so callers cannot tell whether logout worked.
            ExceptionDispatchInfo exceptionDispatchInfo = null;
            await FtxLogger.DebugTask(LogType, "Entered LoginManager.LogoutTask");

            try
            {
                OfxLogOutRequest logOutRequest = new OfxLogOutRequest();
                logOutRequest.SignOnMsgsRqV1 = new SignonRequestMessageSetV1();
                // The request is built from the contract number and the connection parameters; a
                // null contract throws here and is caught below.
                logOutRequest.SignOnMsgsRqV1.SignOnRequest = new SignonRequest(contract.Number, _ubsOfxParams, true);

                // Only the sending matters here; the bank's reply is not read.
                await Post2BankTask(logOutRequest);
            }
            catch (Exception ex)
            {
                exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);
            }

            if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
            {
                await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException, "Exception in LoginManager.LogoutTask ");
            }

            await FtxLogger.DebugTask(LogType, "Exit LoginManager.LogoutTask");

        } // LogoutTask.
        
        #endregion - ILogin implementation -

    } // class LoginManager.




} // namespace.

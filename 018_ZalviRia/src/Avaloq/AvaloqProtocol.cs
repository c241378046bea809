/*
 * Runs an e-banking session against the bank for file transfers. Settings come first (base URL,
 * proxy, client certificate), then a login through the SOAP authenticator, then REST uploads and
 * downloads. Login state lives in _authenticator and the two cookies: DoPartialLogin makes a fresh
 * authenticator, SubmitMTan continues on that same one, and ToResult sets the cookies only when
 * the login succeeds. Execute refuses every command until the authentication cookie exists, and
 * Logout clears all three fields. Changing the base URL or the proxy drops the authenticator, so a
 * login in progress has to start again.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Avaloq;
using ZalviRia.Avaloq.Commands;
using ZalviRia.Avaloq.Types;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Avaloq
{
    /// <summary>
    /// Avaloq e-banking: the login runs over the authenticator SOAP service (user and password,
    /// then a token or a matrix challenge, with a choice by the user where the bank asks for one);
    /// uploads and downloads then run as REST commands with the session's cookies. A failed login
    /// reports the authenticator's result number as StatusCode and, for a challenge, the credential
    /// type to answer with as RequiredChallengeType.
    /// </summary>
    public class AvaloqProtocol : IAvaloqManager
    {
        private Func<string, int, object[], Task<bool>> _logDelegate;
        /// <summary>
        /// The URL is kept with a scheme and without a trailing slash, because the authenticator
        /// path and the command paths are appended to it.
        /// </summary>
        private string _baseUrl = string.Empty;
        /// <summary>
        /// SetCertificateData loads the certificate once; it is then sent by the SOAP authenticator
        /// and by every REST request handler.
        /// </summary>
        private X509Certificate2 _certificate;
        private IWebProxy _proxy;
        /// <summary>
        /// The authenticator exists from the start of a login until Logout or a settings change;
        /// its own CookieContainer keeps the SOAP session across successive authenticate calls.
        /// </summary>
        private AuthenticatorService _authenticator;
        /// <summary>
        /// Holds the name from the last login, which SubmitMTan and the user-facing messages reuse.
        /// </summary>
        private string _user = string.Empty;
        /// <summary>
        /// Both cookies are set only on a successful login, and Execute hands them to each REST
        /// command.
        /// </summary>
        private Cookie _authenticationCookie;
        private Cookie _xrsfCookie;

        public void SetLogDelegate(Func<string, int, object[], Task<bool>> LogDelegate)
        {
            _logDelegate = LogDelegate;
        }

        public void SetCertificateData(string path, string password)
        {
            _certificate = new X509Certificate2(path, password);
        }

        /// <summary>
        /// The bank's host name; https is used unless the value names its own scheme.
        /// </summary>
        public void SetBaseUrl(string url)
        {
            _baseUrl = (url.Contains("://") ? url : "https://" + url).TrimEnd('/');
            // An authenticator already made points at the old URL, so it is dropped and the next
            // login makes a new one.
            _authenticator = null;
        }

        public string GetExecutingPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        public void SetUpProxy(string proxyIp, string proxyPort, string proxyUser, string proxyPassword)
        {
            // An empty port gives the IP alone; otherwise the address is "ip:port".
            var proxy = new WebProxy(string.IsNullOrEmpty(proxyPort) ? proxyIp : proxyIp + ":" + proxyPort);
            if (!string.IsNullOrEmpty(proxyUser))
            {
                proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
            }
            _proxy = proxy;
            _authenticator = null;
        }

        public async Task<IAvaloqResult> DoLogin(string username, string password, ILogger logger)
        {
            // No input handler is passed, so a bank that asks for a choice ends this login with
            // the choice-required result.
            return await DoPartialLogin(username, password, logger, null, Guid.Empty);
        }

        /// <summary>
        /// Where the bank wants a choice (login type, phone number), userInputHandler asks the user
        /// for it; without a handler, or when the user chooses nothing, the login stops there.
        /// </summary>
        public async Task<IAvaloqResult> DoPartialLogin(string username, string passwords, ILogger logger, IUserInputHandler userInputHandler, Guid batchLogId)
        {
            await logger.Debug("Entered AvaloqProtocol.DoPartialLogin");
            try
            {
                _user = username;
                // The new authenticator starts with an empty cookie container, so nothing from an
                // earlier attempt carries over.
                _authenticator = CreateAuthenticator();
                var response = await Authenticate(new credential { type = credentialType.USER_PASSWORD, user = username, password = passwords });
                // Answering one choice can lead to another choice request, so this repeats until
                // the bank answers with something else.
                while ((response.result == resultType.USER_CHOICE_REQUIRED || response.result == resultType.MTAN_NUMBER_CHOICE_REQUIRED) && userInputHandler != null)
                {
                    bool loginType = response.result == resultType.USER_CHOICE_REQUIRED;
                    // A null choice list is sent as empty; the last two arguments name the prompt
                    // for a login type or for a phone number.
                    short choice = await userInputHandler.SelectUserChoiceTask(response.choices ?? new string[0], batchLogId,
                        loginType ? "LoginType" : "PhoneNumber", loginType ? "PleaseSelectLoginType" : "PleaseSelectPhoneNumber");
                    // A negative choice means the user picked nothing; the loop ends and ToResult
                    // reports the choice-required result.
                    if (choice < 0)
                    {
                        break;
                    }
                    // The follow-up credential carries only the selected index, with no user or
                    // password.
                    response = await Authenticate(new credential { type = credentialType.SELECTION, selection = choice });
                }
                return await ToResult(response, logger);
            }
            catch (Exception ex)
            {
                await logger.DebugException("Error in AvaloqProtocol.DoPartialLogin", ex);
                // No exception leaves the login; the caller sees StatusCode -1 with the
                // exception's message.
                return new AvaloqResult { StatusCode = -1, Message = ex.Message };
            }
        }

        public async Task<IAvaloqResult> SubmitMTan(string mTan, ILogger logger, int requiredChallengeType)
        {
            await logger.Debug("Entered AvaloqProtocol.SubmitMTan");
            try
            {
                // SubmitMTan answers a challenge from DoPartialLogin on this instance; without one
                // this throws, and the catch below turns that into StatusCode -1.
                if (_authenticator == null)
                {
                    throw new InvalidOperationException("No login in progress.");
                }
                // requiredChallengeType is the RequiredChallengeType of the last result, cast back
                // to credentialType (TOKEN or CHALLENGE_RESPONSE); the answer goes in the token
                // field for both.
                var response = await Authenticate(new credential { type = (credentialType)requiredChallengeType, user = _user, token = mTan });
                return await ToResult(response, logger);
            }
            catch (Exception ex)
            {
                await logger.DebugException("Error in AvaloqProtocol.SubmitMTan", ex);
                return new AvaloqResult { StatusCode = -1, Message = ex.Message };
            }
        }

        public async Task<IAvaloqResult> UploadFile(string dtaFilePath, string adviceOption, ILogger logger, string language)
        {
            return await Upload(new UploadCommand { FullPath = dtaFilePath }, adviceOption, logger, language);
        }

        public async Task<IAvaloqResult> UploadFile(byte[] fileContents, string adviceOption, ILogger logger, string language)
        {
            return await Upload(new UploadCommand { FileContents = fileContents }, adviceOption, logger, language);
        }

        public async Task<IAvaloqResult> UploadFile(byte[] fileContents, string adviceOption, string responseFilePath, ILogger logger, string language)
        {
            var result = await Upload(new UploadCommand { FileContents = fileContents, ResponseFilePath = responseFilePath }, adviceOption, logger, language);
            // The response is written only when the command returned data and a path was given; an
            // existing file is overwritten.
            if (result.ResultData != null && !string.IsNullOrEmpty(responseFilePath))
            {
                File.WriteAllBytes(responseFilePath, result.ResultData);
            }
            return result;
        }

        public async Task<IAvaloqResult> DownloadFile(string fileType, string dateFrom, string dateTo, string afpLang, string accountNumber, ILogger logger, string downloadFullPath)
        {
            // The file type names the command and is also appended to the download path to form
            // its URL.
            var command = new DownloadCommand
            {
                COMMAND_URL = AvaloqPaths.Download + fileType,
                Command = fileType,
                Start = dateFrom,
                End = dateTo,
                Lang = afpLang,
                IBAN = accountNumber,
                DownloadPath = downloadFullPath
            };
            return await Execute(command, logger);
        }

        public void Logout(ILogger logger)
        {
            try
            {
                if (_authenticator != null)
                {
                    // A failing server logout is only logged, so the local state below is cleared
                    // in every case.
                    _authenticator.logout();
                }
            }
            catch (Exception ex)
            {
                // Logout is synchronous, so it waits for the async logger call here.
                logger.DebugException("Error in AvaloqProtocol.Logout", ex).Wait();
            }
            _authenticator = null;
            _authenticationCookie = null;
            _xrsfCookie = null;
        }

        private AuthenticatorService CreateAuthenticator()
        {
            // This throws inside DoPartialLogin's try block, so a missing URL surfaces as
            // StatusCode -1.
            if (string.IsNullOrEmpty(_baseUrl))
            {
                throw new InvalidOperationException("No base URL set for the bank.");
            }
            // The cookie container keeps the server's cookies between calls, including the
            // XSRF-TOKEN that ToResult reads after a successful login.
            var authenticator = new AuthenticatorService(_baseUrl + AvaloqPaths.Authenticator) { CookieContainer = new CookieContainer() };
            if (_proxy != null)
            {
                authenticator.Proxy = _proxy;
            }
            if (_certificate != null)
            {
                authenticator.ClientCertificates.Add(_certificate);
            }
            return authenticator;
        }

        private Task<authenticationResult> Authenticate(credential credential)
        {
            // The field is copied first, so the background call uses the authenticator that is
            // current now even if the field is reset meanwhile; Task.Run moves the blocking SOAP
            // call off the caller's thread.
            var authenticator = _authenticator;
            return Task.Run(() => authenticator.authenticate(credential));
        }

        /// <summary>
        /// A successful login takes the session for the REST commands: its id as the
        /// authentication cookie and the bank's XSRF-TOKEN cookie.
        /// </summary>
        private async Task<IAvaloqResult> ToResult(authenticationResult response, ILogger logger)
        {
            await logger.Debug("Authenticator result: " + response.result);
            // StatusCode starts as the authenticator's result number; only success replaces it,
            // with 200.
            var result = new AvaloqResult { StatusCode = (int)response.result };
            switch (response.result)
            {
                case resultType.SUCCESSFUL:
                    var authenticator = _authenticator;
                    // The session id becomes a JSESSIONID cookie for the bank's host, with path
                    // "/".
                    string sessionId = await Task.Run(() => authenticator.getSession());
                    var uri = new Uri(_baseUrl);
                    _authenticationCookie = new Cookie("JSESSIONID", sessionId, "/", uri.Host);
                    Cookie xsrf = authenticator.CookieContainer.GetCookies(new Uri(authenticator.Url))["XSRF-TOKEN"];
                    // If the server sent no XSRF-TOKEN cookie, the cookie is still made, with an
                    // empty value.
                    _xrsfCookie = new Cookie("XSRF-TOKEN", xsrf == null ? string.Empty : xsrf.Value, "/", uri.Host);
                    result.StatusCode = 200;
                    result.Message = StringResource.LoginOK;
                    break;
                case resultType.TOKEN_REQUIRED:
                case resultType.NEXT_TOKEN_REQUIRED:
                    // SubmitMTan answers both token results with a TOKEN credential.
                    result.RequiredChallengeType = (int)credentialType.TOKEN;
                    result.Message = StringResource.TokenRequired;
                    break;
                case resultType.MATRIX_CHALLENGE:
                case resultType.INDEX_CHALLENGE:
                case resultType.STRING_CHALLENGE:
                    result.RequiredChallengeType = (int)credentialType.CHALLENGE_RESPONSE;
                    // The challenge text reaches the caller as UTF-8 bytes in ResultData; a
                    // missing challenge gives an empty array.
                    result.ResultData = Encoding.UTF8.GetBytes(response.challenge ?? string.Empty);
                    result.Message = string.Format(StringResource.EnterMatrixChallenge, _user);
                    break;
                case resultType.CREDENTIAL_NOT_ASSIGNED:
                    result.Message = string.Format(StringResource.CredentialNotAssigned, _user);
                    break;
                case resultType.USER_INVALID:
                    result.Message = string.Format(StringResource.UserIsInvalid, _user);
                    break;
                case resultType.USER_NOT_FOUND:
                    result.Message = string.Format(StringResource.UserNotFound, _user);
                    break;
                case resultType.USER_LOCKED:
                    result.Message = StringResource.UserLocked;
                    break;
                case resultType.PASSWORD_WRONG:
                case resultType.PASSWORD_WRONG_TRY_AGAIN:
                    result.Message = StringResource.WrongPassword;
                    break;
                case resultType.TOKEN_WRONG:
                    result.Message = StringResource.WrongToken;
                    break;
                case resultType.TOKEN_WRONG_TRY_AGAIN:
                    result.Message = StringResource.WrongTokenTryAgain;
                    break;
                case resultType.TOKEN_EXPIRED:
                    result.Message = StringResource.TokenExpired;
                    break;
                case resultType.RESPONSE_TO_CHALLENGE_WRONG:
                case resultType.RESPONSE_TO_CHALLENGE_WRONG_MATRIX_CHALLENGE:
                    result.Message = StringResource.MatrixChallenge;
                    break;
                // Reached when the choice loop in DoPartialLogin stopped, either for lack of a
                // handler or because the user chose nothing.
                case resultType.USER_CHOICE_REQUIRED:
                case resultType.MTAN_NUMBER_CHOICE_REQUIRED:
                    result.Message = StringResource.UserChoiceRequired;
                    break;
                default:
                    // Any other result keeps its number in StatusCode and gets a generic message.
                    result.Message = StringResource.Unspecified;
                    break;
            }
            return result;
        }

        private async Task<IAvaloqResult> Upload(UploadCommand command, string adviceOption, ILogger logger, string language)
        {
            // The upload URL, advice option and language are set here for all three UploadFile
            // overloads.
            command.COMMAND_URL = AvaloqPaths.Upload;
            command.AdviceOption = adviceOption;
            command.Language = language;
            return await Execute(command, logger);
        }

        private async Task<IAvaloqResult> Execute(BaseCommand command, ILogger logger)
        {
            // Before a successful login no request is sent; the result is StatusCode -1.
            if (_authenticationCookie == null)
            {
                return new AvaloqResult { StatusCode = -1, Message = StringResource.Error };
            }
            command.Logger = logger;
            command.AuthenticationCookie = _authenticationCookie;
            command.XRSFCookie = _xrsfCookie;
            // BuildRequest supplies the handler, and the certificate and proxy are added to it
            // afterwards, so the command does not need to know them.
            var handler = command.BuildRequest(_baseUrl);
            if (_certificate != null)
            {
                handler.ClientCertificates.Add(_certificate);
            }
            if (_proxy != null)
            {
                handler.Proxy = _proxy;
            }
            // A new client is made for each command, and disposing it also disposes the handler it
            // owns.
            using (var client = new HttpClient(handler))
            {
                return await command.ExecuteCommand(client);
            }
        }
    }
}

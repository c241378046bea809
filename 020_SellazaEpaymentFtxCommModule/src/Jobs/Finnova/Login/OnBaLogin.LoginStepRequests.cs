/*
 * Runs a two-step bank login over HTTP GET and turns each plain-text XML reply into a typed
 * response with a numeric result code. Each public entry method calls a private Post2Bank method
 * and then a Get...Response parser. The Post2Bank method builds the query URL from FinnovaParams
 * (scheme, host, XSA or authen path), logs it, sends it through SpecificPlatform.HttpWebRequest
 * and returns the reply text. The parser reads tags by substring extraction and maps STATUS to
 * ResultCode: 0 for success, a positive code for a bank error, and -1 when an exception was
 * caught. No state is kept in this file between step 1 and step 2; step 2 sends only bank,
 * language and the TAN.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using ZalviRia.ServiceContracts.Data;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login
{
    public partial class OnBaLogin : LoginBase
    {
        /// <summary>
        /// Entry point for step 1 when only the contract id is sent. Any exception from the request
        /// or the parsing is caught, logged as fatal and turned into a response with ResultCode -1,
        /// so the caller gets a result object instead of an exception.
        /// </summary>
        public async Task<LoginStep1WithoutPwdResponse> LoginStep1WithoutPwd(string logGuid, string contractId)
        {
            try
            {
                // The raw reply text is handed straight to the parser; when the platform returned
                // no response object it arrives as an empty string.
                var loginStep1WithoutPWD = await Post2BankLoginStep1WithoutPwd(logGuid, contractId);
                return GetLoginStep1WithoutPwdResponse(loginStep1WithoutPWD);
            }
            catch (Exception ex)
            {
                // The captured info wraps the caught exception, so its SourceException is the same
                // exception that is then logged.
                var exInfo = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
                var result = new LoginStep1WithoutPwdResponse
                {
                    Result = new Result
                    {
                        ResultCode = -1,
                        ResultDescription =
                                String.Format(
                                    "LogGuid = \"{0}\" Exception in StandardLogin.LoginStep1Task: Message = \"{1}\"",
                                    logGuid, ex.Message),
                    },
                };



                if (exInfo.SourceException != null)
                {
                    await FtxLogger.FatalExceptionTask(LogType, exInfo.SourceException,
                                                "LogGuid = \"{0}\" Exception in StandardLogin.LoginStep1Task: ", logGuid);
                }

                return result;
            }
           
        }

        /// <summary>
        /// Same pattern as the step 1 call without password, but the password goes into the request
        /// and the reply is read by the with-password parser, which also reports ResultCode 14 when
        /// the bank asks for the initial password to be changed.
        /// </summary>
        public async Task<LoginStep1WithPwdResponse> LoginStep1WithPwd(string logGuid, string contractId, string password)
        {
            try
            {
                var loginStep1WithPWD = await Post2BankLoginStep1WithPwd(logGuid, contractId, password);
                return GetLoginStep1WithPwdResponse(loginStep1WithPWD);
            }
            catch (Exception ex)
            {
                var exInfo=System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
                var result = new LoginStep1WithPwdResponse
                {
                    Result = new Result
                    {
                        ResultCode = -1,
                        ResultDescription =
                                String.Format(
                                    "LogGuid = \"{0}\" Exception in StandardLogin.LoginStep1WithPwd: Message = \"{1}\"",
                                    logGuid, ex.Message),
                    },
                };


                if (exInfo.SourceException!=null)
                {
                    await FtxLogger.FatalExceptionTask(LogType, exInfo.SourceException,
                                                "LogGuid = \"{0}\" Exception in StandardLogin.LoginStep1WithPwd: ", logGuid);
                }


                return result;
            }
        }

        /// <summary>
        /// Post
        /// </summary>
        /// <param name="logGuid">LogGuid</param>
        /// <param name="contractId">ContractId</param>
        private async Task<string> Post2BankLoginStep1WithoutPwd(string logGuid, string contractId)
        {
            // The scheme is "http" unless FinnovaParams.IsHttps is set.
            var schema = "http";
            if (FinnovaParams.IsHttps) schema = "https";

            // The query values are inserted as given, with no escaping of contractId, so it must
            // already be valid in a URL query.
            var parameters = String.Format(
                "FUNCTION={0}&BANK={1}&LANGUAGE={2}&VERTRAG={3}",
                "LOGON_STEPONE",
                FinnovaParams.BankShortName,
                "german",
                contractId);

            // IsInUseXsaLogin picks the path: WEB_XSA_LOGIN/autologin.eval when true,
            // authen/autologin.eval otherwise. The same choice is repeated in the other two
            // request builders.
            var url = FinnovaParams.IsInUseXsaLogin ? "{0}://{1}/WEB_XSA_LOGIN/autologin.eval?{2}" : "{0}://{1}/authen/autologin.eval?{2}";
            url = string.Format(url,
                schema,
                FinnovaParams.Url,
                 parameters);

            // This request uses ISO-8859-1 for both directions, while the password and TAN
            // requests below use ISO-8859-15.
            var requestResponseEncoding = System.Text.Encoding.GetEncoding("ISO-8859-1");

            // The full URL is logged as is, which is possible here because it holds no password.
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\"", logGuid, url);

            var xHttpWebRequestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Get,
                Url = url,
                Message = string.Empty,
                RequestEncoding = requestResponseEncoding,
                ResponseEncoding = requestResponseEncoding,
            };



            // The request is described as GET with an empty message body, even though the platform
            // call is named Post.
            var webResponse=await SpecificPlatform.HttpWebRequest.Post(xHttpWebRequestPar);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, webResponse?.XmlData??string.Empty);

            // A null response becomes an empty string, so the parser finds no STATUS and returns
            // ResultCode 1.
            var loginStep1WithPWD = webResponse != null ? webResponse.XmlData : string.Empty;

            return loginStep1WithPWD;
        }



        /// <summary>
        /// Post
        /// </summary>
        /// <param name="logGuid">LogGuid</param>
        /// <param name="contractId">ContractId</param>
        private async Task<string> Post2BankLoginStep1WithPwd(string logGuid, string contractId, string password)
        {
            // Builds two strings: the real request URL carrying the password, and a separate log
            // copy in which the password is replaced.
            var schema = "http";
            if (FinnovaParams.IsHttps) schema = "https";
            // The password passes through TextUtil.FullEncode with the ISO-8859-1 charset name
            // before it is put into the PASSWORT parameter. The contract id is not encoded.
            var parameters = String.Format(
                "FUNCTION={0}&BANK={1}&LANGUAGE={2}&VERTRAG={3}&PASSWORT={4}",
                "LOGON_STEPONE",
                FinnovaParams.BankShortName,
                "german",
                contractId,
                TextUtil.FullEncode("ISO-8859-1",password));

            var url = FinnovaParams.IsInUseXsaLogin ? "{0}://{1}/WEB_XSA_LOGIN/autologin.eval?{2}" : "{0}://{1}/authen/autologin.eval?{2}";
            url = string.Format(url,
                schema,
                FinnovaParams.Url,
                 parameters);

            // Unlike the no-password request, this one declares ISO-8859-15 as the content type
            // charset and uses it to encode the request and decode the reply.
            const string iso885915 = "ISO-8859-15";
            var messageUrl = FinnovaParams.IsInUseXsaLogin ? "{0}://{1}/WEB_XSA_LOGIN/autologin.eval" : "{0}://{1}/authen/autologin.eval";
            messageUrl = string.Format(messageUrl,
                schema,
                FinnovaParams.Url);


            var requestResponseEncoding = System.Text.Encoding.GetEncoding(iso885915);
            // Only this masked copy is written to the log: PASSWORT shows "xxx" when a password
            // was given and stays empty when it was null or empty.
            var requestMessage = string.Format("{0}?FUNCTION={1}&BANK={2}&LANGUAGE={3}&VERTRAG={4}&PASSWORT={5}",
                messageUrl,
                "LOGON_STEPONE",
                FinnovaParams.BankShortName,
                "german",
                contractId,
                string.IsNullOrEmpty(password)?string.Empty:"xxx");

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" RequestMessage = \"{1}\"", logGuid, requestMessage);

            var xHttpWebRequestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Get,
                Url = url,
                Accept = "*/*",
                ContentType = string.Format("text/plain; charset={0}",iso885915),
                Message = string.Empty,
                RequestEncoding = requestResponseEncoding,
                ResponseEncoding = requestResponseEncoding,
            };

            var webResponse= await SpecificPlatform.HttpWebRequest.Post(xHttpWebRequestPar);
            
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, webResponse?.XmlData ?? string.Empty);

            var loginStep1WithPWD = webResponse != null ? webResponse.XmlData : string.Empty;

            return loginStep1WithPWD;
        }

        /// <summary>
        /// Entry point for step 2: sends the TAN and maps the reply, or any exception, to a
        /// LoginStep2Response. The exception message text is built the same way as in step 1, with
        /// ResultCode -1.
        /// </summary>
        public async Task<LoginStep2Response> LoginStep2(string logGuid, string tan)
        {
            try
            {
                var loginStep2 = await Post2Bank_FinnovaLogin_Step2(logGuid, tan);
                return GetLoginStep2Response(loginStep2);
            }
            catch (Exception ex)
            {
                var exInfo=System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
                var result = new LoginStep2Response
                {
                    Result = new Result
                    {
                        ResultCode = -1,
                        ResultDescription =
                                String.Format(
                                    "LogGuid = \"{0}\" Exception in StandardLogin.LoginStep1Task: Message = \"{1}\"",
                                    logGuid, ex.Message),
                    },
                };

                

                if (exInfo.SourceException!=null)
                {
                    await FtxLogger.FatalExceptionTask(LogType, exInfo.SourceException,
                                                "LogGuid = \"{0}\" Exception in StandardLogin.LoginStep1Task: ", logGuid);
                }

                return result;
            }
        }

        /// <summary>
        /// Post
        /// </summary>
        /// <param name="logGuid">LogGuid</param>
        private async Task<string> Post2Bank_FinnovaLogin_Step2(string logGuid, string tan)
        {

            var schema = "http";
            if (FinnovaParams.IsHttps) schema = "https";

            // The TAN is escaped with Uri.EscapeDataString and then spaces are turned from %20
            // into "+". For example, "12 34" becomes "12+34" and "a&b" becomes "a%26b".
            var requestMessageUnencoded = string.Format(
                                            "FUNCTION={0}&BANK={1}&LANGUAGE={2}&SECURID={3}",
                                            "LOGON_STEPTWO",
                                            FinnovaParams.BankShortName,
                                            "german",
                                            Uri.EscapeDataString(tan).Replace("%20", "+"));

            // The escaped query is used twice: it is appended to the URL and it is also set as the
            // request Message below.
            var url = FinnovaParams.IsInUseXsaLogin ? "{0}://{1}/WEB_XSA_LOGIN/autologin.eval?{2}" : "{0}://{1}/authen/autologin.eval?{2}";
            url = string.Format(url,
                schema,
                FinnovaParams.Url,
                requestMessageUnencoded);

            // This log copy uses the same path choice, but SECURID shows "xxx" for a non-empty TAN
            // and nothing for a null or empty TAN.
            var messageUrl = FinnovaParams.IsInUseXsaLogin ? "{0}://{1}/WEB_XSA_LOGIN/autologin.eval?FUNCTION={2}&BANK={3}&LANGUAGE={4}&SECURID={5}" : "{0}://{1}/authen/autologin.eval?FUNCTION={2}&BANK={3}&LANGUAGE={4}&SECURID={5}";
            messageUrl = string.Format(messageUrl,
                schema,
                FinnovaParams.Url,
            "LOGON_STEPTWO",
            FinnovaParams.BankShortName,
            "german",
            string.IsNullOrEmpty(tan)?string.Empty:"xxx");


            var iso885915 = System.Text.Encoding.GetEncoding("ISO-8859-15");

            var requestResponseEncoding = iso885915;
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" RequestMessage = \"{1}\"", logGuid, messageUrl);


            // Unlike step 1, this request sets a fixed UserAgent and puts the query in Message.
            var xHttpWebRequestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Get,
                Url = url,
                Message = requestMessageUnencoded,
                RequestEncoding = requestResponseEncoding,
                ResponseEncoding = requestResponseEncoding,
                UserAgent = "CONTOSO FTX",
            };

            var webResponse= await SpecificPlatform.HttpWebRequest.Post(xHttpWebRequestPar);

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, webResponse?.XmlData ?? string.Empty);

            var loginStep2 = webResponse != null ? webResponse.XmlData : string.Empty;

            return loginStep2;

        }

        /// <summary>
        /// generate the response for login step 1 without password
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private LoginStep1WithoutPwdResponse GetLoginStep1WithoutPwdResponse(String xml)
        {
            // ResultCode starts at 1, so a reply without STATUS, including an empty reply, returns
            // as a failure with ErrMsg as its description.
            LoginStep1WithoutPwdResponse response = new LoginStep1WithoutPwdResponse();

            response.Result = new Result();
            response.Result.ResultCode = 1;

            response.Status = StringUtil.ExtractSubString(xml, "<STATUS>", "</STATUS>");
            // Status "-2098" is rewritten to "I0000", so the reply then follows the success branch
            // below and gets ResultCode 0.
            if (response.Status == "-2098")//"-2098 Quote from FINNOVA_INI is missing"
            {
                response.Status = "I0000";
            }

            response.ErrMsg = StringUtil.ExtractSubString(xml, "<ERR_MSG>", "</ERR_MSG>");
            response.Result.ResultDescription = response.ErrMsg;

            if (string.IsNullOrEmpty(response.Status))
                return response;

            // ChallengeId is reset to empty before any branch is taken, so a reply with a non-I
            // status returns an empty ChallengeId rather than null.
            response.ChallengeId = string.Empty;

            // Any status starting with "I" counts as a success, except the case handled next.
            if (response.Status.StartsWith("I"))
            {
                int step1Code = 0;
                // The digits after the first letter are parsed, and a parse failure leaves 0. For
                // example, "I0001" gives 1 and "I0000" gives 0.
                int.TryParse(response.Status.Substring(1), out step1Code);
                if (step1Code == 1)
                {
                    response.PwdNeeded = StringUtil.ExtractSubString(xml, "<PWD_NEEDED>", "</PWD_NEEDED>");
                    if (string.IsNullOrEmpty(response.PwdNeeded))
                    {
                        response.Result.ResultCode = 1;

                        return response;
                    }
                }

                // successfully login
                response.Result.ResultCode = 0;
                response.ContractInhaber = StringUtil.ExtractSubString(xml, "<INHABER>", "</INHABER>");
                response.ContractId = StringUtil.ExtractSubString(xml, "<VERTRAG>", "</VERTRAG>");
                response.DateLastLogin = StringUtil.ExtractSubString(xml, "<LOGIN_DT>", "</LOGIN_DT>");
                response.TokenType = StringUtil.ExtractSubString(xml, "<TOKENTYPE>", "</TOKENTYPE>");
                // PWD_NEEDED is read again here, so for I0001 it holds the value already checked
                // above.
                response.PwdNeeded = StringUtil.ExtractSubString(xml, "<PWD_NEEDED>", "</PWD_NEEDED>");

                // A TOKENTYPE starting with "G" takes the challenge from STLPOS and also fills the
                // STLLAST and STLDATE fields. Any other token type, including an empty one, takes
                // the challenge from CHALLENGE.
                if (!string.IsNullOrEmpty(response.TokenType) && response.TokenType.StartsWith("G"))
                {
                    response.ChallengeId = StringUtil.ExtractSubString(xml, "<STLPOS>", "</STLPOS>");
                    response.StrlPosLastLogin = StringUtil.ExtractSubString(xml, "<STLLAST>", "</STLLAST>");
                    response.StrlDate = StringUtil.ExtractSubString(xml, "<STLDATE>", "</STLDATE>");
                }
                else
                {
                    response.ChallengeId = StringUtil.ExtractSubString(xml, "<CHALLENGE>", "</CHALLENGE>");
                }
            }
            else
            {
                // For any other leading letter the digits become the result code, raised to at
                // least 1. For example, "E1234" gives 1234, and "E0000" or an unparsable "Ex"
                // gives 1, so an error is never reported as 0.
                int code = 0;
                int.TryParse(response.Status.Substring(1), out code);
                response.Result.ResultCode = Math.Max(1, code);
            }

            return response;
        }

        /// <summary>
        /// generate the response for login step 1 with password
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private LoginStep1WithPwdResponse GetLoginStep1WithPwdResponse(String xml)
        {
            LoginStep1WithPwdResponse response = new LoginStep1WithPwdResponse();

            response.Result = new Result();
            response.Result.ResultCode = 1;

            response.Status = StringUtil.ExtractSubString(xml, "<STATUS>", "</STATUS>");
            if (response.Status == "-2098")//"-2098 Quote from FINNOVA_INI is missing"
            {
                // -2098 Quote from FINNOVA_INI is missing
                response.Status = "I0000";
            }

            response.ErrMsg = StringUtil.ExtractSubString(xml, "<ERR_MSG>", "</ERR_MSG>");
            response.Result.ResultDescription = response.ErrMsg;

            if (string.IsNullOrEmpty(response.Status))
                return response;

            // This plays the same role as ChallengeId in the no-password parser: it is empty
            // unless the success branch fills it.
            response.Challenge = string.Empty;

            if (response.Status.StartsWith("I"))
            {
                int step1Code = 0;
                int.TryParse(response.Status.Substring(1), out step1Code);
                // With a password, status I0001 always stops here with ResultCode 14 and a German
                // prompt to change the initial password. No contract, token or challenge data is
                // read.
                if (step1Code == 1)
                {
                    response.Result.ResultCode = 14;
                    response.Result.ResultDescription = "Initialpasswort muss geändert werden: Bitte neues Passwort eingeben.";

                    return response;
                }

                // successfully login
                response.Result.ResultCode = 0;
                response.ContractInhaber = StringUtil.ExtractSubString(xml, "<INHABER>", "</INHABER>");
                response.ContractId = StringUtil.ExtractSubString(xml, "<VERTRAG>", "</VERTRAG>");
                response.DateLastLogin = StringUtil.ExtractSubString(xml, "<LOGIN_DT>", "</LOGIN_DT>");

                response.TokenType = StringUtil.ExtractSubString(xml, "<TOKENTYPE>", "</TOKENTYPE>");
                response.PwdNeeded = StringUtil.ExtractSubString(xml, "<PWD_NEEDED>", "</PWD_NEEDED>");

                // The token-type split is the same as in the no-password parser, but the value
                // goes into Challenge.
                if (!string.IsNullOrEmpty(response.TokenType) && response.TokenType.StartsWith("G"))
                {
                    response.Challenge = StringUtil.ExtractSubString(xml, "<STLPOS>", "</STLPOS>");
                    response.StrlPosLastLogin = StringUtil.ExtractSubString(xml, "<STLLAST>", "</STLLAST>");
                    response.StrlDate = StringUtil.ExtractSubString(xml, "<STLDATE>", "</STLDATE>");
                }
                else
                {
                    // This is the only extraction in the file that passes an explicit 0 as a
                    // fourth argument to ExtractSubString.
                    response.Challenge = StringUtil.ExtractSubString(xml, "<CHALLENGE>", "</CHALLENGE>", 0);
                }
            }
            else
            {
                // A non-I status maps to max(1, digits after the first character), the same as in
                // the no-password parser.
                int code = 0;
                int.TryParse(response.Status.Substring(1), out code);
                response.Result.ResultCode = Math.Max(1, code);
            }

            return response;
        }

        /// <summary>
        /// generate the response for login step 2
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private LoginStep2Response GetLoginStep2Response(String xml)
        {
            LoginStep2Response response = new LoginStep2Response();

            // Step 2 has no status rewrite and reads no challenge data. Only STATUS and ERR_MSG
            // decide the result.
            response.Status = StringUtil.ExtractSubString(xml, "<STATUS>", "</STATUS>");
            response.ErrMsg = StringUtil.ExtractSubString(xml, "<ERR_MSG>", "</ERR_MSG>");

            response.Result = new Result();
            response.Result.ResultCode = 1;
            response.Result.ResultDescription = response.ErrMsg;

            // The checks run in this order: any "I" status means success (0); then an ERR_MSG
            // containing "Streichlistencode falsch." gives 12, checked with an ordinal,
            // case-sensitive match; then the code parsed from the status. The ERR_MSG check comes
            // before the status, so it wins over a numeric status.
            if (!string.IsNullOrEmpty(response.Status) && response.Status.StartsWith("I"))
            {
                response.Result.ResultCode = 0;
            }
            else if (!string.IsNullOrEmpty(response.ErrMsg) && response.ErrMsg.IndexOf("Streichlistencode falsch.", StringComparison.Ordinal) != -1)
            {
                response.Result.ResultCode = 12;
            }
            else if (!string.IsNullOrEmpty(response.Status))
            {
                int code = 0;
                // For example, status "E0042" gives 42, while "E0000" or a status with no digits
                // is raised to 1.
                int.TryParse(response.Status.Substring(1), out code);
                response.Result.ResultCode = Math.Max(1, code);
            }

            return response;
        }
    }

}

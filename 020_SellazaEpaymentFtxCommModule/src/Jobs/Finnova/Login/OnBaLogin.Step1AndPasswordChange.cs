namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login
{
    using System;
    using System.Text;
    using System.Threading.Tasks;
    using Sellaza.Epayment.Ftx.CommModule.Common.Util;
    using Contracts.BankProtocols;
    using Contracts.BankProtocols.Finnova;
    using ZalviRia.ServiceContracts.Data;
    using Sellaza.Epayment.Ftx.CommModule.Common.IO;
#if __IOS__ || __ANDROID__
    using Common;
#endif
    public partial class OnBaLogin : LoginBase
    {
        public async Task<string> GetLoginStep1RawXml(string logGuid)
        {
            string xmlData = string.Empty;

            string protocol = "http";

            if (FinnovaParams.IsHttps)
                protocol = "https";

            var parameters = string.Format("FUNCTION=RESEND_SMS&BANK={0}&LANGUAGE=german",
                FinnovaParams.BankShortName);

            string xsaLogin = "authen/autologin.eval?";
            if (FinnovaParams.IsInUseXsaLogin)
                xsaLogin = "WEB_XSA_LOGIN/autologin.eval?";

            var url = $"{protocol}://{FinnovaParams.Url}/{xsaLogin}{parameters}";

            var encoding = Encoding.GetEncoding("ISO-8859-1");

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\"", logGuid, url);

            var requestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Get,
                Url = url,
                Message = string.Empty,
                RequestEncoding = encoding,
                ResponseEncoding = encoding
            };

            var httpWebResponse = await SpecificPlatform.HttpWebRequest.Post(requestPar);

            xmlData = httpWebResponse == null ? string.Empty : httpWebResponse.XmlData;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlData);

            return xmlData;
        }

        public new async Task LoginTask(string logGuid, LoginContext context)
        {
            var loginAttemptNo = 0;

            do
            {
                if (!context.IsNewPasswordSet && (String.IsNullOrEmpty(context.Password) || String.IsNullOrEmpty(context.ContractNumber)))
                {
                    await LoginTask(context, logGuid);

                    if (context.ExeStatus == ExeStatus.IspFatalError || context.ExeStatus == ExeStatus.IspTerminate)
                        return;
                }

                var response = await LoginStep1Task(logGuid, context.ContractNumber, context.Password);
                context.ResponseCode = response.Result.ResultCode;
                context.ResultDescription = response.Result.ResultDescription;

                context.IsNewChallenge = response.IsNewChallenge;
                context.Challenge = response.Challenge;

                if (response.Result.ResultCode == 0 || response.Result.ResultCode == 14)
                    //0 - нужно ввести пароль, 14 - батч-TANы запрошенны, но еще не доставлены
                    context.TokenType = response.TokenType;

                loginAttemptNo ++;
                context.LoginAttemptNo++;
            }
            //не 0, и  не 14  - неверный ответ
            while (string.IsNullOrEmpty(context.Password) && context.ResponseCode != 0 && context.ResponseCode != 14 && loginAttemptNo < 5);
        }

        public async Task<LoginStep1Response> LoginStep1Task(string logGuid, string contractNumber, string password)
        {
            LoginStep1Response loginStep1Response = new LoginStep1Response();
            loginStep1Response.IsNewChallenge = false;

            LoginStep1WithoutPwdResponse result1 = null;

            if (password == string.Empty)
            {
                var response = await LoginStep1WithoutPwd(logGuid, contractNumber);

                result1 = response;
                if (!string.IsNullOrEmpty(result1.Status) && result1.Status.StartsWith("I"))
                    loginStep1Response.IsNewChallenge = true;

                loginStep1Response.ChallengeId = result1.ChallengeId;

                loginStep1Response.Result = result1.Result;
                loginStep1Response.TokenType = result1.TokenType;

                if (loginStep1Response.Result.ResultCode != 0)
                {
                    loginStep1Response.Challenge = result1.ChallengeId;
                    return loginStep1Response;
                }

                if (result1.PwdNeeded == "0")
                {
                    loginStep1Response.Challenge = result1.ChallengeId;
                    return loginStep1Response;
                }

                LoginStep1WithPwdResponse result2 = await LoginStep1WithPwd(logGuid, contractNumber, password);

                if (!string.IsNullOrEmpty(result2.Status) && result2.Status.StartsWith("I"))
                    loginStep1Response.IsNewChallenge = true;

                loginStep1Response.Result.ResultCode = result2.Result.ResultCode;
                loginStep1Response.Result.ResultDescription += "; " + result2.Result.ResultDescription;
                loginStep1Response.Challenge = result2.Challenge;
                loginStep1Response.StrlDate = result2.StrlDate;
                loginStep1Response.TokenType = string.IsNullOrEmpty(result2.TokenType) ? result1.TokenType : result2.TokenType;

                return loginStep1Response;
            }

            int pipeIndex = password.IndexOf('|');
            if (pipeIndex != -1)
                password = password.Substring(0, pipeIndex);
            var rawResult = await Post2BankLoginStep1WithPwd(logGuid, contractNumber, password);
            var result = GetLoginStep1WithPwdResponse(rawResult);

            loginStep1Response.Result = result.Result;
            loginStep1Response.TokenType = result.TokenType;

            loginStep1Response.Result.ResultCode = result.Result.ResultCode;
            loginStep1Response.Result.ResultDescription += "; " + result.Result.ResultDescription;
            loginStep1Response.Challenge = result.Challenge;
            loginStep1Response.StrlDate = result.StrlDate;
            loginStep1Response.TokenType = result.TokenType;

            return loginStep1Response;
        }

        public async Task ChangePasswordTask(string logGuid, LoginContext context)
        {
            ChangePasswordResponse response = await ChangePasswordTask(logGuid, context.NewPassword);

            context.ResponseCode = response.Result.ResultCode;
            context.ResultDescription = context.ResultDescription + "; " + response.Result.ResultDescription;

            if (response.Result.ResultCode == 0)
            {
                context.IsNewPasswordSet = true;
                context.Password = context.NewPassword;
            }
            context.NewPassword = null;
        }

        public async Task<ChangePasswordResponse> ChangePasswordTask(string logGuid, string newPassword)
        {
            ChangePasswordResponse response = new ChangePasswordResponse();

            try
            {
                string responseXml = await Post2BankNewPassword(logGuid, newPassword);

                response = GetChangePasswordResponse(responseXml);
            }
            catch (Exception ex)
            {
                response.Result = new Result();
                response.Result.ResultCode = -1;
                response.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Exception in StandardLogin.LoginTask: Message = \"{1}\"", logGuid, ex.Message);

                await FtxLogger.FatalExceptionTask(LogType, ex, "LogGuid = \"{0}\" Exception in StandardLogin.LoginTask: ", logGuid);
            }

            return response;
        }

        public async Task<string> Post2BankNewPassword(string logGuid, string newPassword)
        {
            string xmlData = string.Empty;

            string protocol = "http";

            if (FinnovaParams.IsHttps)
                protocol = "https";

            var newPasswordTemp = TextUtil.FullEncode("ISO-8859-1", newPassword);

            var parameters = string.Format("FUNCTION=CHANGEPW&BANK={0}&LANGUAGE=german&PASSWORT={1}",
                FinnovaParams.BankShortName, newPasswordTemp);

            string xsaLogin = "authen/autologin.eval?";
            if (FinnovaParams.IsInUseXsaLogin)
                xsaLogin = "WEB_XSA_LOGIN/autologin.eval?";

            var url = $"{protocol}://{FinnovaParams.Url}/{xsaLogin}{parameters}";

            var variablePwd = String.IsNullOrEmpty(newPasswordTemp) ? string.Empty : "xxx";
            var urlToLog = $"{protocol}://{FinnovaParams.Url}/{xsaLogin}FUNCTION=CHANGEPW&BANK={FinnovaParams.BankShortName}&LANGUAGE=german&PASSWORT={variablePwd}";//в логе не должен быть пароль


            var encoding = Encoding.GetEncoding("ISO-8859-1");

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" RequestMessage = \"{1}\"", logGuid, urlToLog);

            var drequestPar = new XHttpWebRequestPar
            {
                Method = HttpMethod.Get,
                Url = url,
                Message = string.Empty,
                RequestEncoding = encoding,
                ResponseEncoding = encoding
            };

            var httpWebResponse = await SpecificPlatform.HttpWebRequest.Post(drequestPar);

            xmlData = httpWebResponse == null ? string.Empty : httpWebResponse.XmlData;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlData);

            return xmlData;
        }

        /// <summary>
        /// generate the response for changing password
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private ChangePasswordResponse GetChangePasswordResponse(String xml)
        {
            // Unlike the other parsers, a missing STATUS is not returned early. It ends with
            // result code 1, and ERR_MSG may be empty.
            ChangePasswordResponse response = new ChangePasswordResponse();

            response.Result = new Result();

            response.Status = StringUtil.ExtractSubString(xml, "<STATUS>", "</STATUS>");
            response.ErrMsg = StringUtil.ExtractSubString(xml, "<ERR_MSG>", "</ERR_MSG>");
            response.Result.ResultDescription = response.ErrMsg;

            if (!string.IsNullOrEmpty(response.Status) && response.Status.StartsWith("I"))
            {
                response.Result.ResultCode = 0;
            }
            else
            {
                int code = 0;
                if (!string.IsNullOrEmpty(response.Status))
                {
                    // Parsing starts after the first character, the same as the other parsers, so
                    // "-1318" gives 1318.
                    int.TryParse(response.Status.Substring(1), out code);
                }
                response.Result.ResultCode = Math.Max(1, code);
            }

            return response;
        }
    }
}

/*
 * Checks and ends an e-banking session over HTTP for derived login classes. IsLoginRequiredTask
 * sends a GET to a session-status URL chosen by ServerType, reads the first ErrorCode element of
 * the XML reply, and reports that login is needed for any code other than Connected. LogoutTask
 * posts to a logout URL, also chosen by ServerType, and logs failures instead of rethrowing them.
 * Both paths use the parameters, logger and platform HTTP helper set by the constructor, and tag
 * every log line of a call with a fresh GUID.
 */
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using HttpMethod = ZalviRia.ServiceContracts.Data.HttpMethod;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.Login
{
    public abstract class SellazaLoginBase
    {
        /// <summary>
        /// Code page used for both the request and the response bodies of every call.
        /// </summary>
        protected const string ENCODING = "ISO-8859-1";
        protected SellazaEbankingParams EbankingParams;
        protected IFtxLogManager FtxLogger;
        protected LogType LogType;
        protected IHelperManager SpecificPlatform;

        protected SellazaLoginBase(SellazaEbankingParams ebankingParams, IFtxLogManager ftxLogger, LogType logType, IHelperManager specificPlatform)
        {
            EbankingParams = ebankingParams;
            FtxLogger = ftxLogger;
            LogType = logType;
            SpecificPlatform = specificPlatform;
        }

        /// <summary>
        /// Exceptions from building or sending the logout request are caught and logged, so a
        /// failed logout does not stop the caller. The response body is discarded.
        /// </summary>
        public async Task LogoutTask()
        {
            var logGuid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered SellazaLoginBase.LogoutTask", logGuid);

            try
            {
                await Post2BankLogout(logGuid);
            }
            catch (Exception ex)
            {
                await FtxLogger.FatalExceptionTask(LogType, ex, "LogGuid = \"{0}\" Exception in SellazaLoginBase.LogoutTask: ", logGuid);
            }

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit SellazaLoginBase.LogoutTask", logGuid);
        }

        /// <summary>
        /// Returns true for FatalError, Unknown or any other integer the bank sends that is not
        /// Connected. For example, an ErrorCode of "abc" fails the integer parse, becomes
        /// FatalError, and so yields true.
        /// </summary>
        public async Task<bool> IsLoginRequiredTask()
        {
            var logGuid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered SellazaLoginBase.IsLoginRequiredTask", logGuid);

            Result result = await GetSessionStatusTask(logGuid);
            bool isLoginRequired = result.ResultCode != (int)ConnectonStatus.Connected;
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit SellazaLoginBase.IsLoginRequiredTask: IsLoginRequired = \"{1}\"", logGuid, isLoginRequired);

            return isLoginRequired;
        }


        /// <summary>
        /// Builds the URL and form body from ServerType and posts them. It returns the response
        /// XML, or an empty string when the helper returns null.
        /// </summary>
        private async Task<string> Post2BankLogout(string logGuid)
        {
            string logoutUrl = string.Empty;
            string message = string.Empty;
            string requestMessage = string.Empty;

            switch (EbankingParams.ServerType)
            {
                case (int)ServerType.Ebanking:
                    // No slash is inserted between Url and "root". The ONIS branch and the
                    // session-status URL build their host part from Fqdn instead.
                    logoutUrl = String.Format("https://{0}root/extras/logout/", EbankingParams.Url);
                    message = "logout";
                    // requestMessage only feeds the log line below and is never sent.
                    requestMessage = String.Format("{0}?logout", logoutUrl);
                    break;
                case (int)ServerType.EbankingOnis:
                    logoutUrl = String.Format("https://{0}{1}/root/extras/logout", EbankingParams.Fqdn, EbankingParams.ClientPath);
                    message = "output=xml";
                    requestMessage = String.Format("{0}?output=xml", logoutUrl);
                    break;
            }

            Encoding enc = Encoding.GetEncoding(ENCODING);
            // A null timeout and an empty content type are passed unchanged. How they are applied
            // is left to the HTTP helper.
            int? timeout = default(int?);
            string contenttype = string.Empty;

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"", logGuid, EbankingParams.HttpProxy, EbankingParams.HttpProxyUser, EbankingParams.UserAgent ?? String.Empty, requestMessage);

            var request = new XHttpWebRequestPar
            {
                Method = HttpMethod.Post,
                Url = logoutUrl,
                Timeout = timeout,
                ContentType = contenttype,
                Message = message,
                RequestEncoding = enc,
                ResponseEncoding = enc
            };

            XHttpWebResponse response = await SpecificPlatform.HttpWebRequest.Post(request);

            return response != null ? response.XmlData : string.Empty;
        }

        /// <summary>
        /// Turns any exception from the request or the parsing into an Unknown result that carries
        /// the message. Callers therefore get a Result rather than an exception.
        /// </summary>
        private async Task<Result> GetSessionStatusTask(string logGuid)
        {
            Result result;
            try
            {
                var sessionStatus = await HttpGetBankSessionStatus(logGuid);
                result = GetSessionStatusResponse(sessionStatus);
            }
            catch (Exception ex)
            {
                result = new Result
                {
                    ResultCode = (int)ConnectonStatus.Unknown,
                    ResultDescription = String.Format("LogGuid = \"{0}\" Exception in SellazaLoginBase.GetSessionStatusTask: Message = \"{1}\"", logGuid, ex.Message)
                };
                await FtxLogger.FatalExceptionTask(LogType, ex, "LogGuid = \"{0}\" Exception in SellazaLoginBase.GetSessionStatusTask: ", logGuid);
            }

            return result;
        }

        private Result GetSessionStatusResponse(string xml)
        {
            // Connected is only a starting value. Each return path below overwrites ResultCode.
            var result = new Result
            {
                ResultCode = (int)ConnectonStatus.Connected
            };

            // Only the first ErrorCode node is read, and the default is empty. An empty reply or a
            // page without that element is treated as an unexpected page.
            string errorCode = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ErrorCode", string.Empty);

            if (string.IsNullOrEmpty(errorCode))
            {
                result.ResultCode = (int)ConnectonStatus.FatalError;
                result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return result;
            }

            int errorCodeInt;
            if (!Int32.TryParse(errorCode, out errorCodeInt))
            {
                result.ResultCode = (int)ConnectonStatus.FatalError;
                result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return result;
            }

            // The parsed number is used as the status code directly, so the bank's codes are
            // compared with ConnectonStatus values. Only non-Connected codes get a description.
            result.ResultCode = errorCodeInt;
            if (result.ResultCode != (int)ConnectonStatus.Connected)
            {
                result.ResultDescription = "Session not valid or server not running..";
            }

            return result;
        }

        private async Task<string> HttpGetBankSessionStatus(string logGuid)
        {
            string sessionUrl = String.Empty;

            // An unknown ServerType throws InvalidDataException. GetSessionStatusTask catches it
            // and reports Unknown.
            switch (EbankingParams.ServerType)
            {
                case (int)ServerType.Ebanking:
                    sessionUrl = String.Format("https://{0}/root/extras/sessionstatus", EbankingParams.Fqdn);
                    break;
                case (int)ServerType.EbankingOnis:
                    sessionUrl = String.Format("https://{0}{1}/root/extras/sessionstatus", EbankingParams.Fqdn, EbankingParams.ClientPath);
                    break;
                default:
                    await FtxLogger.FatalTask(LogType, "Unknown server type {0}", EbankingParams.ServerType);
                    throw new InvalidDataException(string.Format("Unknown server type {0}", EbankingParams.ServerType));
            }

            Encoding enc = Encoding.GetEncoding(ENCODING);
            int? timeout = default(int?);
            string contenttype = string.Empty;


            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Url = \"{1}\"", logGuid, sessionUrl);

            // The request is sent through the helper's Post method but with Method set to Get and
            // an empty message body.
            var request = new XHttpWebRequestPar
            {
                Method = HttpMethod.Get,
                Url = sessionUrl,
                Timeout = timeout,
                ContentType = contenttype,
                Message = string.Empty,
                RequestEncoding = enc,
                ResponseEncoding = enc
            };

            XHttpWebResponse response = await SpecificPlatform.HttpWebRequest.Post(request);

            return response != null ? response.XmlData : string.Empty;
        }
    }
}

/*
 * Logs in to the bank's e-banking service with a client certificate file and, when the server asks
 * for it, activates that certificate or changes the password first. LoginTask gets the
 * certificate's path and file info from IFtxIntraService and writes the downloaded bytes to that
 * path when the file is locked. It then runs LoginDeLuxe, which picks follow-up requests from each
 * numeric result code. Every request is a form POST sent through SpecificPlatform.HttpWebRequest,
 * and GetResult turns the XML reply into a Result. LoginTask maps that Result to an ExeResult,
 * continuing only on code 0.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking.Login
{
    /// <summary>
    /// The logger, log type, platform helpers and bank parameters used below come from
    /// SellazaLoginBase, which receives them from this constructor.
    /// </summary>
    public class SellazaLoginCert : SellazaLoginBase
    {
        private IFtxIntraService _ftxIntra;
        /// <summary>
        /// Supplies the certificate file id and password, the user password, the initial password
        /// and the two activation codes used across the login steps.
        /// </summary>
        private SellazaEBankingSoftCertContractDTO _contract;
        /// <summary>
        /// Sent as the lang form field in both the login and the activation request.
        /// </summary>
        private string _languageCode;

        /// <summary>
        /// Only stores its arguments; a null contract is not rejected here but later, in LoginTask,
        /// after the entry log line.
        /// </summary>
        public SellazaLoginCert(IHelperManager specificPlatform, IFtxIntraService ftxIntra, IFtxLogManager ftxLogger, LogType logType, SellazaEBankingSoftCertContractDTO contract,
            string languageCode, SellazaEbankingParams ebankingParams)
            : base(ebankingParams, ftxLogger, logType, specificPlatform)
        {
            _ftxIntra = ftxIntra;
            _contract = contract;
            _languageCode = languageCode;
        }

        #region Public Methods

        /// <summary>
        /// Runs the whole login once and never throws for server-side failures, because those come
        /// back as result codes; only a null contract throws.
        /// </summary>
        public async Task<ExeResult> LoginTask()
        {
            // One id per call, passed to every helper so all log lines of this login can be
            // matched up.
            string logGuid = Guid.NewGuid().ToString();
            // Both values are read null-safely because this log line runs before the null check
            // below.
            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Entered SellazaLoginCert.Login: ContractDetailDTO.Id = \"{1}\" ContractDetailDTO.BankId = \"{2}\"",
                logGuid, (_contract == null || _contract.Contract == null) ? String.Empty : _contract.Contract.Id.ToString(),
                (_contract != null && _contract.Contract != null) ? _contract.Contract.BankId : String.Empty);


            if (_contract == null)
                throw new NullReferenceException("Contract is NOT defined!");

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.GetFilePath: FileId = \"{1}\"", logGuid, _contract.CertificateFileId);
            string filePath = await _ftxIntra.GetFilePath(_contract.CertificateFileId);
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" FtxIntraService.GetFilePath returned: FilePath = \"{1}\"", logGuid, filePath);
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.GetFileInfo: FileId = \"{1}\"", logGuid, _contract.CertificateFileId);
            FileInfoDTO ffo = await _ftxIntra.GetFileInfo(_contract.CertificateFileId);
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" FtxIntraService.GetFileInfo returned: FtxFilename = \"{1}\"", logGuid, ffo.FtxFilename);
            bool fileCreated = false;
            // Only a locked file is downloaded and written to filePath; otherwise nothing is
            // written here and the login reads whatever is already at filePath.
            if (ffo.IsLocked)
            {
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.DownloadFile: FileId = \"{1}\"", logGuid, _contract.CertificateFileId);
                // Passes 0 and ffo.OriginalFileSize as the range arguments to fetch the
                // certificate content.
                byte[] p12Bytes = await _ftxIntra.DownloadFile(_contract.CertificateFileId, 0, ffo.OriginalFileSize);
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Downloaded {1} bytes", logGuid, p12Bytes != null ? p12Bytes.Length : 0);
                // A null download leaves fileCreated false, and the login still goes ahead with
                // filePath.
                if (p12Bytes != null)
                {
                    await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Create file if not exist: Path = \"{1}\"", logGuid, filePath);
                    // The using block disposes the stream before LoginDeLuxe reads the same path,
                    // so the written bytes are flushed first.
                    using (Stream fs = await SpecificPlatform.FileManager.CreateFile(filePath, true))
                        await fs.WriteAsync(p12Bytes, 0, p12Bytes.Length);
                    fileCreated = true;
                }
            }

            var result = await this.LoginDeLuxe(logGuid, filePath, _contract.CertificatePass);

            // Cleanup runs after the login whatever its outcome, and only for a file written in
            // this call. A false delete result is logged and does not change the login result.
            if (fileCreated)
            {
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Delete file: FtxFilename = \"{1}\"", logGuid, ffo.FtxFilename);
                bool isDeleted = await SpecificPlatform.FileManager.DeleteFileTask(ffo.FtxFilename, false);
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" IsDeleted = \"{1}\"", logGuid, isDeleted);
            }

            // Code 0 maps to IspContinue and any other code maps to IspError, for example -1 after
            // an exception, 99 for an unreadable reply or 9 for a wrong password.
            ExeResult exeResult = new ExeResult();
            exeResult.Result.ResultCode = result.ResultCode;
            exeResult.Result.ResultDescription = result.ResultDescription;
            exeResult.Status = result.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspError;

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit SellazaLoginCert.Login - ExeResult: \"{1}\"", logGuid, exeResult);

            return exeResult;
        }

        /// <summary>
        /// Makes a first login with the contract password and no new password, then picks further
        /// steps from the returned code; codes not listed in the switch are returned unchanged.
        /// </summary>
        private async Task<Result> LoginDeLuxe(string logGuid, string p12FilePath, string p12Password)
        {
            Result result = await LoginWithCert(logGuid, _contract.Password, String.Empty, p12FilePath, p12Password);
            switch (result.ResultCode)
            {
                // Activates with CodeA and CodeB, then logs in with the initial password and sets
                // the contract password. Example: login 1, activation 0, initial login 8 leads to
                // a third login with Password alone.
                case 1: // Falsches Benutzer-Passwort; evtl. ist die Zertifikatsaktivierung noch zu erfolgen
                    {
                        result = await ActivateCert(logGuid, _contract.CodeA, _contract.CodeB);
                        if (result.ResultCode == 0)
                        {   // activation succeeded, login with initial password and set contract password
                            result = await LoginWithCert(logGuid, _contract.InitialPassword, _contract.Password, p12FilePath, p12Password);
                        }
                        // Checks whichever result is current, so a code 8 returned by the
                        // activation itself also leads to a plain login with Password.
                        if (result.ResultCode == 8)
                        {
                            result = await LoginWithCert(logGuid, _contract.Password, String.Empty, p12FilePath, p12Password);
                        }
                        break;
                    }
                case 8: // Passwortwechsel beim Login gefordert
                    {
                        // The initial password authenticates and the contract password is sent as
                        // new_password.
                        result = await LoginWithCert(logGuid, _contract.InitialPassword, _contract.Password, p12FilePath, p12Password); // try to change password
                        break;
                    }
                case 9: // Falsches Benutzer-Passwort
                    {
                        // Only the description is rewritten; code 9 stays, so LoginTask still
                        // reports an error.
                        result.ResultDescription =
                            String.Format("Verwechslung bei Eingabe Pwd/Initial-Pwd vermutet. Bei der Anwendung des Pwd antwortet der Server mit {0}",
                                result.ResultDescription);
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Any exception from building or sending the request becomes ResultCode -1 with the
        /// message, so callers get a Result instead of an exception; -1 matches no case in
        /// LoginDeLuxe.
        /// </summary>
        private async Task<Result> LoginWithCert(string logGuid, string password, string newPassword, string p12FilePath, string p12Password)
        {
            Result result = new Result();
            try
            {
                string response = await Post2Bank(logGuid, password, newPassword, p12FilePath, p12Password);
                result = GetResult(logGuid, response);
            }
            catch (Exception ex)
            {
                await FtxLogger.FatalExceptionTask(LogType, ex, "LogGuid = \"{0}\" Exception in SellazaLoginCert.LoginWithCert: ", logGuid);
                result.ResultCode = -1;
                result.ResultDescription = String.Format("LogGuid = \"{0}\" Exception in SellazaLoginCert.LoginWithCert: Message = \"{1}\"", logGuid, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Handles exceptions the same way as LoginWithCert, so a failed activation shows up as -1
        /// in LoginDeLuxe.
        /// </summary>
        private async Task<Result> ActivateCert(string logGuid, string codeA, string codeB)
        {
            Result result = new Result();
            try
            {
                string response = await Post2BankCertActivation(logGuid, codeA, codeB);
                result = GetResult(logGuid, response);
            }
            catch (Exception ex)
            {
                await FtxLogger.FatalExceptionTask(LogType, ex, "LogGuid = \"{0}\" Exception in SellazaLoginCert.ActivateCert: ", logGuid);
                result.ResultCode = -1;
                result.ResultDescription = String.Format("LogGuid = \"{0}\" Exception in SellazaLoginCert.ActivateCert: Message = \"{1}\"", logGuid, ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Turns the XML reply into a code. A missing or empty ErrorCode gives 99, a non-integer
        /// gives 99, and otherwise the parsed number is used. A nonzero code takes StatusMsg as its
        /// text, or a fallback text naming the code.
        /// </summary>
        private Result GetResult(string logGuid, string xml)
        {
            Result result = new Result();
            result.ResultCode = 0;
            string errCodeString = XmlUtil.GetFirstOrDefaultNodeValue(xml, "ErrorCode", String.Empty);
            if (String.IsNullOrEmpty(errCodeString))
            {
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! <ErrorCode>";
                return result;
            }
            int errorCode;
            if (!int.TryParse(errCodeString, out errorCode))
            {
                result.ResultCode = 99;
                result.ResultDescription = "Unexpected page received! <ErrorCode> Not an integer.";
                return result;
            }
            result.ResultCode = errorCode;
            if (result.ResultCode != 0)
            {
                string errDescription = XmlUtil.GetFirstOrDefaultNodeValue(xml, "StatusMsg", String.Empty);
                if (String.IsNullOrEmpty(errDescription))
                {
                    result.ResultDescription = String.Format("Error: Code {0} (kein Fehlertext).", result.ResultCode);
                }
                else
                {
                    result.ResultDescription = errDescription;
                }
                // Code 9 does not return early, so like success it goes on to log LastLogin.
                if (result.ResultCode != 9)
                    return result;
            }

            //<LastLogin>19.12.2014 22:07:00</LastLogin> 
            string lastLoginDt = XmlUtil.GetFirstOrDefaultNodeValue(xml, "LastLogin", String.Empty);
            // Blocks on the log task because this method is synchronous.
            FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" LastLogin = \"{1}\"", logGuid, lastLoginDt).Wait();
            return result;
        }

        /// <summary>
        /// Builds the body as lang=…&amp;password=…[&amp;new_password=…] with each password UTF-8
        /// encoded and then Base64 encoded. Example: language "de" and password "abc" give
        /// "lang=de&amp;password=YWJj".
        /// </summary>
        private async Task<string> Post2Bank(string logGuid, string password, string newPassword, string p12FilePath, string p12Password)
        {
            string targetUrl = String.Format("https://{0}{1}/offlinetool/", EbankingParams.Fqdn, EbankingParams.SoftCertAuthenticationPath);

            // A null password makes GetBytes throw ArgumentNullException, which LoginWithCert
            // turns into code -1.
            string pwd64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
            String pwd = String.Format("&password={0}", pwd64);
            String newPwd = String.Empty;
            // new_password is left out when empty, which is what tells a plain login apart from a
            // password change.
            if (!String.IsNullOrEmpty(newPassword))
            {
                string pwdToBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(newPassword));
                newPwd = String.Format("&new_password={0}", pwdToBase64);
            }
            string lang = String.Format("lang={0}", _languageCode);
            string postMsg = String.Format("{0}{1}{2}", lang, pwd, newPwd);

            // Proxy credentials are built only when a proxy user is configured; otherwise the
            // request carries none.
            ICredentials credentials = null;
            if (!String.IsNullOrEmpty(EbankingParams.HttpProxyUser))
            {
                credentials = new NetworkCredential(EbankingParams.HttpProxyUser, EbankingParams.HttpProxyPassword);
            }

            // The same ISO-8859-1 encoding is used for the request and the response.
            Encoding responseEncoding = Encoding.GetEncoding("ISO-8859-1");
            int? timeout = null;
            string contentType = String.Empty;
            // The logged request shows xxx in place of each non-empty password so secrets stay out
            // of the log.
            string logRequestMsg = String.Format("{0}?lang=de&password={1}{2}", targetUrl,
                String.IsNullOrEmpty(password) ? String.Empty : "xxx", String.IsNullOrEmpty(newPassword) ? String.Empty : "&new_password=xxx");
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" HttpProxy = \"{1}\" HttpProxyUser = \"{2}\" UserAgent = \"{3}\" RequestMessage = \"{4}\"",
                logGuid, EbankingParams.HttpProxy, EbankingParams.HttpProxyUser, EbankingParams.UserAgent ?? String.Empty, logRequestMsg);
            // The certificate file is read from p12FilePath at request time and sent with its
            // password. The null timeout and empty content type are passed through as they are.
            var xrwp = new XHttpWebRequestPar()
            {
                Method = HttpMethod.Post,
                Url = targetUrl,
                ProxyUrl = EbankingParams.HttpProxy,
                ProxyCredentials = credentials,
                Timeout = timeout,
                UserAgent = EbankingParams.UserAgent,
                ContentType = contentType,
                Message = postMsg,
                Certificate = await SpecificPlatform.FileManager.ReadAllBytes(p12FilePath),
                CertificatePassword = p12Password,
                RequestEncoding = responseEncoding,
                ResponseEncoding = responseEncoding
            };

            var r = await SpecificPlatform.HttpWebRequest.Post(xrwp);

            XHttpWebResponse response = r;
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, (response != null) ? response.XmlData : String.Empty);
            return (response != null) ? response.XmlData : String.Empty;
        }

        /// <summary>
        /// Sends the activation codes to the activation path without a client certificate and with
        /// an empty user agent. The codes are appended as given, without Base64 encoding.
        /// </summary>
        private async Task<string> Post2BankCertActivation(string logGuid, string codeA, string codeB)
        {
            string targetUrl = String.Format("https://{0}{1}/offlinetool/", EbankingParams.Fqdn, EbankingParams.SoftCertAktivationPath);

            String lang = String.Format("lang={0}", _languageCode);
            String ca = "&codeA=" + codeA;
            String cb = "&codeB=" + codeB;
            string postMsg = lang + ca + cb;

            Encoding responseEncoding = Encoding.GetEncoding("ISO-8859-1");
            int? timeout = null;
            string userAgent = String.Empty;
            string contentType = String.Empty;
            // The logged request shows xxx in place of both activation codes.
            string logRequestMsg = String.Format("{0}?{1}&codeA=xxx&codeB=xxx", targetUrl, lang);
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" UserAgent = \"{1}\" RequestMessage = \"{2}\"",
                logGuid, EbankingParams.UserAgent ?? String.Empty, logRequestMsg);

            var xrwp = new XHttpWebRequestPar()
            {
                Method = HttpMethod.Post,
                Url = targetUrl,
                ProxyUrl = EbankingParams.HttpProxy,
                ProxyCredentials = String.IsNullOrEmpty(EbankingParams.HttpProxyUser) ? null : new NetworkCredential(EbankingParams.HttpProxyUser, EbankingParams.HttpProxyPassword),
                Timeout = timeout,
                UserAgent = userAgent,
                ContentType = contentType,
                Message = postMsg,
                Certificate = null,
                RequestEncoding = responseEncoding,
                ResponseEncoding = responseEncoding
            };

            var r = await SpecificPlatform.HttpWebRequest.Post(xrwp);

            XHttpWebResponse response = r;
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, (response != null) ? response.XmlData : String.Empty);
            return (response != null) ? response.XmlData : String.Empty;
        }

        #endregion
    }
}

/*
 * Runs a batch job against the e-finance web service: SetData maps the language and builds the
 * login manager, ExecLogin logs in and keeps the session id and login result, ExecuteBatchLogItem
 * hands each batch item to a handler chosen by its session type, and ExecLogout ends the server
 * session with a POST. The calls depend on that order, because the handlers receive the session
 * id, connection parameters and login result that earlier steps store in fields. Connection
 * parameters come from a profile config file, with a fixed default host that a per-bank section
 * can replace.
 */
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EFinance;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance.SessionTypes;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance
{
    public class EFinanceBaseJob : JobBase
    {
        /// <summary>
        /// Contract whose Password is replaced in place when login returns a new one; it is then
        /// saved back and passed to every session handler.
        /// </summary>
        private readonly EFinanceContractDTO _contract;

        LoginManager _loginManager;
        /// <summary>
        /// Set by SetData and given to each session handler; it stays null until SetData runs.
        /// </summary>
        SellazaParams _params;
        /// <summary>
        /// Server session id from the last ExecLogin; it goes into each handler and into the logout
        /// request.
        /// </summary>
        string _sessionId;
        /// <summary>
        /// Null until ExecLogin runs, and also null when the login result is not an
        /// EFinanaceLoginResult, which makes IsLoginRequiredTask report true.
        /// </summary>
        EFinanaceLoginResult _loginResult;

        /// <summary>
        /// Only stores the contract; the login manager and parameters are built later in SetData.
        /// </summary>
        public EFinanceBaseJob(IHelperManager specificPlatform, EFinanceContractDTO eFinanceContractDto)
                : base(specificPlatform)
        {
            _contract = eFinanceContractDto;
        }

        /// <summary>
        /// UserInteractionRequired flag when login past
        /// </summary>
        public override ExecStateDTO UserInteractionRequired
        {
            get
            {
                // Always reports attended execution, whatever the login state.
                return ExecStateDTO.RunAttended;
            }
        }

        /// <summary>
        /// Implementation represents PostFinance e-Finance software code
        /// </summary>
        /// <returns>software code</returns>
        internal override string GetSwCode()
        {
            return "572";
        }

        /// <summary>
        /// Implementation represents PostFinance e-Finance software version
        /// </summary>
        /// <returns>software version</returns>
        internal override string GetSwVersion()
        {
            return "4.40830(f)";
        }

        /// <summary>
        /// Batch log container item execution method
        /// </summary>
        /// <param name="ftxIntraService">Service Client</param>
        /// <param name="ftxLogger">Ftx Logger</param>
        /// <param name="batchLogDto">BatchLogDTO</param>
        /// <param name="batchLogItem">BatchLogItemDTO</param>
        /// <param name="contractDetailDto">ContractDetailDTO</param>
        /// <param name="languageCode">languageCode</param>
        /// <returns></returns>
        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            await base.SetData(ftxIntraService, ftxLogger, batchLogDto, batchLogItem, contractDetailDto, languageCode, logType);

            // Culture specific localization
            if (!string.IsNullOrEmpty(languageCode))
            {
                // Only the first character is checked, case-sensitively: "fr-CH" gives "2", "en"
                // gives "4", "it" gives "3", and "de" or "FR" fall through to "1". The string is
                // non-empty here, so Substring(0, 1) cannot throw.
                switch (languageCode.Substring(0, 1))
                {
                    case "f":
                        LanguageCode = "2";
                        break;
                    case "e":
                        LanguageCode = "4";
                        break;
                    case "i":
                        LanguageCode = "3";
                        break;
                    default:
                        LanguageCode = "1";
                        break;
                }
            }
            else
            {
                // A null or empty language code gets the same "1" as an unknown one.
                LanguageCode = "1";
            }
            // Kept for the session handlers that GetSessionHandler creates later.
            _params = GetSellazaParams();

            // The login manager receives the language code mapped above, so this must follow the
            // switch; it gets its own parameter set from a second GetSellazaParams call.
            _loginManager = new LoginManager(_contract, FtxIntraService, ftxLogger, logType, SpecificPlatform, LanguageCode, GetSwCode(), GetSwVersion(), GetSellazaParams());

            //Call the SetNoMoreUserInteractionTask 
            await BatchLogUtil.SetNoMoreUserInteractionTask(logType, batchLogDto, FtxIntraService, ftxLogger);
        }

        /// <summary>
        /// Get SellazaParams Object
        /// proxy parameters are read from isclnt.config.txt config file
        /// </summary>
        /// <returns></returns>
        protected virtual SellazaParams GetSellazaParams()
        {
            // Every value is read from the same profile file. Proxy values default to empty, and
            // UserAgent is always empty. For the host, OverwriteParameters is upper-cased, so "y"
            // also selects the section's URL value; a missing section yields the default "N" and
            // keeps the fixed host.
            return new SellazaParams()
            {
                HttpProxy = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "Proxy", string.Empty, ".\\isclnt.config.txt"),
                HttpProxyUser = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsU", string.Empty, ".\\isclnt.config.txt"),
                HttpProxyPassword = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsP", string.Empty, ".\\isclnt.config.txt"),
                UserAgent = "",
                // A section named by the clearing number with OverwriteParameters=Y names another
                // host in its URL key, as for the other e-banking jobs.
                Host = SpecificPlatform.ConfigManager.GetProfileValue(ContractDetailDto.BankId, "OverwriteParameters", "N", ".\\isclnt.config.txt").ToUpper() == "Y"
                    ? SpecificPlatform.ConfigManager.GetProfileValue(ContractDetailDto.BankId, "URL", "e-finance.postfinance.ch", ".\\isclnt.config.txt")
                    : "e-finance.postfinance.ch",
            };
        }

        /// <summary>
        /// Fill logged in session's data
        /// </summary>
        /// <param name="item">batch item</param>
        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // A fresh GUID ties together all log lines written by this login call.
            var logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered EFinanceBaseJob.ExecLogin: BatchLogDTO.Id = \"{1}\" EFinanceContractDTO.Number = \"{2}\"",
                logGuid,
                BatchLogDto.Id,
                _contract.Contract.Number);

            // The item is stored on the job before login, and the same object is passed to
            // LoginTask.
            BatchLogItemDto = item;

            // Login uses the contract's current password; a replacement password, if any, comes
            // back in NewPassword.
            var result = await _loginManager.LoginTask(logGuid, _contract.Password, _contract.Contract, BatchLogDto, BatchLogItemDto, null, null);

            if (!string.IsNullOrEmpty(result.NewPassword))
            {
                // The contract is updated in memory before saving, so handlers built later from
                // _contract also see the new password.
                _contract.Password = result.NewPassword;

                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);

                //Save the new password to IPC
                await FtxIntraService.SaveContract(_contract);
            }

            // Sessions are stored only on IspContinue; other statuses skip this but still record
            // the session id and result below.
            if (result.Status == ExeStatus.IspContinue)
            {
                // Save the related sessions to BD
                await SaveEFinanceSessions(logGuid, _contract.Contract.BankId);
            }

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit EFinanceBaseJob.ExecLogin:  ExeStatus = \"{1}\"",
                   logGuid,
                   result.Status);

            // Both fields are set whatever the status, so a failed login overwrites an earlier
            // session id.
            _sessionId = result.SessionId;
            _loginResult = result as EFinanaceLoginResult;

            return new ExeResult()
            {
                Status = result.Status,
                // A cancelled login has no result; ExeResult keeps its empty one.
                Result = result.Result ?? new Result()
            };
        }

        /// <summary>
        /// A login is required until ExecLogin has ended with IspContinue.
        /// </summary>
        public override async Task<bool> IsLoginRequiredTask()
        {
            // True before any login, when the cast in ExecLogin gave null, or when the last login
            // ended with any status other than IspContinue.
            return _loginResult == null || _loginResult.Status != ExeStatus.IspContinue;
        }

        /// <summary>
        /// Collects the session types this job supports; the same 17 types have a handler in
        /// GetSessionHandler, so adding a type means changing both places.
        /// </summary>
        private async Task SaveEFinanceSessions(string logGuid, object bankId)
        {
            List<int> valInts = new List<int>();

            valInts.Add((int)SessionTypeDTO.OutEzag);
            valInts.Add((int)SessionTypeDTO.OutDdPf);
            valInts.Add((int)SessionTypeDTO.OutEzagPrio);
            valInts.Add((int)SessionTypeDTO.OutEzagExp);
            valInts.Add((int)SessionTypeDTO.OutEzagLohn);

            valInts.Add((int)SessionTypeDTO.OutP001);
            valInts.Add((int)SessionTypeDTO.OutP008);

            valInts.Add((int)SessionTypeDTO.InEsr);
            valInts.Add((int)SessionTypeDTO.InMt940);
            valInts.Add((int)SessionTypeDTO.InKtoXml);
            valInts.Add((int)SessionTypeDTO.InXmlDoc);
            valInts.Add((int)SessionTypeDTO.InEDoc);
            valInts.Add((int)SessionTypeDTO.InEuroEsr);
            valInts.Add((int)SessionTypeDTO.InDdPf);
            valInts.Add((int)SessionTypeDTO.InP002);
            valInts.Add((int)SessionTypeDTO.InEInv);
            valInts.Add((int)SessionTypeDTO.InC053);

           await SaveSessions(valInts, logGuid, LogType);            
        }

        public override async Task ExecLogout()
        {
            // Parameters are read again from the config file here rather than taken from the field
            // set in SetData.
            SellazaParams _params = GetSellazaParams();
            // The session id is appended without escaping as the p_sess_id query value; a null id,
            // as before any login, formats as an empty value.
            string bootstrapServerUrl = string.Format("https://{0}/neu/onl_kdl_sess.sw_sess_exit", _params.Host);

            string requestUrl = string.Format("{0}?p_sess_id={1}",
               bootstrapServerUrl,
               _sessionId);
            
            //Initiate credential  
            ICredentials proxyCredentials = null;
            // Credentials are built only when a proxy user is configured; a non-empty user with an
            // empty password still gets credentials.
            if (!string.IsNullOrEmpty(_params.HttpProxyUser))
            {
                proxyCredentials = new NetworkCredential(_params.HttpProxyUser, _params.HttpProxyPassword);
            }
            // A null timeout, empty content type and empty body are sent, so only the query string
            // carries data.
            int? timeout = null;
            //Content type and message
            string contentType = string.Empty;
            string message = string.Empty;
            // ISO-8859-1 is used for both the request and the response.
            Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
            //Fill the the HttpWebRequestPar
            XHttpWebRequestPar requestPar = new XHttpWebRequestPar()
            {
                Method = HttpMethod.POST,
                Url = requestUrl,
                ProxyUrl = _params.HttpProxy,
                ProxyCredentials = proxyCredentials,
                Timeout = timeout,
                UserAgent = _params.UserAgent,
                ContentType = contentType,
                Message = message,
                RequestEncoding = encoding,
                ResponseEncoding = encoding,
            };

            //Make the Post request
            await SpecificPlatform.HttpWebRequest.Post(requestPar);
        }

        /// <summary>
        /// Execute BatchLogContainerItemDTO
        /// </summary>
        /// <param name="item">BatchLogContainerItemDTO</param>
        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            // A null item is logged as fatal before the exception is thrown, so the failure also
            // appears in the job log.
            if (item == null)
            {
                await FtxLogger.FatalTask(LogType, "ArgumentNullException in EFinanceBaseJob.ExecuteBatchLogItem: BatchLogItemDTO is mandatory!");
                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }
            var logGuid = Guid.NewGuid().ToString();

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered EFinanceBaseJob.ExecuteBatchLogItem: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" BatchLogItemDTO.Type = \"{3}\"",
                logGuid,
                BatchLogDto.Id,
                item.Id,
                item.Type);

            BatchLogItemDto = item;
            // Start time and Running state are set on the shared item before the handler runs and
            // before the final state update.
            BatchLogItemDto.StartedAt = DateTime.Now;
            BatchLogItemDto.State = ItemExecStateDTO.Running;

            var exeResult = new ExeResult();
            exeResult.Status = ExeStatus.IspTerminate;
            exeResult.Result.ResultCode = (int)ExecStateDTO.New;
            exeResult.Result.ResultDescription = string.Empty;

            // Returns null for any type not listed in GetSessionHandler, which leads to the
            // fatal-error branch below.
            ISessionHandler sessionHandler = GetSessionHandler(item.Type);

            if (sessionHandler != null)
            {
                // The handler uses the session id and parameters from ExecLogin and SetData, so
                // both must have run first.
                exeResult = await sessionHandler.ExecuteTask(logGuid, ContractDetailDto, BatchLogItemDto);
                //After EZag/PAIN upload with Sign=true the SetSessionInactive is set to false!
                if (sessionHandler.SetSessionInactive && exeResult.Result.ResultCode == (int)ExecStateDTO.Done)
                {
                    // Only a handler with its SetSessionInactive flag set, and only on a Done
                    // result code, marks the session type inactive; a failed run leaves it active.
                    await SetSessionInactive(item.Type);
                }
            }
            else
            {
                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not supported SessionTypeDTO!\"", logGuid);

                exeResult = new ExeResult();
                // IspFatalError with a Failed code takes the place of a handler result.
                exeResult.Status = ExeStatus.IspFatalError;
                exeResult.Result = new Result()
                {
                    ResultCode = (int)ExecStateDTO.Failed,
                    ResultDescription = string.Format("LogGuid = \"{0}\" Not supported SessionTypeDTO!", logGuid)
                };
            }

            // State is derived from the result and then persisted, on both the success and the
            // error path.
            UpdateState(item, exeResult);

            await SaveTask(item, LogType);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit EFinance.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{1}\" BatchLogItemDTO.DetailInfo = \"{2}\"",
                logGuid,
                item.State,
                item.DetailInfo);
        }

        /// <summary>
        /// Builds a new handler on each call. Five outgoing types share EZagUploadHandler, two use
        /// PainUploadHandler, nine incoming types use DefaultDownloadHandler, and only InEInv gets
        /// EBillDownloadHandler, which also receives the login result. Any other type returns null.
        /// </summary>
        private ISessionHandler GetSessionHandler(SessionTypeDTO type)
        {
            ISessionHandler sessionHandler = null;

            switch (type)
            {
                case SessionTypeDTO.OutEzag:
                case SessionTypeDTO.OutDdPf:
                case SessionTypeDTO.OutEzagPrio:
                case SessionTypeDTO.OutEzagExp:
                case SessionTypeDTO.OutEzagLohn:
                    sessionHandler = new EZagUploadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, _params, type, _contract, _sessionId);
                    break;

                case SessionTypeDTO.OutP001:
                case SessionTypeDTO.OutP008:
                    sessionHandler = new PainUploadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, _params, type, _contract, _sessionId);
                    break;

                case SessionTypeDTO.InEsr:
                case SessionTypeDTO.InMt940:
                case SessionTypeDTO.InKtoXml:
                case SessionTypeDTO.InXmlDoc:
                case SessionTypeDTO.InEDoc:
                case SessionTypeDTO.InEuroEsr:
                case SessionTypeDTO.InDdPf:
                case SessionTypeDTO.InP002:
                case SessionTypeDTO.InC053:
                    sessionHandler = new DefaultDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, _params, type, _contract, _sessionId);
                    break;
                case SessionTypeDTO.InEInv:
                    sessionHandler = new EBillDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, _params, type, _contract, _sessionId, _loginResult);
                    break;
            }
            return sessionHandler;
        }
    }
}

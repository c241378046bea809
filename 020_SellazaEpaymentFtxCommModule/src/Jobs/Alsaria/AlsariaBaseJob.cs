/*
 * Runs one ALSARIA contract's batch: SetData fixes the language to German and builds a
 * LoginManager with parameters read from the config file and the contract's bank id, and ExecLogin
 * logs in through it. On login, a new password returned by the bank is saved back to the contract,
 * and a successful login registers the three supported session types. ExecuteBatchLogItem then
 * picks a handler by item type, runs it and saves the item's resulting state. SetData must run
 * before ExecLogin, and ExecLogin before the items, because the login manager and the stored login
 * result are built in that order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Alsaria;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria.SessionTypes;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria
{
    /// <summary>
    /// Job for the ALSARIA bank interface: it logs in once, registers its session types, then runs one
    /// handler per batch item.
    /// </summary>
    public class AlsariaBaseJob: JobBase
    {
        /// <summary>
        /// Contract data for this job; its Password is replaced when a login returns a new one, and
        /// the same object is passed to every session handler.
        /// </summary>
        private readonly AlsariaContractDTO _alsariaContractDto;
        /// <summary>
        /// Null until ExecLogin finishes; it is then handed to each handler and decides
        /// IsLoginRequiredTask.
        /// </summary>
        private BaseLoginResult _loginResult;
        /// <summary>
        /// Created in SetData and used by ExecLogin, so calling ExecLogin before SetData
        /// dereferences null.
        /// </summary>
        private LoginManager _loginManager;

        public AlsariaBaseJob(IHelperManager specificPlatform, AlsariaContractDTO alsariaContractDto)
            : base(specificPlatform)
        {
            _alsariaContractDto = alsariaContractDto;
        }

        /// <summary>
        /// Always reports RunAttended, whatever the contract.
        /// </summary>
        public override ExecStateDTO UserInteractionRequired
        {
            get
            {
                return ExecStateDTO.RunAttended;
            }
        }

        internal override string GetSwCode()
        {
            return "PayMaker";
        }

        internal override string GetSwVersion()
        {
            return "2.1.50.0";
        }

        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLogDto,
            BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            await base.SetData(ftxIntraService, ftxLogger, batchLogDto, batchLogItem, contractDetailDto, languageCode, logType);

            // Overrides whatever the base class set, so every ALSARIA session runs with the German
            // language code.
            LanguageCode = "german";
            // Built after the language override, so the manager receives "german";
            // GetSellazaParams is read once here for the login.
            _loginManager = new LoginManager(_alsariaContractDto, FtxIntraService, ftxLogger, logType, SpecificPlatform, LanguageCode,
                GetSwCode(), GetSwVersion(), GetSellazaParams());
        }

        /// <summary>
        /// Combines the proxy settings from the config file with host data chosen by the contract's
        /// bank id; it runs again for every item through GetSessionHandler, and subclasses may
        /// override it.
        /// </summary>
        protected virtual AlsariaParams GetSellazaParams()
        {
            AlsariaParams sellazaParams = new AlsariaParams
                {
                    HttpProxy =
                        SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "Proxy", string.Empty, @".\isclnt.config.txt"),
                    HttpProxyUser =
                        SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsU", string.Empty,
                            @".\isclnt.config.txt"),
                    HttpProxyPassword =
                        SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsP", string.Empty,
                            @".\isclnt.config.txt"),
                    UserAgent = "FTX/1.0"
                };
            int value;
            // The TryParse result is ignored: a null or non-numeric BankId leaves value at 0,
            // which falls to the default case and leaves BaseUrl, Url and BankName unset.
            int.TryParse(ContractDetailDto.BankId, out value);
            sellazaParams.BankId = value;
            // For example, BankId "8307" gives BaseUrl gateway-b.bank.example with path
            // /auto_fct.eval; any number other than the two cases keeps the unset defaults.
            switch (sellazaParams.BankId)
            {
                case 6808:
                    sellazaParams.BaseUrl = "gateway-a.bank.example";
                    sellazaParams.Url = "/auto_fct.eval";
                    sellazaParams.BankName = "ALSARIA";
                    break;

                case 8307:
                    sellazaParams.BaseUrl = "gateway-b.bank.example";
                    sellazaParams.Url = "/auto_fct.eval";
                    sellazaParams.BankName = "ALSARIA";
                    break;

                default:
                    break;
            }
            // A section named by the clearing number with OverwriteParameters=Y names another host
            // in its URL key, as for the other e-banking jobs.
            if (SpecificPlatform.ConfigManager.GetProfileValue(ContractDetailDto.BankId, "OverwriteParameters", "N", @".\isclnt.config.txt").ToUpper() == "Y")
            {
                // The URL key defaults to the BaseUrl chosen above, so a missing key keeps it;
                // only the host is replaced, not the Url path. Because the flag is upper-cased,
                // "y" also counts.
                sellazaParams.BaseUrl = SpecificPlatform.ConfigManager.GetProfileValue(ContractDetailDto.BankId, "URL", sellazaParams.BaseUrl, @".\isclnt.config.txt");
            }

            return sellazaParams;
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // A fresh GUID ties together all log lines of this login.
            string logGuid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType,
                "LogGuid = \"{0}\" Entered AlsariaBaseJob.ExecLogin: BatchLogDTO.Id = \"{1}\" AlsariaBaseJob.Number = \"{2}\"", logGuid,
                BatchLogDto.Id, _alsariaContractDto.Contract.Number).ConfigureAwait(false);            

            // Stored before the login so that this call and later saves work on the current item.
            BatchLogItemDto = item;
            BaseLoginResult loginResult = await _loginManager.LoginTask(logGuid, _alsariaContractDto.Password, _alsariaContractDto.Contract, BatchLogDto,
                BatchLogItemDto, null, null).ConfigureAwait(false);

            // A new password from the bank is written into the contract and persisted through
            // SaveContract, so the next login uses it even if this login did not end with
            // IspContinue.
            if (!string.IsNullOrEmpty(loginResult.NewPassword))
            {
                _alsariaContractDto.Password = loginResult.NewPassword;
                await
                    FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid)
                        .ConfigureAwait(false);
                await base.FtxIntraService.SaveContract(_alsariaContractDto).ConfigureAwait(false);
            }
            // Session types are registered only on IspContinue; other statuses skip registration
            // but are still stored and returned.
            if (loginResult.Status == ExeStatus.IspContinue)
            {
                //session sikeresen inicializálva, sikeres login
                await SaveSessions(logGuid, _alsariaContractDto.Contract.BankId).ConfigureAwait(false);
            }
            await FtxLogger.DebugTask(LogType,
                    "LogGuid = \"{0}\" Exit AlsariaBaseJob.ExecLogin:  ExeStatus = \"{1}\"",
                    logGuid, loginResult.Status)
                .ConfigureAwait(false);

            // Kept even when the login fails, so IsLoginRequiredTask keeps returning true until a
            // later login ends with IspContinue.
            _loginResult = loginResult;
            var result = new ExeResult
                {
                    Status = loginResult.Status,
                    Result = loginResult.Result
                };
            return result;
        }

        /// <summary>
        /// A login is required until ExecLogin has ended with IspContinue.
        /// </summary>
        public override async Task<bool> IsLoginRequiredTask()
        {
            return _loginResult == null || _loginResult.Status != ExeStatus.IspContinue;
        }

        /// <summary>
        /// Registers exactly the three types that GetSessionHandler can serve, so the registration
        /// and the dispatch should change together.
        /// </summary>
        private async Task SaveSessions(string logGuid, object bankId)
        {
            var sessionTypes = new List<int> { (int)SessionTypeDTO.OutDta, (int)SessionTypeDTO.InMt940, (int)SessionTypeDTO.InEsr };
            await SaveSessions(sessionTypes, logGuid, LogType).ConfigureAwait(false);
        }

        public override async Task ExecLogout()
        {
        }

        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {       
            // Checked before logging, because the entry log line reads item.Id and item.Type.
            if (item is null)
                            {
                await FtxLogger.FatalTask(LogType, "ArgumentNullException in AlsariaBaseJob.ExecuteBatchLogItem: BatchLogItemDTO is mandatory!").ConfigureAwait(false);
                throw new ArgumentNullException(nameof(item), "BatchLogItemDTO is mandatory!");
            }

            string logGuid = Guid.NewGuid().ToString();
            await
                FtxLogger.DebugTask(LogType,
                    "LogGuid = \"{0}\" Entered AlsariaBaseJob.ExecuteBatchLogItem: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" BatchLogItemDTO.Type = \"{3}\"",
                    logGuid, BatchLogDto.Id, item.Id, item.Type).ConfigureAwait(false);

            BatchLogItemDto = item;
            // StartedAt uses local time, and the item is marked Running before its handler starts.
            BatchLogItemDto.StartedAt = DateTime.Now;
            BatchLogItemDto.State = ItemExecStateDTO.Running;
            

            var result = new ExeResult();
            result.Status = ExeStatus.IspTerminate;
            result.Result.ResultCode = 99;
            result.Result.ResultDescription = string.Empty;
            // Null for any type other than the three handled ones, which leads to the fatal branch
            // below.
            ISessionHandler sessionHandler = GetSessionHandler(item.Type);

            if (sessionHandler != null)
            {
                result = await sessionHandler.ExecuteTask(logGuid, ContractDetailDto, BatchLogItemDto).ConfigureAwait(false);

                // A session type is marked inactive only when the handler asks for it and its
                // result code is 1; other codes leave the session active.
                if (sessionHandler.SetSessionInactive && result.Result.ResultCode == 1)
                {
                    await SetSessionInactive(item.Type).ConfigureAwait(false);
                }
            }
            else
            {
                // An unsupported type does not throw; it yields IspFatalError with result code 9
                // and a description carrying the log GUID.
                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not supported SessionTypeDTO!\"", logGuid).ConfigureAwait(false);

                result = new ExeResult();
                result.Status = ExeStatus.IspFatalError;
                result.Result = new Result
                    {
                        ResultCode = 9,
                        ResultDescription = string.Format("LogGuid = \"{0}\" Not supported SessionTypeDTO!", logGuid)
                    };
            }

            // The state is updated before SaveTask so the saved item reflects the result; both
            // steps run for supported and unsupported types alike.
            UpdateState(item, result);
            await SaveTask(item, LogType).ConfigureAwait(false);
            await
                FtxLogger.DebugTask(LogType,
                    "LogGuid = \"{0}\" Exit AlsariaBaseJob.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{1}\" BatchLogItemDTO.DetailInfo = \"{2}\"",
                    logGuid, item.State, item.DetailInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Each handler is built with the current _loginResult and contract, so items run before a
        /// successful ExecLogin receive a null or failed login result.
        /// </summary>
        private ISessionHandler GetSessionHandler(SessionTypeDTO type)
        {
            ISessionHandler sessionHandler = null;
            switch (type)
            {
                case SessionTypeDTO.OutDta:
                    // Each handler gets a fresh AlsariaParams, so proxy settings are re-read from the
                    // config file on every item.
                    sessionHandler = new DtaUploadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, GetSellazaParams(), type, _alsariaContractDto,
                        _loginResult, LanguageCode);
                    break;
                case SessionTypeDTO.InMt940:
                    sessionHandler = new Mt940DownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, GetSellazaParams(), type, _alsariaContractDto,
                        _loginResult, LanguageCode);
                    break;
                case SessionTypeDTO.InEsr:
                    sessionHandler = new EsrDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, GetSellazaParams(), type, _alsariaContractDto,
                        _loginResult,
                        LanguageCode);
                    break;
            }
            return sessionHandler;
        }
    }
}

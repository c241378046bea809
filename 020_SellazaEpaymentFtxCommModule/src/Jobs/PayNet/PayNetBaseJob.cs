/*
 * Runs PayNet transfers for batch log items on top of JobBase. The constructor reads proxy
 * settings and the PayNet endpoint from the profile configuration file once, picking the endpoint
 * by the contract's authentication method, and every handler the job creates shares that result.
 * ExecuteBatchLogItem marks the item running and picks a handler by session type: ship-list
 * download, bill download or bill upload. It runs the handler, may mark the session inactive, then
 * updates the item's state and saves it. Login and logout do nothing.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.PayNet
{
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.PayNet;
    using Sellaza.Epayment.Ftx.CommModule.Jobs.PayNet.SessionTypes;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using ZalviRia.ServiceContracts;
    using System;
    using System.Threading.Tasks;
    using Sellaza.Epayment.Ftx.CommModule.Common.UI;

    /// <summary>
    /// class <c> PayNetBaseJob </c> implements the <c> bank module job </c> for PayNet
    /// </summary>
    public class PayNetBaseJob : JobBase
    {
        /// <summary>
        /// PayNet contract passed in at construction; its authentication method selects the URL,
        /// and it is handed to every session handler.
        /// </summary>
        private readonly PayNetContractDTO _payNetContractDto;
        /// <summary>
        /// Connection settings built once in the constructor and passed to every session handler
        /// this job creates.
        /// </summary>
        private readonly PayNetParams _sellazaParams;

        /// <summary>
        /// .ctor initializing the instance
        /// </summary>
        /// <param name="specificPlatform">device specific services (e.g. file access, page navigation etc.)</param>
        /// <param name="payNetContractDto">PayNet contract</param>
        public PayNetBaseJob(IHelperManager specificPlatform, PayNetContractDTO payNetContractDto) :
            base(specificPlatform)
        {
            _payNetContractDto = payNetContractDto;
            // Must follow the assignment above, because GetParams reads
            // _payNetContractDto.Contract.AuthMethod.
            _sellazaParams = GetParams();
        }

        /// <summary>
        /// Each configuration key that is missing yields an empty string, so an absent proxy entry
        /// leaves HttpProxy, HttpProxyUser and HttpProxyPassword empty.
        /// </summary>
        private PayNetParams GetParams
            ()
        {
            PayNetParams payNetParams = new PayNetParams
                {
                    HttpProxy = this.SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "Proxy", string.Empty, ".\\isclnt.config.txt"),
                    HttpProxyUser = this.SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsU", string.Empty, ".\\isclnt.config.txt"),
                    HttpProxyPassword = this.SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsP", string.Empty, ".\\isclnt.config.txt"),
                    UserAgent = "FTX/1.0"
                };


            // Only user id/password authentication reads UserPasswordUrl; every other
            // authentication type gets CertificateUrl.
            if (_payNetContractDto.Contract.AuthMethod.Type == AuthModeDTO.UseridPassword)
            {
                payNetParams.Url = this.SpecificPlatform.ConfigManager.GetProfileValue("PayNet", "UserPasswordUrl", string.Empty, ".\\isclnt.config.txt");
            }
            else
            {
                payNetParams.Url = this.SpecificPlatform.ConfigManager.GetProfileValue("PayNet", "CertificateUrl", string.Empty, ".\\isclnt.config.txt");
            }

            return payNetParams;
        }

        /// <summary>
        /// PayNet's communicaton does not require user interaction in general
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
            // Fixed software code and version, not read from configuration like the connection
            // settings.
            return "FTX";
        }

        internal override string GetSwVersion()
        {
            return "2.1.50.0";
        }

        public override async Task<ExeResult> ExecLogin
            (BatchLogItemDTO item)
        {
            // Returns IspContinue at once without contacting PayNet.
            return await Task.FromResult(new ExeResult { Status = ExeStatus.IspContinue });
        }

        public override Task<bool> IsLoginRequiredTask()
        {
            // Every call carries its own authorization; ExecLogin, which does nothing, runs as
            // with every job.
            return Task.FromResult(true);
        }

        public override Task ExecLogout()
        {
            // Nothing to close; the false value is not observable through the plain Task return
            // type.
            return Task.FromResult(false);
        }

        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            if (item == null)
            {
                // A null item is logged as fatal before the exception is thrown, so the failure
                // appears in the job log even if the caller swallows it.
                await FtxLogger.FatalTask(LogType, "ArgumentNullException in PayNetBaseJob.ExecuteBatchLogItem: BatchLogItemDTO is mandatory!");
                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }

            // A fresh GUID per call tags every debug and fatal log line and the error description
            // for this item, so its entries can be matched up.
            string guid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(this.LogType, "LogGuid = \"{0}\" Entered PayNetBaseJob.ExecuteBatchLogItem: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" BatchLogItemDTO.Type = \"{3}\"", guid, this.BatchLogDto.Id, item.Id, item.Type);

            // The handler receives BatchLogItemDto, so it sees the StartedAt time and Running
            // state set here.
            this.BatchLogItemDto = item;
            this.BatchLogItemDto.StartedAt = DateTime.Now;
            this.BatchLogItemDto.State = ItemExecStateDTO.Running;

            ExeResult execResult = new ExeResult();
            execResult.Status = ExeStatus.IspTerminate;
            execResult.Result.ResultCode = 99;
            execResult.Result.ResultDescription = string.Empty;

            ISessionHandler sessionHandler = GetSessionHandler(item.Type);

            if (sessionHandler != null)
            {
                // The handler's result replaces the preset one entirely, including its status and
                // result code.
                execResult = await sessionHandler.ExecuteTask(guid, ContractDetailDto, BatchLogItemDto);

                // Both conditions are needed: a handler returning code 1 with SetSessionInactive
                // false leaves the session active, and an opted-in handler returning code 2 does
                // too.
                if (sessionHandler.SetSessionInactive && execResult.Result.ResultCode == 1)
                {
                    await this.SetSessionInactive(item.Type);
                }
            }
            else
            {
                await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not supported SessionTypeDTO!\"", guid);
                execResult = new ExeResult();
                execResult.Status = ExeStatus.IspFatalError;
                // Result code 9 with IspFatalError marks an unmapped session type, and the
                // description carries the GUID for lookup in the log.
                execResult.Result = new Result { ResultCode = 9, ResultDescription = String.Format("LogGuid = \"{0}\" Not supported SessionTypeDTO!", guid) };
            }

            // State is applied to the item before SaveTask, so the saved record reflects this
            // run's result.
            this.UpdateState(item, execResult);
            await this.SaveTask(item, LogType);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit PayNetBaseJob.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{1}\" BatchLogItemDTO.DetailInfo = \"{2}\"", guid, item.State, item.DetailInfo);
        }

        /// <summary>
        /// Returns appropriate session handler based on the <c> SessionTypeDTO </c>
        /// </summary>
        /// <param name="type">SessionTypeDTO</param>
        /// <returns>session handler based on the SessionTypeDTO</returns>
        private ISessionHandler GetSessionHandler(SessionTypeDTO type)
        {
            ISessionHandler sessionHandler = null;
            // InShipList maps to the list download handler, InBill to the download handler and
            // OutBill to the upload handler; each handler gets a new DialogManager but shares the
            // parameters and contract.
            switch (type)
            {
                case SessionTypeDTO.InShipList:
                    sessionHandler = new PayNetDownloadListHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, _sellazaParams, type, _payNetContractDto, LanguageCode, new DialogManager(FtxIntraService, FtxLogger), BatchLogDto);
                    break;

                case SessionTypeDTO.InBill:
                    sessionHandler = new PayNetDownloadHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, _sellazaParams, type, _payNetContractDto, LanguageCode, new DialogManager(FtxIntraService, FtxLogger), BatchLogDto);
                    break;

                case SessionTypeDTO.OutBill:
                    sessionHandler = new PayNetUpladHandler(SpecificPlatform, FtxIntraService, FtxLogger, LogType, _sellazaParams, type, _payNetContractDto, LanguageCode, new DialogManager(FtxIntraService, FtxLogger), BatchLogDto);
                    break;

                default:
                    // The exception leaves ExecuteBatchLogItem after the item was set to Running,
                    // skipping UpdateState and SaveTask for that item.
                    throw new NotSupportedException(string.Format("Session type {0} not supported", type));
            }

            return sessionHandler;
        }
    }
}

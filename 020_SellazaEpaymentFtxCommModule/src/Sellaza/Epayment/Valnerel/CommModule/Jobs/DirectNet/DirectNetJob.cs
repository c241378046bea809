/*
 * Runs a DirectNet bank session job by handing login, logout, file uploads and downloads to a Dxi
 * instance built from the contract and the batch log item's parameters. SetData must run first,
 * because it creates that instance; every other operation uses it. A successful login records
 * which session types this contract may run and marks the contract's init state as Ok. Each batch
 * log item is then sent to an upload or download call by its session type, and its outcome is
 * written back and saved.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet
{
    /// <summary>
    /// Holds one DirectNet contract; the job-level state (_dxi, vendor code and version) is reset
    /// on every SetData call.
    /// </summary>
    public class DirectNetJob : JobBase
    {
        private readonly IHelperManager _helperManager;
        private readonly DirectNetContractDTO _contract;
        /// <summary>
        /// Stays null until SetData runs, so calling login or execute methods earlier fails.
        /// </summary>
        private Dxi _dxi;
        private string _vendorApp;
        private string _vendorVersion;
        /// <summary>
        /// The six session types this job supports; it is the same set the switch in
        /// ExecuteBatchLogItem handles, and it is saved as the possible sessions after login.
        /// </summary>
        private readonly List<int> _allowedSessions = new List<int>()
            {(int) SessionTypeDTO.OutDtaEil, (int) SessionTypeDTO.OutDta, 
            (int) SessionTypeDTO.OutP001, (int) SessionTypeDTO.InMt940, 
            (int) SessionTypeDTO.InEsr, (int) SessionTypeDTO.InEDoc};

        public DirectNetJob(IHelperManager helperManager, DirectNetContractDTO contract) : base(helperManager)
        {
            _helperManager = helperManager;
            _contract = contract;
        }

        public override async Task SetData(IFtxIntraService valnerelIntraService, IFtxLogManager valnerelLogger,
            BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            await base.SetData(valnerelIntraService, valnerelLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType);
            // The vendor code and version come from BatchLogItemDto.Parameter and are passed into
            // the Dxi built below, so they are read before it is created.
            _vendorApp = GetSwCode();
            _vendorVersion = GetSwVersion();
            _dxi = new Dxi(_helperManager, languageCode, _vendorApp, _vendorVersion, valnerelIntraService, valnerelLogger, batchLog, _contract, logType);
        }

        public override async Task<bool> IsLoginRequiredTask()
        {
            return await _dxi.IsLoginRequiredTask();
        }

        /// <summary>
        /// Stores the item as the current one and logs in with the contract number as user id and
        /// the contract password.
        /// </summary>
        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // This GUID is used only to tag the session-saving step below.
            Guid logGuid = Guid.NewGuid();
            string logGuidString = logGuid.ToString();
            BatchLogItemDto = item;
            var loginRequest = new LoginRequest
            {
                BatchLogItem = item,
                UserId = _contract.Contract.Number,
                Password = _contract.Password,
                RequestCode = -1,
            };

            var exeResult = await _dxi.LoginTask(loginRequest);
            // Sessions are recorded only when the login result says to continue; any other status
            // is returned without side effects.
            if (exeResult.Status == ExeStatus.IspContinue)
            {
                await SavePossibleSessions(logGuidString);
            }
            await FtxLogger.DebugTask(LogType, "Exit DirectNetJob.ExecLogin: {0}", exeResult);
            return exeResult;
        }

        public override async Task ExecLogout()
        {
           await _dxi.LogoutTask();
        }

        /// <summary>
        /// Saves all allowed session types, then sets the contract's init state to Ok and persists
        /// it only when it differs, so later logins skip the contract save.
        /// </summary>
        private async Task SavePossibleSessions(string logGuid)
        {
            await SaveSessions(_allowedSessions, logGuid, LogType);
            if (_contract.Contract.InitState != InitStateDTO.Ok)
            {
                await FtxLogger.DebugTask(LogType, "InitState = \"{0}\" Change into InitStateDTO.Ok - Call FtxIntraService.SaveContract", _contract.Contract.InitState);
                _contract.Contract.InitState = InitStateDTO.Ok;
                await FtxIntraService.SaveContract(_contract);
            }
        }

        public override DataContracts.ExecStateDTO UserInteractionRequired
        {
            // Always reports attended execution for DirectNet jobs.
            get { return ExecStateDTO.RunAttended; }
        }

        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            // A null item is logged as fatal before the exception is thrown, so the failure also
            // appears in the job log.
            if (item == null)
            {
                await FtxLogger.FatalTask(LogType, "ArgumentNullException in ExecuteBatchLogItem: BatchLogItemDTO is mandatory!");
                throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
            }

            Guid logGuid = Guid.NewGuid();
            string logGuidString = logGuid.ToString();

            await FtxLogger.DebugTask(LogType, "Entered ExecuteBatchLogItem: BatchLogDTO.Id = \"{0}\" BatchLogItemDTO.Id = \"{1}\" BatchLogItemDTO.Type = \"{2}\"", BatchLogDto.Id, item.Id, item.Type);
            // The item becomes the current one and is marked running with a start time before
            // dispatch, so the saved record shows when work began.
            BatchLogItemDto = item;
            BatchLogItemDto.StartedAt = DateTime.Now;
            BatchLogItemDto.State = ItemExecStateDTO.Running;

            ExeResult exeResult;
            switch (item.Type)
            {
                case SessionTypeDTO.OutDtaEil:
                case SessionTypeDTO.OutDta:
                case SessionTypeDTO.OutP001:
                    // The three upload session types share UploadFileTask; OutDtaEil uploads for
                    // express execution.
                    exeResult = await _dxi.UploadFileTask(ContractDetailDto, item);
                    break;
                case SessionTypeDTO.InMt940:
                    exeResult = await _dxi.ExecuteTask(ContractDetailDto, item);
                    // Only result code 122 marks the MT940 download session type inactive; any
                    // other code leaves it active and the result is still recorded below.
                    if (exeResult.Result.ResultCode != 122)
                        break;

                    await SetSessionInactive(item.Type);
                    break;
                case SessionTypeDTO.InEsr:
                    exeResult = await _dxi.ExecuteTask(ContractDetailDto, item);
                    // The ESR download uses a different trigger code, 101, to mark its
                    // session type inactive.
                    if (exeResult.Result.ResultCode != 101)
                        break;
                    await SetSessionInactive(item.Type);
                    break;
                case SessionTypeDTO.InEDoc:
                    exeResult = await _dxi.ExecuteTask(ContractDetailDto, item);
                    break;
                default:
                    await FtxLogger.FatalTask(LogType, "LogGuid = \"{0}\" Message = \"Not supported SessionTypeDTO!\"", logGuidString);
                    // An unknown session type is not thrown; it becomes a fatal result with code
                    // 9, so the item is still updated and saved below.
                    exeResult = new ExeResult { Status = ExeStatus.IspFatalError, Result = new Result { ResultCode = 9 } };
                    break;
            }

            // Each branch leaves exeResult assigned, so the item's state is always derived from
            // the result and saved, whatever the session type.
            UpdateState(item, exeResult);
            await SaveTask(item, LogType);
            await FtxLogger.DebugTask(LogType, "Exit ExecuteBatchLogItem: BatchLogItemDTO.State = \"{0}\" BatchLogItemDTO.DetailInfo = \"{1}\"", item.State, item.DetailInfo);
        }

        /// <summary>
        /// Reads the vendor software code from the parameter XML and passes a fixed fallback value
        /// as the last argument.
        /// </summary>
        internal override string GetSwCode()
        {
            return XmlUtil.GetAttributeValue(BatchLogItemDto.Parameter, "directnetswcode", "value",
                "rO0ABXQABFNXT1g=");
        }

        internal override string GetSwVersion()
        {
            return XmlUtil.GetAttributeValue(BatchLogItemDto.Parameter, "directnetswversion", "value",
                "3.0.0.0");
        }
    }
}

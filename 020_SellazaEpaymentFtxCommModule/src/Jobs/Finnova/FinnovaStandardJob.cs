/*
 * Runs the standard Finnova contract job: SetData builds an OnBaLogin manager from the base job's
 * members, and the login check, login and logout calls are delegated to it. ExecLogin logs in with
 * the contract's stored password, saves any replacement password the login returns, and stores
 * Finnova sessions only when the status is IspContinue. SetData must run before the other
 * overrides, because it is the only place that creates the login manager.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using System;
using System.Threading.Tasks;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova
{
    public class FinnovaStandardJob : FinnovaBaseJob
    {
        private readonly FinnovaStandardContractDTO _contract;
        /// <summary>
        /// Assigned only in SetData; until then IsLoginRequiredTask, ExecLogin and ExecLogout have
        /// no manager to call.
        /// </summary>
        private Login.OnBaLogin _loginMng;

        public FinnovaStandardJob(IHelperManager specificPlatform,
                                  FinnovaStandardContractDTO contract)
            : base(specificPlatform)
        {
            _contract = contract;
        }

        public override async Task SetData(IFtxIntraService ftxIntraService,
                                     IFtxLogManager ftxLogger,
                                     BatchLogDTO batchLog,
                                     BatchLogItemDTO batchLogItem,
                                     ContractDetailDTO contractDetailDto,
                                     string languageCode,
                                     LogType logType)
        {
            // Base setup runs before the login manager is built, since the manager takes
            // FtxIntraService and FinnovaParams from the base job.
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType);
            _loginMng = new OnBaLogin(FtxIntraService, ftxLogger, logType, SpecificPlatform, FinnovaParams, languageCode);
        }

        public override async Task<bool> IsLoginRequiredTask()
        {
            return await _loginMng.IsLoginRequiredTask();
        }

        public override ExecStateDTO UserInteractionRequired
        {
            // This job type always reports attended execution.
            get { return ExecStateDTO.RunAttended; }
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // A fresh GUID tags every log line of this login attempt so its entries can be matched
            // up.
            var logGuid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered FinnovaStandardJob.ExecLogin: BatchLogDTO.Id = \"{1}\" FinnovaStandardContractDTO.Number = \"{2}\"", logGuid, BatchLogDto.Id, _contract.Contract.Number);
            
            // The current item is kept on the job and then handed to the login manager together
            // with the batch log.
            BatchLogItemDto = item;
            var loginResult = await _loginMng.LoginTask(logGuid, _contract.Password, _contract.Contract, BatchLogDto, BatchLogItemDto);
            // A non-empty NewPassword means the login produced a replacement password, so it is
            // written into the contract and saved so that the next login uses it.
            if (!string.IsNullOrEmpty(loginResult.NewPassword))
            {
                _contract.Password = loginResult.NewPassword;
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", logGuid);
                await FtxIntraService.SaveContract(_contract);
            }
            // Sessions are saved only on IspContinue; any other status skips this and is returned
            // unchanged.
            if (loginResult.Status == ExeStatus.IspContinue)
                await SaveFinnovaSessions(logGuid, _contract.Contract.BankId);
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit FinnovaStandardJob.ExecLogin:  ExeStatus = \"{1}\"", logGuid, loginResult.Status);
            return new ExeResult{ Status = loginResult.Status, Result = loginResult.Result };
        }

        public override async Task ExecLogout()
        {
            await _loginMng.LogoutTask();
        }
    }
}

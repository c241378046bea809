/*
 * Logs in to a Finnova bank with a soft certificate and reports the result back to the job runner.
 * SetData must run before any other override, because it creates the OnBaLogin manager that
 * IsLoginRequiredTask, ExecLogin and ExecLogout all call. ExecLogin looks up the certificate file,
 * then passes it to the manager together with the contract password and certificate password. If
 * the login returns a new password, the contract is saved with it. Sessions are stored only when
 * the status is IspContinue.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.Login;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova
{
    public class FinnovaSoftCertJob : FinnovaBaseJob
    {
        readonly FinnovaSoftCertContractDTO _contract;
        /// <summary>
        /// Stays null until SetData runs, so calling the login or logout overrides first would
        /// dereference null.
        /// </summary>
        OnBaLogin _loginMng;

        public FinnovaSoftCertJob(IHelperManager specificPlatform, FinnovaSoftCertContractDTO contract)
            : base(specificPlatform)
        {
            _contract = contract;
        }

        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem,
            ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType).ConfigureAwait(false);
            // Created only after awaiting base.SetData, so it receives FtxIntraService and
            // FinnovaParams as they stand once that call completes.
            _loginMng = new OnBaLogin(FtxIntraService, ftxLogger, logType, SpecificPlatform, FinnovaParams, languageCode);
        }

        public override async Task<bool> IsLoginRequiredTask()
        {
            return await _loginMng.IsLoginRequiredTask().ConfigureAwait(false);
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // One GUID per call tags every log line of this login attempt so they can be matched
            // up.
            var guid = Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered FinnovaSoftCertJob.ExecLogin: BatchLogDTO.Id = \"{1}\" FinnovaStandardContractDTO.Number = \"{2}\"",
                guid,
                BatchLogDto.Id,
                _contract.Contract.Number).ConfigureAwait(false);
            // Stored before logging in, so this item, not a previous one, is passed to LoginTask.
            BatchLogItemDto = item;
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Call FtxIntraService.GetFileInfo: FileId = \"{1}\"",
                guid,
                _contract.CertificateFileId).ConfigureAwait(false);
            var fileInfo = await FtxIntraService.GetFileInfo(_contract.CertificateFileId).ConfigureAwait(false);
            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" FtxIntraService.GetFileInfo returned: FtxFilename = \"{1}\"", guid, fileInfo.FtxFilename).ConfigureAwait(false);
            var loginData = await _loginMng.LoginTask(guid, _contract.Password, _contract.Contract, BatchLogDto, BatchLogItemDto, fileInfo, _contract.CertificatePass).ConfigureAwait(false);
            // A null or empty NewPassword leaves the saved contract untouched.
            if (!string.IsNullOrEmpty(loginData.NewPassword))
            {
                // The in-memory contract is updated first so that SaveContract persists the new
                // password.
                _contract.Password = loginData.NewPassword;
                await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\"  Call FtxIntraService.SaveContractExt", guid).ConfigureAwait(false);
                await FtxIntraService.SaveContract(_contract).ConfigureAwait(false);
            }
            // Any other status skips saving sessions.
            if (loginData.Status == ExeStatus.IspContinue)
                await SaveFinnovaSessions(guid, _contract.Contract.BankId).ConfigureAwait(false);
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit FinnovaSoftCertJob.ExecLogin:  ExeStatus = \"{1}\"",
                guid, loginData.Status).ConfigureAwait(false);
            return new ExeResult { Status = loginData.Status, Result = loginData.Result };

        }

        public override async Task ExecLogout()
        {
            await _loginMng.LogoutTask().ConfigureAwait(false);
        }
        public override ExecStateDTO UserInteractionRequired
        {
            get
            {
                // This job always reports RunAttended as the kind of user interaction it needs.
                return ExecStateDTO.RunAttended;
            }
        }
    }
}

/*
 * Runs an MBSIP batch job by adapting the JobBase lifecycle to an MbsipTasks instance built from
 * the contract. SetData must run first, because it stores the logger and creates _MbsipTasks,
 * which the login, logout, login-check and execute methods all dereference. The order is SetData,
 * then ExecLogin, then ExecuteBatchLogItem, then ExecLogout, with each call forwarded to
 * MbsipTasks. Most methods write an entry message to both the batch log and the application log
 * before doing their work.
 */
using System;
using System.Collections.Generic;

using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Mbsip
{
    public class MbsipJob : JobBase
    {
        private readonly IHelperManager _helperManager;
        /// <summary>
        /// Passed whole to MbsipTasks, supplies the UserID that is logged, and supplies the
        /// Contract value handed to the P0001 upload.
        /// </summary>
        private readonly MbsipContractDTO _contract;

        /// <summary>
        /// Stays null until SetData runs, so any exec method called earlier fails when it
        /// dereferences this field.
        /// </summary>
        private MbsipTasks _MbsipTasks;

        /// <summary>
        /// Set in SetData from GetSwCode and GetSwVersion, and both of those return null in this
        /// class.
        /// </summary>
        private string _vendorApp;
        private string _vendorVersion;

        /// <summary>
        /// Assigned before the base SetData call, so it is available for logging from that point
        /// onward.
        /// </summary>
        private IFtxLogManager _ftxLogger;

        public MbsipJob(IHelperManager helperManager, MbsipContractDTO contract):base(helperManager)
        {
            _helperManager = helperManager;
            _contract = contract;
        }

        /// <summary>
        /// Returns RunAttended for every instance, whatever the contract or batch item is.
        /// </summary>
        public override ExecStateDTO UserInteractionRequired
        {
            get { return ExecStateDTO.RunAttended; }
        }

        /// <summary>
        /// Runs the base setup before building MbsipTasks, so the SpecificPlatform value passed in
        /// is the one read after base.SetData has completed.
        /// </summary>
        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            _ftxLogger = ftxLogger;

            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType);

            _vendorApp = GetSwCode();
            _vendorVersion = GetSwVersion();

            _MbsipTasks = new MbsipTasks(ftxLogger, logType, ftxIntraService, _contract, batchLog, SpecificPlatform, languageCode);

            // Logs only the user ID and writes asterisks in place of the password.
            var info = "Method MbsipJob.SetData; " +
                " MbsipContractDTO.UserID: " + _contract.UserID +
                "; MbsipContractDTO.Password: ***";

            await _ftxLogger.InfoTask(LogType.LogByBatchLogId, info);
            await _ftxLogger.InfoTask(LogType.Application, info);
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            var infoEnter = "Method MbsipJob.ExecLogin-Enter; " +
                "; BatchLogItemDTO.BatchLogId " + item.BatchLogId;
            await _ftxLogger.InfoTask(LogType.LogByBatchLogId, infoEnter);
            await _ftxLogger.InfoTask(LogType.Application, infoEnter);

            // Calls LoginTask with a null argument and returns its ExeResult to the caller
            // unchanged.
            var res = await _MbsipTasks.LoginTask(null);

            var infoExit = "Method MbsipJob.ExecLogin-Exit; " +
                "; BatchLogItemDTO.BatchLogId " + item.BatchLogId;
            await _ftxLogger.InfoTask(LogType.LogByBatchLogId, infoExit);
            await _ftxLogger.InfoTask(LogType.Application, infoExit);

            return res;
        }

        public override async Task ExecLogout()
        {
            var info = "Method MbsipJob.ExecLogout ";
            await _ftxLogger.InfoTask(LogType.LogByBatchLogId, info);
            await _ftxLogger.InfoTask(LogType.Application, info);

            var res = await _MbsipTasks.Logout();
        }

        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
            var infoEnter = "Method MbsipJob.ExecuteBatchLogItem ; "+
                "BatchLogItemDTO.Id: " + item.Id + "; "+
                "BatchLogItemDTO.Type: " + item.Type;
            await _ftxLogger.InfoTask(LogType.LogByBatchLogId, infoEnter);
            await _ftxLogger.InfoTask(LogType.Application, infoEnter);

            // The loop body runs once: every path ends in a break, except the catch, which
            // logs the exception and rethrows it to the caller.
            while (true)
            {
                try
                {
                    // Stores the item on the base property, then stamps the local start time and
                    // sets the Running state before dispatching on its type.
                    BatchLogItemDto = item;
                    BatchLogItemDto.StartedAt = DateTime.Now;
                    BatchLogItemDto.State = ItemExecStateDTO.Running;

                    // Example: an OutP001 item whose upload returns IspContinue ends as Done, and
                    // any other status ends as Failed. HELP and AMDNECHG items leave the switch
                    // still in Running.
                    switch (item.Type)
                    {
                        case SessionTypeDTO.OutP001: //MBSIP
                            var exeResult = await _MbsipTasks.UploadDownloadP0001(_contract.Contract, item);
                            // Success is set only after the P0001 session returns IspContinue
                            // without throwing; if it throws, the item stays in Processing.
                            item.State = exeResult.Status == ExeStatus.IspContinue ? ItemExecStateDTO.Done : ItemExecStateDTO.Failed;
                            break;

                        case SessionTypeDTO.HELP:
                        case SessionTypeDTO.AMDNECHG:
                            break;

                        // Any other session type is logged as fatal, and the item keeps the
                        // Running state set above.
                        default:
                            await FtxLogger.FatalTask(LogType, "Not supported SessionTypeDTO!");
                            var exeResultErr = new ExeResult()
                            {
                                Status = ExeStatus.IspFatalError,
                                Result = new Result()
                                {
                                    ResultCode = 9
                                }
                            };
                            break;
                    }
                    break;
                }
                catch (Exception ex)
                {
                    // Exceptions are written at Fatal level to both the batch log and the
                    // application log.
                    await FtxLogger.FatalTask(LogType.LogByBatchLogId, ex.ToString());
                    await FtxLogger.FatalTask(LogType.Application, ex.ToString());
                    throw;
                }
            }

            // Reached only when no exception has escaped the loop, and it logs the item's final
            // State and DetailInfo.
            await FtxLogger.DebugTask(LogType, "Exit ExecuteBatchLogItem: BatchLogItemDTO.State = \"{0}\" BatchLogItemDTO.DetailInfo = \"{1}\"", item.State, item.DetailInfo);
        }

        public override async Task<bool> IsLoginRequiredTask()
        {
            var info = "Method MbsipJob.IsLoginRequiredTask";
            await _ftxLogger.InfoTask(LogType.LogByBatchLogId, info);
            await _ftxLogger.InfoTask(LogType.Application, info);

            // MbsipTasks always asks for the login, which opens the gateway session the upload needs.
            return await _MbsipTasks.IsLoginRequiredTask();
        }

        /// <summary>
        /// Both software identifiers return null, so SetData stores null vendor values.
        /// </summary>
        internal override string GetSwCode()
        {
            return null;
        }

        internal override string GetSwVersion()
        {
            return null;
        }

        /// <summary>
        /// Holds the numeric values of the same three session types that ExecuteBatchLogItem's
        /// switch handles: HELP, AMDNECHG and OutP001.
        /// </summary>
        List<int> _allowedSessions = new List<int>() { (int)SessionTypeDTO.HELP, (int)SessionTypeDTO.AMDNECHG, (int)SessionTypeDTO.OutP001 };
        /// <summary>
        /// Writes its method name to the batch log and the application log and performs no other
        /// work.
        /// </summary>
        async Task SavePossibleSessions(string logGuid)
        {
            var info = "Method MbsipJob.SavePossibleSessions";
            await _ftxLogger.InfoTask(LogType.LogByBatchLogId, info);
            await _ftxLogger.InfoTask(LogType.Application, info);

        }
    }
}

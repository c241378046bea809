/*
 * Runs FTX file transfers for bank contracts. A caller passes in a batch log or its id, and the
 * worker claims the contract in a process-wide dictionary so that only one run per contract goes
 * ahead. It executes that batch log, then keeps pulling the contract's pending batch logs from
 * IFtxIntraService until none are left. For each batch log, it resolves the log file, copies the
 * temporary log into it and loads the items. ExecuteJob then fetches the contract and passes this
 * worker to Accept, which picks a JobBase through one of the Handle methods. The job is started,
 * logged in, run item by item with retries and terminated, and failures inside a batch log are
 * logged, marked Failed and not rethrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Avaloq;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEBanking;
using Sellaza.Epayment.Ftx.CommModule.Jobs.SellazaEbanking;
using Sellaza.Epayment.Ftx.CommModule.Jobs.CyberIbis;
using Sellaza.Epayment.Ftx.CommModule.Jobs.DirectNet;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EFinance;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Mbsip;
using Sellaza.Epayment.Ftx.CommModule.Jobs.PayNet;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Sobaco;
using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.ServiceContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule
{
    /// <summary>
    ///     Facade which provides whole business logic for all supported FTX commmodules.
    /// </summary>
    public class Worker : IContractVisitor<JobBase>
    {
        /// <summary>
        /// Static like the dictionary, so it serializes the claim (TryAdd) and the release
        /// (TryRemove) of contract markers across all Worker instances in the process.
        /// </summary>
        private static readonly object DictLock = new object();

        /// <summary>
        ///     Marks the contracts whose file transfers are currently being processed.
        ///     The key: the contract id of the batch log.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, string> FileTransferStatuses = new ConcurrentDictionary<Guid, string>();

        /// <summary>
        /// Passed unchanged to every job constructor in the Handle methods and used to build
        /// _ftxLog.
        /// </summary>
        private readonly ZalviRia.ServiceContracts.IHelperManager _platformSpecificManager;
        /// <summary>
        /// One log manager for the whole Worker. RunBatchLog replaces its FtxLogFileName each time
        /// Run moves on to another batch log.
        /// </summary>
        private readonly FtxLogManager _ftxLog;
        private readonly IFtxIntraService _ftxIntraService;

        /// <summary>
        /// Set by StartJobTask and LoginTask from the latest login result and handed to
        /// job.Terminate. Starts false.
        /// </summary>
        private bool _isLoginSuccessful;
        /// <summary>
        /// Only the three-argument constructor assigns this. For workers built with the other
        /// constructor, StartupParams returns null.
        /// </summary>
        private ModuleStartupParameters _startupParameters;

        public ModuleStartupParameters StartupParams {
            get { return _startupParameters; }
        }

        /// <summary>
        /// Leaves _startupParameters unset, so StartupParams reads null for workers built this way.
        /// </summary>
        public Worker(ZalviRia.ServiceContracts.IHelperManager helperManager, IFtxIntraService ftxIntraService)
        {
            _platformSpecificManager = helperManager;
            _ftxIntraService = ftxIntraService;
            // The log manager is built from the same platform helper that is later given to each
            // job.
            _ftxLog = new FtxLogManager(helperManager);
        }

        /// <summary>
        /// Same wiring as the two-argument constructor, plus the startup parameters exposed through
        /// StartupParams. Nothing else in this class reads them.
        /// </summary>
        public Worker(ZalviRia.ServiceContracts.IHelperManager helperManager, IFtxIntraService ftxIntraService, ModuleStartupParameters startupParameters)
        {
            _platformSpecificManager = helperManager;
            _ftxIntraService = ftxIntraService;
            _ftxLog = new FtxLogManager(helperManager);
            _startupParameters = startupParameters;
        }

        /// <summary>
        ///     Collect all the details for the summary.
        /// </summary>
        /// <param name="batchLogDto">The batch log DTO.</param>
        /// <param name="batchLogItems">The batch log items.</param>
        /// <param name="contractDetailDto">The contract detail dto.</param>
        /// <param name="version">The version.</param>
        /// <param name="fullLogPath">The full log path.</param>
        /// <returns></returns>
        private string GetLogSummary(BatchLogDTO batchLogDto, List<BatchLogItemDTO> batchLogItems, ContractDetailDTO contractDetailDto, string version, string fullLogPath)
        {
            // Builds a fixed-layout text block, and every input may be null. A null batchLogDto
            // prints "not started"/"not finished" with an empty Id and State. A null
            // contractDetailDto drops the contract lines. A null or empty item list drops the
            // per-item blocks.
            var sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendLine("#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+##+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#");
            sb.AppendLine("                                     Summary                 ");
            sb.AppendLine("#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+##+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#");
            sb.AppendLine();
            sb.AppendLine();

            // StartedAt and FinishedAt are turned into text with ToString(), so their format
            // follows the current thread culture.
            sb.AppendFormat("Started: {0}", batchLogDto != null ? batchLogDto.StartedAt.ToString() : "not started");
            sb.AppendLine();
            sb.AppendFormat("Finished: {0}", batchLogDto != null ? batchLogDto.FinishedAt.ToString() : "not finished");
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendFormat("InterSystem Communication Version {0}", version);

            sb.AppendLine();
            sb.AppendLine();
            sb.AppendFormat("+BatchLogDTO.Id = {0}", batchLogDto != null ? batchLogDto.Id.ToString() : string.Empty);
            sb.AppendLine();
            sb.AppendFormat("+BatchLogDTO.State = {0}", batchLogDto != null ? batchLogDto.State.ToString() : string.Empty);
            sb.AppendLine();
            sb.AppendLine();

            // fullLogPath comes from WriteSummaryLogTask and is empty when that method had no
            // intra service to ask.
            sb.AppendFormat("+Log: {0}", fullLogPath);
            sb.AppendLine();

            if (contractDetailDto != null) {
                sb.AppendFormat("+ContractDetailDTO.Type: {0}", contractDetailDto.Type);
                sb.AppendLine();
                sb.AppendFormat("+ContractDetailDTO.Number: {0}", contractDetailDto.Number);
                sb.AppendLine();
                sb.AppendFormat("+ContractDetailDTO.BankId: {0}", contractDetailDto.BankId);
                sb.AppendLine();
                sb.AppendFormat("+ContractDetailDTO.BankName: {0}", contractDetailDto.BankName);
                sb.AppendLine();
                // A null AuthMethod prints an empty type and name here and on the next line,
                // rather than failing the summary.
                sb.AppendFormat("+ContractDetailDTO.AuthMethod.Type: {0}", contractDetailDto.AuthMethod != null ? contractDetailDto.AuthMethod.Type.ToString() : string.Empty);
                sb.AppendLine();
                sb.AppendFormat("+ContractDetailDTO.AuthMethod.Name: {0}", contractDetailDto.AuthMethod != null ? contractDetailDto.AuthMethod.Name : string.Empty);
                sb.AppendLine();
            }

            if (batchLogItems != null && batchLogItems.Count > 0) {
                // Each item gets an asterisk separator followed by its id, type, state, times and
                // detail info. Items appear in the caller's list order; ExecuteJob passes the
                // unsorted list, so this is not the Sequence order.
                foreach (var l in batchLogItems) {
                    sb.AppendLine("**************************************************");
                    sb.AppendFormat("+BatchLogItemDTO.Id: {0}", l.Id);
                    sb.AppendLine();

                    sb.AppendFormat("+BatchLogItemDTO.Type: {0}", l.Type);
                    sb.AppendLine();
                    sb.AppendFormat("+BatchLogItemDTO.State: {0}", l.State);
                    sb.AppendLine();
                    sb.AppendFormat("+BatchLogItemDTO.StartedAt: {0}", l.StartedAt);
                    sb.AppendLine();
                    sb.AppendFormat("+BatchLogItemDTO.FinishedAt: {0}", l.FinishedAt);
                    sb.AppendLine();
                    sb.AppendFormat("+BatchLogItemDTO.DetailInfo: {0}", l.DetailInfo);
                }
            }

            sb.AppendLine();
            sb.AppendLine();
            // The closing banner repeats the opening one, so the summary stands out as one block
            // inside the log.
            sb.AppendLine("#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+##+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#+#");

            return sb.ToString();
        }

        /// <summary>
        ///     Starting point for executing a contract. For each contract there are one or many batchlogs (filetransfers).
        ///     Each batchlog is an item in the output of the GetPendingBatchLogList SQL SP.
        /// </summary>
        /// <param name="batchLog">The batch log.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns></returns>
        public async Task Run(BatchLogDTO batchLog, string languageCode)
        {
            // Set before anything else. A null language code throws ArgumentNullException and an
            // unknown one throws CultureNotFoundException, both before the contract is claimed, so
            // no marker is left behind. Culture is set through the type, so it is shared state
            // rather than per run.
            StringResource.Culture = new CultureInfo(languageCode);

            var isJobDone = true;
            var hasPendingBatchLogs = true;

            lock (DictLock) {
                // TryAdd returns false when the contract id is already marked, meaning another Run
                // in this process is working on it. isJobDone is true only when this call placed
                // the marker and so owns the contract.
                isJobDone = FileTransferStatuses.TryAdd(batchLog.ContractId, "OK");
            }

            // A contract already in progress is skipped without logging. The Run that owns it
            // keeps querying that contract's pending batch logs until none remain.
            if (!isJobDone) {
                return;
            }

            // From here on the marker is held. Any exception reaching the catch releases it before
            // rethrowing, so a failed run does not block the contract for later calls.
            try {
                await _ftxLog.InfoTask(LogType.Application, "Entered Sellaza.Epayment.Ftx.CommModule.Worker.Run: LanguageCode = \"{0}\" BatchLogDTO.Id = \"{1}\" BatchLogDTO.ContractId = \"{2}\" BatchLogDTO.CreatedAt = \"{3}\"",
                    languageCode, batchLog.Id, batchLog.ContractId, batchLog.CreatedAt);
                await _ftxLog.InfoTask(LogType.Temporary, "Entered Sellaza.Epayment.Ftx.CommModule.Worker.Run: LanguageCode = \"{0}\" BatchLogDTO.Id = \"{1}\" BatchLogDTO.ContractId = \"{2}\" BatchLogDTO.CreatedAt = \"{3}\"",
                    languageCode, batchLog.Id, batchLog.ContractId, batchLog.CreatedAt);

                // The given batch log runs first. RunBatchLog logs and marks its own failures
                // instead of rethrowing, so control normally returns here even when the batch log
                // fails.
                await RunBatchLog(batchLog, languageCode);

                await _ftxLog.InfoTask(LogType.Application, "BatchLogDTO.State = \"{0}\" BatchLogDTO.FinishedAt = \"{1}\"", batchLog.State, batchLog.FinishedAt);

                // Repeats until the intra service reports nothing pending, so batch logs that
                // become pending while earlier ones run are handled by this same call.
                while (hasPendingBatchLogs) {
                    // Fetched fresh on every pass. A null result or a null List throws on member
                    // access and ends in the catch below, which frees the contract.
                    List<BatchLogInternalDTO> list = (await _ftxIntraService.GetPendingBatchLogList(batchLog.ContractId)).List;

                    //reset status...
                    lock (DictLock) {
                        // The decision and the removal happen together under the lock. For
                        // example, if the first pass returns two pending batch logs, both run in
                        // list order; if the second pass returns none, the marker goes and the
                        // loop stops, because the empty foreach does nothing.
                        hasPendingBatchLogs = list.Any();
                        if (!hasPendingBatchLogs) {
                            string status;
                            // The marker is removed here when no batch log is pending, and by the
                            // catch below when an awaited call throws.
                            FileTransferStatuses.TryRemove(batchLog.ContractId, out status);
                        }
                    }

                    foreach (var x in list) {
                        await _ftxLog.InfoTask(LogType.Application,
                            "Entered Sellaza.Epayment.Ftx.CommModule.Worker.Run: LanguageCode = \"{0}\" BatchLogDTO.Id = \"{1}\" BatchLogDTO.ContractId = \"{2}\" BatchLogDTO.CreatedAt = \"{3}\"", languageCode,
                            x.Id, x.ContractId, x.CreatedAt);
                        await _ftxLog.InfoTask(LogType.Temporary,
                            "Entered Sellaza.Epayment.Ftx.CommModule.Worker.Run: LanguageCode = \"{0}\" BatchLogDTO.Id = \"{1}\" BatchLogDTO.ContractId = \"{2}\" BatchLogDTO.CreatedAt = \"{3}\"", languageCode,
                            x.Id, x.ContractId, x.CreatedAt);

                        // Each pending entry goes straight to the DTO overload, without another
                        // lookup by id.
                        await RunBatchLog(x, languageCode);

                        await _ftxLog.InfoTask(LogType.Application, "BatchLogDTO.State = \"{0}\" BatchLogDTO.FinishedAt = \"{1}\"", batchLog.State, batchLog.FinishedAt);
                    }
                }
            } catch {
                ReleaseContract(batchLog.ContractId);
                // The bare throw rethrows to the caller with the original stack trace.
                throw;
            }
        }

        /// <summary>
        ///     Starting point for executing a contract. For each contract there are one or many batchlogs (filetransfers).
        ///     Each batchlog is an item in the output of the GetPendingBatchLogList SQL SP.
        /// </summary>
        /// <param name="batchLogId"></param>
        /// <param name="contractId"></param>
        /// <param name="languageCode"></param>
        /// <returns></returns>
        public async Task Run(Guid batchLogId, Guid contractId, string languageCode)
        {
            // Same claim, run and drain pattern as the DTO overload. Here every batch log, pending
            // ones included, is loaded by id through the Guid overload of RunBatchLog, and Run
            // itself logs no entry or exit lines.
            StringResource.Culture = new CultureInfo(languageCode);

            var isJobDone = true;
            var hasPendingBatchLogs = true;

            lock (DictLock) {
                // The marker is keyed by the contractId the caller passes, not by the contract
                // stored on the batch log.
                isJobDone = FileTransferStatuses.TryAdd(contractId, "OK");
            }

            if (!isJobDone) {
                return;
            }

            try {
                // RunBatchLog handles its own failures, so the drain loop below still runs when
                // this batch log fails.
                await RunBatchLog(batchLogId, languageCode);

                while (hasPendingBatchLogs) {
                    // As in the DTO overload, the pending list is fetched fresh each pass, and a
                    // null result ends in the catch.
                    List<BatchLogInternalDTO> list = (await _ftxIntraService.GetPendingBatchLogList(contractId)).List;

                    //reset status...
                    lock (DictLock) {
                        // No pending batch log means the contract is freed under the lock and the
                        // loop ends.
                        hasPendingBatchLogs = list.Any();
                        if (!hasPendingBatchLogs) {
                            string status;
                            FileTransferStatuses.TryRemove(contractId, out status);
                        }
                    }

                    foreach (var x in list) {
                        // Only the id of each pending entry is used; RunBatchLog loads the full
                        // batch log again.
                        await RunBatchLog(x.Id, languageCode);
                    }
                }
            } catch {
                // Frees the marker on failure so later calls for this contract are not turned
                // away, then rethrows.
                ReleaseContract(contractId);
                throw;
            }
        }

        /// <summary>
        ///     Frees the contract of a run that failed, so that later runs for it are not turned away.
        /// </summary>
        private static void ReleaseContract(Guid contractId)
        {
            // Takes the same lock as the claim so this removal cannot interleave with another
            // caller's TryAdd. Removing an id that is not present does nothing.
            lock (DictLock) {
                string status;
                FileTransferStatuses.TryRemove(contractId, out status);
            }
        }

        /// <summary>
        ///     Starting point for executing a batch log.
        /// </summary>
        /// <param name="batchLogId">The batch log identifier.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns></returns>
        private async Task RunBatchLog(Guid batchLogId, string languageCode)
        {
            // Loads the batch log by id and hands it to the DTO overload. A failed lookup is
            // captured and logged but not rethrown, and control still reaches the call to the DTO
            // overload at the end.
            ExceptionDispatchInfo capturedException = null;

            BatchLogDTO batchLog = null;

            await _ftxLog.InfoTask(LogType.Application, "Entered Sellaza.Epayment.Ftx.CommModule.Worker.Run: BatchLogId = \"{0}\" LanguageCode = \"{1}\"", batchLogId, languageCode);
            await _ftxLog.InfoTask(LogType.Temporary, "Entered Sellaza.Epayment.Ftx.CommModule.Worker.Run: BatchLogId = \"{0}\" LanguageCode = \"{1}\"", batchLogId, languageCode);

            try {
                await _ftxLog.DebugTask(LogType.Application, "Call FtxIntraService.FindBatchLogById BatchLogId = \"{0}\"", batchLogId);
                await _ftxLog.DebugTask(LogType.Temporary, "Call FtxIntraService.FindBatchLogById BatchLogId = \"{0}\"", batchLogId);

                // A null result is turned into an exception below, so a missing batch log takes
                // the same capture path as a failing service call.
                var x = _ftxIntraService.FindBatchLogById(batchLogId);
                batchLog = await x;
                if (batchLog == null) {
                    await _ftxLog.FatalTask(LogType.Application, "BatchLog not found!");
                    throw new Exception("BatchLog not found!");
                }

                await _ftxLog.InfoTask(LogType.Temporary, "FtxIntraService.FindBatchLogById returned:  BatchLogDTO.ContractId = \"{0}\" BatchLogDTO.CreatedAt = \"{1}\"", batchLog.ContractId, batchLog.CreatedAt);

                await _ftxLog.InfoTask(LogType.Application, "FtxIntraService.FindBatchLogById returned:  BatchLogDTO.ContractId = \"{0}\" BatchLogDTO.CreatedAt = \"{1}\"", batchLog.ContractId, batchLog.CreatedAt);
            }
            catch (Exception ex) {
                // Capturing the exception lets the awaited logging in HandleException run after
                // the catch block has ended. The captured exception is never rethrown here.
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null) {
                // batchLog is still null when FindBatchLogById threw or returned null, so in those
                // cases HandleException only writes the log entry.
                await HandleException(LogType.Application, capturedException, "Exception in Sellaza.Epayment.Ftx.CommModule.Worker.Run", batchLog);
            }

            await RunBatchLog(batchLog, languageCode);
        }

        /// <summary>
        ///     Executes the specified batch log.
        /// </summary>
        /// <param name="batchLog">The batch log.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns></returns>
        private async Task RunBatchLog(BatchLogDTO batchLog, string languageCode)
        {
            // The steps must stay in this order: resolve the file path, point the log manager at
            // it, copy the temporary log into it, then load and run the items. Each failed check
            // throws into the catch below.
            ExceptionDispatchInfo capturedException = null;

            try {
                await _ftxLog.DebugTask(LogType.Application, "Call FtxIntraService.GetFilePath BatchLogDTO.LogId = \"{0}\"", batchLog.LogId);
                await _ftxLog.DebugTask(LogType.Temporary, "Call FtxIntraService.GetFilePath BatchLogDTO.LogId = \"{0}\"", batchLog.LogId);

                // The path is looked up by the batch log's LogId, not by its Id.
                var path = await _ftxIntraService.GetFilePath(batchLog.LogId);
                // Stored on the log manager that the whole Worker shares, so it is replaced each
                // time another batch log is run.
                _ftxLog.FtxLogFileName = path;

                await _ftxLog.InfoTask(LogType.Application, "FtxIntraService.GetFilePath returned: FtxLogFilePath = \"{0}\"", _ftxLog.FtxLogFileName);
                await _ftxLog.InfoTask(LogType.Temporary, "FtxIntraService.GetFilePath returned: FtxLogFilePath = \"{0}\"", _ftxLog.FtxLogFileName);

                // An empty or null path is fatal before any copy is tried.
                if (string.IsNullOrEmpty(_ftxLog.FtxLogFileName)) {
                    await _ftxLog.FatalTask(LogType.Application, "FtxLogFileName is NULL or empty!");
                    throw new Exception("FtxLogFileName is NULL or empty!");
                }

                await _ftxLog.DebugTask(LogType.Application, "Copy all text from the temporary log file to the ftx log file.");

                // The copy reports success as a bool. False is turned into an exception so the
                // batch log ends up Failed through HandleException.
                var isCopy = await _ftxLog.AppendAllTextFromTempLogTask();
                if (!isCopy) {
                    await _ftxLog.FatalTask(LogType.Application, "The temporary file is NOT copied to the \"{0}\"!", _ftxLog.FtxLogFileName);
                    throw new Exception(string.Format("The temporary file is NOT copied to the \"{0}\"!", _ftxLog.FtxLogFileName));
                }

                await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Call FtxIntraService.GetBatchLogItemListByBatchLog BatchLogDTO.Id = \"{0}\"", batchLog.Id);

                await _ftxLog.DebugTask(LogType.Application, "Call FtxIntraService.GetBatchLogItemListByBatchLog BatchLogDTO.Id = \"{0}\"", batchLog.Id);

                // A null result, a null List and an empty List all take the else branch.
                var batchLogItemListResult = await _ftxIntraService.GetBatchLogItemListByBatchLog(batchLog.Id);

                if (batchLogItemListResult != null && batchLogItemListResult.List != null && batchLogItemListResult.List.Any()) {
                    foreach (var x in batchLogItemListResult.List) {
                        await _ftxLog.InfoTask(LogType.LogByBatchLogId,
                            "FtxIntraService.GetBatchLogItemListByBatchLog returned: BatchLogItemDTO.Id = \"{0}\" BatchLogItemDTO.Type = \"{1}\"", x.Id, x.Type);
                    }

                    // ExecuteJob sorts the list by Sequence itself and sets item states, which the
                    // loop below logs.
                    await ExecuteJob(languageCode, batchLog, batchLogItemListResult.List);

                    foreach (var x in batchLogItemListResult.List) {
                        await _ftxLog.InfoTask(LogType.Application,
                            "BatchLogItemDTO.Id = \"{0}\" BatchLogItemDTO.State = \"{1}\"", x.Id, x.State);
                    }
                }
                else {
                    await _ftxLog.ErrorTask(LogType.Application, "Error in Sellaza.Epayment.Ftx.CommModule.Worker.Run: BatchLogItem list is empty!");
                    // With no items there is nothing to run, so the start and finish times both
                    // get the current local time before the state is set to Failed.
                    batchLog.StartedAt = DateTime.Now;

                    //Set the Batch Log to cancelled since we cannot materialize its content into any viable job object.
                    batchLog.FinishedAt = DateTime.Now;
                    await BatchLogUtil.SetBatchLogDTOStateTask(LogType.Application, ExecStateDTO.Failed, batchLog, _ftxIntraService, _ftxLog);
                }

                // The temporary log is deleted only on this success path. If an earlier step
                // throws, control jumps to the catch and skips this.
                await _ftxLog.DeleteTempLogTask();

                await _ftxLog.InfoTask(LogType.Application, "Exit Sellaza.Epayment.Ftx.CommModule.Worker.Run: BatchLogDTO.State =  \"{0}\"",
                    batchLog != null ? batchLog.State.ToString() : string.Empty);
            }
            catch (Exception ex) {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null) {
                // HandleException logs the error and marks the batch log Failed. The exception is
                // swallowed, so Run goes on to the next pending batch log.
                await HandleException(LogType.Application, capturedException, "Exception in Sellaza.Epayment.Ftx.CommModule.Worker.Run", batchLog);
            }

            // Runs on both paths. A null batchLog logs an empty state.
            await _ftxLog.InfoTask(LogType.Application, "Exit Sellaza.Epayment.Ftx.CommModule.Worker.Run: BatchLogDTO.State =  \"{0}\"",
                batchLog != null ? batchLog.State.ToString() : string.Empty);
        }

        /// <summary>
        ///     Handling the exception after the try {} catch {}  block. Finally property destructors.
        ///     For example gather information about the unknown exception and log it into the BatchLog table and then continue
        ///     the rundown.
        /// </summary>
        /// <param name="logType">Type of the log.</param>
        /// <param name="capturedException">The captured exception.</param>
        /// <param name="exceptionMessage">The exception message.</param>
        /// <param name="batchLogDto">The batch log dto.</param>
        /// <returns></returns>
        private async Task HandleException(LogType logType, ExceptionDispatchInfo capturedException, string exceptionMessage, BatchLogDTO batchLogDto)
        {
            // Logs the exception details when SourceException is set, otherwise only the message.
            // Nothing is rethrown, so callers carry on after it returns.
            if (capturedException.SourceException != null) {
                await _ftxLog.FatalExceptionTask(logType, capturedException.SourceException, exceptionMessage);
            }
            else {
                await _ftxLog.FatalTask(logType, exceptionMessage);
            }

            // With a null DTO, such as after a failed lookup by id, there is no batch log to mark,
            // and only the log entry remains.
            if (batchLogDto != null) {
                await BatchLogUtil.SetBatchLogDTOStateTask(logType, ExecStateDTO.Failed, batchLogDto, _ftxIntraService, _ftxLog);
            }
        }

        /// <summary>
        ///     Writes the Summary for the FTP in the log file.
        ///     Though, we have to the gather information about the contract but in case of cancelled batch log the contract
        ///     information is null.
        ///     For the unknown exception the contract infromation is also null.
        /// </summary>
        /// <param name="logType">Type of the log.</param>
        /// <param name="batchLogDto">The batch log dto.</param>
        /// <param name="batchLogItems">The batch log items.</param>
        /// <param name="contractDetailDto">The contract detail dto.</param>
        /// <param name="version">The version.</param>
        /// <param name="logId">The log identifier.</param>
        /// <returns></returns>
        private async Task WriteSummaryLogTask(LogType logType, BatchLogDTO batchLogDto, List<BatchLogItemDTO> batchLogItems, ContractDetailDTO contractDetailDto, string version, Guid logId)
        {
            // The summary's Log line stays empty unless an intra service is present to resolve the
            // file path for logId.
            var filepath = string.Empty;

            if (_ftxIntraService != null) {
                filepath = await _ftxIntraService.GetFilePath(logId);
            }

            var summary = GetLogSummary(batchLogDto, batchLogItems, contractDetailDto, version, filepath);

            // The whole summary is written as one info message at the given log type.
            await _ftxLog.InfoTask(logType, summary);
        }

        /// <summary>
        ///     Entry point for FTX. The FTX Manager and FileTransfer commicate using services. These services will
        ///     dynamically provide the correct job (contract type) which is supposed to run.
        /// </summary>
        /// <param name="batchLogDto">The batch log dto.</param>
        /// <param name="batchLogItems">The batch log items.</param>
        /// <param name="languageCode">The language code.</param>
        /// <returns></returns>
        private async Task ExecuteJob(string languageCode, BatchLogDTO batchLog, List<BatchLogItemDTO> batchLogItems)
        {
            // Expects a non-empty item list, which RunBatchLog checks before calling. The First
            // call below would throw on an empty one.
            await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Entered Worker.ExecuteJob: BatchLogDTO.Id = \"{0}\"", batchLog.Id);

            await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Call FtxIntraService.GetContract:  BatchLogDTO.ContractId = \"{0}\"", batchLog.ContractId);

            var contractApiResult = await _ftxIntraService.GetContract(batchLog.ContractId);
            ContractBaseDTO contractInfo = contractApiResult;

            // A missing contract ends the batch log as Failed with both times stamped together.
            // The summary is written before the state change and carries no contract details or
            // version.
            if (contractInfo == null) {
                await _ftxLog.FatalTask(LogType.LogByBatchLogId, "Fatal error in Worker.ExecuteJob: Message = \"Contract does not exist!\"");

                batchLog.StartedAt = DateTime.Now;
                batchLog.FinishedAt = DateTime.Now;
                await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Exit Worker.ExecuteJob: BatchLogDTO.State =  \"{0}\"", batchLog.State);

                await WriteSummaryLogTask(LogType.LogByBatchLogId, batchLog, batchLogItems, null, string.Empty, batchLog.LogId);

                await BatchLogUtil.SetBatchLogDTOStateTask(LogType.LogByBatchLogId, ExecStateDTO.Failed, batchLog, _ftxIntraService, _ftxLog);
                return;
            }

            await
                  _ftxLog.InfoTask(LogType.LogByBatchLogId, "FtxIntraService.GetContract returned:: ContractBaseDTO.ContractDetailDTO.Type =  \"{0}\"",
                                 contractInfo.Contract != null ? contractInfo.Contract.Type.ToString() : string.Empty);

            // Accept receives this worker as IContractVisitor<JobBase>. In the visitor pattern it
            // calls the Handle method that matches the contract's concrete type. Handlers that
            // throw NotSupportedException send the exception out of ExecuteJob to RunBatchLog's
            // catch, which marks the batch log Failed.
            var job = contractInfo.Accept(this);
            // Stamped before the null check, so a missing job still records a start time.
            batchLog.StartedAt = DateTime.Now;

            // Logged as an error but handled like a missing contract: finish time, a summary with
            // contract details and an empty version, then Failed.
            if (job == null) {
                await _ftxLog.ErrorTask(LogType.LogByBatchLogId, "Fatal error in Worker.ExecuteJob: Message = \"Job does not exist!\"");

                batchLog.FinishedAt = DateTime.Now;
                await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Exit Worker.ExecuteJob: BatchLogDTO.State =  \"{0}\"", batchLog.State);

                await WriteSummaryLogTask(LogType.LogByBatchLogId, batchLog, batchLogItems, contractInfo.Contract, string.Empty, batchLog.LogId);

                await BatchLogUtil.SetBatchLogDTOStateTask(LogType.LogByBatchLogId, ExecStateDTO.Failed, batchLog, _ftxIntraService, _ftxLog);
                return;
            }

            // OrderBy is lazy and stable. First evaluates it once and the foreach evaluates it
            // again, giving the same order both times. For sequences 3, 1, 2, the first item is
            // the one with Sequence 1.
            var orderedBatchLogItems = batchLogItems.OrderBy(x => x.Sequence);
            var firstBatchLogItem = orderedBatchLogItems.First();

            // The job receives the services, the log manager, the batch log, the first item and
            // the contract before StartJobTask calls Start.
            await job.SetData(_ftxIntraService, _ftxLog, batchLog, firstBatchLogItem, contractInfo.Contract, languageCode, LogType.LogByBatchLogId);

            // Start and the first login both use the lowest-sequence item. A failure here shows
            // only as batchLog.State becoming Failed.
            await
                  StartJobTask(job, batchLog, firstBatchLogItem, LogType.LogByBatchLogId);

            // Terminate's second argument is true on the failure exits and false on the normal
            // exit at the end. The summary takes its version string from the job.
            if (batchLog.State == ExecStateDTO.Failed) {
                await job.Terminate(_isLoginSuccessful, true, LogType.LogByBatchLogId);
                await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Exit Worker.ExecuteJob: BatchLogDTO.State = \"{0}\"", batchLog.State);
                await WriteSummaryLogTask(LogType.LogByBatchLogId, batchLog, batchLogItems, contractInfo.Contract, job.GetSwVersion(), batchLog.LogId);
                return;
            }

            // The first item is also in this loop. It only skips the login, because StartJobTask
            // already logged in with it.
            foreach (var batchLogItem in orderedBatchLogItems) {
                // Login runs only when both Sequence and Id differ from the first item's, so an
                // item that shares the first item's Sequence also skips it.
                if (batchLogItem.Sequence != firstBatchLogItem.Sequence && batchLogItem.Id != firstBatchLogItem.Id) {
                    await
                          LoginTask(job, batchLog, batchLogItem, LogType.LogByBatchLogId);

                    // A failed login stops the whole batch log, and the remaining items are not
                    // executed.
                    if (batchLog.State == ExecStateDTO.Failed) {
                        await job.Terminate(_isLoginSuccessful, true, LogType.LogByBatchLogId);
                        await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Exit Worker.ExecuteJob: BatchLogDTO.State = \"{0}\"", batchLog.State);
                        await WriteSummaryLogTask(LogType.LogByBatchLogId, batchLog, batchLogItems, contractInfo.Contract, job.GetSwVersion(), batchLog.LogId);
                        return;
                    }
                }

                // The counter is declared per item, so each item gets its own retry budget.
                var numberOfRetry = 0;

                // An item still in state New after ExecuteBatchLogItem runs again. Calls one to
                // ten raise the counter to between one and ten and may repeat. The eleventh call
                // raises it to 11, which is above 10, and the item is set to Failed whatever that
                // call returned. So one item runs at most eleven times.
                do {
                    await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Execute Job.ExecuteBatchLogItem: BatchLogItemDTO.Id = \"{0}\" Counter = \"{1}\"", batchLogItem.Id, numberOfRetry);
                    await job.ExecuteBatchLogItem(batchLogItem);

                    await _ftxLog.InfoTask(LogType.LogByBatchLogId, "Job.ExecuteBatchLogItem returned: BatchLogItemDTO.State = \"{0}\"", batchLogItem.State);

                    if (++numberOfRetry <= 10) {
                        if (batchLogItem.State == ItemExecStateDTO.New) {
                            await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Retry execution");
                        }
                    }
                    else {
                        await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Counter = \"{0}\" Message = \"Stop retrying\"", numberOfRetry);
                        // Setting Failed is what ends the do-while, because the loop only repeats
                        // while the state is New.
                        batchLogItem.State = ItemExecStateDTO.Failed;
                    }
                } while (batchLogItem.State == ItemExecStateDTO.New);
            }

            // Reached once every item has run. Item states do not change this path, so Terminate
            // gets false here even if some items failed.
            await job.Terminate(_isLoginSuccessful, false, LogType.LogByBatchLogId);

            await _ftxLog.DebugTask(LogType.LogByBatchLogId, "Exit Worker.ExecuteJob: BatchLogDTO.State = \"{0}\"", batchLog.State);
            // The final summary lists every item with the state the loop left it in.
            await WriteSummaryLogTask(LogType.LogByBatchLogId, batchLog, batchLogItems, contractInfo.Contract, job.GetSwVersion(), batchLog.LogId);
        }


        /// <summary>
        ///     Starts all batchlogitem belogns to the job.
        ///     The function is worked in order and prepare of the connection and execute the job for all batchlogitem.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="batchLog">The batch log.</param>
        /// <param name="batchLogItem">The batch log item.</param>
        /// <param name="logType">Type of the log.</param>
        /// <returns></returns>
        private async Task StartJobTask(JobBase job, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, LogType logType)
        {
            // Starts the job and logs in with the given item. Every failure, whether returned or
            // thrown, is reported by setting batchLog.State to Failed and saving through the job.
            // Nothing is rethrown.
            await _ftxLog.DebugTask(logType, "Entered Worker.StartJob: BatchLogDTO.Id = \"{0}\" BatchLogDTO.ContractId = \"{1}\"", batchLog.Id, batchLog.ContractId);

            ExceptionDispatchInfo capturedException = null;

            try {
                await job.Start(logType);
                var exeResult = await job.ExecLogin(batchLogItem);

                // Only IspContinue counts as a successful login. Any other status fails the batch
                // log below.
                _isLoginSuccessful = exeResult.Status == ExeStatus.IspContinue;

                if (exeResult.Status != ExeStatus.IspContinue) {
                    batchLog.State = ExecStateDTO.Failed;
                    batchLog.FinishedAt = DateTime.Now;
                    // The batch log is saved first, then the item, whose state UpdateState derives
                    // from the login result.
                    await job.SaveTask(batchLog, logType);

                    job.UpdateState(batchLogItem, exeResult);
                    await job.SaveTask(batchLogItem, logType);
                }
            }
            catch (Exception ex) {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null && capturedException.SourceException != null) {
                await _ftxLog.FatalExceptionTask(logType, capturedException.SourceException, "Exception in  Worker.StartJobTask");

                // A thrown exception fails the item first, with detail info built by
                // JobBase.GetDetailInfo from 99 and the message and stack trace. Then it fails the
                // batch log, and each is saved through the job.
                batchLogItem.State = ItemExecStateDTO.Failed;
                batchLogItem.FinishedAt = DateTime.Now;
                var msg = "Exception.Message = " + capturedException.SourceException.Message + " Exception.StackTrace = " + capturedException.SourceException.StackTrace;
                batchLogItem.DetailInfo = JobBase.GetDetailInfo(99, msg);
                await job.SaveTask(batchLogItem, logType);

                batchLog.State = ExecStateDTO.Failed;
                batchLog.FinishedAt = DateTime.Now;
                await job.SaveTask(batchLog, logType);
            }

            await _ftxLog.DebugTask(logType, "Exit Worker.StartJobTask: BatchLogDTO.State = \"{0}\"", batchLog.State);
        }

        /// <summary>
        ///     Execs the login process if it is need for the job.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="batchLog">The batch log.</param>
        /// <param name="batchLogItem">The batch log item.</param>
        /// <param name="logType">Type of the log.</param>
        /// <returns></returns>
        private async Task LoginTask(JobBase job, BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, LogType logType)
        {
            // Used for items after the first. The job decides whether a new login is needed, and
            // when it is not, the preset IspContinue result counts the login as successful.
            await _ftxLog.DebugTask(logType, "Entered Worker.Login: BatchLogDTO.Id = \"{0}\" BatchLogDTO.ContractId = \"{1}\"", batchLog.Id, batchLog.ContractId);

            var result = new ExeResult { Status = ExeStatus.IspContinue };

            ExceptionDispatchInfo capturedException = null;

            try {
                var isLoginRequired = await job.IsLoginRequiredTask();

                if (isLoginRequired) {
                    // Cleared before ExecLogin so that, if the login throws, the flag stays false
                    // and Terminate is told the login did not succeed.
                    _isLoginSuccessful = false;

                    var exeResult = await job.ExecLogin(batchLogItem);
                    result = exeResult;
                }

                _isLoginSuccessful = result.Status == ExeStatus.IspContinue;

                // Same failure handling as StartJobTask. The batch log is saved before the item.
                if (result.Status != ExeStatus.IspContinue) {
                    batchLog.State = ExecStateDTO.Failed;
                    batchLog.FinishedAt = DateTime.Now;
                    await job.SaveTask(batchLog, logType);

                    job.UpdateState(batchLogItem, result);
                    await job.SaveTask(batchLogItem, logType);
                }
            }
            catch (Exception ex) {
                capturedException = ExceptionDispatchInfo.Capture(ex);
            }
            if (capturedException != null && capturedException.SourceException != null) {
                await _ftxLog.FatalExceptionTask(logType, capturedException.SourceException, "Exception in  Worker.Login");

                // On an exception the batch log is failed and saved first, then the item with the
                // message and stack trace in its detail info.
                batchLog.State = ExecStateDTO.Failed;
                batchLog.FinishedAt = DateTime.Now;
                await job.SaveTask(batchLog, logType);

                batchLogItem.State = ItemExecStateDTO.Failed;
                batchLogItem.FinishedAt = DateTime.Now;
                var msg = "Exception.Message = " + capturedException.SourceException.Message + " Exception.StackTrace = " + capturedException.SourceException.StackTrace;
                batchLogItem.DetailInfo = JobBase.GetDetailInfo(99, msg);
                await job.SaveTask(batchLogItem, logType);
            }

            await _ftxLog.DebugTask(logType, "Exit Worker.Login: BatchLogDTO.State = \"{0}\"", batchLog.State);
        }

        /// <summary>
        ///     Handles the DirectNet contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleDirectNet(DirectNetContractDTO c)
        {
            // Each supported Handle method returns a new job built from the platform helper and
            // the typed contract. ExecuteJob then configures it through SetData.
            return new DirectNetJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the mbsip contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleMbsip(MbsipContractDTO c)
        {
            return new MbsipJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the SELLAZA eBanking soft cert contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleSellazaEBanking(SellazaEBankingSoftCertContractDTO c)
        {
            // The eBanking contracts are told apart by DTO type through overloads. Soft cert,
            // standard, hardware token and eMatrix contracts each get their own job class.
            return new SellazaEBankingSoftCertJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the SELLAZA eBanking standard contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleSellazaEBanking(SellazaEBankingStandardContractDTO c)
        {
            // A standard eBanking contract maps to SellazaEBankingMTanJob.
            return new SellazaEBankingMTanJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the SELLAZA eBanking hw token contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleSellazaEBanking(SellazaEBankingHwTokenContractDTO c)
        {
            return new SellazaEBankingHwTokenJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the SELLAZA eBanking eMatrix contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleSellazaEBanking(SellazaEBankingEMatrixContractDTO c)
        {
            return new SellazaEBankingEMatrixJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the Finnova standard contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleFinnova(FinnovaStandardContractDTO c)
        {
            // Finnova has two overloads, and standard and soft cert contracts map to separate
            // jobs.
            return new FinnovaStandardJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the Finnova soft cert contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleFinnova(FinnovaSoftCertContractDTO c)
        {
            return new FinnovaSoftCertJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the UBS OFX contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleUbsOfx(UbsOfxContractDTO c)
        {
            // UBS OFX and Sobaco contracts each map to their own job in the same way.
            return new UbsOfxJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the Sobaco contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleSobaco(SobacoContractDTO c)
        {
            return new SobacoJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the Alvier contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public JobBase HandleAlvier(AlvierContractDTO c)
        {
            // Throws instead of returning null, so ExecuteJob's null-job branch is not reached for
            // this contract type. The exception ends in RunBatchLog's catch and the batch log is
            // marked Failed.
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Handles the EvvizaNet contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleEvvizaNet(EvvizaNetContractDTO c)
        {
            // EvvizaNet, Cyber Ibis, EFinance, Alsaria and PayNet contracts each get a new job
            // from the helper and the contract.
            return new EvvizaNetJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the Cyber Ibis contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleCyberIbis(CyberIbisContractDTO c)
        {
            return new CyberIbisBaseJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the EFinance contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleEFinance(EFinanceContractDTO c)
        {
            return new EFinanceBaseJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the Alsaria contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleAlsaria(AlsariaContractDTO c)
        {
            return new AlsariaBaseJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the PayNet contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandlePayNet(PayNetContractDTO c)
        {
            return new PayNetBaseJob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the Yellow Bill contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public JobBase HandleYellowBill(YellowBillContractDTO c)
        {
            // Unsupported like HandleAlvier, so the batch log fails through RunBatchLog's catch.
            throw new NotSupportedException();
        }

        public JobBase HandleSbs5(Sbs5ContractDTO c)
        {
            // Sbs5 contracts are unsupported and throw in the same way.
            throw new NotSupportedException();
        }

        public JobBase HandleDataLink(DataLinkContractDTO c)
        {
            // DataLink contracts are unsupported and throw in the same way.
            throw new NotSupportedException();
        }

        /// <summary>
        ///     Handles the EBICS standard contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        public JobBase HandleEbics(EbicsStandardContractDTO c)
        {
            // EBICS standard contracts get a job; EBICS certificate contracts are unsupported
            // below.
            return new EbicsStandardob(_platformSpecificManager, c);
        }

        /// <summary>
        ///     Handles the EBICS certificate contract.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public JobBase HandleEbics(EbicsCertificateContractDTO c)
        {
            // Throws, so an EBICS certificate contract fails its batch log through RunBatchLog's
            // catch.
            throw new NotSupportedException();
        }

        public JobBase HandleOnba(OnbaContractDTO c)
        {
            // Onba contracts are unsupported and throw in the same way.
            throw new NotSupportedException();
        }

        public JobBase HandleInterSys(InterSysContractDTO c)
        {
            // InterSys contracts are unsupported and throw in the same way.
            throw new NotSupportedException();
        }

        public JobBase HandleAvaloq(AvaloqContractDTO c)
        {
            // Avaloq contracts get a job built the same way as the other supported types.
            return new AvaloqJob(_platformSpecificManager, c);
        }
    }
}

/*
 * Serves batch logs and their items, the question a running batch waits on, and a contract's
 * sending and receiving sessions. It reads and writes through the factory's entity provider and
 * the Read, Write, Page and List helpers it inherits. ExecuteBatch and ExecuteBatchLog both lead
 * to StoreBatch, which checks the contract and fills in ids, a log file and timestamps. StoreBatch
 * then saves the log and its items as New, reports the state, and starts a Worker task kept in the
 * shared static Workers map. Ending and repairing change the stored states, and each of those
 * state changes is followed by NotifyStateChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule;
using Sellaza.Epayment.Ftx.Data.Entities;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;

namespace Sellaza.Epayment.Ftx.Implementation.ProcessLogic
{
    /// <summary>
    /// The business layer behind FtxCommService: batch logs and their items, the user input a
    /// running batch asks for, and the sessions a contract offers for sending and receiving.
    /// ExecuteBatch and ExecuteBatchLog store the batch, pending (state New), and start the
    /// communication module's Worker for it in the background.
    /// </summary>
    public class FtxCommImpl : FtxBaseImpl
    {
        /// <summary>
        /// The Worker runs this process started, by batch log id. A WCF service host lived on after
        /// the call that started them returned; a host that ends after its call waits for them.
        /// </summary>
        public static readonly ConcurrentDictionary<Guid, Task> Workers = new ConcurrentDictionary<Guid, Task>();

        /// <summary>
        /// Batch log states that count as still in progress. RepairBatchLog acts only on logs in
        /// one of these, and RepairAllBatchLogs picks its logs by them, so a New, Done or Failed
        /// log is never repaired.
        /// </summary>
        private static readonly ExecStateDTO[] Running = { ExecStateDTO.RunAttended, ExecStateDTO.RunUnattended, ExecStateDTO.WaitInput, ExecStateDTO.SessionIdle, ExecStateDTO.ContinueSession };

        /// <summary>
        /// Item states that block DeleteBatchLog: an item still New or Running has not finished.
        /// </summary>
        private static readonly ItemExecStateDTO[] Open = { ItemExecStateDTO.New, ItemExecStateDTO.Running };

        public FtxCommImpl(IFtzalviRiaFactory factory)
            : base(factory)
        {
        }

        #region Batch logs

        public async Task<ListResult<BatchLogDTO>> GetBatchLogList(string sort, int skip, int take)
        {
            // Each stored log is mapped to its DTO before Page sorts it and takes the skip and
            // take window.
            return Page(Read(ep => ep.GetBatchLogs()).Select(Public), sort, skip, take);
        }

        public async Task<BatchLogDTO> GetBatchLogById(Guid batchLogId)
        {
            return Public(GetBatchLog(batchLogId));
        }

        public async Task<BatchLogDTO> FindBatchLogById(Guid batchLogId)
        {
            // Unlike GetBatchLogById, a missing log gives null here instead of going through
            // GetBatchLog's Must check.
            var batchLog = Read(ep => ep.FindBatchLog(batchLogId));
            return batchLog == null ? null : Public(batchLog);
        }

        public async Task ExecuteBatchLog(BatchLogDTO batchLog, ICollection<BatchLogItemDTO> items)
        {
            var entity = new BatchLog();
            // The caller's fields are copied first. StoreBatch then sets the timestamps, state and
            // login token, and sets the id and log file only where they are empty, so a batch
            // always starts as New.
            entity.CopyFrom(batchLog);
            await StoreBatch(entity, items);
        }

        public async Task<Guid> ExecuteBatch(Guid contractId, string callbackUrl, bool keepOpen, ICollection<BatchLogItemDTO> items)
        {
            // Only the contract, callback URL and KeepOpen come from the caller. StoreBatch fills
            // in the id, which is why the id is read from the entity after it returns.
            var entity = new BatchLog { ContractId = contractId, CallbackUrl = callbackUrl, KeepOpen = keepOpen };
            await StoreBatch(entity, items);
            return entity.Id;
        }

        public async Task EndBatchlog(Guid batchLogId)
        {
            var batchLog = GetBatchLog(batchLogId);
            // The log becomes Done whatever state it had, and its items keep their own states.
            batchLog.State = ExecStateDTO.Done;
            batchLog.FinishedAt = batchLog.ModifiedAt = DateTime.Now;
            Write(ep => ep.SaveBatchLog(batchLog));
            await NotifyStateChanged(batchLogId);
        }

        /// <summary>Ends the unfinished batch logs of the bank's contracts.</summary>
        public async Task EndBatchlogs(string bankId)
        {
            // The bank's contract ids go into a set so the filter below looks each log's contract
            // up once. A bank with no contracts ends nothing.
            var contracts = new HashSet<Guid>(Read(ep => ep.GetContracts()).Where(c => c.BankId == bankId).Select(c => c.Id));
            foreach (var batchLog in Read(ep => ep.GetBatchLogs()).Where(b => contracts.Contains(b.ContractId) && !IsFinished(b)))
            {
                await EndBatchlog(batchLog.Id);
            }
        }

        public async Task EndAllBatchlogs()
        {
            // Same as EndBatchlogs without the bank filter: every log that is not Done or Failed
            // becomes Done, one save and one notification at a time.
            foreach (var batchLog in Read(ep => ep.GetBatchLogs()).Where(b => !IsFinished(b)))
            {
                await EndBatchlog(batchLog.Id);
            }
        }

        /// <summary>Deletes the batch log with its items; throws while one of its items is new or running.</summary>
        public async Task DeleteBatchLog(Guid batchLogId)
        {
            // The result is unused; the call runs GetBatchLog's lookup before the items are looked
            // at.
            GetBatchLog(batchLogId);
            // A log with items Done, Failed and New is refused because of the New one; with only
            // Done and Failed items it is deleted.
            if (Read(ep => ep.GetBatchLogItems(batchLogId)).Any(i => Open.Contains(i.State)))
            {
                throw new InvalidOperationException(string.Format("The batch log {0} still has items to execute.", batchLogId));
            }
            Write(ep => ep.DeleteBatchLog(batchLogId));
        }

        /// <summary>A batch log left running (its module gone) becomes failed, with its running items.</summary>
        public async Task RepairBatchLog(Guid batchLogId)
        {
            var batchLog = GetBatchLog(batchLogId);
            if (!Running.Contains(batchLog.State))
            {
                return;
            }
            // One provider serves all the saves below, so the items, the pending question and the
            // log change together before the single notification.
            using (var ep = Factory.GetEntityProvider())
            {
                // Only Running items fail; items still New stay New.
                foreach (var item in ep.GetBatchLogItems(batchLogId).Where(i => i.State == ItemExecStateDTO.Running))
                {
                    item.State = ItemExecStateDTO.Failed;
                    item.FinishedAt = item.ModifiedAt = DateTime.Now;
                    ep.SaveBatchLogItem(item);
                }
                // The question the batch waited on is dropped, so a later GetUserInput finds none.
                ep.DeleteUserInput(batchLogId);
                batchLog.State = ExecStateDTO.Failed;
                batchLog.FinishedAt = batchLog.ModifiedAt = DateTime.Now;
                ep.SaveBatchLog(batchLog);
            }
            await NotifyStateChanged(batchLogId);
        }

        public async Task RepairAllBatchLogs()
        {
            foreach (var batchLog in Read(ep => ep.GetBatchLogs()).Where(b => Running.Contains(b.State)))
            {
                await RepairBatchLog(batchLog.Id);
            }
        }

        protected BatchLog GetBatchLog(Guid batchLogId)
        {
            // Every lookup that must find a log goes through here, with the entity name and id
            // passed to Must.
            return Must(Read(ep => ep.FindBatchLog(batchLogId)), "batch log", batchLogId);
        }

        /// <summary>
        /// Stores a new batch log for an existing contract and its items, all pending, with a log file
        /// when it names none, tells its caller, and starts the Worker for it in the caller's culture.
        /// </summary>
        protected async Task StoreBatch(BatchLog batchLog, IEnumerable<BatchLogItemDTO> items)
        {
            // The result is unused; the call runs the contract lookup before anything is stored.
            await GetContractById(batchLog.ContractId);
            // A caller's id is kept, so ExecuteBatchLog can choose it; an empty id gets a new
            // Guid.
            batchLog.Id = batchLog.Id == Guid.Empty ? Guid.NewGuid() : batchLog.Id;
            if (batchLog.LogId == Guid.Empty)
            {
                // The log file is named after the batch id with ".log", so it needs the id set
                // above. It has no parent and the format txt.
                batchLog.LogId = await CreateEmptyFile(batchLog.ContractId, Guid.Empty, batchLog.Id + ".log", null, null, null, "txt");
            }
            batchLog.CreatedAt = batchLog.ModifiedAt = DateTime.Now;
            // Start and finish are cleared even when a copied DTO carried them, since the batch
            // has not run yet.
            batchLog.StartedAt = batchLog.FinishedAt = null;
            batchLog.State = ExecStateDTO.New;
            // The caller's login token stays on the log; BatchStillRunning later passes it to the
            // callback together with the callback URL.
            batchLog.LoginToken = Factory.UserToken == null ? null : Factory.UserToken.Token;
            using (var ep = Factory.GetEntityProvider())
            {
                ep.SaveBatchLog(batchLog);
                var sequence = 0;
                foreach (var item in items ?? new BatchLogItemDTO[0])
                {
                    item.Id = item.Id == Guid.Empty ? Guid.NewGuid() : item.Id;
                    item.BatchLogId = batchLog.Id;
                    item.CreatedAt = item.ModifiedAt = DateTime.Now;
                    item.State = ItemExecStateDTO.New;
                    // Items without a sequence are numbered in the order given, and the counter
                    // rises only for them. Sequences 0, 5, 0 therefore become 1, 5, 2.
                    item.Sequence = item.Sequence == 0 ? ++sequence : item.Sequence;
                    ep.SaveBatchLogItem(item);
                }
            }
            // The New state is reported before the Worker starts.
            await NotifyStateChanged(batchLog.Id);
            // The caller's culture goes to both the intra service and the Worker, so the
            // background run does not depend on the thread's culture.
            var culture = Factory.UserToken.Culture;
            var intra = new FtxIntraService(null, batchLog.Id, Factory.ConnectionString, culture);
            // Task.Run returns at once and StoreBatch does not wait for it. The task is kept in
            // Workers under the batch id, replacing any earlier entry for that id.
            Workers[batchLog.Id] = Task.Run(() => new Worker(Factory.HelperManager, intra).Run(batchLog.Id, batchLog.ContractId, culture));
        }

        public async Task<Guid> CreateEmptyFile(Guid contractId, Guid parentId, string origName, string origPath, string origNameShort, string origPathShort, string format)
        {
            // NewFile makes a record that is not secure, an empty file is written at its path, and
            // Refresh takes that file into the record. StoreBatch keeps the returned id as LogId.
            var file = NewFile(contractId, parentId, origName, origPath, origNameShort, origPathShort, format, false);
            File.WriteAllBytes(FilePath(file), new byte[0]);
            Refresh(file);
            return file.Info.Id;
        }

        protected static bool IsFinished(BatchLog batchLog)
        {
            // Only Done and Failed count as finished, so the End methods also end batches that are
            // still New.
            return batchLog.State == ExecStateDTO.Done || batchLog.State == ExecStateDTO.Failed;
        }

        #endregion

        #region Batch log items

        public async Task<ListResult<BatchLogItemDTO>> GetBatchLogItemList(DateTime? from, DateTime? to, string sort, int skip, int take)
        {
            // Guid.Empty is passed instead of a batch log id. Both date bounds are inclusive and
            // each may be null; with from set and to null, the list keeps every item created at or
            // after from.
            return Page(Read(ep => ep.GetBatchLogItems(Guid.Empty)).Where(i => (from == null || i.CreatedAt >= from) && (to == null || i.CreatedAt <= to)), sort, skip, take);
        }

        public async Task<ListResult<BatchLogItemDTO>> GetBatchLogItemListByBatchLog(Guid batchLogId)
        {
            // The result is unused; the log is looked up before its items are listed.
            GetBatchLog(batchLogId);
            return List(Read(ep => ep.GetBatchLogItems(batchLogId)));
        }

        public async Task<BatchLogItemDTO> GetBatchLogItemById(Guid batchLogItemId)
        {
            return Must(Read(ep => ep.FindBatchLogItem(batchLogItemId)), "batch log item", batchLogItemId);
        }

        #endregion

        #region User input

        /// <summary>The question the batch waits on, or null when it waits on none (or its answer is given).</summary>
        public virtual async Task<MetaXchangeDTO> GetUserInput(Guid batchLogId)
        {
            GetBatchLog(batchLogId);
            var userInput = Read(ep => ep.FindUserInput(batchLogId));
            // An answered question counts as none, so the page is not asked again before the
            // module's GetUserInput removes it.
            return userInput == null || userInput.Answer != null ? null : userInput.Request;
        }

        /// <summary>Gives the answer to the question the batch waits on; false when it waits on none.</summary>
        public async Task<bool> SaveUserInput(Guid batchLogId, MetaXchangeDTO mx)
        {
            GetBatchLog(batchLogId);
            using (var ep = Factory.GetEntityProvider())
            {
                var userInput = ep.FindUserInput(batchLogId);
                // Only the first answer is stored. A second call, or a call with no question
                // pending, returns false and changes nothing.
                if (userInput == null || userInput.Answer != null)
                {
                    return false;
                }
                userInput.Answer = mx;
                ep.SaveUserInput(userInput);
                return true;
            }
        }

        #endregion

        #region Sessions for sending and receiving

        /// <summary>The contract's allowed, active payment sessions that are express and salary sessions exactly as asked.</summary>
        public async Task<ListResult<SessionDTO>> GetSendPaymentSessions(Guid contractId, bool isExpress, bool isSalary, int numberOfPayments, decimal totalAmount)
        {
            return List(await Usable(contractId, g => g == SessionGroupDTO.OutPayment, s =>
            {
                var name = s.Type.ToString();
                // The session type's name decides the match: Eil, Exp or Prio in it means express
                // and Lohn means salary, and both must equal the request. With isExpress false and
                // isSalary true, a name holding Lohn and none of Eil, Exp or Prio fits.
                return (name.Contains("Eil") || name.Contains("Exp") || name.Contains("Prio")) == isExpress && name.Contains("Lohn") == isSalary;
            }));
        }

        public async Task<ListResult<SessionDTO>> GetSendDataSessions(Guid contractId)
        {
            // Data sessions are the OutOther and OutDebitDirect groups; every session in them
            // fits.
            return List(await Usable(contractId, g => g == SessionGroupDTO.OutOther || g == SessionGroupDTO.OutDebitDirect, s => true));
        }

        public async Task<ListResult<SessionDTO>> GetReceiveDataSessions(Guid contractId)
        {
            // Receiving is chosen by the group's name: every group whose name starts with "In"
            // counts.
            return List(await Usable(contractId, g => g.ToString().StartsWith("In"), s => true));
        }

        private async Task<IEnumerable<SessionDTO>> Usable(Guid contractId, Func<SessionGroupDTO, bool> inGroup, Func<SessionDTO, bool> fits)
        {
            var sessions = (await GetSessionsByContract(contractId)).List;
            // Only sessions that are both allowed and active pass. GroupOf maps each session type
            // to its group for inGroup, and fits is checked last.
            return sessions.Where(s => s.IsAllowed && s.IsActive && inGroup(GroupOf(s.Type)) && fits(s));
        }

        /// <summary>The data the items received: their one file, or a new file that joins their files in item order; null when they have none.</summary>
        public async Task<FileInfoDTO> GetReceivedData(List<Guid> batchItems)
        {
            // Items follow the order of the ids given, and the first item's batch log supplies the
            // contract of a joined file.
            var items = batchItems.Select(id => Must(Read(ep => ep.FindBatchLogItem(id)), "batch log item", id)).ToList();
            // Items without file ids are skipped. Distinct keeps a file shared by two items only
            // once, at its first position.
            var files = items.Where(i => i.FileIds != null).SelectMany(i => i.FileIds).Distinct().Select(GetFile).ToList();
            if (files.Count == 0)
            {
                return null;
            }
            if (files.Count == 1)
            {
                // A single file is returned as it is, with no copy made.
                return Public(files[0].Info);
            }
            var batchLog = GetBatchLog(items[0].BatchLogId);
            // The joined file takes the first file's format and is secure when any of its sources
            // is.
            var joined = NewFile(batchLog.ContractId, Guid.Empty, "ReceivedData", null, null, null, files[0].Info.Format, files.Any(f => f.Secure));
            // Files are appended byte for byte in order with nothing between them, so files of 10
            // and 20 bytes make a 30-byte file.
            using (var target = File.Create(FilePath(joined)))
            {
                foreach (var file in files)
                {
                    using (var source = File.OpenRead(FilePath(file)))
                    {
                        source.CopyTo(target);
                    }
                }
            }
            Refresh(joined);
            return Public(joined.Info);
        }

        #endregion
    }
}

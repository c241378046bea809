/*
 * Adds the calls the communication module makes while it runs a batch. These cover registering and
 * moving the files it writes, the contract with its protocol part and sessions, picking pending
 * batches and saving their progress, and the exchange with the user. In that exchange,
 * NeedUserInput stores a question and sets the log to WaitInput. The base class's GetUserInput and
 * SaveUserInput let the page read and answer it, while the override here polls until an answer
 * appears, deletes the question and sets the log to RunAttended. CloseUserInput answers a pending
 * question itself, so such a wait ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.Data.Entities;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.Implementation.ProcessLogic
{
    /// <summary>
    /// The business layer behind FtxIntraService, the communication module's way into the service:
    /// file paths, the contract with its protocol part, sessions, pending batches, and the user
    /// input a batch waits for.
    /// </summary>
    public class FtxIntraImpl : FtxCommImpl
    {
        /// <summary>How often GetUserInput looks for the answer.</summary>
        private static readonly TimeSpan AnswerPoll = TimeSpan.FromMilliseconds(200);

        /// <summary>How long GetUserInput waits when the page sets no timeout.</summary>
        private static readonly TimeSpan AnswerWait = TimeSpan.FromMinutes(10);

        public FtxIntraImpl(IFtzalviRiaFactory factory)
            : base(factory)
        {
        }

        #region Files

        public async Task<FileInfoInternalDTO> GetFileInfoInternal(Guid fileId)
        {
            return Internal(GetFile(fileId));
        }

        public async Task<FileInfoInternalDTO> FindFileInfoInternal(Guid fileId)
        {
            // Unlike GetFileInfoInternal, a missing file gives null here.
            var file = Read(ep => ep.FindFile(fileId));
            return file == null ? null : Internal(file);
        }

        public async Task<ListResult<FileInfoInternalDTO>> GetAttachedFilesInternal(Guid parent)
        {
            // A null tag is passed here. GetAttachedFilesInternalByTag turns a null tag into an
            // empty string, so it never passes null.
            return List(Read(ep => ep.GetAttachedFiles(parent, null)).Select(Internal));
        }

        public async Task<ListResult<FileInfoInternalDTO>> GetAttachedFilesInternalByTag(Guid parent, string tag)
        {
            return List(Read(ep => ep.GetAttachedFiles(parent, tag ?? string.Empty)).Select(Internal));
        }

        /// <summary>Registers a file that the caller then writes to GetFilePath.</summary>
        public async Task<Guid> RegisterFile(Guid contractId, Guid parentId, string origName, string origPath, string origNameShort, string origPathShort, string format, bool secure)
        {
            // Only the record is made; unlike CreateEmptyFile, nothing is written. The caller
            // writes to GetFilePath and then calls UpdateFile.
            return NewFile(contractId, parentId, origName, origPath, origNameShort, origPathShort, format, secure).Info.Id;
        }

        public async Task<string> GetFilePath(Guid fileId)
        {
            return FilePath(GetFile(fileId));
        }

        /// <summary>Takes what was written to the file's path into its registration.</summary>
        public async Task UpdateFile(Guid fileId)
        {
            Refresh(GetFile(fileId));
        }

        public async Task SetOrigName(Guid fileId, string origNameLong, string origNameShort)
        {
            // The stored file's name holds the original name (FtxFilename), so the file moves with it.
            var file = GetFile(fileId);
            // Read before the names change, since afterwards FilePath gives the new location.
            var oldPath = FilePath(file);
            file.Info.OriginalName = origNameLong;
            file.Info.OriginalShortName = origNameShort;
            // A file that is registered but not yet written has nothing to move; only its record
            // changes.
            if (File.Exists(oldPath))
            {
                File.Move(oldPath, FilePath(file));
            }
            Write(ep => ep.SaveFile(file));
        }

        public async Task SetOrigPath(Guid fileId, string origPathLong, string origPathShort)
        {
            // Only the recorded path changes; unlike SetOrigName, no file is moved.
            var file = GetFile(fileId);
            file.Info.OriginalPath = origPathLong;
            file.Info.OriginalShortPath = origPathShort;
            Write(ep => ep.SaveFile(file));
        }

        private static FileInfoInternalDTO Internal(FileRow file)
        {
            // FilePath is set on the row's own Info, so the returned DTO and the row share it.
            file.Info.FilePath = FilePath(file);
            return file.Info;
        }

        #endregion

        #region Contracts and sessions

        /// <summary>The contract with its protocol-specific part (a new one of its protocol when none is stored yet).</summary>
        public async Task<ContractBaseDTO> GetContract(Guid contractId)
        {
            var contract = await GetContractById(contractId);
            // A stored protocol part is used when there is one; otherwise ContractParts builds one
            // from the contract, and it is not saved here.
            return Read(ep => ep.FindProtocolPart(contractId)) ?? ContractParts.Create(contract);
        }

        public async Task SaveContract(ContractBaseDTO cExt)
        {
            // The base contract and its protocol part are saved together in one write.
            Write(ep => ep.SaveContract(cExt.Contract, cExt));
        }

        public async Task<ListResult<SessionDTO>> GetContractSessions(Guid contractId)
        {
            return await GetSessionsByContract(contractId);
        }

        public async Task SaveContractSessions(Guid contractId, IEnumerable<SessionDTO> sessions)
        {
            await GetContractById(contractId);
            // All of the contract's sessions are deleted and the given ones stored, so the list
            // replaces rather than merges; an empty list leaves the contract with no sessions.
            Write(ep =>
            {
                ep.DeleteSessions(contractId);
                foreach (var session in sessions)
                {
                    ep.SaveSession(contractId, session);
                }
            });
        }

        public async Task<SessionDTO> FindSession(Guid contractId, SessionTypeDTO t)
        {
            // Returns the first session of type t, or null when the contract has none of that
            // type.
            return Read(ep => ep.GetSessions(contractId)).FirstOrDefault(s => s.Type == t);
        }

        public async Task SaveSession(Guid contractId, SessionDTO s)
        {
            await GetContractById(contractId);
            // Unlike SaveContractSessions, this saves a single session and leaves the others in
            // place.
            Write(ep => ep.SaveSession(contractId, s));
        }

        public async Task<string> SignChallenge(string challengeString, string certFile, string certPwd)
        {
            return await Factory.HelperManager.CryptoManager.GetCryptoService().SignChallenge(challengeString, certFile, certPwd);
        }

        public async Task<string> SignChallenge(string challengeString, byte[] data, string certPwd)
        {
            // Same as the overload above, with the certificate's bytes instead of a file.
            return await Factory.HelperManager.CryptoManager.GetCryptoService().SignChallenge(challengeString, data, certPwd);
        }

        #endregion

        #region Batches

        /// <summary>The contract's batch logs that wait to be executed, oldest first.</summary>
        public async Task<ListResult<BatchLogInternalDTO>> GetPendingBatchLogList(Guid contractId)
        {
            // Only this contract's logs that are still New are listed; running and finished logs
            // are left out.
            return List(Read(ep => ep.GetBatchLogs()).Where(b => b.ContractId == contractId && b.State == ExecStateDTO.New).Select(b => b.ToDTO()));
        }

        public async Task<BatchLogInternalDTO> GetNextPendingBatchLog(Guid contractId)
        {
            // Returns null when the contract has nothing pending.
            return (await GetPendingBatchLogList(contractId)).List.FirstOrDefault();
        }

        public async Task<BatchLogInternalDTO> GetBatchLogInternalById(Guid batchLogId)
        {
            return GetBatchLog(batchLogId).ToDTO();
        }

        /// <summary>Stores what the module changed on the batch log; a new state is told to its caller.</summary>
        public async Task SaveBatchLog(BatchLogDTO batchLog)
        {
            var entity = GetBatchLog(batchLog.Id);
            // The old state is kept before CopyFrom overwrites the entity with the module's
            // fields. RunUnattended to Done notifies; a save that keeps RunUnattended does not.
            var oldState = entity.State;
            entity.CopyFrom(batchLog);
            entity.ModifiedAt = DateTime.Now;
            Write(ep => ep.SaveBatchLog(entity));
            if (oldState != entity.State)
            {
                await NotifyStateChanged(entity.Id);
            }
        }

        public async Task SaveBatchLogItem(BatchLogItemDTO batchLogItem)
        {
            // The result is unused; the item's batch log is looked up before the save.
            GetBatchLog(batchLogItem.BatchLogId);
            var stored = Read(ep => ep.FindBatchLogItem(batchLogItem.Id));
            batchLogItem.Id = batchLogItem.Id == Guid.Empty ? Guid.NewGuid() : batchLogItem.Id;
            // The stored item is read only to keep its creation time; when none is stored under
            // the id, the current time is used. State and sequence are saved as the module sends
            // them.
            batchLogItem.CreatedAt = stored == null ? DateTime.Now : stored.CreatedAt;
            batchLogItem.ModifiedAt = DateTime.Now;
            Write(ep => ep.SaveBatchLogItem(batchLogItem));
        }

        public async Task DeleteBatchLogItem(Guid batchLogItemId)
        {
            // The result is unused; the item is looked up before it is deleted.
            await GetBatchLogItemById(batchLogItemId);
            Write(ep => ep.DeleteBatchLogItem(batchLogItemId));
        }

        /// <summary>Keeps the batch alive and tells its caller that it still runs.</summary>
        public async Task BatchStillRunning(Guid batchId)
        {
            var batchLog = GetBatchLog(batchId);
            // Only ModifiedAt changes and the state stays. The callback then gets every item id of
            // the batch, with the URL and login token that StoreBatch kept.
            batchLog.ModifiedAt = DateTime.Now;
            Write(ep => ep.SaveBatchLog(batchLog));
            var items = Read(ep => ep.GetBatchLogItems(batchId)).Select(i => i.Id).ToList();
            await Factory.FtxCallbackSvcProvider.BatchStillRunning(batchLog.CallbackUrl, batchId, items, batchLog.LoginToken);
        }

        #endregion

        #region User input

        /// <summary>The batch's open question is answered as closed: the question itself, no button pressed.</summary>
        public void CloseUserInput(Guid batchLogId)
        {
            Write(ep =>
            {
                var userInput = ep.FindUserInput(batchLogId);
                // Only an unanswered question is closed. The answer is the request object itself
                // with its button data cleared, so the module's wait ends with no button pressed.
                if (userInput != null && userInput.Answer == null)
                {
                    userInput.Answer = userInput.Request;
                    userInput.Answer.Buttons.Data = null;
                    ep.SaveUserInput(userInput);
                }
            });
        }

        /// <summary>The batch asks its user: the question is stored and the batch waits for input.</summary>
        public async Task NeedUserInput(Guid batchId, MetaDataPageDTO pg, MetaDataButtonsDTO buttons, string semaphor)
        {
            var batchLog = GetBatchLog(batchId);
            // Each question gets a new id and carries the contract and the semaphor value.
            var request = new MetaXchangeDTO { Id = Guid.NewGuid(), ContractId = batchLog.ContractId, Semaphore = semaphor, MetaPage = pg, Buttons = buttons };
            batchLog.State = ExecStateDTO.WaitInput;
            batchLog.ModifiedAt = DateTime.Now;
            // The question and the WaitInput state are written in one Write before they are
            // reported, so a page told of WaitInput finds the question.
            Write(ep =>
            {
                ep.SaveUserInput(new UserInputRow { BatchLogId = batchId, Request = request });
                ep.SaveBatchLog(batchLog);
            });
            await NotifyStateChanged(batchId);
        }

        /// <summary>
        /// The module's side: waits until the user's answer is given (SaveUserInput) and hands it
        /// on, the batch running on; null when nothing was asked or no answer came within the
        /// page's timeout.
        /// </summary>
        public override async Task<MetaXchangeDTO> GetUserInput(Guid batchLogId)
        {
            GetBatchLog(batchLogId);
            // The timeout is measured from the start of this call.
            var started = DateTime.Now;
            while (true)
            {
                var userInput = Read(ep => ep.FindUserInput(batchLogId));
                // No stored question, whether none was asked or RepairBatchLog removed it, ends
                // the wait at once with null.
                if (userInput == null)
                {
                    return null;
                }
                if (userInput.Answer != null)
                {
                    // The log is read again rather than reused, so changes made during the wait
                    // are kept. The question is deleted and RunAttended set in one write.
                    var batchLog = GetBatchLog(batchLogId);
                    batchLog.State = ExecStateDTO.RunAttended;
                    batchLog.ModifiedAt = DateTime.Now;
                    Write(ep =>
                    {
                        ep.DeleteUserInput(batchLogId);
                        ep.SaveBatchLog(batchLog);
                    });
                    await NotifyStateChanged(batchLogId);
                    return userInput.Answer;
                }
                // The page's timeout is used when it is positive; zero, a negative value or no
                // page falls back to AnswerWait. TimeoutInSeconds 30 ends the wait about 30
                // seconds in, checked every 200 ms.
                var timeout = userInput.Request.MetaPage != null && userInput.Request.MetaPage.TimeoutInSeconds > 0
                                  ? TimeSpan.FromSeconds(userInput.Request.MetaPage.TimeoutInSeconds)
                                  : AnswerWait;
                if (DateTime.Now - started > timeout)
                {
                    return null;
                }
                // Each round reads the store again, so an answer from SaveUserInput in another
                // call is seen within one poll interval.
                await Task.Delay(AnswerPoll);
            }
        }

        #endregion
    }
}

/*
 * Maps one batch_log row to and from a BatchLog object through FtxDbContext's Query and Execute
 * helpers, and converts it to and from the batch log data contracts. Get and Find both go through
 * Select, as callers' own filters do, so every read is sorted by created_at and builds its
 * entities in one place. Save writes every column back in one statement. LoginToken and KeepOpen
 * exist only on the entity, because CopyFrom and ToDTO leave them out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.Data.Entities
{
    /// <summary>
    /// A row of batch_log: one run of a contract's batch, with the token of the user who started it.
    /// </summary>
    public class BatchLog
    {
        public Guid Id { get; set; }

        public DateTime CreatedAt { get; set; }

        public DateTime ModifiedAt { get; set; }

        public Guid ContractId { get; set; }

        public DateTime? StartedAt { get; set; }

        public DateTime? FinishedAt { get; set; }

        public ExecStateDTO State { get; set; }

        public string CallbackUrl { get; set; }

        public Guid LogId { get; set; }

        public bool KeepOpen { get; set; }

        public string LoginToken { get; set; }

        public string SessionHandle { get; set; }

        public string IdleSemaphore { get; set; }

        /// <summary>Gets the batch log with the id; throws when there is none.</summary>
        public static BatchLog Get(FtxDbContext ctx, Guid id)
        {
            var batchLog = Find(ctx, id);
            if (batchLog == null)
            {
                throw new KeyNotFoundException(string.Format("The batch log {0} does not exist.", id));
            }
            return batchLog;
        }

        /// <summary>Finds the batch log with the id, or null.</summary>
        public static BatchLog Find(FtxDbContext ctx, Guid id)
        {
            // The name in the condition must match the first args entry, since args alternates
            // parameter names and values. FirstOrDefault gives the oldest matching row, or null
            // when no row matches.
            return Select(ctx, "WHERE id = $id", "$id", id).FirstOrDefault();
        }

        /// <summary>The batch logs that the condition selects, oldest first.</summary>
        public static List<BatchLog> Select(FtxDbContext ctx, string where, params object[] args)
        {
            // The where text is placed verbatim between the table name and ORDER BY, so it must
            // start with WHERE or hold no condition at all. GetBatchLogs passes no condition and
            // gets every row. CreatedAt and ModifiedAt use .Value, so a row with either column
            // NULL throws InvalidOperationException. State casts the stored int without checking
            // that it names a defined member.
            return ctx.Query("SELECT * FROM batch_log " + where + " ORDER BY created_at", r => new BatchLog
            {
                Id = r.Id("id"),
                CreatedAt = r.Date("created_at").Value,
                ModifiedAt = r.Date("modified_at").Value,
                ContractId = r.Id("contract_id"),
                StartedAt = r.Date("started_at"),
                FinishedAt = r.Date("finished_at"),
                State = (ExecStateDTO)r.Int("state"),
                CallbackUrl = r.Text("callback_url"),
                LogId = r.Id("log_id"),
                KeepOpen = r.Flag("keep_open"),
                LoginToken = r.Text("login_token"),
                SessionHandle = r.Text("session_handle"),
                IdleSemaphore = r.Text("idle_semaphore"),
            }, args);
        }

        /// <summary>Inserts or updates this batch log.</summary>
        public void Save(FtxDbContext ctx)
        {
            // INSERT OR REPLACE replaces the whole row of an existing id, so every column comes
            // from this object. CreatedAt must therefore still hold the stored value. Save never
            // changes ModifiedAt, so the caller must set it before saving.
            ctx.Execute("INSERT OR REPLACE INTO batch_log (id, created_at, modified_at, contract_id, started_at, finished_at, state, callback_url, log_id, keep_open, login_token, session_handle, idle_semaphore) " +
                        "VALUES ($id, $created, $modified, $contract, $started, $finished, $state, $url, $log, $keep, $token, $handle, $semaphore)",
                        "$id", Id, "$created", CreatedAt, "$modified", ModifiedAt, "$contract", ContractId, "$started", StartedAt, "$finished", FinishedAt,
                        "$state", State, "$url", CallbackUrl, "$log", LogId, "$keep", KeepOpen, "$token", LoginToken, "$handle", SessionHandle, "$semaphore", IdleSemaphore);
        }

        /// <summary>Copies the values that the DTO carries into this batch log.</summary>
        public void CopyFrom(BatchLogDTO dto)
        {
            // CreatedAt, ModifiedAt, KeepOpen and LoginToken are not touched here, so copying onto
            // a loaded entity keeps their stored values.
            Id = dto.Id;
            ContractId = dto.ContractId;
            StartedAt = dto.StartedAt;
            FinishedAt = dto.FinishedAt;
            State = dto.State;
            CallbackUrl = dto.CallbackUrl;
            LogId = dto.LogId;
            // SessionHandle and IdleSemaphore change only when the DTO is a BatchLogInternalDTO. A
            // plain BatchLogDTO leaves their current values in place.
            var internalDto = dto as BatchLogInternalDTO;
            if (internalDto != null)
            {
                SessionHandle = internalDto.SessionHandle;
                IdleSemaphore = internalDto.IdleSemaphore;
            }
        }

        /// <summary>
        /// Returns the internal DTO so that SessionHandle and IdleSemaphore travel with it; passing
        /// the result back to CopyFrom restores every field that CopyFrom sets.
        /// </summary>
        public BatchLogInternalDTO ToDTO()
        {
            return new BatchLogInternalDTO
            {
                Id = Id,
                CreatedAt = CreatedAt,
                ModifiedAt = ModifiedAt,
                ContractId = ContractId,
                StartedAt = StartedAt,
                FinishedAt = FinishedAt,
                State = State,
                CallbackUrl = CallbackUrl,
                LogId = LogId,
                SessionHandle = SessionHandle,
                IdleSemaphore = IdleSemaphore,
            };
        }
    }
}

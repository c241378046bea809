/*
 * Exposes batch log, batch log item, user input and send/receive session operations as a service,
 * forwarding each call to an FtxCommImpl. Every public method follows one pattern: it opens a
 * Tracer scope named after the method and its arguments, awaits the matching implementation
 * method, and rethrows any exception as the result of the base class's StandardFaultException. The
 * implementation object is built in InitImpl and stored both in _ftxCommImpl and in the inherited
 * _ftxBaseImpl, so this class and its base work on the same instance. The constructors first
 * ensure the service context has a user token before any operation runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.Data;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.EntityContracts;
using Sellaza.Epayment.Ftx.ServiceContracts;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.SystemAccess.Service.DataContracts;
using Sellaza.Epayment.SystemAccess.Service.ServiceContracts;
using CSvc = Sellaza.Epayment.Common.Service;
using SvcContracts = Sellaza.Epayment.Ftx.ServiceContracts;
using Comm = Sellaza.Epayment.Common.Communication;
using ZalviRia.ServiceContracts;
using FtxService = Sellaza.Epayment.Ftx.Service;
using FtxData = Sellaza.Epayment.Ftx.Data;
using EcDtos = Sellaza.Epayment.Common.DataContracts;

namespace Sellaza.Epayment.Ftx.Service.ProcessLogic
{
	/// <summary>
	/// Service facade that adds no logic of its own; results and errors come from FtxCommImpl, with
	/// exceptions converted to service faults.
	/// </summary>
	public class FtxCommService : FtxBaseService, SvcContracts.IFtxCommService
    {
        /// <summary>
        /// Assigned only in InitImpl; until then it is null, and any call made earlier fails inside
        /// the try block, so the caller sees that failure as a standard fault.
        /// </summary>
        protected FtxCommImpl _ftxCommImpl;

        #region Constructors
        /// <summary>
        /// OperationContract constructor.
        /// </summary>
        public FtxCommService()
        {
            // Supplies a default token with culture de-CH when none exists, so later code that
            // reads UserToken.Culture does not meet a null token.
            if (this.ServiceContext.UserToken == null)
                this.ServiceContext.UserToken = new UserTokenDTO { Culture = "de-CH" };
            // When the token string is empty or whitespace, which includes a freshly created
            // default token whose Token is unset, the context logger is replaced by a Tracer named
            // "Init".
            if (string.IsNullOrWhiteSpace(this.ServiceContext.UserToken.Token))
                this.ServiceContext.Logger = new Tracer( "Init" );
        }

        /// <summary>
        /// Same token defaults as the parameterless constructor, but applied to a caller-supplied
        /// context that is handed to the base constructor first.
        /// </summary>
        public FtxCommService(CSvc.ServiceContext ctx) : base(ctx)
        {
            if (this.ServiceContext.UserToken == null)
                this.ServiceContext.UserToken = new UserTokenDTO { Culture = "de-CH" };
            if (string.IsNullOrWhiteSpace(this.ServiceContext.UserToken.Token))
                this.ServiceContext.Logger = new Tracer( "Init" );
        }

        /// <summary>
        /// Does not touch UserToken; instead calls Init with an empty string, Guid.Empty, the
        /// connection string and the culture, traced under the constructor's name.
        /// </summary>
        public FtxCommService(string dbConnect, string culture)
        {
            using (new Tracer("FtxCommService.FtxCommService"))
                Init(string.Empty, Guid.Empty, dbConnect, culture);
        }

        #endregion Constructors

        #region Overrides

        /// <summary>
        /// Builds the factory from the current connection string and service context, then creates
        /// the implementation from it; the same object is assigned to _ftxBaseImpl so inherited
        /// operations share its factory and context.
        /// </summary>
        protected override void InitImpl()
		{
            var fhf = new FtzalviRiaFactory(this.ConnectString, this.ServiceContext);
            _ftxCommImpl = new FtxCommImpl(fhf);
            _ftxBaseImpl = _ftxCommImpl;
        }


        #endregion Overrides

        #region BatchLog

        /// <summary>
        /// Returns all batchLogs for the current bank.
        /// A list of BatchLogs with summarized values.
        /// </summary>
        public async Task<EcDtos.ListResult<BatchLogDTO>> GetBatchLogList(string sort, int skip, int take)
        {
            // The using block disposes the Tracer when the method leaves, whether it returns or
            // throws; the catch converts any exception, including argument or paging errors raised
            // by the implementation, into a fault.
            using (new Tracer(string.Format("FtxCommService.GetBatchLogList(sort[{0}], skip[{1}], take[{2}])", sort, skip, take)))
            {
                try { return await _ftxCommImpl.GetBatchLogList(sort, skip, take); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Returns a single batchLog for the current bank.
        /// </summary>
        public async Task<BatchLogDTO> GetBatchLogById(Guid batchLogId)
        {
            // GetBatchLogById and FindBatchLogById only differ in which implementation method they
            // call; any difference in behaviour for an unknown id lies in FtxCommImpl.
            using (new Tracer(string.Format("FtxCommService.GetBatchLogById(batchLogId[{0}])", batchLogId)))
            {
                try { return await _ftxCommImpl.GetBatchLogById(batchLogId); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Returns a single batchLog for the current bank.
        /// </summary>
        public async Task<BatchLogDTO> FindBatchLogById(Guid batchLogId)
        {
            using (new Tracer(string.Format("FtxCommService.FindBatchLogById(batchLogId[{0}])", batchLogId)))
            {
                try { return await _ftxCommImpl.FindBatchLogById(batchLogId); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Executes a batchlog with the given items.
        /// </summary>
        public async Task ExecuteBatchLog(BatchLogDTO batchLog, ICollection<BatchLogItemDTO> items)
        {
            // The null-conditional operators keep tracing from throwing: a null batchLog logs as
            // "batchLog[]" and a null items collection as "items[0]", while a collection of 3
            // items logs "items[3]".
            using (new Tracer(string.Format("FtxCommService.ExecuteBatchLog(batchLog[{0}], items[{1}])", batchLog?.Id.ToString(), items?.Count ?? 0)))
            {
                try { await _ftxCommImpl.ExecuteBatchLog(batchLog, items); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Executes a batch of items for a contract.
        /// </summary>
        public async Task<Guid> ExecuteBatch(Guid contractId, string callbackUrl, bool keepOpen,
            ICollection<BatchLogItemDTO> items)
        {
            // Only the contract id and item count are traced; callbackUrl and keepOpen are passed
            // to the implementation but never logged.
            using (new Tracer(string.Format("FtxCommService.ExecuteBatch(contractId[{0}], items[{1}])",
                contractId, items?.Count ?? 0)))
            {
                // Returns the Guid produced by the implementation unchanged.
                try { return await _ftxCommImpl.ExecuteBatch(contractId, callbackUrl, keepOpen, items); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Sets a batchlog to status finished.
        /// </summary>
        public async Task EndBatchlog(Guid batchLogId)
        {
            using (new Tracer(string.Format("FtxCommService.EndBatchlog(batchLogId[{0}])", batchLogId)))
            {
                try { await _ftxCommImpl.EndBatchlog(batchLogId); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Takes the bank id as a string, unlike the single-batchlog methods, which take a Guid.
        /// </summary>
        public async Task EndBatchlogs(string bankId)
        {
            using (new Tracer(string.Format("FtxCommService.EndBatchlogs(bankId[{0}])", bankId)))
            {
                try { await _ftxCommImpl.EndBatchlogs(bankId); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Parameterless, so the trace records only the method name.
        /// </summary>
        public async Task EndAllBatchlogs()
        {
            using (new Tracer("FtxCommService.EndAllBatchlogs"))
            {
                try { await _ftxCommImpl.EndAllBatchlogs(); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Deletes a batchlog if all of its batchlogitems are in status error, saved, submitted or finished.
        /// </summary>
        public async Task DeleteBatchLog(Guid batchLogId)
        {
            // Any rule about which items allow deletion is enforced by the implementation; a
            // refusal arrives here as an exception and leaves as a fault.
            using (new Tracer(string.Format("FtxCommService.DeleteBatchLog(batchLogId[{0}])", batchLogId)))
            {
                try { await _ftxCommImpl.DeleteBatchLog(batchLogId); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Forwarded unchanged, with the id in the trace text.
        /// </summary>
        public async Task RepairBatchLog(Guid batchLogId)
        {
            using (new Tracer(string.Format("FtxCommService.RepairBatchLog(batchLogId[{0}])", batchLogId)))
            {
                try { await _ftxCommImpl.RepairBatchLog(batchLogId); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Like EndAllBatchlogs, traced by name only.
        /// </summary>
        public async Task RepairAllBatchLogs()
        {
            using (new Tracer("FtxCommService.RepairAllBatchLogs"))
            {
                try { await _ftxCommImpl.RepairAllBatchLogs(); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }


        #endregion BatchLogs

        #region BatchLogItems

        /// <summary>
        /// Returns the list of batchlog items depending on the filter params
        /// A list of BatchLogItems with summarized values.
        /// </summary>
        public async Task<EcDtos.ListResult<BatchLogItemDTO>> GetBatchLogItemList(DateTime? from, DateTime? to, string sort, int skip, int take)
        {
            // Null from or to values format as empty text, so an open-ended query traces as
            // "from[]" or "to[]"; the dates are forwarded as nullable values.
            using (new Tracer(string.Format("FtxCommService.GetBatchLogItemList(from[{0}], to[{1}], sort[{2}], skip[{3}], take[{4}])", from, to, sort, skip, take)))
            {
                try { return await _ftxCommImpl.GetBatchLogItemList(from, to, sort, skip, take); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Returns the list of batchlog items of the specified batchlog.
        /// A list of BatchLogItems with summarized values.
        /// </summary>
        public async Task<EcDtos.ListResult<BatchLogItemDTO>> GetBatchLogItemListByBatchLog(Guid batchLogId)
        {
            // Unlike GetBatchLogItemList, takes no sort or paging arguments; the whole result for
            // the batchlog comes back as one ListResult.
            using (new Tracer(string.Format("FtxCommService.GetBatchLogItemListByBatchLog(batchLogId[{0}])", batchLogId)))
            {
                try { return await _ftxCommImpl.GetBatchLogItemListByBatchLog(batchLogId); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        /// <summary>
        /// Gets a batchlog item by its Id.
        /// </summary>
        public async Task<BatchLogItemDTO> GetBatchLogItemById(Guid batchLogItemId)
        {
            using (new Tracer(string.Format("FtxCommService.GetBatchLogItemById(batchLogItemId[{0}])", batchLogItemId)))
            {
                // Forwarded unchanged; the result for an unknown id comes from the implementation.
                try { return await _ftxCommImpl.GetBatchLogItemById(batchLogItemId); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        #endregion BatchLogItems

        #region User input mx

        public async Task<MetaXchangeDTO> GetUserInput(Guid batchLogId)
        {
            using (new Tracer(string.Format("FtxCommService.GetUserInput(batchLogId[{0}])", batchLogId)))
            {
                // Returns the MetaXchangeDTO the implementation holds for the given batchlog.
                try { return await _ftxCommImpl.GetUserInput(batchLogId); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        public async Task<bool> SaveUserInput(Guid batchLogId, MetaXchangeDTO mx)
        {
            // A null mx logs as "mx[]" rather than throwing, and the null value is still passed to
            // the implementation.
            using (new Tracer(string.Format("FtxCommService.SaveUserInput(batchLogId[{0}], mx[{1}])", batchLogId, mx?.Id.ToString())))
            {
                // The boolean result is passed through unchanged.
                try { return await _ftxCommImpl.SaveUserInput(batchLogId, mx); }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        #endregion User input mx

        #region Send (and receive)

        public async Task<EcDtos.ListResult<SessionDTO>> GetSendPaymentSessions(Guid contractId, bool isExpress,
            bool isSalary, int numberOfPayments, decimal totalAmount)
        {
            // The two format strings are joined with + before formatting, so placeholders {0} to
            // {4} span both parts and all five arguments are logged.
            using (new Tracer(string.Format("FtxCommService.GetSendPaymentSessions(contractId[{0}], isExpress[{1}], isSalary[{2}], " +
                    "numberOfPayments[{3}], totalAmount[{4}])", contractId, isExpress, isSalary, numberOfPayments, totalAmount)))
            {
                try
                {
                    // Payment count and total amount are forwarded as given; no range checks are
                    // made at this layer.
                    return await _ftxCommImpl.GetSendPaymentSessions(contractId, isExpress, isSalary,
                        numberOfPayments, totalAmount);
                }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        public async Task<EcDtos.ListResult<SessionDTO>> GetSendDataSessions(Guid contractId)
        {
            using (new Tracer(string.Format("FtxCommService.GetSendDataSessions(contractId[{0}])", contractId)))
            {
                try
                {
                    // Only the contract id is passed.
                    return await _ftxCommImpl.GetSendDataSessions(contractId);
                }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        public async Task<EcDtos.ListResult<SessionDTO>> GetReceiveDataSessions(Guid contractId)
        {
            using (new Tracer(string.Format("FtxCommService.GetReceiveDataSessions(contractId[{0}])", contractId)))
            {
                try
                {
                    // Mirrors GetSendDataSessions for the receive direction.
                    return await _ftxCommImpl.GetReceiveDataSessions(contractId);
                }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        public async Task<FileInfoDTO> GetReceivedData(List<Guid> batchItems)
        {
            // Only the number of ids is traced, never the ids themselves; a null list traces as 0
            // and is still passed to the implementation as null.
            using (new Tracer(string.Format("FtxCommService.GetReceivedData(batchItesm[{0}])", batchItems?.Count ?? 0)))
            {
                try
                {
                    // Returns a single FileInfoDTO built from the listed batch items.
                    return await _ftxCommImpl.GetReceivedData(batchItems);
                }
                catch (Exception exc) { throw this.StandardFaultException(exc); }
            }
        }

        #endregion Send (and receive)
    }
}

/*
 * Declares the WCF contract through which clients run batches, follow their logs and log items,
 * exchange user input and list the sessions a contract offers for sending and receiving. Every
 * operation returns a Task and lists ServiceExceptionDTO as its fault contract, so a failure the
 * service raises as that fault reaches WCF clients as a typed fault.
 */
namespace Sellaza.Epayment.Ftx.ServiceContracts
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Sellaza.Epayment.Common.DataContracts;
    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// Batch execution, batch logs, user input and the session lists for sending and receiving: the
    /// operations of FtxCommService.
    /// </summary>
    [ServiceContract]
    public interface IFtxCommService
    {
        #region BatchLog

        /// <summary>
        /// sort, skip and take go through to the service, which does the ordering and paging; the
        /// ListResult carries the page.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<BatchLogDTO>> GetBatchLogList(string sort, int skip, int take);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<BatchLogDTO> GetBatchLogById(Guid batchLogId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<BatchLogDTO> FindBatchLogById(Guid batchLogId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task ExecuteBatchLog(BatchLogDTO batchLog, ICollection<BatchLogItemDTO> items);

        /// <summary>
        /// Unlike ExecuteBatchLog, which receives a prepared BatchLogDTO, this takes only a
        /// contract id, a callback URL and a keepOpen flag with the items, and it returns a Guid.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<Guid> ExecuteBatch(Guid contractId, string callbackUrl, bool keepOpen, ICollection<BatchLogItemDTO> items);

        /// <summary>
        /// Batch logs are ended at three scopes: one by id here, all of one bank by bankId in
        /// EndBatchlogs, and all of them in EndAllBatchlogs.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task EndBatchlog(Guid batchLogId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task EndBatchlogs(string bankId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task EndAllBatchlogs();

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task DeleteBatchLog(Guid batchLogId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task RepairBatchLog(Guid batchLogId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task RepairAllBatchLogs();

        #endregion

        #region BatchLogItems

        /// <summary>
        /// Either date bound may be sent as null; sort, skip and take page the result as in
        /// GetBatchLogList.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<BatchLogItemDTO>> GetBatchLogItemList(DateTime? from, DateTime? to, string sort, int skip, int take);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<BatchLogItemDTO>> GetBatchLogItemListByBatchLog(Guid batchLogId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<BatchLogItemDTO> GetBatchLogItemById(Guid batchLogItemId);

        #endregion

        #region User input

        /// <summary>
        /// GetUserInput and SaveUserInput share the batchLogId key; SaveUserInput reports its
        /// outcome as a bool.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<MetaXchangeDTO> GetUserInput(Guid batchLogId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<bool> SaveUserInput(Guid batchLogId, MetaXchangeDTO mx);

        #endregion

        #region Send (and receive)

        /// <summary>
        /// Besides the contract id, the caller describes the payment: the express and salary flags,
        /// the number of payments and their total amount.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<SessionDTO>> GetSendPaymentSessions(Guid contractId, bool isExpress, bool isSalary, int numberOfPayments, decimal totalAmount);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<SessionDTO>> GetSendDataSessions(Guid contractId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<SessionDTO>> GetReceiveDataSessions(Guid contractId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<FileInfoDTO> GetReceivedData(List<Guid> batchItems);

        #endregion
    }
}

/*
 * Declares a WCF service contract that adds file, contract, session and batch operations to those
 * inherited from IFtxCommService and IFtxBaseService. Every operation carries a FaultContract of
 * ServiceExceptionDTO, so service errors reach clients as typed faults holding that DTO. Files,
 * contracts and batch logs are addressed by Guid ids; contracts travel as ContractBaseDTO, while
 * files and batch logs come back as the internal subclasses carrying FilePath, SessionHandle and
 * IdleSemaphore. Every operation except CloseDialogWindow returns a Task.
 */
namespace Sellaza.Epayment.Ftx.InternalContracts
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Sellaza.Epayment.Common.DataContracts;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.ServiceContracts;

    #region Service Contract

    [ServiceContract]
    public interface IFtxIntraService : IFtxCommService, IFtxBaseService
    {
        #region File Management

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<FileInfoInternalDTO> GetFileInfoInternal(System.Guid fileId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<FileInfoInternalDTO> FindFileInfoInternal(System.Guid fileId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<FileInfoInternalDTO>> GetAttachedFilesInternal(System.Guid parent);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<FileInfoInternalDTO>> GetAttachedFilesInternalByTag(System.Guid parent, string tag);

        /// <summary>
        /// Long and short forms of the original name and path are passed as separate parameters;
        /// CreateEmptyFile below takes the same list without the secure flag.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<Guid> RegisterFile(Guid contractId, Guid parentId, string origName, string origPath, string origNameShort, string origPathShort, string format, bool secure);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<Guid> CreateEmptyFile(Guid contractId, Guid parentId, string origName, string origPath, string origNameShort, string origPathShort, string format);

        /// <summary>
        /// Returns the path as a plain string, the same kind of value FileInfoInternalDTO exposes
        /// as FilePath.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<string> GetFilePath(System.Guid fileId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task UpdateFile(System.Guid fileId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task SetOrigName(Guid fileId, string origNameLong, string origNameShort);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task SetOrigPath(Guid fileId, string origPathLong, string origPathShort);

        #endregion

        #region Contract Management

        /// <summary>
        /// The result is typed as the base class; callers reach the concrete contract's members by
        /// passing an IContractVisitor&lt;T&gt; to Accept rather than casting.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ContractBaseDTO> GetContract(System.Guid contractId);

        /// <summary>
        /// Takes any ContractBaseDTO subclass, so one operation covers every contract type listed
        /// in IContractVisitor&lt;T&gt;.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task SaveContract(ContractBaseDTO cExt);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<SessionDTO>> GetContractSessions(Guid contractId);

        /// <summary>
        /// Sessions are saved as a whole collection per contract, while SaveSession below saves a
        /// single one.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task SaveContractSessions(Guid contractId, IEnumerable<SessionDTO> sessions);

        /// <summary>
        /// Looks up by contract id and session type together, so a contract is addressed with one
        /// session per SessionTypeDTO value.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<SessionDTO> FindSession(System.Guid contractId, SessionTypeDTO t);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task SaveSession(System.Guid contractId, SessionDTO s);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<String> SignChallenge(String challengeString, String certFile, String certPwd);

        #endregion

        #region Batch Management

        /// <summary>
        /// Returns all pending batch logs of a contract wrapped in a ListResult, while
        /// GetNextPendingBatchLog returns a single one; both use BatchLogInternalDTO.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<ListResult<BatchLogInternalDTO>> GetPendingBatchLogList(Guid contractId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<BatchLogInternalDTO> GetNextPendingBatchLog(Guid contractId);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task<BatchLogInternalDTO> GetBatchLogInternalById(System.Guid batchLogId);

        /// <summary>
        /// Takes the public BatchLogDTO; since BatchLogInternalDTO derives from it, an object from
        /// the getters above is a valid argument in code.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task SaveBatchLog(BatchLogDTO batchLog);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task SaveBatchLogItem(BatchLogItemDTO batchLogItem);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task DeleteBatchLogItem(System.Guid batchLogItemId);

        /// <summary>
        /// Passes a page and its buttons for a running batch together with a semaphore name as a
        /// plain string.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task NeedUserInput(Guid batchId, MetaDataPageDTO pg, MetaDataButtonsDTO buttons, String semaphor);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task BatchStillRunning(Guid batchId);

        /// <summary>
        /// The one synchronous operation: it returns void, so unlike the others there is no Task to
        /// await.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        void CloseDialogWindow(string dialogWindowTitle);

        #endregion
    }

    #endregion
}

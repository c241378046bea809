namespace Sellaza.Epayment.Ftx.ServiceContracts
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using Sellaza.Epayment.Common.DataContracts;
    using Sellaza.Epayment.Ftx.DataContracts;

    /// <summary>
    /// The service a caller of ExecuteBatch offers at its callback URL; the FTX service reports the
    /// progress of the batch to it.
    /// </summary>
    [ServiceContract]
    public interface IFtxCallbackService
    {
        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task BatchLogStateChanged(BatchLogDTO batch, IEnumerable<BatchLogItemDTO> items);

        [OperationContract]
        [FaultContract(typeof(ServiceExceptionDTO))]
        Task BatchStillRunning(Guid batchId, IEnumerable<Guid> items);
    }
}

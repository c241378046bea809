using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.Implementation.ProcessLogic
{
    /// <summary>
    /// Reports a batch's progress to the callback URL that its caller gave.
    /// </summary>
    public interface IFtxCallbackSvcProvider
    {
        Task BatchLogStateChanged(BatchLogDTO batch, IEnumerable<BatchLogItemDTO> items, string userToken);

        Task BatchStillRunning(string callbackUrl, Guid batchId, IEnumerable<Guid> items, string userToken);
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.Communication;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.Ftx.ServiceContracts;

namespace Sellaza.Epayment.Ftx.Service.ProcessLogic
{
    /// <summary>
    /// FTX Callback Service Provider
    /// </summary>
    public class FtxCallbackSvcProvider : IFtxCallbackSvcProvider
    {
        /// <summary>
        /// Sends the Changed Batch Log State to the Callback Service.
        /// </summary>
        /// <param name="batch">The batch.</param>
        /// <param name="items">The items.</param>
        /// <param name="userToken">The user token.</param>
        /// <returns>Task.</returns>
        public async Task BatchLogStateChanged(BatchLogDTO batch, IEnumerable<BatchLogItemDTO> items, string userToken)
        {
            // A batch without a callback URL is not reported: the call completes at once and no
            // client is created. Null, empty and whitespace-only URLs all count as missing.
            if (string.IsNullOrWhiteSpace(batch.CallbackUrl))
            {
                return;
            }

            // The client is disposed when the using block ends, and it ends only after the awaited
            // call has finished. A new client is built for each notification, so no connection is
            // kept between calls.
            using (var client = new ServiceClient<IFtxCallbackService>(batch.CallbackUrl, userToken))
            {
                // Both timeouts are set to five minutes, and they must be set before the first
                // call on the client. A callback endpoint that answers slowly still blocks this
                // task for up to that long.
                client.Endpoint.Binding.ReceiveTimeout = new TimeSpan(0, 5, 0);
                client.Endpoint.Binding.SendTimeout = new TimeSpan(0, 5, 0);
                // Any fault or timeout from the callback service is not caught here. It reaches
                // the caller through the returned task.
                await client.Methods.BatchLogStateChanged(batch, items);
            }
        }

        /// <summary>
        /// Sends a still running signal to the callback service.
        /// </summary>
        /// <param name="callbackUrl">The callback URL.</param>
        /// <param name="batchId">The batch identifier.</param>
        /// <param name="items">The items.</param>
        /// <param name="userToken">The user token.</param>
        /// <returns>Task.</returns>
        public async Task BatchStillRunning(string callbackUrl, Guid batchId, IEnumerable<Guid> items, string userToken)
        {
            // A missing or whitespace-only callback URL skips the still-running signal without
            // error, just as it does for state changes.
            if (string.IsNullOrWhiteSpace(callbackUrl))
            {
                return;
            }

            using (var client = new ServiceClient<IFtxCallbackService>(callbackUrl, userToken))
            {
                client.Endpoint.Binding.ReceiveTimeout = new TimeSpan(0, 5, 0);
                client.Endpoint.Binding.SendTimeout = new TimeSpan(0, 5, 0);
                await client.Methods.BatchStillRunning(batchId, items);
            }
        }

        /// <summary>
        /// Nothing in this class reads or invokes these two delegates. Callers may set them, but
        /// the provider does not act on them.
        /// </summary>
        public Action<Guid> NeedUserInput { get; set; }

        public Func<Guid, ExecStateDTO, Task> StateChanged { get; set; }

        public void SaveUserInput()
        {
        }

        public void ContinueSession(ExecStateDTO sta)
        {
        }
    }
}

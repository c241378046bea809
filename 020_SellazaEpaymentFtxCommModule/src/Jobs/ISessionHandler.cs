using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs
{
    /// <summary>
    /// Runs one session type of a bank job for a batch log item.
    /// </summary>
    public interface ISessionHandler
    {
        /// <summary>
        /// True when the job should set the session inactive after a result code of 1.
        /// </summary>
        bool SetSessionInactive { get; }

        Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem);
    }
}

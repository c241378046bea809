using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx
{
    /// <summary>
    /// One OFX protocol version (Version211 or Version15) as UbsOfxJob drives it: login, the check
    /// whether a login is still needed, one batch log item, logout.
    /// </summary>
    public interface IUbsOfx
    {
        Task<ExeResult> LoginTask(BatchLogDTO batchLog, BatchLogItemDTO batchLogItem);
        Task<bool> IsLoginRequiredTask();
        Task<ExeResult> ExecuteTask(string logGuid, BatchLogItemDTO batchLogItem);
        Task LogOutTask();
    }
}

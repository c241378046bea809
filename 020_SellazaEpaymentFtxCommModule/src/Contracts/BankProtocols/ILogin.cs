using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    /// <summary>
    /// Login and logout of a bank session.
    /// </summary>
    public interface ILogin
    {
        Task<ExeResult> LoginTask(ContractDetailDTO contract, BatchLogDTO batchLog);
        Task LogoutTask(ContractDetailDTO contract);
    }
}

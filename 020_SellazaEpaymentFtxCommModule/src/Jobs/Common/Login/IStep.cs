using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.DataContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login
{
    /// <summary>
    /// One step of a login sequence; it gets the result of the step before it (null for the first).
    /// </summary>
    public interface IStep
    {
        Task<BaseLoginResult> Execute(string logGuid, string password, ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem, FileInfoDTO certInfo, string certPassword, BaseLoginResult previousResult);
    }
}

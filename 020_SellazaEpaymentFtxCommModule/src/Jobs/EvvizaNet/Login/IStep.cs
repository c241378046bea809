using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login
{
    /// <summary>
    /// One step of the EvvizaNet login; it gets the result of the step before it (null for the
    /// session step) and tells its type, by which the authentication algorithm picks the next one.
    /// </summary>
    public interface IStep
    {
        Task<EvvizaLoginResult> Execute(StateTransitionInfo info, EvvizaNetContractDTO evvizaContract, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem, EvvizaLoginResult lastLoginResult);
        LoginStepType GetStepType();
    }
}

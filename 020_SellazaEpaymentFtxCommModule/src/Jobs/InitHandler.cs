/*
 * Provides a session-handler step that does no work. ExecuteTask ignores its inputs and returns an
 * already completed result with status IspContinue and code 0, and SetSessionInactive always
 * reports false.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs
{
    using System.Threading.Tasks;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using ZalviRia.ServiceContracts;

    public class InitHandler : BaseService, ISessionHandler
    {
        public InitHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType) : base(ftxIntraService, specificPlatform, ftxLogger, logType)
        {
        }

        public Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
        {
            // The nested initializer sets ResultCode on the Result object that ExeResult already
            // holds, rather than assigning a new one.
            return Task.FromResult(new ExeResult { Status = ExeStatus.IspContinue, Result = { ResultCode = 0 } });
        }

        public bool SetSessionInactive => false;

        public string TransactionId { get; set; }
    }
}

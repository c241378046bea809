using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Mbsip
{
    public partial class MbsipLogWrapper : ILogger
    {
        private FtxLogManager _innerLogger;

        public MbsipLogWrapper(FtxLogManager ftxLogger)
        {
            _innerLogger = ftxLogger;
        }

        public Task Debug<T>(T value)
        {
            // Every entry is written under LogByBatchLogId; a null value throws here, because
            // ToString is called on it.
            return _innerLogger.DebugTask(LogType.LogByBatchLogId, value.ToString());
        }

        public Task DebugException(string message, Exception exception)
        {
            // Exceptions from the helper library are logged at fatal level, not at debug level.
            return _innerLogger.FatalExceptionTask(LogType.LogByBatchLogId, exception, message);
        }
    }
}

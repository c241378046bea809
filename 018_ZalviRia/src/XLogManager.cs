/*
 * Hands out loggers by name, wrapping a fresh NLog logger of that name in a new XLogger on each
 * call.
 */
using ZalviRia.ServiceContracts;

namespace ZalviRia
{
    public class XLogManager : ILogManager
    {
        public ServiceContracts.ILogger GetLogger(string loggerName)
        {
            return new XLogger(NLog.LogManager.GetLogger(loggerName));
        }
    }
}

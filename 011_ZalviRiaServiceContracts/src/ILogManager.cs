/*
 * Hands out an ILogger for each logger name.
 */
namespace ZalviRia.ServiceContracts
{
    public interface ILogManager
    {
        ILogger GetLogger(
            string loggerName);
    }
}

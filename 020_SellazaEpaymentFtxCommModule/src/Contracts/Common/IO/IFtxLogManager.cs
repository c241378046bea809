/*
 * Declares the logging contract of the comm module. The info, debug, error, fatal and
 * fatal-with-exception methods each take a LogType and a message, plus an overload that adds
 * format arguments, and all return a Task<bool>. The WriteLog calls write a raw line, optionally
 * with a time stamp or a template. A temp log can be appended to the main log file and then
 * deleted.
 */
using System;
using System.Threading.Tasks;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO
{
    /// <summary>
    /// Log of the comm module, implemented by <see cref="Sellaza.Epayment.Ftx.CommModule.Common.IO.FtxLogManager"/>.
    /// </summary>
    public interface IFtxLogManager
    {
        string FtxLogFileName { get; set; }
        bool ThrowExceptions { get; set; }

        Task<bool> AppendAllTextFromTempLogTask();
        Task<bool> DeleteTempLogTask();

        Task<bool> InfoTask(LogType logType, string message);
        Task<bool> InfoTask(LogType logType, string message, params object[] arguments);
        Task<bool> DebugTask(LogType logType, string message);
        Task<bool> DebugTask(LogType logType, string message, params object[] arguments);
        Task<bool> ErrorTask(LogType logType, string message);
        Task<bool> ErrorTask(LogType logType, string message, params object[] arguments);
        Task<bool> FatalTask(LogType logType, string message);
        Task<bool> FatalTask(LogType logType, string message, params object[] arguments);
        Task<bool> FatalExceptionTask(LogType logType, Exception exception, string message);
        Task<bool> FatalExceptionTask(LogType logType, Exception exception, string message, params object[] arguments);

        Task WriteLog(string logLine);
        Task WriteLog(string logLine, bool withTimeStamp);
        Task WriteLog(string logLine, string template);
    }
}

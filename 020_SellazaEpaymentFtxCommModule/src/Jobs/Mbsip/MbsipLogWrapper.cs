/*
 * Adapts the ILogger interface to an FtxLogManager and writes every entry with
 * LogType.LogByBatchLogId. Each level maps to the matching FtxLogManager task method, with two
 * exceptions: warnings go to the information log, and every exception overload, at any level, is
 * written through FatalExceptionTask. The Task that FtxLogManager returns is passed straight back
 * to the caller.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Mbsip
{
    public partial class MbsipLogWrapper : ILogger
    {
        /// <summary>
        /// Set once in the constructor and used by every method. Nothing here checks it for null,
        /// so a null logger fails on the first call.
        /// </summary>
        private FtxLogManager _innerLogger;

        public MbsipLogWrapper(FtxLogManager ftxLogger)
        {
            _innerLogger = ftxLogger;
        }

        public Task Debug<T>(T value)
        {
            // Calls value.ToString() directly, so a null value throws NullReferenceException
            // instead of being logged.
            return _innerLogger.DebugTask(LogType.LogByBatchLogId, value.ToString());
        }

        public Task DebugException(string message, Exception exception)
        {
            // Logged as fatal with the exception attached, the same as InfoException,
            // WarnException, ErrorException and FatalException.
            return _innerLogger.FatalExceptionTask(LogType.LogByBatchLogId, exception, message);
        }

        public Task Debug<T>(IFormatProvider formatProvider, T value)
        {
            // Formatting with "{0}" lets the provider shape numbers and dates. For a null value,
            // string.Format yields an empty string rather than throwing.
            return _innerLogger.DebugTask(LogType.LogByBatchLogId, string.Format(formatProvider, "{0}", value));
        }

        public Task Info<T>(T value)
        {
            return _innerLogger.InfoTask(LogType.LogByBatchLogId, value.ToString());
        }

        public Task Info(string message, string objectDescription)
        {
            // The two strings are passed as format arguments, so message "Start" with description
            // "file.xml" is logged as "Start: file.xml".
            return _innerLogger.InfoTask(LogType.LogByBatchLogId, "{0}: {1}", message, objectDescription);
        }

        public Task Info<T>(IFormatProvider formatProvider, T value)
        {
            return _innerLogger.InfoTask(LogType.LogByBatchLogId, string.Format(formatProvider, "{0}", value));
        }

        public Task InfoException(string message, Exception exception)
        {
            return _innerLogger.FatalExceptionTask(LogType.LogByBatchLogId, exception, message);
        }

        // The comm module log has no warning level; warnings are written as information.
        public Task Warn<T>(T value)
        {
            return _innerLogger.InfoTask(LogType.LogByBatchLogId, value.ToString());
        }

        public Task Warn<T>(IFormatProvider formatProvider, T value)
        {
            return _innerLogger.InfoTask(LogType.LogByBatchLogId, string.Format(formatProvider, "{0}", value));
        }

        public Task WarnException(string message, Exception exception)
        {
            return _innerLogger.FatalExceptionTask(LogType.LogByBatchLogId, exception, message);
        }

        public Task Error<T>(T value)
        {
            return _innerLogger.ErrorTask(LogType.LogByBatchLogId, value.ToString());
        }

        public Task Error<T>(IFormatProvider formatProvider, T value)
        {
            return _innerLogger.ErrorTask(LogType.LogByBatchLogId, string.Format(formatProvider, "{0}", value));
        }

        public Task ErrorException(string message, Exception exception)
        {
            return _innerLogger.FatalExceptionTask(LogType.LogByBatchLogId, exception, message);
        }

        public Task Fatal<T>(T value)
        {
            return _innerLogger.FatalTask(LogType.LogByBatchLogId, value.ToString());
        }

        public Task Fatal<T>(IFormatProvider formatProvider, T value)
        {
            return _innerLogger.FatalTask(LogType.LogByBatchLogId, string.Format(formatProvider, "{0}", value));
        }

        public Task FatalException(string message, Exception exception)
        {
            return _innerLogger.FatalExceptionTask(LogType.LogByBatchLogId, exception, message);
        }

        public Task Exception(Exception exception)
        {
            // The exception's own Message serves as the log text.
            return _innerLogger.FatalExceptionTask(LogType.LogByBatchLogId, exception, exception.Message);
        }
    }
}

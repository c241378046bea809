/*
 * Adapts an NLog logger to the service logger contract. Each method runs the NLog call on a
 * thread-pool task and awaits it, so the returned Task completes once NLog has taken the entry.
 * Each level maps onto NLog's method of the same name, with two differences. The two-string Info
 * overload prints to the console instead of NLog. Exception logs at error level with an empty
 * message.
 */
using System;
using System.Threading.Tasks;

namespace ZalviRia
{
    public class XLogger : ServiceContracts.ILogger
    {
        private readonly NLog.Logger _logger;

        /// <summary>
        /// Internal, so code outside this assembly cannot construct one; XLogManager.GetLogger
        /// calls it.
        /// </summary>
        internal XLogger(NLog.Logger logger)
        {
            _logger = logger;
        }

        #region Debug
        public async Task Debug<T>(T value)
        {
            // Task.Run moves the write off the caller's thread. A caller that blocks on the task,
            // as LoggerCS does with Wait, still waits for the write to finish.
            await Task.Run(() => _logger.Debug(value));
        }

        public async Task Debug<T>(IFormatProvider formatProvider, T value)
        {
            await Task.Run(() => _logger.Debug(formatProvider, value));
        }

        public async Task DebugException(string message, Exception exception)
        {
            await Task.Run(() => _logger.DebugException(message, exception));
        }
        #endregion Debug

        #region Info

        public async Task Info<T>(T value)
        {
            await Task.Run(() => _logger.Info(value));
        }

        /// <summary>
        /// Bypasses NLog entirely: message and description are printed on two console lines, and
        /// NLog targets never see them.
        /// </summary>
        public async Task Info(string message, string objectDescription)
        {
            await Task.Run(() => Console.WriteLine("Message: {0}\r\nDescription: {1}", message, objectDescription));
        }

        public async Task Info<T>(IFormatProvider formatProvider, T value)
        {
            await Task.Run(() => _logger.Info(formatProvider, value));
        }

        public async Task InfoException(string message, Exception exception)
        {
            await Task.Run(() => _logger.InfoException(message, exception));
        }
        #endregion Info

        #region Warn

        public async Task Warn<T>(T value)
        {
            await Task.Run(() => _logger.Warn(value));
        }

        public async Task Warn<T>(IFormatProvider formatProvider, T value)
        {
            await Task.Run(() => _logger.Warn(formatProvider, value));
        }

        public async Task WarnException(string message, Exception exception)
        {
            await Task.Run(() => _logger.WarnException(message, exception));
        }
        #endregion Warn

        #region Error

        public async Task Error<T>(T value)
        {
            await Task.Run(() => _logger.Error(value));
        }

        public async Task Error<T>(IFormatProvider formatProvider, T value)
        {
            await Task.Run(() => _logger.Error(formatProvider, value));
        }

        public async Task ErrorException(string message, Exception exception)
        {
            await Task.Run(() => _logger.ErrorException(message, exception));
        }
        #endregion Error

        #region Fatal

        public async Task Fatal<T>(T value)
        {
            await Task.Run(() => _logger.Fatal(value));
        }

        public async Task Fatal<T>(IFormatProvider formatProvider, T value)
        {
            await Task.Run(() => _logger.Fatal(formatProvider, value));
        }

        public async Task FatalException(string message, Exception exception)
        {
            await Task.Run(() => _logger.FatalException(message, exception));
        }

        /// <summary>
        /// Sits in the Fatal region but logs through ErrorException, with an empty message, so only
        /// the exception's details carry information.
        /// </summary>
        public async Task Exception(Exception exception)
        {
            await Task.Run(() => _logger.ErrorException(string.Empty, exception));
        }
        #endregion Fatal
    }
}

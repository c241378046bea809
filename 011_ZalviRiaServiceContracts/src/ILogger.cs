/*
 * Logs at the five LogLevel severities. Each level has a generic value overload, a format-provider
 * overload and an exception overload, and every call returns a Task that the caller can await.
 */
using System;
using System.Threading.Tasks;

namespace ZalviRia.ServiceContracts
{
    public interface ILogger
    {
        Task Debug<T>(T value);

        Task Debug<T>(IFormatProvider formatProvider, T value);

        Task DebugException(string message, Exception exception);

        Task Info<T>(T value);

        /// <summary>
        /// Only Info also takes a message paired with an object description.
        /// </summary>
        Task Info(string message, string objectDescription);

        Task Info<T>(IFormatProvider formatProvider, T value);

        Task InfoException(string message, Exception exception);

        Task Warn<T>(T value);

        Task Warn<T>(IFormatProvider formatProvider, T value);

        Task WarnException(string message, Exception exception);

        Task Error<T>(T value);

        Task Error<T>(IFormatProvider formatProvider, T value);

        Task ErrorException(string message, Exception exception);

        Task Fatal<T>(T value);

        Task Fatal<T>(IFormatProvider formatProvider, T value);

        Task FatalException(string message, Exception exception);

        /// <summary>
        /// Logs an exception without a message or a named level.
        /// </summary>
        Task Exception(Exception exception);
    }
}

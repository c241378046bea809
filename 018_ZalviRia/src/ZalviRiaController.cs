/*
 * Static helpers for the library: GetLogger wraps an NLog logger in XLogger, and FinaliseAsync
 * returns an already completed task, so awaiting it continues synchronously without yielding.
 */
using System;
using System.Threading.Tasks;

namespace ZalviRia
{
    public static class ZalviRiaController
    {
        public static void Setup()
        {
        }

        public static XLogger GetLogger(string loggerName)
        {
            return new XLogger(NLog.LogManager.GetLogger(loggerName));
        }

        internal static void ThrowNotInitialisedError()
        {
            throw new Exception("Call the ZalviRiaController.Setup method before using this class");
        }

        internal static Task FinaliseAsync()
        {
            return Task.FromResult(0);
        }
    }
}

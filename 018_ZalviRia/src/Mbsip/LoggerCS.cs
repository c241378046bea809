/*
 * Each method prefixes the message with its kind (Rx, Tx, Info or Exception), writes it to the
 * trace file, then passes it at debug level to the shared logger and blocks until that task
 * finishes. While _Ilogger is null, only the trace file receives messages.
 */
using ZalviRia.ServiceContracts;

namespace ZalviRia.Mbsip
{
    public static class LoggerCS
    {
        public static ILogger _Ilogger;

        public static void Logs_Rx(string text)
        {
            var log = "Rx:" + text;
            TraceToFileCS.TraceLog(log);
            _Ilogger?.Debug(log).Wait();
        }

        public static void Logs_Tx(string text)
        {
            var log = "Tx:" + text;
            TraceToFileCS.TraceLog(log);
            _Ilogger?.Debug(log).Wait();
        }

        public static void Logs_Info(string text)
        {
            var log = "Info:" + text;
            TraceToFileCS.TraceLog(log);
            _Ilogger?.Debug(log).Wait();
        }
        public static void Logs_Exception(string text)
        {
            var log = "Exception:" + text;
            TraceToFileCS.TraceLog(log);
            _Ilogger?.Debug(log).Wait();
        }
    }
    
}

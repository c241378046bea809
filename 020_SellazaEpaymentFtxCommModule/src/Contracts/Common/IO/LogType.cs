namespace Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO
{
    /// <summary>
    /// Target of a log entry: the temporary log, the log file of the batch log
    /// (FtxLogFileName), or the application log.
    /// </summary>
    public enum LogType
    {
        Temporary,
        LogByBatchLogId,
        Application
    }
}

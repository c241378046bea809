/*
 * Writes timing and log lines for the FTX service to a single text file, Ftx.Log, in the user's
 * temp folder. A Tracer is created per traced method: the constructor logs a Started line, Write
 * adds lines tagged with that method name, and Dispose logs an Ended line with the elapsed
 * milliseconds, so an instance is meant to wrap a method body in a using block. The ILogger
 * members turn a message, optional exception detail from GetDetail and the caller's location into
 * five lines through WriteMessage. Every line goes through WriteToLog, which appends under one
 * static semaphore shared by all instances, and most paths swallow their own exceptions so that
 * logging failures do not reach the caller.
 */
namespace Sellaza.Epayment.Ftx.Service.ProcessLogic
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Sellaza.Epayment.DotNetExtensions;
    using Sellaza.Epayment.DotNetExtensions.Interfaces;

    /// <summary>
    /// Serves both as a scoped method timer (constructor and Dispose) and as an ILogger. Nothing is
    /// buffered: each line opens, appends to and closes the log file on its own.
    /// </summary>
    internal class Tracer : ILogger, IDisposable
    {
        #region Static Fields
        /// <summary>
        /// Static, so one lock guards the log file for every Tracer in the process; its count of 1
        /// lets only one append run at a time.
        /// </summary>
        private static SemaphoreSlim syncLock = new SemaphoreSlim(1);
        #endregion

        #region Fields
        /// <summary>
        /// Environment.TickCount at construction, in milliseconds; Dispose subtracts it from the
        /// count at disposal to get the duration.
        /// </summary>
        private readonly int startedAt;

        /// <summary>
        /// Label written on the Started, Ended and Write lines; the ILogger members use their
        /// caller's member name instead.
        /// </summary>
        private readonly string methodName;
        #endregion

        #region Constructors and Destructors
        public Tracer(string methodName)
        {
            try
            {
                this.methodName = methodName;
                // A failed write is swallowed here so that the tick count below is still taken.
                WriteToLog(string.Format("{0}   Started {1}", DateTime.Now.ToString("o"), methodName));
            }
            catch
            { }

            try
            {
                // Taken after the Started line has been written, so the time spent on that write
                // is not part of the reported duration.
                this.startedAt = Environment.TickCount;
            }
            catch
            { }
        }

        ~Tracer()
        {
            // Passes false, so finalization writes nothing; only an explicit Dispose logs the
            // Ended line.
            this.Dispose(false);
        }
        #endregion

        #region Public Methods and Operators

        public void Dispose()
        {
            this.Dispose(true);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only does work when flag is true. The duration is the current TickCount minus startedAt,
        /// e.g. started at 1000 and disposed at 1500 gives 500 ms.
        /// </summary>
        private void Dispose(bool flag)
        {
            if (flag)
            {
                try
                {
                    var duration = Environment.TickCount;
                    if (duration < this.startedAt)
                    {
                        // Applied when the current count is lower than the start count, e.g. start
                        // 86,399,000 and now 500 gives 86,400,500 − 86,399,000 = 1500 ms.
                        duration += 86400000;
                    }

                    WriteToLog(string.Format("{0}   Ended   {1}: Duration {2} ms", DateTime.Now.ToString("o"), this.methodName, duration - this.startedAt));
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Writes one timestamped line tagged with this tracer's method name, unlike WriteMessage,
        /// which writes five lines.
        /// </summary>
        public void Write(string msg)
        {
            try
            {
                WriteToLog(string.Format("{0}   {1}: {2}", DateTime.Now.ToString("o"), this.methodName, msg));
            }
            catch
            { }
        }

        private void WriteToLog(string line)
        {
            // The append runs on a thread-pool task, and Wait blocks the caller until the line is
            // on disk, so the calls behave synchronously and lines from one thread keep their
            // order. A failure surfaces from Wait as an AggregateException, which each caller
            // catches.
            Task.Run(async () =>
                {
                    try
                    {
                        await syncLock.WaitAsync();
                        // Opening with append set to true adds to the file or creates it, and
                        // disposing the writer flushes and closes it after every line.
                        using (var stream = new StreamWriter(Path.Combine(Path.GetTempPath(), "Ftx.Log"), true))
                        {
                            stream.WriteLine(line);
                        }
                    }
                    finally
                    {
                        // Releasing in finally frees the lock even when opening or writing the
                        // file throws, so later writers are not blocked.
                        syncLock.Release();
                    }
                }).Wait();
        }
        #endregion

        #region ILogger Members
        /// <summary>
        /// Each level has an overload that takes an exception, whose text GetDetail builds into the
        /// Detail line, and one that takes none. The compiler fills memberName, sourceFilePath and
        /// sourceLineNumber from the call site, and args, if any, are formatted into the message.
        /// </summary>
        public void Debug(string message, Exception exception, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, this.GetDetail(exception), "Debug", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }

        public void Debug(string message, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, string.Empty, "Debug", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }
        public void DebugInfo(string message, Exception exception, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, this.GetDetail(exception), "DebugInfo", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }

        public void DebugInfo(string message, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, string.Empty, "DebugInfo", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }
        public void Error(string message, Exception exception, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, this.GetDetail(exception), "Error", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }

        public void Error(string message, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, string.Empty, "Error", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }
        /// <summary>
        /// Logged with message type Error, with no caller path and a line number of 0.
        /// </summary>
        public void Event(string message)
        {
            this.WriteMessage(message, string.Empty, "Error", "FTX", string.Empty, 0, string.Empty);
        }
        public void Exception(string message, Exception ex, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            this.WriteMessage(message, this.GetDetail(ex), "Exception", "FTX", sourceFilePath, sourceLineNumber, memberName);
        }

        public void Exception(Exception ex, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Uses the exception's own message as the first line.
            this.WriteMessage(ex.Message, this.GetDetail(ex), "Exception", "FTX", sourceFilePath, sourceLineNumber, memberName);
        }
        public void Fatal(string message, Exception exception, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, this.GetDetail(exception), "Fatal", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }

        public void Fatal(string message, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, string.Empty, "Fatal", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }
        public void Info(string message, Exception exception, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, this.GetDetail(exception), "Info", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }

        public void Info(string message, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, string.Empty, "Info", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }

        /// <summary>
        /// Here the caller's string stands in for the detail text and is written as the Detail
        /// line.
        /// </summary>
        public void Info(string message, string objectDescription, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            this.WriteMessage(message, objectDescription, "Info", "FTX", sourceFilePath, sourceLineNumber, memberName);
        }

        public void Info(string message, object obj, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            this.WriteMessage(message, string.Empty, "Info", "FTX", sourceFilePath, sourceLineNumber, memberName);
        }
        public void Trace(string message, Exception exception, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, this.GetDetail(exception), "Trace", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }

        public void Trace(string message, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, string.Empty, "Trace", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }
        public void Warn(string message, Exception exception, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, this.GetDetail(exception), "Warn", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }

        public void Warn(string message, Type typeOfCaller = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, params object[] args)
        {
            this.WriteMessage(message, string.Empty, "Warn", "FTX", sourceFilePath, sourceLineNumber, memberName, args);
        }
        /// <summary>
        /// The details text lists the duration and the non-null inputs, one per line. The operation
        /// name takes the place of the member name on the first log line.
        /// </summary>
        public void WcfTrace(
            string message,
            string operationName,
            object[] inputs,
            object[] outputs,
            object returnValue,
            double duration,
            Guid correlationId = default(Guid),
            string moduleName = null)
        {
            var details = string.Empty;
            try
            {
                if (duration != 0)
                {
                    // The cast truncates, e.g. 123.9 becomes "Duration: 123ms"; a duration of
                    // exactly 0 adds no line.
                    details = "Duration: " + (int)duration + "ms" + Environment.NewLine;
                }

                if (inputs != null && inputs.Length > 0)
                {
                    details += "Arguments: " + Environment.NewLine;
                    foreach (var inp in inputs)
                    {
                        // Null entries are skipped; any other entry is written through its
                        // ToString, indented two spaces.
                        if (inp != null)
                        {
                            details += "  " + inp + Environment.NewLine;
                        }
                    }
                }
            }
            catch
            {
            }

            // Runs even if building the details threw, logging whatever text was built up to that
            // point.
            this.WriteMessage(message, details, "WcfTrace", moduleName, string.Empty, 0, operationName);
        }
        #endregion

        #region Public Methods
        public void Flush()
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// The first line holds a timestamp, the member name and the message; Server, Detail,
        /// MessageType and Source follow as indented lines. Any exception, such as a bad format
        /// string, is swallowed and nothing further is written.
        /// </summary>
        private void WriteMessage(string message, string detail, string type, string module, string sourceFilePath, int sourceLineNumber, string method, params object[] args)
        {
            try
            {
                // Build location string
                var location = string.Empty;
                if (Strings.IsVisible(sourceFilePath) || sourceLineNumber > 0)
                {
                    location = string.Concat(Path.GetFileName(sourceFilePath), ":", sourceLineNumber);
                }

                // Format the arguments into the message
                if (args != null && args.Length > 0)
                {
                    // Formatting happens only when args are given, so a message that contains
                    // braces but has no args is written as it is.
                    message = string.Format(message, args);
                }


                // Each of these five lines takes the lock on its own, so lines from another thread
                // can land between them.
                WriteToLog(string.Format("{0}   {1}: {2}", DateTime.Now.ToString("o"), method, message));
                WriteToLog(string.Format("   Server: {0}", Environment.MachineName));
                WriteToLog(string.Format("   Detail: {0}", detail));
                WriteToLog(string.Format("   MessageType: {0}", type));
                WriteToLog(string.Format("   Source: {0}", location));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the message, then the Data entries, then the stack trace, then recurses into the
        /// inner exception below an "InnerException:" heading, so a chain of exceptions reads from
        /// the outermost to the innermost. A null exception, or any failure while building, gives
        /// an empty string.
        /// </summary>
        private string GetDetail(Exception ex)
        {
            try
            {
                if (ex != null)
                {
                    var sb = new StringBuilder();
                    sb.AppendLine(ex.Message);
                    sb.AppendLine();
                    if (ex.Data != null && ex.Data.Count > 0)
                    {
                        sb.AppendLine("Data:");
                        foreach (var key in ex.Data.Keys)
                        {
                            sb.AppendFormat("{0}: {1}", key, ex.Data[key]);
                            sb.AppendLine();
                        }

                        // These lines sit inside the Data block, so the WCF client address and the
                        // Windows user are added only for exceptions whose Data has entries.
                        var context = OperationContext.Current;
                        if (context != null)
                        {
                            var properties = context.IncomingMessageProperties;
                            if (properties != null)
                            {
                                // Outside a WCF call OperationContext.Current is null, and no
                                // address line is written.
                                var endpoint = properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                                if (endpoint != null)
                                {
                                    sb.AppendFormat("IP-Address: {0}:{1}", endpoint.Address, endpoint.Port);
                                    sb.AppendLine();
                                }
                            }
                        }

                        sb.AppendFormat("User: {0}", System.Security.Principal.WindowsIdentity.GetCurrent().Name);
                        sb.AppendLine();
                        sb.AppendLine();
                    }

                    if (!string.IsNullOrEmpty(ex.StackTrace))
                    {
                        sb.AppendLine("StackTrace:");
                        sb.AppendLine(ex.StackTrace);
                        sb.AppendLine();
                    }

                    if (ex.InnerException != null)
                    {
                        sb.AppendLine("InnerException:");
                        // The inner exception's text is added with Append, because the recursive
                        // call already ends its own sections with line breaks.
                        sb.Append(this.GetDetail(ex.InnerException));
                    }

                    return sb.ToString();
                }
            }
            catch
            {
            }

            return string.Empty;
        }
        #endregion
    }
}

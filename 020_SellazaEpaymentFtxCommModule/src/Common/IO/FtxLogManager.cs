/*
 * Writes timestamped lines to three text files through the helper's file manager: a temporary log,
 * a batch log named by the constructor or FtxLogFileName, and a fixed application log. The public
 * level methods switch on LogType and pass a level and finished message to one of three private
 * writers, which create the file when missing and append one date|LEVEL|message line.
 * AppendAllTextFromTempLogTask copies the temp log into the batch log, after which
 * DeleteTempLogTask can remove it. The WriteLog overloads take a separate path: they write a raw
 * line to the batch log and also hand it, with any write error text, to the named logger,
 * swallowing failures.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Common.IO
{
    /// <summary>
    /// Class implements <see cref="IFtxLogManager"/> methods  
    /// </summary>
    public class FtxLogManager : IFtxLogManager
    {
        #region Private fields
        /// <summary>
        /// Named logger from the helper's LogManager; only the WriteLog overloads use it, as a
        /// second destination after the file write.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IHelperManager _helperManager;
        /// <summary>
        /// All file access goes through this helper-supplied manager; the boolean passed with each
        /// file name is true for the temp log and false for the batch and application logs.
        /// </summary>
        private readonly IFileManager _fileManager;

        /// <summary>
        /// Batch log path; null after the one-argument constructor, and while null or empty the
        /// batch writer returns false and WriteLog returns without writing.
        /// </summary>
        private string _ftxLogFileName;
        /// <summary>
        /// Fixed name shared by the temp writer, AppendAllTextFromTempLogTask and
        /// DeleteTempLogTask, so all three act on the same file.
        /// </summary>
        private const string _TEMP_LOG_FILE_NAME = "CommModuleTempLog.txt";
        private const string _APP_LOG_FILE_NAME = "CommModuleLog.txt";
        private bool _throwExceptions;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="helperManager"></param>
        public FtxLogManager(IHelperManager helperManager)
        {
            _throwExceptions = true;
            _fileManager = helperManager.FileManager;
            _helperManager = helperManager;
            // The logger is requested under this class's full type name, the same key both
            // constructors use.
            _logger = helperManager.LogManager.GetLogger(typeof(FtxLogManager).FullName);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="helperManager"></param>
        /// <param name="logFileName"></param>
        public FtxLogManager(IHelperManager helperManager, string logFileName)
        {
            _throwExceptions = true;
            _fileManager = helperManager.FileManager;
            _logger = helperManager.LogManager.GetLogger(typeof(FtxLogManager).FullName);
            _helperManager = helperManager;
            // Only this constructor sets the batch log name up front; with the other one,
            // FtxLogFileName must be set before LogByBatchLogId writes or WriteLog produce output.
            _ftxLogFileName = logFileName;
        }
        #endregion

        #region Properties
        /// <summary>
        /// FtxLogFileName
        /// </summary>
        public string FtxLogFileName
        {
            get
            {
                return _ftxLogFileName;
            }
            set
            {
                _ftxLogFileName = value;
            }
        }

        /// <summary>
        /// True if Throw Exceptions otherwise False.
        /// </summary>
        public bool ThrowExceptions
        {
            get
            {
                return _throwExceptions;
            }
            set
            {
                _throwExceptions = value;
            }
        }
        #endregion

        #region Public Methods
        #region AppendAllTextFromTempLogTask Methods
        /// <summary>
        /// AppendAllTextFromTempLogTask
        /// </summary>
        /// <returns></returns>
        public async Task<bool> AppendAllTextFromTempLogTask()
        {
            // Reads the whole temp log first; calling DeleteTempLogTask before this would leave
            // nothing to copy, so deletion belongs after a successful append.
            string tempLogText = await _fileManager.ReadAllTextTask(_TEMP_LOG_FILE_NAME, true);
            // The append's result is returned as is; the temp file itself is not cleared here.
            return await _fileManager.AppendAllTextTask(_ftxLogFileName, false, tempLogText);
        }
        #endregion

        #region DeleteTempFileLog Methods
        /// <summary>
        /// DeleteTempLogTask
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DeleteTempLogTask()
        {
            // Removes the temp log; the next temp write recreates it, since WriteTempLogTask
            // creates the file when it is missing.
            return await _fileManager.DeleteFileTask(_TEMP_LOG_FILE_NAME, true);
        }
        #endregion

        #region InfoTask Methods
        /// <summary>
        /// InfoTask for string.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task<bool> InfoTask(LogType logType, string message)
        {
            // Temporary goes to the temp file, LogByBatchLogId to the batch file and Application
            // to the fixed application file; the same mapping is repeated in every level method
            // below.
            switch(logType)
            {
                case LogType.Temporary:
                    return await WriteTempLogTask(LogLevel.Info, message);
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Info, message);
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Info, message);
            }
            // Reached only for a LogType value outside the three cases, for example an integer
            // cast to the enum.
            throw new NotSupportedException();
        }

        /// <summary>
        /// InfoTask for string format.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public async Task<bool> InfoTask(LogType logType, string message, params object[] arguments)
        {
            switch(logType)
            {
                case LogType.Temporary:
                    // The message is formatted before dispatch, so a null format string or a
                    // placeholder index beyond the argument count throws from string.Format and
                    // nothing is written.
                    return await WriteTempLogTask(LogLevel.Info, string.Format(message, arguments));
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Info, string.Format(message, arguments));
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Info, string.Format(message, arguments));
            }
            throw new NotSupportedException();
        }
        #endregion

        #region DebugTask Methods
        /// <summary>
        /// DebugTask for string
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task<bool> DebugTask(LogType logType, string message)
        {
            switch(logType)
            {
                case LogType.Temporary:
                    return await WriteTempLogTask(LogLevel.Debug, message);
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Debug, message);
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Debug, message);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// DebugTask for String Format.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public async Task<bool> DebugTask(LogType logType, string message, params object[] arguments)
        {
            // The format overloads of Debug, Error and Fatal follow the same pattern as
            // InfoTask's, formatting once in the chosen branch before the write.
            switch(logType)
            {
                case LogType.Temporary:
                    return await WriteTempLogTask(LogLevel.Debug, string.Format(message, arguments));
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Debug, string.Format(message, arguments));
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Debug, string.Format(message, arguments));
            }
            throw new NotSupportedException();
        }
        #endregion

        #region ErrorTask Methods
        /// <summary>
        /// ErrorTask for string.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task<bool> ErrorTask(LogType logType, string message)
        {
            switch(logType)
            {
                case LogType.Temporary:
                    return await WriteTempLogTask(LogLevel.Error, message);
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Error, message);
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Error, message);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// ErrorTask for string format.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public async Task<bool> ErrorTask(LogType logType, string message, params object[] arguments)
        {
            switch(logType)
            {
                case LogType.Temporary:
                    return await WriteTempLogTask(LogLevel.Error, string.Format(message, arguments));
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Error, string.Format(message, arguments));
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Error, string.Format(message, arguments));
            }
            throw new NotSupportedException();
        }
        #endregion

        #region FatalTask Methods
        /// <summary>
        /// FatalTask for string.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task<bool> FatalTask(LogType logType, string message)
        {
            switch(logType)
            {
                case LogType.Temporary:
                    return await WriteTempLogTask(LogLevel.Fatal, message);
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Fatal, message);
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Fatal, message);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// FatalTask for string format.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public async Task<bool> FatalTask(LogType logType, string message, params object[] arguments)
        {
            switch(logType)
            {
                case LogType.Temporary:
                    return await WriteTempLogTask(LogLevel.Fatal, string.Format(message, arguments));
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Fatal, string.Format(message, arguments));
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Fatal, string.Format(message, arguments));
            }
            throw new NotSupportedException();
        }
        #endregion

        #region FatalExceptionTask Methods
        /// <summary>
        /// FatalExceptionTask for string with message and exception.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public async Task<bool> FatalExceptionTask(LogType logType, Exception exception, string message)
        {
            // Builds message, then the exception's Message in quotes, a line break and the stack
            // trace in quotes; an exception that was never thrown has a null StackTrace, which
            // string.Format renders as empty quotes.
            string msg = message
                + string.Format(" ExceptionMessage = \"{0}\"", exception.Message)
                + Environment.NewLine
                + string.Format(" StackTrace = \"{0}\"", exception.StackTrace);
            // The composed text goes unchanged to whichever writer the log type selects, so it
            // lands on one date|FATAL| entry that spans two lines because of the inserted NewLine.
            switch(logType)
            {
                case LogType.Temporary:
                    return await WriteTempLogTask(LogLevel.Fatal, msg);
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Fatal, msg);
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Fatal, msg);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// FatalExceptionTask for string format with message and exception.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="exception"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public async Task<bool> FatalExceptionTask(LogType logType, Exception exception, string message, params object[] arguments)
        {
            // Unlike the overload above, this one inserts the exception's full ToString output
            // rather than only its Message, and the stack trace label has no leading space.
            string msg = string.Format(message, arguments)
                        + string.Format(" ExceptionMessage = \"{0}\"", exception)
                        + Environment.NewLine
                        + string.Format("StackTrace = \"{0}\"", exception.StackTrace);
            switch(logType)
            {
                case LogType.Temporary:
                    return await WriteTempLogTask(LogLevel.Fatal, msg);
                case LogType.LogByBatchLogId:
                    return await WriteLogTask(LogLevel.Fatal, msg);
                case LogType.Application:
                    return await WriteApplicationLogTask(LogLevel.Fatal, msg);
            }
            throw new NotSupportedException();
        }
        #endregion
        #endregion

        #region Write Methods
        /// <summary>
        /// WriteLog
        /// </summary>
        /// <param name="logLine"></param>
        public async Task WriteLog(string logLine)
        {
            // Shorthand for a timestamped line.
            await WriteLog(logLine, true);
        }

        /// <summary>
        /// WriteLog
        /// </summary>
        /// <param name="logLine"></param>
        /// <param name="withTimeStamp"></param>
        public async Task WriteLog(string logLine, bool withTimeStamp)
        {
            string exceptionResult = string.Empty;
                        
            // An unset batch log name makes the whole call a no-op, including the logger write
            // below.
            if (string.IsNullOrEmpty(_ftxLogFileName))
                return;

            // Any exception from the existence check, creation or write is caught below, so a
            // failing file write never prevents the logger write.
            try
            {
                StringBuilder sb = new StringBuilder();

                // DateTime.Now in its default culture-dependent string form; without it the line
                // begins with the tab.
                if (withTimeStamp)
                    sb.Append(DateTime.Now);

                sb.Append("\t");
                sb.Append(logLine);

                // The file is created empty and its stream disposed at once, releasing the handle
                // before Write opens the file again.
                if (await _fileManager.Exists(_ftxLogFileName) == false)
                {
                    using (Stream stream = await _fileManager.CreateFile(_ftxLogFileName, true))
                    {
                    }
                }

                await _fileManager.Write(_ftxLogFileName, sb.ToString());

                sb = null;
            }
            catch (Exception ex)
            {
                // The full exception text is kept so the logger line can report why the file write
                // failed.
                exceptionResult = ex.ToString();
            }

            // Runs whether or not the file write succeeded; the timestamp-tab-line text is rebuilt
            // with a fresh DateTime.Now, so its stamp can differ slightly from the file's, and the
            // error text follows another tab when there was one.
            try
            {
                StringBuilder sb = new StringBuilder();
                if (withTimeStamp)
                    sb.Append(DateTime.Now);

                sb.Append("\t");
                sb.Append(logLine);

                if (string.IsNullOrEmpty(exceptionResult) == false)
                {
                    sb.Append("\t");
                    sb.Append(exceptionResult);
                }

                // Any logger failure is swallowed, so WriteLog never throws to its caller.
                await _logger.Info(sb);
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// WriteLog
        /// </summary>
        /// <param name="logLine"></param>
        /// <param name="template"></param>
        public async Task WriteLog(string logLine, string template)
        {
            string exceptionResult = string.Empty;

            if (string.IsNullOrEmpty(_ftxLogFileName))
                return;

            try
            {
                // Same create-then-write sequence as the other overload; here the template alone
                // decides whether and where a timestamp appears.
                if (await _fileManager.Exists(_ftxLogFileName) == false)
                {
                    using (Stream stream = await _fileManager.CreateFile(_ftxLogFileName, true))
                    {
                    }
                }


                // The template receives DateTime.Now as {0} and logLine as {1}; a template "{0} -
                // {1}" with line abc gives the current time, " - ", then abc, and an invalid
                // template throws inside this try and is recorded as the error.
                await _fileManager.Write(_ftxLogFileName, string.Format(template, DateTime.Now, logLine));
            }
            catch (Exception ex)
            {
                exceptionResult = ex.ToString();
            }

            try
            {
                // The tab and error text are appended to the template before formatting, so on
                // success the logger line ends with a bare tab; any exception from this formatting
                // or the logger is swallowed.
                await _logger.Info(string.Format(template + "\t" + exceptionResult, DateTime.Now, logLine));
            }
            catch (Exception)
            {
                // Do nothing
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// WriteApplicationLogTask
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private async Task<bool> WriteApplicationLogTask(LogLevel level, string message)
        {
            if (string.IsNullOrEmpty(_APP_LOG_FILE_NAME))
            {
                return false;
            }

            // A missing file is created before the append, with the same false flag passed to
            // AppendLineTask below.
            if (await _fileManager.Exists(_APP_LOG_FILE_NAME, false) == false)
            {
                await _fileManager.CreateFileTask(_APP_LOG_FILE_NAME, false);
            }
            // Year.month.day-hours:minutes:seconds.milliseconds in 24-hour form; with level Info
            // the line reads as that stamp, then |INFO|, then the message.
            string dateStr = string.Format("{0:yyyy.MM.dd-HH:mm:ss.fff}", System.DateTime.Now);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // ToUpper on the enum name turns Info, Debug, Error and Fatal into INFO, DEBUG, ERROR
            // and FATAL.
            sb.Append(dateStr).Append("|").Append(level.ToString().ToUpper()).Append("|").Append(message);

            return await _fileManager.AppendLineTask(_APP_LOG_FILE_NAME, false, sb.ToString());
        }

        /// <summary>
        /// WriteLogTask
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private async Task<bool> WriteLogTask(LogLevel level, string message)
        {
            // Without a batch log name nothing is written and false is returned, which is what the
            // LogByBatchLogId cases of the level methods pass back.
            if (string.IsNullOrEmpty(_ftxLogFileName))
            {
                return false;
            }

            if (await _fileManager.Exists(_ftxLogFileName, false) == false)
            {
                // Created empty with the same false flag the append uses.
                await _fileManager.CreateFileTask(_ftxLogFileName, false);
            }


            string dateStr = string.Format("{0:yyyy.MM.dd-HH:mm:ss.fff}", System.DateTime.Now);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(dateStr).Append("|").Append(level.ToString().ToUpper()).Append("|").Append(message);
            // AppendLineTask's own result is what the public level method returns.
            return await _fileManager.AppendLineTask(_ftxLogFileName, false, sb.ToString());
        }

        /// <summary>
        /// WriteTempLogTask
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private async Task<bool> WriteTempLogTask(LogLevel level, string message)
        {
            // Unlike the batch writer there is no name check, since the temp name is a constant;
            // the true flag is passed to every call on this file.
            if (await _fileManager.Exists(_TEMP_LOG_FILE_NAME, true) == false)
            {
                await _fileManager.CreateFileTask(_TEMP_LOG_FILE_NAME, true);
            }
            string dateStr = string.Format("{0:yyyy.MM.dd-HH:mm:ss.fff}", System.DateTime.Now);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(dateStr).Append("|").Append(level.ToString().ToUpper()).Append("|").Append(message);
            // Same date|LEVEL|message layout as the other two writers, so copying this file into
            // the batch log keeps a uniform format.
            return await _fileManager.AppendLineTask(_TEMP_LOG_FILE_NAME, true, sb.ToString());
        }
        #endregion
    }
}

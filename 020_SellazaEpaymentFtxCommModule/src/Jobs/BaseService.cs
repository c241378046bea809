/*
 * Gives job handlers a shared base that runs their async work inside a catch-all wrapper and sends
 * HTTP posts with logging. ExecuteHandledTask and ExecuteHandledDataTask await a delegate supplied
 * by the caller. On success they pass its result through or wrap it with code 0; on an exception
 * they log it as fatal and return an error result with code 99 instead of throwing. HttpTask logs
 * the request, posts it through the platform helper and logs the body that comes back. The four
 * protected fields are filled by the constructor and read by derived handlers.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Threading.Tasks;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using ZalviRia.ServiceContracts;
    using ZalviRia.ServiceContracts.Data;

    public abstract class BaseService
    {
        protected IFtxIntraService FtxIntra;

        protected IHelperManager SpecificPlatform;

        protected IFtxLogManager FtxLogger;

        protected LogType LogType;

        protected BaseService(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType)
        {
            this.FtxIntra = ftxIntraService;
            this.FtxLogger = ftxLogger;
            this.LogType = logType;
            this.SpecificPlatform = specificPlatform;
        }

        /// <summary>
        /// Returns the delegate's ExeResult unchanged when it completes. An exception raised while
        /// creating or awaiting its task is caught here, so the caller receives an error result
        /// instead of the exception.
        /// </summary>
        protected async Task<ExeResult> ExecuteHandledTask(ExeDelegate del, string methodName, IFtxLogManager ftxLogger, LogType logType)
        {
            ExeResult result;
            try
            {
                var outcome = await del().ConfigureAwait(false);
                result = outcome;
            }
            catch (Exception e)
            {
                // capture exception
                var exceptionInfo = ExceptionDispatchInfo.Capture(e);
                var exDetails = string.Empty;
                if (exceptionInfo?.SourceException != null)
                {
                    // Message and stack trace go into the result description, so the caller sees
                    // the cause without reading the log.
                    exDetails = "Exception.Message = " + exceptionInfo.SourceException.Message + " Exception.StackTrace = " + exceptionInfo.SourceException.StackTrace;

                    // log critical
                    await ftxLogger.FatalExceptionTask(logType, exceptionInfo.SourceException, "Exception in {0}", methodName).ConfigureAwait(false);
                }

                result = new ExeResult();
                // Code 99 marks a caught exception, and IspFatalError is set alongside it so the
                // failure shows in both the code and the status.
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = $"Exception in {methodName} {exDetails}";
                result.Status = ExeStatus.IspFatalError;
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as ExecuteHandledTask, but wraps the delegate's value in a
        /// DataResult with ResultCode 0. It also tags the log entry and the error text with
        /// logGuid, and it sets no status.
        /// </summary>
        protected async Task<DataResult<T>> ExecuteHandledDataTask<T>(DataResultDelegate<T> del, string logGuid, string methodName, IFtxLogManager ftxLogger, LogType logType)
        {
            DataResult<T> result;
            try
            {
                T data = default(T);
                var del1 = del();
                data = await del1.ConfigureAwait(false);
                result = new DataResult<T>
                {
                    Data = data,
                    Result = new Contracts.BankProtocols.Result
                    {
                        ResultCode = 0
                    }
                };
            }
            catch (Exception e)
            {
                // capture exception
                var exceptionInfo = ExceptionDispatchInfo.Capture(e);
                var exDetails = string.Empty;
                if (exceptionInfo?.SourceException != null)
                {
                    exDetails = "Exception.Message = " + exceptionInfo.SourceException.Message + " Exception.StackTrace = " + exceptionInfo.SourceException.StackTrace;

                    // log critical
                    await ftxLogger.FatalExceptionTask(logType, exceptionInfo.SourceException, "LogGuid = \"{0}\" Exception in {1}", logGuid, methodName).ConfigureAwait(false);
                }

                // Result is created explicitly here, unlike on the ExeResult path, so that the
                // error code and description have an object to be written into.
                result = new DataResult<T> { Result = new Contracts.BankProtocols.Result() };
                result.Result.ResultCode = 99;
                result.Result.ResultDescription = $"LogGuid = \"{logGuid}\" Exception in {methodName} {exDetails}";
            }

            return result;
        }

        /// <summary>
        /// Posts the request through SpecificPlatform's HTTP helper and returns the response's
        /// XmlData, or an empty string when no response object comes back. The method, URL and
        /// proxy are logged before the call and the body after it, both under logGuid.
        /// </summary>
        protected async Task<string> HttpTask(string logGuid, XHttpWebRequestPar request)
        {
            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Method =\"{1}\" Url = \"{2}\" HttpProxy = \"{3}\"", logGuid, request.Method, request.Url, request.ProxyUrl).ConfigureAwait(false);
            var response = await this.SpecificPlatform.HttpWebRequest.Post(request).ConfigureAwait(false);
            var str1 = response != null ? response.XmlData : string.Empty;
            await this.FtxLogger.InfoTask(this.LogType, "LogGuid = \"{0}\" Response = \"{1}\"", logGuid, str1).ConfigureAwait(false);
            var str = response != null ? response.XmlData : string.Empty;
            return str;
        }

        protected delegate Task<ExeResult> ExeDelegate();

        protected delegate Task<T> DataResultDelegate<T>();
    }
}

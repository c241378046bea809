/*
 * Base class for the EvvizaNet login steps, which derive from it and implement Execute and
 * GetStepType. It holds the dependencies every step shares and supplies helpers that build HTTP
 * requests through EvvizaNetJob. Further helpers mark an EvvizaLoginResult as failed in place.
 * processError sets result code 99 and a terminate status, then fills the bank code and message.
 * It reads the response body as JSON or pulls an id tag from XML, depending on the global message
 * mode. dialogFailed and dialogCanceled also set code 99. They differ in status and in log level.
 */
using System;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Newtonsoft.Json;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;


namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login
{
    #region LoginStepBase

    /// <summary>
    /// EVVIZA Login Step Class
    /// </summary>
    public abstract class LoginStepBase : IStep
    {
        protected readonly DialogManager _dialogManager;
        protected readonly IFtxLogManager _ftxLogger;
        protected readonly LogType _logType;
        protected readonly EvvizaNetContractDTO _evvizaNetContractDto;
        /// <summary>
        /// Unlike the other fields, this is neither readonly nor set by the constructor, and the
        /// base class never reads it.
        /// </summary>
        protected LoginStepType _stepType;
        protected readonly string _languageCode;
        protected readonly string _application;
        protected readonly string _version;
        protected readonly EvvizaParams _sellazaParams;

        protected readonly IHelperManager _specificPlatform;



        /// <summary>
        /// Each step returns its own EvvizaLoginResult. The helpers below write their outcome into
        /// such a result object instead of returning a new one.
        /// </summary>
        public abstract Task<EvvizaLoginResult> Execute(StateTransitionInfo info, EvvizaNetContractDTO evvizaContract, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItem, EvvizaLoginResult lastLoginResult);
        public abstract LoginStepType GetStepType();

        public LoginStepBase(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType, EvvizaNetContractDTO evvizaNetContractDto, string languageCode, string application, string version, EvvizaParams sellazaParams, IHelperManager specificPlatform)
        {
            _dialogManager = dialogManager;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _evvizaNetContractDto = evvizaNetContractDto;
            _languageCode = languageCode;
            _application = application;
            _version = version;

            _sellazaParams = sellazaParams;
            _specificPlatform = specificPlatform;
        }

        /// <summary>
        /// Passes _sellazaParams along, so every step builds its requests with the parameters given
        /// at construction.
        /// </summary>
        protected XHttpWebRequestPar createHttpRequest(HttpMethod method, string url, int? timeout, string httpBody)
        {
            return EvvizaNetJob.CreateHttpRequest(method, url, timeout, httpBody, _sellazaParams);      
        }

        /// <summary>
        /// Status, code 99 and description are set before parsing, so the result already counts as
        /// failed even if the body cannot be read.
        /// </summary>
        protected void processError(XHttpWebResponse bankResult, string sellazaMessage, EvvizaLoginResult operationResult)
        {
            operationResult.ExeResult.Status = ExeStatus.IspTerminate;
            operationResult.ExeResult.Result.ResultCode = 99;
            operationResult.ExeResult.Result.ResultDescription = sellazaMessage;
            operationResult.ExeResult.BankResponse = new BankResponse();
            // The mode is a static on EvvizaNetJob, so all steps parse error bodies the same way.
            // The body is read from XmlData in both branches.
            if (EvvizaNetJob.MESSAGE_MODE == EvvizaNetConstants.MESSAGE_MODE_JSON)
            {
                try
                {
                    var bankResponseJson = JsonConvert.DeserializeObject<EvvizaResponse>(bankResult.XmlData);
                    operationResult.ExeResult.BankResponse.Code = bankResponseJson.id;
                    operationResult.ExeResult.BankResponse.Message = bankResponseJson.message;
                    // RemainingAttempts is only overwritten when the whole response chain exists
                    // and the value is non-empty; otherwise it keeps whatever it held.
                    if (bankResponseJson.response != null && bankResponseJson.response.authentication != null && !String.IsNullOrEmpty(bankResponseJson.response.authentication.remainingAttempts))
                    {
                        operationResult.RemainingAttempts = bankResponseJson.response.authentication.remainingAttempts;
                    }
                }
                catch (Exception)
                {
                    _ftxLogger.FatalTask(_logType, "Not possible to deserialize response into json");
                    operationResult.ExeResult.BankResponse.Code = bankResult.StatusCode.ToString();
                    operationResult.ExeResult.BankResponse.Message = String.Empty;
                }
            }
            else
            {
                // In non-JSON mode the code is the text between the first <id> and </id>, searched
                // from offset 0. The message is the whole raw body.
                string code = StringUtil.ExtractSubString(bankResult.XmlData, "<id>", "</id>", 0);
                operationResult.ExeResult.BankResponse = new BankResponse();
                operationResult.ExeResult.BankResponse.Code = code;
                operationResult.ExeResult.BankResponse.Message = bankResult.XmlData;
            }
        }

        /// <summary>
        /// Failure is treated as fatal: the log entry is at fatal level and the status is
        /// IspFatalError. The log call is awaited before the result is changed.
        /// </summary>
        protected async Task dialogFailed(EvvizaLoginResult result, string logMessage, string description)
        {
            await _ftxLogger.FatalTask(_logType, logMessage);
            result.ExeResult.Result.ResultCode = 99;
            result.ExeResult.Status = ExeStatus.IspFatalError;
            result.ExeResult.Result.ResultDescription = description;
        }

        /// <summary>
        /// Cancellation is treated as a normal termination: the log entry is at info level and the
        /// status is IspTerminate, with the same code 99 as a failure.
        /// </summary>
        protected async Task dialogCanceled(EvvizaLoginResult result, string logMessage, string description)
        {
            await _ftxLogger.InfoTask(_logType, logMessage);
            result.ExeResult.Result.ResultCode = 99;
            result.ExeResult.Status = ExeStatus.IspTerminate;
            result.ExeResult.Result.ResultDescription = description;
        }
    }
    #endregion
}

/*
 * Handles the smart-card step of a login: Execute writes one debug entry tagged with the caller's
 * log GUID, then returns a result that ends the login with a fixed code and description. The
 * constructor only stores its collaborators, and Execute uses just the logger and the log type
 * from them, so every call gives the same outcome.
 */
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Common.Login;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Alsaria.Login
{
    /// <summary>
    /// Login step for smart-card authentication. The smart card is a device that is not rebuilt
    /// here: this step is a plain stand-in that reports that no card is there, which ends the
    /// login. Every field is readonly and set once in the constructor.
    /// </summary>
    public class SmartCardLoginStep : IStep
    {
        private readonly DialogManager _dialogManager;
        private readonly IFtxLogManager _ftxLogger;
        private readonly LogType _logType;
        private readonly AlsariaContractDTO _alsariaContractDto;
        private readonly string _languageCode;
        private readonly string _application;
        private readonly string _version;
        private readonly SellazaParams _sellazaParams;
        private readonly IHelperManager _specificPlatform;

        /// <summary>
        /// Stores each argument as passed; nothing is checked here, so a null logger shows up only
        /// when Execute calls DebugTask.
        /// </summary>
        public SmartCardLoginStep(DialogManager dialogManager, IFtxLogManager ftxLogger, LogType logType, AlsariaContractDTO alsariaContractDto, string languageCode, string application, string version, SellazaParams sellazaParams, IHelperManager specificPlatform)
        {
            _dialogManager = dialogManager;
            _ftxLogger = ftxLogger;
            _logType = logType;
            _alsariaContractDto = alsariaContractDto;
            _languageCode = languageCode;
            _application = application;
            _version = version;
            _sellazaParams = sellazaParams;
            _specificPlatform = specificPlatform;
        }

        public async Task<BaseLoginResult> Execute(string logGuid, string password, ContractDetailDTO contractDetailDto, BatchLogDTO batchLogDto,
            BatchLogItemDTO batchLogItem, FileInfoDTO certInfo, string certPassword, BaseLoginResult lastLoginResult)
        {
            // The log call is awaited before the result is built, so an exception from the logger
            // leaves Execute instead of the terminate result.
            await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"No smart card found.\"", logGuid);
            // A new result object is built on each call, always with status IspTerminate, code 9
            // and the same description; lastLoginResult, the password and the certificate inputs
            // play no part in it.
            return new BaseLoginResult
            {
                Status = ExeStatus.IspTerminate,
                Result = new Result { ResultCode = 9, ResultDescription = "No smart card found." }
            };
        }
    }
}

/*
 * Runs bank sessions for one contract. The constructor builds the connection parameters and one
 * shared session-data object. Login and login-required checks go through a login manager. Each
 * batch item goes to a handler chosen by its session type. The login manager and every handler
 * except the initialization one get that same shared object, so state set during login can reach
 * later sessions.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15
{
	using System.Threading.Tasks;
	
	using Sellaza.Epayment.Ftx.CommModule.Common;
	using Sellaza.Epayment.Ftx.CommModule.Common.UI;
	using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
	using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx;
	using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15;
	using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
	using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.Login;
	using Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes;
	using Sellaza.Epayment.Ftx.DataContracts;
	using Sellaza.Epayment.Ftx.InternalContracts;
	using ZalviRia.ServiceContracts;

	public class UbsOfx : UbsBase15, IUbsOfx
	{
		/// <summary>
		/// Held by reference and handed to the login manager and to each handler, so it must be
		/// created before either of them.
		/// </summary>
		private UbsOfxSessionSharedData _sharedData;
		private LoginManager _loginManager;
		private ContractDetailDTO _contract;

		public UbsOfx
		(
			IFtxIntraService ftxIntraService,
			IHelperManager specificPlatform,
            IFtxIntraService ftxIntra,
			IFtxLogManager ftxLogger,
			LogType logType,
			ContractDetailDTO contract,
			string languageCode,
			string vendorApplication,
			string vendorVersion
		)
			: base(ftxIntraService, specificPlatform, ftxLogger, logType)
		{
			_contract = contract;
            _sharedData = new UbsOfxSessionSharedData();
            // The counter starts at zero, and the inherited GetTransactionId method is passed as a
            // delegate so that handlers draw transaction ids through it. AccountList starts null
            // and is not filled by this class.
            _sharedData.TransactionIdCounter = 0;
            _sharedData.GetTransactionId = GetTransactionId;
			_sharedData.AccountList = null;
			_sharedData.UbsOfxParams = GetUbsOfxParams(contract.BankId, languageCode, vendorApplication, vendorVersion);

			var dialogManager = new DialogManager(ftxIntra, ftxLogger);
			// The manager gets the same _sharedData instance that GetSessionHandler later passes
			// to handlers, so anything login stores there is visible to them.
			_loginManager = new LoginManager(ftxIntraService, specificPlatform, ftxLogger, logType, _sharedData, dialogManager, ftxIntra);
		}

		public async Task<ExeResult> LoginTask(BatchLogDTO batchLog, BatchLogItemDTO batchLogItem)
		{
			// A new GUID is made for each call so the entry and exit debug lines of one login can
			// be matched in the log.
			var logGuid = System.Guid.NewGuid().ToString();
			await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered UbsOfx.LoginTask: BatchLogDTO.Id = \"{1}\" ContractDetailDto.Number = \"{2}\"", logGuid, batchLog.Id, _contract.Number);

			var exeResult = await _loginManager.LoginTask(logGuid, _contract, batchLog);

			await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit UbsOfx.ExecLogin:  ExeStatus = \"{1}\" ResultCode = \"{2}\" ResultDescription = \"{3}\"", logGuid, exeResult.Status, exeResult.Result.ResultCode, exeResult.Result.ResultDescription);

			return exeResult;
		}

		public async Task LogOutTask()
		{
			await AwaiterHelper.FinaliseAsync();

		}

        public async Task<bool> IsLoginRequiredTask()
        {
            var logGuid = System.Guid.NewGuid().ToString();
            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Entered UbsOfx.IsLoginRequiredTask", logGuid);

            var isLoginRequired = await _loginManager.IsLoginRequiredTask(logGuid);

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit UbsOfx.IsLoginRequiredTask: IsLoginRequired = \"{1}\"", logGuid, isLoginRequired);

            return isLoginRequired;
        }
		
		public async Task<ExeResult> ExecuteTask(string logGuid, BatchLogItemDTO batchLogItem)
		{
			// A null handler means the type matched no case in GetSessionHandler, which leads to
			// the fatal-error result below.
			var sessionHandler = GetSessionHandler(batchLogItem.Type);
			if (sessionHandler != null)
			{
				return await sessionHandler.ExecuteTask(logGuid, _contract, batchLogItem);
			}
			else
			{
                await FtxLogger.FatalTask(LogType, "Not supported SessionTypeDTO!", logGuid);

				// The nested initializer Result = { ... } sets members on the Result object that
				// the new ExeResult already holds, rather than creating a new one.
				return new ExeResult { Status = ExeStatus.IspFatalError, 
                                       Result = { ResultCode = 9, 
                                                  ResultDescription = "Not supported SessionTypeDTO!" } };
			}

		}

		ISessionHandler GetSessionHandler(SessionTypeDTO type)
		{
			ISessionHandler result = null;
			// A new handler is built on every call, so one batch item shares nothing with the next
			// except _sharedData. Types 218 and 220 map to the same handler. Any other value
			// leaves result null.
			switch (type)
			{
				case (SessionTypeDTO)100:
					return new DtaUploadHandler(
						FtxIntra, SpecificPlatform, FtxLogger, LogType, _sharedData.UbsOfxParams, _sharedData);

				case (SessionTypeDTO)200:
					return new Mt940DownloadHandler(
						FtxIntra, SpecificPlatform, FtxLogger, LogType, _sharedData);

				case (SessionTypeDTO)201: // ESR download
                    result = new EsrDownloadHandler(
						FtxIntra, SpecificPlatform, FtxLogger, LogType, _sharedData);
					break;

				case (SessionTypeDTO)218:
				case (SessionTypeDTO)220: // MT942 download
					result = new Mt942DownloadHendler(
						FtxIntra, SpecificPlatform, FtxLogger, LogType, _sharedData);
					break;

				case (SessionTypeDTO)910: // Initialization trigger
					result = new InitHandler(
						FtxIntra, SpecificPlatform, FtxLogger, LogType);
					break;
			}
			return result;
		}

		UbsOfxParams GetUbsOfxParams(string bankId, string languageCode, string vendorApplication, string vendorVersion)
		{
			// The proxy address and credentials come from the WinHttpProxy section of the local
			// config file, with an empty string passed as the default.
			UbsOfxParams ubsOfxParams = new UbsOfxParams
			{
                HttpProxy = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "Proxy", string.Empty, ".\\isclnt.config.txt"),
                HttpProxyUser = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsU", string.Empty, ".\\isclnt.config.txt"),
                HttpProxyPassword = SpecificPlatform.ConfigManager.GetProfileValue("WinHttpProxy", "WinHttpSetCredentialsP", string.Empty, ".\\isclnt.config.txt"),
			};

			// The bank id names the config section. ToUpper makes the flag case-insensitive, so
			// "y" counts as "Y". The default "N" means that without the key, the built-in URL
			// constant is used.
			bool ubsOfxParametersInConfigFile =
                SpecificPlatform.ConfigManager.GetProfileValue(bankId, "OverwriteParameters", "N", ".\\isclnt.config.txt").ToUpper() == "Y";
			// With the flag on but no URL key in that section, the URL becomes the empty default
			// and not the constant.
			ubsOfxParams.Url = ubsOfxParametersInConfigFile ?
                SpecificPlatform.ConfigManager.GetProfileValue(bankId, "URL", string.Empty, ".\\isclnt.config.txt") : UbsOfxConstants.URL;
			// The user agent cannot be overridden from the config file, unlike the URL.
			ubsOfxParams.UserAgent = Jobs.UbsOfx.UbsOfxConstants.USER_AGENT;
			ubsOfxParams.VendorApplication = vendorApplication;
			ubsOfxParams.VendorVersion = vendorVersion;
			ubsOfxParams.LanguageCode = languageCode;
			return ubsOfxParams;
		}
	}
}

/*
 * Runs one EvvizaNet bank session: SetData fixes the language and builds the LoginManager,
 * ExecLogin signs in, ExecuteBatchLogItem runs each batch item through a handler chosen by its
 * session type, and ExecLogout ends the session. The calls must come in that order, because the
 * later ones use _loginManager and _loginResult, which only SetData and ExecLogin fill. Connection
 * settings come from GetEvvizaParams, which reads a profile file per bank. CreateHttpRequest turns
 * those settings into a request description.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.ServiceContracts;

using Sellaza.Epayment.Ftx.CommModule.Contracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.Login;
using Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.SessionTypes;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet
{
	public class EvvizaNetJob : JobBase
	{
		#region Properties

		/// <summary>
		/// This is static, so it is shared by all jobs. It decides the content type and the Accept
		/// header in GetEvvizaParams.
		/// </summary>
		public static string MESSAGE_MODE = EvvizaNetConstants.MESSAGE_MODE_JSON;
		private readonly EvvizaNetContractDTO _evvizaNetContractDto;
		private LoginManager _loginManager;
		/// <summary>
		/// Stays null until ExecLogin has run. It is kept after both a successful and a failed
		/// login. IsLoginRequiredTask reads it, and every handler built by GetSessionHandler gets
		/// the current value.
		/// </summary>
		private EvvizaLoginResult _loginResult;

		#endregion //  Properties

		#region Constructors

		public EvvizaNetJob(
			IHelperManager specificPlatform,
			EvvizaNetContractDTO evvizaNetContractDto) :
			base(specificPlatform)
		{
			_evvizaNetContractDto = evvizaNetContractDto;
		}

		#endregion //  Constructors

		#region JobBase implementation

		/// <summary>
		/// Returns RunAttended in every state, so the job is always treated as needing a user; its
		/// handlers get the login manager's UiDialogManager.
		/// </summary>
		public override ExecStateDTO UserInteractionRequired
		{
			get
			{
				return ExecStateDTO.RunAttended;
			}
		}

		internal override string GetSwCode()
		{
			return "FTX";
		}

		internal override string GetSwVersion()
		{
			return "2.1.50.0";
		}

		public override async Task SetData(
			IFtxIntraService ftxIntraService,
			IFtxLogManager ftxLogger,
			BatchLogDTO batchLogDto,
			BatchLogItemDTO batchLogItem,
			ContractDetailDTO contractDetailDto,
			string languageCode,
			LogType logType)
		{
			var correlationID = Guid.NewGuid();
			correlationID.ToString();

			await base.SetData(
				ftxIntraService,
				ftxLogger,
				batchLogDto,
				batchLogItem,
				contractDetailDto,
				languageCode,
				logType);

			// Only the first character is checked, and the check is case-sensitive. For example
			// "english" gives "en" and "deutsch" gives "de", while "it" or "English" both fall to
			// "fr". A null or empty code gives "de".
			if (!string.IsNullOrEmpty(languageCode))
			{
				switch (languageCode.Substring(0, 1))
				{
					case "e":
						LanguageCode = "en";
						break;
					case "d":
						LanguageCode = "de";
						break;
					default:
						LanguageCode = "fr";
						break;
				}
			}
			else
			{
				LanguageCode = "de";
			}

			// This runs before the GetEvvizaParams call below, which reads the base-auth values
			// and message-mode values from EvvizaNetConstants.
			EvvizaNetConstants.Load(SpecificPlatform.ConfigManager);

			// This must run after LanguageCode is set, because GetEvvizaParams copies LanguageCode
			// into AcceptLanguage. ExecLogin, ExecLogout and GetSessionHandler all use
			// _loginManager, so SetData has to be called before them.
			_loginManager = new LoginManager(
				_evvizaNetContractDto,
				FtxIntraService,
				ftxLogger,
				logType,
				SpecificPlatform,
				LanguageCode,
				GetSwCode(),
				GetSwVersion(),
				GetEvvizaParams(
					contractDetailDto.BankId,
					MESSAGE_MODE));
		}

		public override async Task<ExeResult> ExecLogin(
			BatchLogItemDTO item)
		{
			try
			{
				var correlationId = Guid.NewGuid();
				correlationId.ToString();

				await FtxLogger.DebugTask(LogType,
					"Entered EvvizaNetJob.ExecLogin: BatchLogDTO.Id = \"{0}\" EvvizaNetContractDTO.Number = \"{1}\"",
					BatchLogDto.Id,
					_evvizaNetContractDto.Contract.Number);

				BatchLogItemDto = item;

				var loginResult = await _loginManager.LoginTask(
					correlationId.ToString(),
					BatchLogDto, 
					BatchLogItemDto);

				// Only an IspContinue status saves the upload sessions. The same status is what
				// IsLoginRequiredTask later checks.
				if (loginResult.ExeResult.Status == ExeStatus.IspContinue)
				{
					await SaveSessions(
						correlationId.ToString(),
						_evvizaNetContractDto.Contract.BankId);
				}

				await FtxLogger.DebugTask(
					LogType,
					"Exit EvvizaNetJob.ExecLogin: {0}",
					loginResult.ExeResult);

				// The result is stored whatever the status, so after a failed login
				// IsLoginRequiredTask keeps returning true.
				_loginResult = loginResult;

				return loginResult.ExeResult;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		/// <summary>
		/// Returns true if no login has been attempted yet, or if the last attempt did not end with
		/// IspContinue. There is no await inside, so the method completes synchronously.
		/// </summary>
		public override async Task<bool> IsLoginRequiredTask()
		{
			try
			{
				if (_loginResult == null)
				{
					return true;
				}

				return _loginResult.ExeResult.Status != ExeStatus.IspContinue;
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override async Task ExecLogout()
		{
			try
			{
				await _loginManager.Logout();
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		public override async Task ExecuteBatchLogItem(
			BatchLogItemDTO item)
		{
			try
			{
				// A null item is logged as fatal before the exception is thrown, so the log shows
				// the failure even if the caller swallows it.
				if (item == null)
				{
					await FtxLogger.FatalTask(
						LogType,
						"ArgumentNullException in EvvizaNetJob.ExecuteBatchLogItem: " +
						"BatchLogItemDTO is mandatory!");

					throw new ArgumentNullException("item", "BatchLogItemDTO is mandatory!");
				}

				var correlationId = Guid.NewGuid();
				correlationId.ToString();

				await FtxLogger.DebugTask(LogType,
					"Entered EvvizaNetJob.ExecuteBatchLogItem: BatchLogItemDTO.Type = \"{0}\" BatchLogItemDTO.Id = \"{1}\"",
					item.Type,
					item.Id);

				// The item is stored on the job and stamped as Running. UpdateState and SaveTask
				// below then persist the final state.
				BatchLogItemDto = item;

				BatchLogItemDto.StartedAt = DateTime.Now;
				BatchLogItemDto.State = ItemExecStateDTO.Running;
				ExeResult exeResult = new ExeResult();
				exeResult.Status = ExeStatus.IspTerminate;
				exeResult.Result.ResultCode = 99;
				exeResult.Result.ResultDescription = string.Empty;
				// just preset the result with object

				// create session handler and execute
				var sessionHandlerInterface = GetSessionHandler(item.Type);
				// An unknown session type makes GetSessionHandler throw NotImplementedException,
				// which leaves this method. The else branch covers a null handler and gives
				// IspFatalError with code 99.
				if (sessionHandlerInterface != null)
				{
					var exeHandlerResult = await sessionHandlerInterface
						.ExecuteTask(
							correlationId.ToString(),
							ContractDetailDto, 
							BatchLogItemDto);
					exeResult = exeHandlerResult;

					// The session is marked inactive only when the handler asks for it and its
					// result code is exactly 1. Any other code leaves the session active.
					if (sessionHandlerInterface.SetSessionInactive &&
						exeResult.Result.ResultCode == 1)
					{
						await SetSessionInactive(item.Type);
					}
				}
				else
				{
					await FtxLogger.FatalTask(
					LogType,
					"Not supported SessionTypeDTO!");

					exeResult = new ExeResult()
					{
						Status = ExeStatus.IspFatalError,
						Result = new Result()
						{
							ResultCode = 99,
							ResultDescription = "Not supported SessionTypeDTO!",
						},
					};
				}

				// The item is updated from the handler's result first, and only then saved and
				// logged. The exit log shows the state that was persisted.
				UpdateState(item, exeResult);

				await SaveTask(
					item,
					LogType);

				await FtxLogger.DebugTask(LogType,
					"Exit EvvizaNetBaseJob.ExecuteBatchLogItem: BatchLogItemDTO.State = \"{0}\" BatchLogItemDTO.DetailInfo = \"{1}\"",
					item.State,
					item.DetailInfo);
			}
			catch (Exception ex)
			{
				throw;
			}
		}

		#endregion //  JobBase implementation

		#region Private methods

		/// <summary>
		/// Both upload types pick a handler by AuthenticationType. The comparison uses ToUpper, so
		/// "mauth" also selects async signing, and any other value selects sync signing. The three
		/// download types share DocumentDownloadHandler and differ only in the format string. Each
		/// handler gets freshly built parameters and the current _loginResult, so this should run
		/// after ExecLogin.
		/// </summary>
		private ISessionHandler GetSessionHandler(SessionTypeDTO type)
		{
			ISessionHandler sessionHandlerInterface = null;
			switch(type)
			{
				case SessionTypeDTO.OutDta:
				case SessionTypeDTO.OutP001:
					if (_loginManager.AuthenticationType.ToUpper() == "MAUTH")
					{
						sessionHandlerInterface = new UploadHandlerAsyncSigning(
							FtxIntraService,
							SpecificPlatform,
							FtxLogger,
							LogType,
							BatchLogDto,
							GetEvvizaParams(
								_evvizaNetContractDto.Contract.BankId,
								MESSAGE_MODE),
							_loginResult,
							_loginManager.UiDialogManager);
					}
					else
					{
						sessionHandlerInterface = new UploadHandlerSyncSigning(
							FtxIntraService,
							SpecificPlatform,
							FtxLogger,
							LogType,
							BatchLogDto,
							GetEvvizaParams(
								_evvizaNetContractDto.Contract.BankId,
								MESSAGE_MODE),
							_loginResult,
							_loginManager.UiDialogManager);
					}
					break;

				case SessionTypeDTO.InC053:
					sessionHandlerInterface = new DocumentDownloadHandler(
						FtxIntraService,
						SpecificPlatform,
						FtxLogger,
						LogType,
						BatchLogDto,
						GetEvvizaParams(
							_evvizaNetContractDto.Contract.BankId,
							MESSAGE_MODE),
						_loginResult,
						_loginManager.UiDialogManager,
						"CAMT_053");
					break;

				case SessionTypeDTO.InC054:
					sessionHandlerInterface = new DocumentDownloadHandler(
						FtxIntraService,
						SpecificPlatform,
						FtxLogger,
						LogType,
						BatchLogDto,
						GetEvvizaParams(
							_evvizaNetContractDto.Contract.BankId,
							MESSAGE_MODE),
						_loginResult,
						_loginManager.UiDialogManager,
						"CAMT_054");
					break;

				case SessionTypeDTO.InMt940:
					sessionHandlerInterface = new DocumentDownloadHandler(
						FtxIntraService,
						SpecificPlatform,
						FtxLogger,
						LogType,
						BatchLogDto,
						GetEvvizaParams(
							_evvizaNetContractDto.Contract.BankId,
							MESSAGE_MODE),
						_loginResult,
						_loginManager.UiDialogManager,
						"MT_940");
					break;

				default:
					throw new NotImplementedException("Unsupported file type in EVVIZA.NET");
			}

			return sessionHandlerInterface;
		}

		/// <summary>
		/// A null or empty url falls back to the Url in the parameters. The same encoding, taken
		/// from paramsSellaza.Encoding, is used for both request and response. Base-auth and proxy
		/// credentials are always created, even when their user and password are empty.
		/// </summary>
		public static XHttpWebRequestPar CreateHttpRequest(
			HttpMethod method, 
			string url, 
			int? timeout, 
			string httpBody, 
			EvvizaParams paramsSellaza)
		{
			Encoding reqRespEncoding = Encoding.GetEncoding(paramsSellaza.Encoding);

			ICredentials evvizaCreds = new NetworkCredential(
				paramsSellaza.BaseAuthUser, 
				paramsSellaza.BaseAuthPwd);
			ICredentials proxyCreds = new NetworkCredential(
				paramsSellaza.HttpProxyUser, 
				paramsSellaza.HttpProxyPassword);

			XHttpWebRequestPar requestPars = new XHttpWebRequestPar()
			{
				Method = method,        // default
				Url = string.IsNullOrEmpty(url) ? paramsSellaza.Url : url,
				HttpCredentials = evvizaCreds,
				ProxyUrl = paramsSellaza.HttpProxy,
				ProxyCredentials = proxyCreds,
				Timeout = timeout,
				UserAgent = paramsSellaza.UserAgent,
				ContentType = paramsSellaza.ContentType,    // default
				RequestEncoding = reqRespEncoding,
				ResponseEncoding = reqRespEncoding,
				Message = httpBody,
				Accept = paramsSellaza.Accept,
				AcceptLanguage = paramsSellaza.AcceptLanguage,
			};

			return requestPars;
		}

		/// <summary>
		/// Registers the OutDta and OutP001 session types through the base overload, tagged with
		/// the login's correlation id.
		/// </summary>
		private async Task SaveSessions(
			string logGuid,
			object bankId)
		{
			await SaveSessions(
				new List<int>()
				{
					(int)SessionTypeDTO.OutDta,
					(int)SessionTypeDTO.OutP001,
				},
				logGuid,
				LogType);
		}

		/// <summary>
		/// All values are read from the profile file isclnt.config.txt. When the bank's section has
		/// OverwriteParameters set to "Y" (any case), the URL, credentials and ForceHTTP come from
		/// that section, with empty defaults. Otherwise the built-in host, the constants and "N"
		/// are used. Proxy settings always come from the WinHttpProxy section.
		/// </summary>
		protected virtual EvvizaParams GetEvvizaParams(
			string bankId, 
			string messageMode)
		{
			bool overwriteParams = 
				SpecificPlatform.ConfigManager.GetProfileValue(
					bankId, 
					"OverwriteParameters", 
					"N", 
					".\\isclnt.config.txt")
					.ToUpper() == "Y";

			var parms = new EvvizaParams()
			{
				Url = overwriteParams ?
					SpecificPlatform.ConfigManager.GetProfileValue(
						bankId,
						"fqdn",
						string.Empty,
						".\\isclnt.config.txt") :
					"mobile.evviza.ch",
			};

			int timeout;
			// A missing key gives the default "60000", so the timeout is 60000. A value that does
			// not parse, such as "60s", leaves timeout at 0.
			int.TryParse(SpecificPlatform.ConfigManager.GetProfileValue(
				bankId,
				"TimeOut",
				"60000",
				".\\isclnt.config.txt"),
				out timeout);
			parms.Pain001UploadTimeout = timeout;

			parms.BaseAuthUser = overwriteParams ?
				SpecificPlatform.ConfigManager.GetProfileValue(
					bankId,
					"CredentialsU",
					string.Empty,
					".\\isclnt.config.txt") :
				EvvizaNetConstants.EVVIZA_BASE_AUTH_USER;

			parms.BaseAuthPwd = overwriteParams ?
				SpecificPlatform.ConfigManager.GetProfileValue(
					bankId,
					"CredentialsP",
					string.Empty,
					".\\isclnt.config.txt") :
				EvvizaNetConstants.EVVIZA_BASE_AUTH_PWD;

			parms.HttpProxy = SpecificPlatform.ConfigManager.GetProfileValue(
				"WinHttpProxy",
				"Proxy",
				string.Empty,
				".\\isclnt.config.txt");

			parms.HttpProxyUser = SpecificPlatform.ConfigManager.GetProfileValue(
				"WinHttpProxy",
				"WinHttpSetCredentialsU",
				string.Empty,
				".\\isclnt.config.txt");

			parms.HttpProxyPassword = SpecificPlatform.ConfigManager.GetProfileValue(
				"WinHttpProxy",
				"WinHttpSetCredentialsP",
				string.Empty,
				".\\isclnt.config.txt");

			// The user agent is fixed and does not depend on configuration or bank.
			parms.UserAgent = "FTX/1.0; Windows/8.1; PC";

			// Any mode other than the JSON constant selects the XML content type and Accept
			// header.
			parms.ContentType = messageMode == EvvizaNetConstants.MESSAGE_MODE_JSON ?
				EvvizaNetConstants.CONTENT_TYPE_JSON :
				EvvizaNetConstants.CONTENT_TYPE_XML;

			parms.Accept = messageMode == EvvizaNetConstants.MESSAGE_MODE_JSON ?
				EvvizaNetConstants.ACCEPT_JSON :
				EvvizaNetConstants.ACCEPT_XML;

			// CreateHttpRequest turns this name into the Encoding used for both the request and
			// the response.
			parms.Encoding = "ISO-8859-1";

			parms.ForceHTTP = overwriteParams ?
				SpecificPlatform.ConfigManager.GetProfileValue(
					bankId,
					"ForceHTTP",
					"N",
					".\\isclnt.config.txt") :
				"N";

			// The value is copied at the time of the call, so it reflects whatever LanguageCode
			// was when GetEvvizaParams ran.
			parms.AcceptLanguage = LanguageCode;

			return parms;
		}
		#endregion //  Private methods
	}
}

/*
 * Downloads an account statement from the bank over OFX and turns the reply into an
 * AccountStatementDownloadResponse. GetAccountStatementTask builds the request from the shared
 * session data and picks the date range. It then hands the request to DoAccountStatementDownload,
 * which posts it through Post2BankAccountsTmsRequest, parses the reply with
 * GetAccountStatementDownloadResponse, and turns any exception there into result code 99. The
 * UbsOfxSessionSharedData instance is shared state: each call stamps its sign-on time, advances
 * its transaction counter and may replace its URL after a redirect. For sessions that are not
 * MT942, the last downloaded day is kept per bank and account in an ini profile, so the next run
 * continues from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using System.Globalization;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version15.SessionTypes
{
	public class AccountManager : UbsBase15
	{
		/// <summary>
		/// Splits the STATUS block into one line per element before CODE and MESSAGE are searched
		/// for.
		/// </summary>
		private const string _NEW_LINE = "\n";

		/// <summary>
		/// Supplies the sign-on request, the transaction counter and the connection parameters; the
		/// constructor rejects it when it or its AccountList is null.
		/// </summary>
		private UbsOfxSessionSharedData _sharedData;

		public AccountManager(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger,
			LogType logType, UbsOfxSessionSharedData sharedData)
			: base(ftxIntraService, specificPlatform, ftxLogger, logType)
		{
			if (sharedData == null || sharedData.AccountList == null)
			{
				throw new Exception("Account list is empty!");
			}
			_sharedData = sharedData;
		}

		/// <summary>
		/// Returns the parsed response, with result code 99 for failures caught in
		/// DoAccountStatementDownload; the ini profile is written only when the result code is 0.
		/// </summary>
		public async Task<AccountStatementDownloadResponse> GetAccountStatementTask(SessionTypeDTO sessionTypeDto,
			string accountId, string bankId)
		{
			string logGuid = Guid.NewGuid().ToString();

			await FtxLogger.DebugTask(LogType,
				"Entered AccountManager.GetAccountStatementTask: accountId = \"{0}\" bankId = \"{1}\"", accountId, bankId);

			AccountStatementDownloadRequest accountStatementDownloadRequest = new AccountStatementDownloadRequest();
			accountStatementDownloadRequest.AccountId = accountId;
			accountStatementDownloadRequest.BankId = bankId;

			// The shared sign-on object is stamped before it is attached, so each request carries
			// the time of its own call.
			_sharedData.SignOnRequest.DtClient = DateTime.Now.ToString("yyyyMMddHHmmss");
			accountStatementDownloadRequest.SignOnRequest = _sharedData.SignOnRequest;

			// The counter is advanced before the ID is built, so each call uses the next value;
			// with the counter at 0 the first request is built from 1.
			_sharedData.TransactionIdCounter++;
			accountStatementDownloadRequest.TransactionId = _sharedData.GetTransactionId(_sharedData.TransactionIdCounter);

			DateTime dtEnd = DateTime.Now;

			AccountStatementDownloadResponse accountStatementDownloadResponse;

			// Both MT942 session types ask for the current moment only: start and end are the same
			// time.
			if ((sessionTypeDto == SessionTypeDTO.InMt942Intra) || (sessionTypeDto == SessionTypeDTO.InMt942Vm))
			{
				accountStatementDownloadRequest.DtStart = dtEnd;
				accountStatementDownloadRequest.DtEnd = dtEnd;

				accountStatementDownloadResponse = await DoAccountStatementDownload(logGuid, accountStatementDownloadRequest);
			}
			else
			{
				// Other session types stop at yesterday: run on day D, the end is D-1, and without
				// a stored LastDay the start is D-1 minus one year.
				DateTime dtEndExcluded = dtEnd.AddDays(-1);
				DateTime dtStartDefault = dtEndExcluded.AddYears(-1);

				string dtStartDefaultOfx = dtStartDefault.ToString("yyyyMMdd");

				// Profile section per bank and account, e.g. bank 12 and account 345 give
				// B12_K345; its LastDay key holds a yyyyMMdd date.
				string profile = string.Format("B{0}_K{1}", bankId, accountId);
				// ParseExact throws if the stored value is not in yyyyMMdd form, and this happens
				// outside the try in DoAccountStatementDownload, so the exception leaves
				// GetAccountStatementTask.
				DateTime dtStart = DateTime.ParseExact(SpecificPlatform.ConfigManager.GetProfileValue(profile, "LastDay", dtStartDefaultOfx, @".\UbsPhoenix.Ini"),
					"yyyyMMdd", CultureInfo.InvariantCulture);

				accountStatementDownloadRequest.DtStart = dtStart;
				accountStatementDownloadRequest.DtEnd = dtEndExcluded;

				accountStatementDownloadResponse = await DoAccountStatementDownload(logGuid, accountStatementDownloadRequest);

				// The end day is saved only on success, so a failed download starts from the same
				// day on the next run; a saved end day becomes the next run's start.
				if (accountStatementDownloadResponse.Result.ResultCode == 0)
				{
					SpecificPlatform.ConfigManager.WriteProfileValue(profile, "LastDay", accountStatementDownloadRequest.DtEnd.ToString("yyyyMMdd"), @".\UbsPhoenix.Ini");
				}
				
				profile = null;
			}

			await FtxLogger.DebugTask(LogType, "Exit AccountManager.GetAccountStatementTask");

			return accountStatementDownloadResponse;
		}

		private async Task<AccountStatementDownloadResponse> DoAccountStatementDownload(string logGuid,
			AccountStatementDownloadRequest request)
		{
			// Created up front so the catch block can still fill in a Result when posting or
			// parsing throws.
			AccountStatementDownloadResponse accountStatementDownloadResponse = new AccountStatementDownloadResponse();

			ExceptionDispatchInfo exceptionDispatchInfo = null;

			try
			{
				string responseMessage = await Post2BankAccountsTmsRequest(logGuid, request);

				accountStatementDownloadResponse = GetAccountStatementDownloadResponse(responseMessage,
					request.AccountId, request.BankId);
			}
			catch (Exception ex)
			{
				// The exception is captured here and logged after the try/catch; the caller only
				// sees code 99 and the message.
				exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);

				accountStatementDownloadResponse.Result = new Result();
				accountStatementDownloadResponse.Result.ResultCode = 99;
				accountStatementDownloadResponse.Result.ResultDescription = string.Format("Exception in AccountManager.DoAccountStatementDownload: Message = \"{0}\"",
					ex.Message);
			}

			if ((exceptionDispatchInfo != null) && (exceptionDispatchInfo.SourceException != null))
			{
				await FtxLogger.FatalExceptionTask(LogType, exceptionDispatchInfo.SourceException,
					"Exception in AccountManager.DoAccountStatementDownload: ");
			}

			return accountStatementDownloadResponse;
		}

		private async Task<string> Post2BankAccountsTmsRequest(string logGuid,
			AccountStatementDownloadRequest request)
		{
			// The body sent is the OFX header followed by the serialized request; the logged copy
			// uses ToLogString instead of ToString for the request part.
			string requestMessage = GetOfxHeader();

			string requestLogMessage = requestMessage + request.ToLogString();
			
			requestMessage += request.ToString();

			// A null timeout is passed to the HTTP layer unchanged.
			int? timeout = null; // FTX-11888

			await FtxLogger.InfoTask(LogType,
				"POST HttpProxy = \"{0}\" HttpProxyUser = \"{1}\" UserAgent = \"{2}\" RequestMessage = \"{3}\"", 
				_sharedData.UbsOfxParams.HttpProxy, _sharedData.UbsOfxParams.HttpProxyUser, (_sharedData.UbsOfxParams.UserAgent ?? string.Empty), 
				requestLogMessage);

			// Redirects are not followed automatically; a redirect target comes back in
			// RedirectUrl and is handled below.
			XHttpWebRequestPar xHttpWebRequestPar = new XHttpWebRequestPar
			{
				Method = HttpMethod.POST,
				AllowAutoRedirect = false,
				Url = _sharedData.UbsOfxParams.Url,
				ProxyUrl = _sharedData.UbsOfxParams.HttpProxy,
				Timeout = timeout,
				ContentType = "application/x-ofx",
				Message = requestMessage,
				RequestEncoding = Encoding.UTF8,
				ResponseEncoding = Encoding.UTF8,
				UserAgent = Jobs.UbsOfx.UbsOfxConstants.USER_AGENT
			};
		
			XHttpWebResponse xHttpWebResponse = await SpecificPlatform.HttpWebRequest.Post(xHttpWebRequestPar);

			await FtxLogger.InfoTask(LogType,
				"XmlResponse = \"{0}\" RedirectUrl = \"{1}\"",
				xHttpWebResponse != null ? xHttpWebResponse.XmlData : string.Empty,
				xHttpWebResponse != null ? xHttpWebResponse.RedirectUrl : string.Empty);

			// A redirect target replaces the shared URL, so later posts in this session go there;
			// this call still returns whatever XmlData came back.
			if (xHttpWebResponse != null && !string.IsNullOrEmpty(xHttpWebResponse.RedirectUrl))
			{
				_sharedData.UbsOfxParams.Url = xHttpWebResponse.RedirectUrl;
			}

			// A null response yields an empty string, which the parser reports as code 99 for
			// missing OFX.
			return xHttpWebResponse != null ? xHttpWebResponse.XmlData : string.Empty;
		}

		/// <summary>
		/// Works by substring search: it takes the first OFX block, the first STATUS block inside
		/// it, and reads CODE and MESSAGE as lines. A missing OFX, STATUS or CODE gives code 99
		/// with a description naming the missing element.
		/// </summary>
		static AccountStatementDownloadResponse GetAccountStatementDownloadResponse(string xml,
			string accountId, string bankId)
		{
			AccountStatementDownloadResponse accountStatementDownloadResponse = new AccountStatementDownloadResponse();
			accountStatementDownloadResponse.Result = new Result();

			string ofx = StringUtil.ExtractSubString(xml, "<OFX>", "</OFX>", 0);

			if (string.IsNullOrEmpty(ofx))
			{
				accountStatementDownloadResponse.Result.ResultCode = 99;
				accountStatementDownloadResponse.Result.ResultDescription = "Unexpected page received! (<OFX>)";
				return accountStatementDownloadResponse;
			}

			string status = StringUtil.ExtractSubString(ofx, "<STATUS>", "</STATUS>", 0);
			if (string.IsNullOrEmpty(status))
			{
				accountStatementDownloadResponse.Result.ResultCode = 99;
				accountStatementDownloadResponse.Result.ResultDescription = "Unexpected page received! (<STATUS>)";
				return accountStatementDownloadResponse;
			}

			// Lines are matched after trimming leading whitespace, so an indented line such as "
			// <CODE>0" is found and yields 0.
			List<string> statusList = status.Split(new[] { _NEW_LINE }, StringSplitOptions.RemoveEmptyEntries).ToList();

			string code = statusList.FirstOrDefault(s => s.TrimStart().StartsWith("<CODE>")); // FTX-14191
			if (string.IsNullOrEmpty(code))
			{
				accountStatementDownloadResponse.Result.ResultCode = 99;
				accountStatementDownloadResponse.Result.ResultDescription = "Unexpected page received! (<CODE>)";
				return accountStatementDownloadResponse;
			}

			string message = statusList.FirstOrDefault(s => s.TrimStart().StartsWith("<MESSAGE>")); // FTX-14191
			
			if (!string.IsNullOrEmpty(message))
			{
				accountStatementDownloadResponse.Result.ResultDescription = message.Trim().Replace("<MESSAGE>", string.Empty);
			}

			// int.Parse throws when anything other than the number remains on the CODE line;
			// DoAccountStatementDownload catches it and reports code 99.
			string codeNr = code.Trim().Replace("<CODE>", string.Empty);
			accountStatementDownloadResponse.Result.ResultCode = int.Parse(codeNr);

			// A non-zero bank code is returned with its MESSAGE text but without account data.
			if (accountStatementDownloadResponse.Result.ResultCode != 0)
			{
				return accountStatementDownloadResponse;
			}

			// Only the first STMTTRNRS block of the OFX becomes the account data.
			accountStatementDownloadResponse.AccountData = StringUtil.ExtractSubString(ofx,
				"<STMTTRNRS>", "</STMTTRNRS>", 0);

			accountStatementDownloadResponse.AccountId = accountId;
			accountStatementDownloadResponse.BankId = bankId;

			return accountStatementDownloadResponse;
		}
	}
}

/*
 * Downloads MT940 statement data over HTTPS, classifies the reply by result code, and for a
 * successful download writes it to a new file and confirms receipt. ExecuteTask calls
 * DownloadTask, which wraps HttpGetDownloadTask; that sends the request and hands the body to
 * GetDownloadResponse for parsing. The resulting CommResponse code decides the job status: nonzero
 * codes continue the job without a file, and code 0 leads through the FileManager steps of create,
 * append and confirm, in that order.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.CyberIbis.SessionTypes
{
	/// <summary>
	/// Session handler for one MT940 download per ExecuteTask call, using the proxy, user agent and
	/// base URL from the CyberIbis parameters.
	/// </summary>
	internal class Mt940DownloadHandler : ISessionHandler
	{
		/// <summary>
		/// Stores its dependencies and builds its own FileManager from the same platform, service,
		/// logger and log type.
		/// </summary>
		public Mt940DownloadHandler(
			IHelperManager specificPlatform,
			IFtxIntraService ftxIntraService,
			IFtxLogManager ftxLogger,
			LogType logType,
			CyberIbisParams sellazaParams,
			SessionTypeDTO sessionType,
			CyberIbisContractDTO contract,
			string token)
		{
			this._specificPlatform = specificPlatform;
			this._ftxIntraService = ftxIntraService;
			this._ftxLogger = ftxLogger;
			this._logType = logType;
			this._sellazaParams = sellazaParams;
			this._sessionType = sessionType;
			this._contract = contract;
			this._token = token;
			this._fileManager = new FileManager(specificPlatform, ftxIntraService, ftxLogger, logType);
		}

		public bool SetSessionInactive { get; private set; }

		public async Task<ExeResult> ExecuteTask(
			string logGuid,
			ContractDetailDTO contractDetail,
			BatchLogItemDTO batchLogItem)
		{
			var exeResult = new ExeResult();

			// DownloadTask turns exceptions into a response with code -1, so a null here means no
			// response object at all, reported as code 99 and a fatal status.
			var downloadResponse = await DownloadTask(logGuid);
			if (downloadResponse == null ||
				downloadResponse.Result == null)
			{
				exeResult.Result.ResultCode = 99;
				exeResult.Result.ResultDescription = string.Format(
					"LogGuid = \"{0}\" Message = \"DownloadResponse is NULL in Mt940DownloadHandler.ExecuteTask\"", logGuid);

				exeResult.Status = ExeStatus.IspFatalError;
				return exeResult;
			}
			exeResult.Result.ResultCode = downloadResponse.Result.ResultCode;
			exeResult.Result.ResultDescription = downloadResponse.Result.ResultDescription;

			if (downloadResponse.Result.ResultCode != 0) // 1: No data available
			{
				// Any nonzero code, 1 (no data) as well as 2 (already downloaded), 9, 99 and -1
				// from a caught exception, lets the job continue without writing a file.
				exeResult.Status = downloadResponse.Result.ResultCode == 1 ? ExeStatus.IspContinue : ExeStatus.IspContinue;
				return exeResult;
			}

			// The file is created only after a code 0 download, so no empty files are left for
			// statuses like "no data".
			var commModuleFileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);

			if(!await _fileManager.AppendLineTask(
					commModuleFileInfo.FullFilePath, downloadResponse.Data))
			{
				// A failed write is the only outcome that ends the job with IspTerminate.
				exeResult.Result.ResultCode = 1097;
				exeResult.Result.ResultDescription = string.Format(
					"LogGuid = \"{0}\" Cannot write in FullFilePath = \"{1}\"", logGuid, commModuleFileInfo.FullFilePath);

				exeResult.Status = ExeStatus.IspTerminate;
				return exeResult;
			}

			// Confirmation problems do not change the status or the result code; their text is
			// only appended to the description, and the job still continues.
			var confirmConnection = await _fileManager.ConfirmReceivedFile(logGuid, commModuleFileInfo);
			if (!string.IsNullOrEmpty(confirmConnection.ResultDescription))
			{
				exeResult.Result.ResultDescription = string.Format(
					"LogGuid = \"{0}\" Cannot write in FullFilePath = \"{1}\"", logGuid, commModuleFileInfo.FullFilePath);

				exeResult.Result.ResultDescription += "; " + confirmConnection.ResultDescription;
			}

			exeResult.Status = ExeStatus.IspContinue;
			return exeResult;
		}

		/// <summary>
		/// Never lets an exception from the HTTP call escape: it becomes a result with code -1 and
		/// the exception message, and is logged as fatal after the catch block.
		/// </summary>
		protected async Task<CommResponse> DownloadTask(string logGuid)
		{
			CommResponse httpResponse;
			Exception downloadException = null;
			try
			{
				httpResponse = await HttpGetDownloadTask(logGuid);
			}
			catch (Exception ex)
			{
				downloadException = ex;
				httpResponse = new CommResponse();
				httpResponse.Result = new Result();
				httpResponse.Result.ResultCode = -1;
				httpResponse.Result.ResultDescription = string.Format(
					"LogGuid = \"{0}\" Exception in Mt940DownloadHandler.DownloadTask: Message = \"{1}\"", logGuid, ex.Message);
			}

			if (downloadException != null)
			{
				await _ftxLogger.FatalExceptionTask(_logType, downloadException,
					"LogGuid = \"{0}\" Exception in Mt940DownloadHandler.DownloadTask: ", logGuid);
			}
			return httpResponse;
		}

		private async Task<CommResponse> HttpGetDownloadTask(string logGuid)
		{
			var url = string.Format("https://{0}mt940Download.download.jspa", _sellazaParams.Url);
			// The accountAndBCN query value is fixed and does not come from the contract.
			var requestUri = string.Format("{0}?accountAndBCN={1}", url, "all@all");
				
			// The same ISO-8859-1 encoding is used to encode the request and decode the response.
			Encoding encoding = Encoding.GetEncoding("ISO-8859-1");

			await _ftxLogger.InfoTask(_logType,
				"LogGuid = \"{0}\" RequestMessage = \"{1}\"", logGuid, requestUri);

			System.Net.ICredentials credentials = null;
			// Proxy credentials are created only when a proxy user name is set; otherwise the
			// request carries none.
			if (!string.IsNullOrEmpty(_sellazaParams.HttpProxyUser))
				credentials = new System.Net.NetworkCredential(_sellazaParams.HttpProxyUser, _sellazaParams.HttpProxyPassword);
			var xHttpWebRequestPar = new XHttpWebRequestPar
			                         	{
			                         		Method = HttpMethod.Get,
			                         		Url = requestUri,
			                         		Accept = "*/*",
											ContentType = "text/plain; charset=ISO-8859-15",
			                         		Message = string.Empty,
			                         		RequestEncoding = encoding,
			                         		ResponseEncoding = encoding,
			                         		ProxyUrl = _sellazaParams.HttpProxy,
			                         		ProxyCredentials = credentials,
			                         		UserAgent = _sellazaParams.UserAgent,
			                         	};

			var xHttpWebResponse = await _specificPlatform.HttpWebRequest.Post(xHttpWebRequestPar);

			// A null response becomes an empty string, which GetDownloadResponse reports as code
			// 9, unexpected page.
			string xmlResponse = xHttpWebResponse != null ? xHttpWebResponse.XmlData : string.Empty;
			await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, xmlResponse);

			return await GetDownloadResponse(logGuid, xmlResponse);
		}

		/// <summary>
		/// A body whose ":20:" MT940 field tag appears within its first 20 characters counts as
		/// data; otherwise the numeric STATUS inside a status comment becomes the result code.
		/// </summary>
		private Task<CommResponse> GetDownloadResponse(string logGuid, string resData)
		{
			var httpResponse = new CommResponse();
			httpResponse.Result = new Result();
			httpResponse.Result.ResultCode = 0;
			
			// For example a body starting "\r\n:20:" gives index 2 and is returned as data with
			// code 0, while a tag found at index 20 or later does not count.
			int iSta = resData.IndexOf(":20:");
			if (iSta >= 0 && iSta < 20)
			{
				httpResponse.Data = resData;

				return Task.FromResult(httpResponse);
			}

			int iStaTi = resData.IndexOf("<!-- COMFORTLINK STATUS=");
			if(iStaTi<0)
			{
				httpResponse.Result.ResultCode = 9;
				httpResponse.Result.ResultDescription = "Error: Unexpected page received.";

				return Task.FromResult(httpResponse);
			}

			// Reads the STATUS value with StringUtil.ExtractSubString, starting the search at the
			// status comment; a null result means the value was not found.
			var resStatus = StringUtil.ExtractSubString(resData, "STATUS=", " ", iStaTi);
			if (resStatus == null)
			{
				httpResponse.Result.ResultCode = 9;
				httpResponse.Result.ResultDescription = "Error: Cannot find tag 'STATUS'.";

				return Task.FromResult(httpResponse);
			}

			int iSta2;
			// A status that does not parse as an integer gets code 99, kept apart from the code 9
			// used for missing markers.
			if (!Int32.TryParse(resStatus, out iSta2))
			{
				httpResponse.Result.ResultCode = 99;
				httpResponse.Result.ResultDescription = "Unexpected page received! 'STATUS' Not an integer.";

				return Task.FromResult(httpResponse);
			}

			// The parsed status is used as the result code as is, e.g. "STATUS=2 " gives code 2
			// with the "already downloaded" text, and codes without their own case get a generic
			// message with the number.
			httpResponse.Result.ResultCode = iSta2;
			switch (iSta2)
			{
				case 0 /*  0: Ok*/: break;
				case 1 /*  1: No data available*/: httpResponse.Result.ResultDescription = "No Data Available"; break;
				case 2 /*  2: Data already downloaded*/: httpResponse.Result.ResultDescription = "Existing data already downloaded."; break;
				case 99999 /* 99999: Severe unexpected error */: httpResponse.Result.ResultDescription = "Error: Allgemeiner fataler Fehler."; break;
				default: httpResponse.Result.ResultDescription = string.Format("Error: Fehler Nr. {0}. (Fehlertext unbekannt)", iSta2);
					break;
			}

			return Task.FromResult(httpResponse);
		}


		private readonly IHelperManager _specificPlatform;
		private readonly IFtxIntraService _ftxIntraService;

		private readonly IFtxLogManager _ftxLogger;
		private readonly LogType _logType;

		private readonly CyberIbisParams _sellazaParams;
		private readonly SessionTypeDTO _sessionType;
		private readonly CyberIbisContractDTO _contract;
		private readonly string _token;

		private FileManager _fileManager;
	}
}

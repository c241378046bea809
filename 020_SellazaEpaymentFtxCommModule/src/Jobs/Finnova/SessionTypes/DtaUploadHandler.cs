/*
 * Uploads a DTA or LSV payment file to a Finnova e-banking endpoint as a hand-built
 * multipart/form-data POST, and resends corrected data when the bank rejects payments. ExecuteTask
 * downloads the file through FileManager and sends it with the file-based UploadTask overload. On
 * a non-zero result with correction enabled, it passes the sent request to DtaChecker and resends
 * the string it returns through the string overload. Every send runs through HttpPostTask to the
 * platform HTTP helper, and GetUploadResponse turns the STATUS and ERR_MSG of the XML reply into a
 * result code. The last XML reply is attached to the batch log item, and the final code picks the
 * continue or error status.
 */
using System;
using System.Net;
using System.Net.Http.Headers;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using System.Net.Http;
using System.IO;
using HttpMethod = ZalviRia.ServiceContracts.Data.HttpMethod;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Finnova.SessionTypes
{
	public class DtaUploadHandler : ISessionHandler
	{
		/// <summary>
		/// Platform helper whose HttpWebRequest performs the actual POST in HttpPostTask.
		/// </summary>
		protected readonly IHelperManager _specificPlatform;
		protected readonly FileManager _fileManager;
		protected readonly IFtxLogManager _ftxLogger;
		protected readonly LogType _logType;
		/// <summary>
		/// Supplies BankShortName for the form, and IsHttps plus Url for the target address.
		/// </summary>
		protected readonly FinnovaParams _finnovaParams;
		protected readonly DtaChecker _checker;

		/// <summary>
		/// Must equal the boundary written in the contentType string in HttpPostTask, because the
		/// body is built with this value while the header is sent separately; if they differ, the
		/// server cannot split the parts.
		/// </summary>
		protected const string Boundary = "---------------------------0123456789012";

		public DtaUploadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, FinnovaParams finnovaParams)
		{
			_specificPlatform = specificPlatform;
			_ftxLogger = ftxLogger;
			_logType = logType;
			_finnovaParams = finnovaParams;

			_specificPlatform = specificPlatform;
			_ftxLogger = ftxLogger;
			_logType = logType;
			_finnovaParams = finnovaParams;

			// FileManager and DtaChecker are built here and share the same logger and log type as
			// the handler.
			_fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);

			_checker = new DtaChecker(_ftxLogger, logType);
		}

		public virtual async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
		{
			string adviceCode;

			var exeResult = new ExeResult();

			bool isDtaOhne = (batchLogItem.Type == SessionTypeDTO.OutDtaOhne);
			adviceCode = BatchLogUtil.GetAdviceTypeCodeStr(batchLogItem);

			string adviceText = GetAdviceText(adviceCode);
			await _ftxLogger.DebugTask(_logType,
						string.Format("| Bel.Annz.Type: '{0}' ({1})\r\n", adviceCode, adviceText));

			// The downloaded file supplies the bytes for the first upload and the original name
			// used for the response file name.
			var fileInfoExt = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, FileExtension.DTA);

			var ctr = 0;

			string ftxAlias = string.Empty;
			// The calendar is prepared once and reused by every correction round in the loop.
			var holiday = new HolidayCalendar(_ftxLogger, _logType);
			holiday.PrepareList();
			UploadResponse response;
			// Up to five uploads: the first at ctr 0 sends the file, and each later one sends the
			// text DoCorrection produced from the previous request. The loop also stops on success
			// or when the response does not allow correction.
			while (true)
			{
				await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Do upload\"", logGuid);

				if (ctr == 0)
					response = await UploadTask(logGuid, fileInfoExt, isDtaOhne, adviceCode);
				else
					response = await UploadTask(logGuid, ftxAlias);

				if (response.Result.ResultCode == 0)
				{
					await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" Message = \"Upload is successful - out of the loop\"", logGuid);
					break;
				}

				if (!response.IsDtaCorrectionEnabled)
				{
					await _ftxLogger.DebugTask(_logType, "LogGuid = \"{0}\" \"IsCorrectDtaEnabled = \"{1}\" Message = \"Out of the loop\"",
						logGuid, response.IsDtaCorrectionEnabled);
					break;
				}

				var ftxAliasNew = await _checker.DoCorrection(holiday, response.Request, response.ErrPaymList);
				ftxAlias = ftxAliasNew;

				++ctr;
				if (response.Result.ResultCode == 0 || ctr >= 5)
					break;
			}

			// Only the last attempt's reply is kept; after an exception XmlResponse stays unset,
			// so nothing is attached.
			if (!string.IsNullOrEmpty(response.XmlResponse))
			{
				var responseFilename = await _fileManager.GenerateResponseFileNameTask("SELLAZA", fileInfoExt.FtxFileInfo.OriginalName, "xml");
				var success = await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, 
					responseFilename, response.XmlResponse, "AUTO.PTK.SELLAZA");
				if (!success)
				{
					await _ftxLogger.ErrorTask(_logType, "LogGuid = \"{0}\" Message = \"Response file is NOT added to BatchLogItemDTO\"", logGuid);
					response.Result.ResultDescription += "; Response file is NOT added to BatchLogItemDTO";
				}
			}

			exeResult.Result.ResultCode = response.Result.ResultCode;
			exeResult.Result.ResultDescription = response.ToString();
			// Any non-zero code, including -1, -100 and 99 set in this class, ends the session
			// step as an error.
			exeResult.Status = response.Result.ResultCode == 0 ? ExeStatus.IspContinue : ExeStatus.IspError;

			return exeResult;
		}

		public bool SetSessionInactive { get; private set; }

		public string TransactionId { get; set; }

		/// <summary>
		/// Retry send; failures are reported with -100, while the first upload uses -1, so the code
		/// tells which attempt threw. Exceptions become a result instead of propagating, and are
		/// logged once after the catch blocks.
		/// </summary>
		private async Task<UploadResponse> UploadTask(string logGuid, string httpBody)
		{
			UploadResponse response;
			ExceptionDispatchInfo exceptionDispatchInfo = null;

			try
			{
				var context = await HttpPostTask(logGuid, httpBody);
				response = GetUploadResponse(logGuid, context);
			}
			catch (WebException webException)
			{
				exceptionDispatchInfo = ExceptionDispatchInfo.Capture(webException);
				response = new UploadResponse()
				{
					Result = new Result()
					{
						ResultCode = -100,
						ResultDescription = string.Format(
							"LogGuid = \"{0}\" WebException in DtaUploadHandler.UploadTask: Message = \"{1}\"",
							logGuid, webException.Message)
					}
				};
			}
			catch (Exception ex)
			{
				exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);
				response = new UploadResponse()
				{
					Result = new Result()
					{
						ResultCode = -100,
						ResultDescription = string.Format(
							"LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: Message = \"{1}\"",
							logGuid, ex.Message)
					}
				};
			}

			if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
			{
				await _ftxLogger.FatalExceptionTask(_logType, exceptionDispatchInfo.SourceException,
					"LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: ", logGuid);
			}

			return response;
		}

		/// <summary>
		/// First send, built from the file; same exception handling as the retry overload but with
		/// code -1.
		/// </summary>
		private async Task<UploadResponse> UploadTask(string logGuid, FileInfoExt fileInfoExt, bool isDtaOhne, string adviceCode)
		{
			UploadResponse response;
			ExceptionDispatchInfo exceptionDispatchInfo = null;

			try
			{
				var context = await HttpPostTask(logGuid, fileInfoExt, isDtaOhne, adviceCode);
				response = GetUploadResponse(logGuid, context);
			}
			catch (WebException webException)
			{
				exceptionDispatchInfo = ExceptionDispatchInfo.Capture(webException);
				response = new UploadResponse()
				{
					Result = new Result()
					{
						ResultCode = -1,
						ResultDescription = string.Format(
							"LogGuid = \"{0}\" WebException in DtaUploadHandler.UploadTask: Message = \"{1}\"",
							logGuid, webException.Message)
					}
				};
			}
			catch (Exception ex)
			{
				exceptionDispatchInfo = ExceptionDispatchInfo.Capture(ex);
				response = new UploadResponse()
				{
					Result = new Result()
					{
						ResultCode = -1,
						ResultDescription = string.Format(
							"LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: Message = \"{1}\"",
							logGuid, ex.Message)
					}
				};
			}

			if (exceptionDispatchInfo != null && exceptionDispatchInfo.SourceException != null)
			{
				await _ftxLogger.FatalExceptionTask(_logType, exceptionDispatchInfo.SourceException,
					"LogGuid = \"{0}\" Exception in DtaUploadHandler.UploadTask: ", logGuid);
			}

			return response;
		}

		/// <summary>
		/// Reads the result code from the reply by dropping the first character of the STATUS text
		/// and parsing the rest. For example, STATUS "X17" gives code 17 with the ERR_MSG text as
		/// description, and "X0" gives 0, which ExecuteTask treats as success.
		/// </summary>
		private UploadResponse GetUploadResponse(string logGuid, UploadContext context)
		{
			UploadResponse response = new UploadResponse();
			response.Result = new Result();

			response.XmlResponse = context.XmlResponse;
			response.Request = context.Request;

			string errorCodeStr = StringUtil.ExtractSubString(context.XmlResponse, "<STATUS>", "</STATUS>", 0);
			string errorDescription = StringUtil.ExtractSubString(context.XmlResponse, "<ERR_MSG>", "</ERR_MSG>", 0);
			string errorCodeValue = string.IsNullOrEmpty(errorCodeStr) ? null : errorCodeStr.Substring(1);

			// A missing STATUS, or one only a single character long, leaves nothing to parse and
			// is reported as 99.
			if (string.IsNullOrEmpty(errorCodeValue))
			{
				response.Result.ResultCode = 99;
				response.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Unexpected page received! <ErrorCode>", logGuid);
				return response;
			}

			int errorCode;
			if (!int.TryParse(errorCodeValue, out errorCode))
			{
				response.Result.ResultCode = 99;
				response.Result.ResultDescription = string.Format("LogGuid = \"{0}\" Unexpected page received! <ErrorCode> Not an integer.", logGuid); ;
				return response;
			}

			response.Result.ResultCode = errorCode;
			response.Result.ResultDescription = errorDescription;

			return response;
		}

		private async Task<UploadContext> HttpPostTask(string logGuid, FileInfoExt fileInfoExt, bool isDtaOhne, string adviceCode)
		{
			string httpBody = await GetHttpMessageTask(fileInfoExt, isDtaOhne, adviceCode);
			UploadContext context = await HttpPostTask(logGuid, httpBody);

			return context;
		}

		/// <summary>
		/// Builds the whole multipart body in memory and returns it as a string, so the same text
		/// can be logged, kept in UploadContext.Request and later given to the correction step.
		/// </summary>
		protected virtual async Task<string> GetHttpMessageTask(FileInfoExt fileInfoExt, bool isDtaOhne, string adviceCode)
		{
			string httpMessage;

			string filePath = fileInfoExt.FtxFileInfo.OriginalPath.Replace('\\', '/');
			string aviss = "0";

			//Watch out!! There is a specialty with the file alias because the max length is restricted to 12 characters!!
			string fileAlias = GetFileAlias(fileInfoExt.FtxFileInfo.FtxFilename);

			// Maps the first advice character to AVISCD. For example, K, L and N give 0, J and M
			// give 2, O gives 3 and E gives 1; digits and other characters keep the default 0.
			if (!string.IsNullOrEmpty(adviceCode))
			{
				switch (adviceCode[0])
				{
					case 'K':
					case 'L':
					case 'N':
						aviss = "0";
						break;
					case 'J':
						aviss = "2";
						break;
					case 'O':
						aviss = "3";
						break;
					case 'M':
						aviss = "2";
						break;
					case 'E':
						aviss = "1";
						break;
				}
			}

			MultipartFormDataContent content = null;

			// LSV files are sent with LSVSEND and without ALIAS, AVISCD and VERBOSE; every other
			// format uses DTASEND with the full field set.
			if (fileInfoExt.FtxFileInfo.Format == "LSV")
			{
				content = new MultipartFormDataContent(Boundary)
				{
					{new StringContent("LSVSEND"), "\"FUNCTION\""},
					{new StringContent(_finnovaParams.BankShortName), "\"BANK\""},
					{new StringContent("german"), "\"LANGUAGE\""},
					{new StringContent("1"), "\"CHECKDUPLICATE\""}
				};
			}
			else
			{
				content = new MultipartFormDataContent(Boundary)
				{
					{new StringContent("DTASEND"), "\"FUNCTION\""},
					{new StringContent(_finnovaParams.BankShortName), "\"BANK\""},
					{new StringContent("german"), "\"LANGUAGE\""},
					{new StringContent(fileAlias), "\"ALIAS\""},
					{new StringContent(aviss), "\"AVISCD\""},
					{new StringContent("1"), "\"VERBOSE\""},
					{new StringContent("1"), "\"CHECKDUPLICATE\""}
				};
			}

			// The file part is sent as octet-stream, replacing the default content type of
			// StreamContent.
			var fileContent = new StreamContent(new MemoryStream(fileInfoExt.ContentBytes));
			fileContent.Headers.Remove("Content-Type");
			fileContent.Headers.Add("Content-Type", "Application/octet-stream");

			fileContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
			{
				Name = "\"FILE\"",
				//the real filepath is taken into the request
				FileName = "\"" + fileInfoExt.FtxFileInfo.OriginalPath + "\""
			};
			content.Add(fileContent, "\"FILE\"", filePath);

			// the content is being read
			httpMessage = Encoding.GetEncoding("ISO-8859-15").GetString(await content.ReadAsByteArrayAsync());

			return httpMessage;
		}

		/// <summary>
		/// Replaces backslash, dot and colon with dashes and, if the result is longer than 12
		/// characters, keeps the last 12 and puts a dot at index 8. For example,
		/// "X:\in\PAYFILE01.DTA" becomes "X--in-PAYFILE01-DTA" (19 chars), then "AYFILE01-DTA",
		/// then "AYFILE01.DTA". With a three-letter extension, index 8 is where the original dot
		/// was. Names of 12 characters or fewer keep their dashes.
		/// </summary>
		protected virtual string GetFileAlias(string ftxFilename)
		{
			string fileAlias = ftxFilename.Replace('\\', '-').Replace('.', '-').Replace(':', '-');
			if (fileAlias.Length > 12)
			{
				// the last 12 characters are being taken.
				fileAlias = fileAlias.Substring(fileAlias.Length - 12);
				//...that is because of a finnova specialty where they have to get the file alias to 12 chars max
				var vals = fileAlias.ToCharArray();
				vals[8] = '.';
				fileAlias = new string(vals);
			}

			return fileAlias;
		}

		/// <summary>
		/// Stores the body in the context before sending, so a later correction works from exactly
		/// what was posted.
		/// </summary>
		private async Task<UploadContext> HttpPostTask(string logGuid, string httpBody)
		{
			UploadContext context = new UploadContext();
			context.Request = httpBody;

			string scheme = _finnovaParams.IsHttps ? "https" : "http";
			// Url holds the host part; the path to the file interface is fixed here.
			string uri = string.Format("{0}://{1}/ebanking/extInterface.file", scheme, _finnovaParams.Url);

			Encoding encoding = Encoding.GetEncoding("ISO-8859-15");

			// Null leaves the timeout to the platform request.
			int? timeout = null;
			string userAgent = "MELBETRA FTX";
			string contentType = "multipart/form-data;boundary=---------------------------0123456789012";

			await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" Url = \"{1}\" RequestMessage = \"{2}\"",
				logGuid, uri, httpBody);

			var xHttpWebRequestPar = new XHttpWebRequestPar
			{
				Method = HttpMethod.POST,
				Url = uri,
				Timeout = timeout,
				UserAgent = userAgent,
				ContentType = contentType,
				RequestEncoding = encoding,
				ResponseEncoding = encoding,
				Message = httpBody
			};

			var xHttpWebResponse = await _specificPlatform.HttpWebRequest.Post(xHttpWebRequestPar);

			// A null response becomes an empty body, which leaves no STATUS to read, so
			// GetUploadResponse reports 99.
			var responseBody = xHttpWebResponse != null ? xHttpWebResponse.XmlData : string.Empty;
			await _ftxLogger.InfoTask(_logType, "LogGuid = \"{0}\" XmlResponse = \"{1}\"", logGuid, responseBody);

			context.XmlResponse = responseBody;

			return context;
		}

		/// <summary>
		/// An empty adviceCode gives "unknown type". The
		/// digit codes are recognised only here, for the log text, and not in AVISCD.
		/// </summary>
		private string GetAdviceText(string adviceCode)
		{
			// Mapping an empty code to '\0' sends it to the default branch without indexing an
			// empty string.
			switch (string.IsNullOrEmpty(adviceCode) ? '\0' : adviceCode[0])
			{
				case 'N':
					return "no display";
				case 'J':
					return "summary w/ details";
				case 'O':
					return "summary w/o details";
				// M shares the text of J, just as both map to AVISCD 2.
				case 'M':
					return "summary w/ details";
				case 'E':
					return "individual display";

				case '0':
					return "automatically";
				case '1':
					return "summary w/o details";
				case '2':
					return "summary w/ details";
				case '3':
					return "individual display";
				case '4':
					return "no display";

				default:
					return "unknown type";
			}
		}
	}
}

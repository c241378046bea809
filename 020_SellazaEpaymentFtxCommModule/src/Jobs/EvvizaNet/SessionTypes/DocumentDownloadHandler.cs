/*
 * Downloads one document type from the bank's REST service page by page, joins the pages, and
 * stores and decompresses the result as a single file. ExecuteTask runs a loop: it GETs a page,
 * parses its JSON body, and appends the base64 content to _fileContent. It then records the page's
 * acknowledge link in _ackLink and POSTs to that link. The POST reply carries the URL of the next
 * page. The loop ends on a 204/202 page, a non-200 page, a parse failure, or an acknowledge reply
 * that is not 200. After that, any collected content is decoded, written and uncompressed in
 * place.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Contracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Newtonsoft.Json;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.SessionTypes
{
	/// <summary>
	/// Session handler that pulls pages of one document type, given at construction, into a file
	/// created through FileManager.
	/// </summary>
	public class DocumentDownloadHandler : ISessionHandler
	{
		#region Data members

		protected readonly ZalviRia.ServiceContracts.IHelperManager _specificPlatform;
		protected readonly FileManager _fileManager;
		protected readonly IFtxLogManager _ftxLogger;
		protected readonly LogType _logType;
		protected readonly EvvizaParams _sellazaParams;
		protected readonly EvvizaLoginResult _loginResult;
		protected readonly DialogManager _dialogManager;
		protected readonly BatchLogDTO _batchLogDto;
		protected readonly IFileCompression _fileCompression;

		/// <summary>
		/// Sent as the "type" query parameter of the first download request only; later pages use
		/// the URL returned by the acknowledgement.
		/// </summary>
		protected string _documentType;
		/// <summary>
		/// Set from the first entry of each page's link list and read right after by ExecuteTask to
		/// acknowledge that page.
		/// </summary>
		protected LinkResponse _ackLink = null;
		/// <summary>
		/// Holds the base64 text of all pages in arrival order; ExecuteTask resets it at the start
		/// of each run.
		/// </summary>
		protected StringBuilder _fileContent;

		#endregion Data members

		#region Constructor


		public DocumentDownloadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType,
			BatchLogDTO batchLogDto, EvvizaParams sellazaParams, EvvizaLoginResult loginResult, DialogManager dialogManager, string docType)
		{
			_specificPlatform = specificPlatform;

			_ftxLogger = ftxLogger;
			_logType = logType;
			_sellazaParams = sellazaParams;
			_loginResult = loginResult;
			_specificPlatform = specificPlatform;
			_ftxLogger = ftxLogger;
			_logType = logType;

			// The FileManager is built here from the same platform, logger and log type, so file
			// writes log to the same place as the HTTP calls.
			_fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);
			_batchLogDto = batchLogDto;
			_dialogManager = dialogManager;
			_documentType = docType;
		}

		#endregion Constructor

		#region Interface Methods

		/// <summary>
		/// Always false, so running this handler never marks the session inactive.
		/// </summary>
		public bool SetSessionInactive => false;

		/// <summary>
		/// Returns the last result reached in the loop. Content collected before a later failure is
		/// still written to the file.
		/// </summary>
		public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
		{

			CommModuleFileInfo commModuleFileInfo = await _fileManager.CreateFile4DownloadedContentTask(contractDetail, batchLogItem);

			FileInfoExt fileInfoExt = new FileInfoExt
			{
				FileId = commModuleFileInfo.FileId,
			};

			DownloadFileResponse content = null;
			ExeResult rv = new ExeResult();
			_fileContent = new StringBuilder();

			// The first request uses the default URL built from the document type; the empty log
			// id is only forwarded.
			var fileResult = await DownloadFileTask(string.Empty, fileInfoExt);
			var responseCode = fileResult.ExeResult.BankResponse.Code;
			bool finished = false;

			while (responseCode != (HttpStatusCode.Accepted).ToString() && !finished)
			{
				// 204 and 202 both end the download with IspNoMoreData. If this is the first page,
				// nothing is written.
				if (responseCode == "204" || responseCode == ((int)HttpStatusCode.Accepted).ToString())
				{
					rv.BankResponse = new BankResponse();
					rv.BankResponse.Code = responseCode;
					rv.BankResponse.Message = "No content";
					rv.Status = ExeStatus.IspNoMoreData;
					finished = true;
				}
				else if (responseCode != "200")
				{
					// For any other status (550, 560, 403, ...) the body is parsed as the bank's
					// error JSON, and the HTTP code then overwrites the bank response code.
					rv = await processFailedDownloadResult(fileResult);
					rv.BankResponse.Code = responseCode;
					finished = true;
				}
				else if (responseCode == "200")
				{
					rv = await processValidDownloadResult(fileResult, content);
					// processValidDownloadResult returns IspContinue only when the page parsed and
					// had a link, so a parse failure ends the loop with its fatal result.
					finished = rv.Status != ExeStatus.IspContinue;
					if (rv.Status == ExeStatus.IspContinue)
					{
						// The acknowledge href is relative; PostDownloadAckTask prefixes it with
						// the scheme and host.
						EvvizaDataResult ackResult = await PostDownloadAckTask(logGuid, this._ackLink.href);
						if (ackResult.ExeResult.Status == ExeStatus.IspContinue)
						{
							// The acknowledge body is a link object whose href is passed as the
							// full URL of the next GET. Example: a page with chunk A, an
							// acknowledgement giving a next href, a page with chunk B, then an
							// acknowledgement returning 204. This leaves rv as IspNoMoreData with
							// A followed by B in _fileContent.
							var nextLink = JsonConvert.DeserializeObject<LinkResponse>(ackResult.Data);
							fileResult = await DownloadFileTask(logGuid, fileInfoExt, nextLink.href);
							responseCode = fileResult.ExeResult.BankResponse.Code;
						}
						else
						{
							// A 204 acknowledgement reaches here too, so a normal finish returns
							// the acknowledgement's "All data downloaded" result.
							rv = ackResult.ExeResult;
							finished = true;
						}
					}
				}
			}

			if (_fileContent.Length != 0)
			{
				// The joined page strings are decoded as one base64 string, then the written file
				// is uncompressed where it lies.
				await _fileManager.Write2File(commModuleFileInfo.FullFilePath, Convert.FromBase64String(_fileContent.ToString()));
				await decompressFile(commModuleFileInfo.FullFilePath);
			}

			// return result
			return rv;
		}



		/// <summary>
		/// Acknowledges a downloaded page by POSTing to its link and reports the outcome through
		/// ExeResult, with the raw reply in Data.
		/// </summary>
		protected async Task<EvvizaDataResult> PostDownloadAckTask(string logGuid, string linkToAck)
		{
			EvvizaDataResult rv = new EvvizaDataResult();

			// Only the exact value "Y" switches the scheme to plain http; any other value, null
			// included, gives https.
			var isHttp = _sellazaParams.ForceHTTP == "Y";

			// link
			var acklink = string.Format(isHttp ? "http://{0}{1}" : "https://{0}{1}", _sellazaParams.Url, linkToAck);

			await _ftxLogger.InfoTask(_logType, "Entered 'PostDownloadAckTask', with url={0}", acklink);

			// post
			XHttpWebRequestPar requestPar = EvvizaNetJob.CreateHttpRequest(HttpMethod.Post, acklink, null, string.Empty, _sellazaParams);
			XHttpWebResponse response = await _specificPlatform.HttpWebRequest.PostWithCustomHttpCodes(requestPar);

			// On 200 the reply must parse as a link object; if it does not, the result is fatal
			// with code 99.
			if (response.StatusCode == HttpStatusCode.OK)
			{
				try
				{
					// deserialize
					var restResponse = JsonConvert.DeserializeObject<LinkResponse>(response.XmlData);

					// output to the user							
					rv.ExeResult.BankResponse.Code = response.StatusCode.ToString();
					rv.ExeResult.Status = response.StatusCode == HttpStatusCode.NoContent ? ExeStatus.IspNoMoreData : ExeStatus.IspContinue;
					rv.ExeResult.Result.ResultCode = (int)response.StatusCode;
					rv.ExeResult.Result.ResultDescription = "Valid code from server";
					rv.ExeResult.BankResponse.Message = restResponse.href;
					// The caller reads the next page's link from Data.
					rv.Data = response.XmlData;
				}
				catch (Exception err)
				{
					// Return fatal error
					rv.ExeResult.Status = ExeStatus.IspFatalError;
					rv.ExeResult.Result.ResultCode = 99;
					rv.ExeResult.Result.ResultDescription = "Error deserializing acknowlege response - when OK state returned from the server";
					rv.Data = response.XmlData;
					await _ftxLogger.FatalExceptionTask(_logType, err, "Json deserialization error");
				}
			}
			else if (response.StatusCode == HttpStatusCode.NoContent)
			{
				rv.ExeResult.BankResponse.Code = response.StatusCode.ToString();
				rv.ExeResult.Status = ExeStatus.IspNoMoreData;
				rv.ExeResult.Result.ResultCode = (int)response.StatusCode;
				rv.ExeResult.Result.ResultDescription = "All data downloaded";
				rv.ExeResult.BankResponse.Message = "OK";
			}
			else
			{
				try
				{
					// deserialize
					var restResponse = JsonConvert.DeserializeObject<EvvizaErrorResponse>(response.XmlData);

					// output to the user							
					rv.ExeResult.Status = ExeStatus.IspFatalError;
					// A missing id becomes -1. A non-numeric id throws in Int32.Parse and lands in
					// the catch below as code 99.
					rv.ExeResult.Result.ResultCode = (restResponse.id == null) ? -1 : Int32.Parse(restResponse.id);
					rv.ExeResult.Result.ResultDescription = restResponse.message;
				}
				catch (Exception err)
				{
					// Return fatal error
					rv.ExeResult.Status = ExeStatus.IspFatalError;
					rv.ExeResult.Result.ResultCode = 99;
					rv.ExeResult.Result.ResultDescription = "Error deserializing acknowlege response - when ERROR state returned from the server";
					rv.Data = response.XmlData;
					await _ftxLogger.FatalExceptionTask(_logType, err, "Json deserialization error");
				}
			}

			await _ftxLogger.InfoTask(_logType, "Posting ack for download files files, StatusCode = \"{0}\" Data =\"{1}\""
				, (int)response.StatusCode, response.XmlData);

			return rv;

		}


		/// <summary>
		/// Wraps one GET: the body goes to Data and BankResponse.Message, and the numeric status
		/// goes to BankResponse.Code.
		/// </summary>
		protected async Task<EvvizaDataResult> DownloadFileTask(string logGuid, FileInfoExt fileInfoExt, string overrideUrl = null)
		{
			EvvizaDataResult rv = new EvvizaDataResult();

			XHttpWebResponse response = await DownloadFileHttpGetTask(logGuid, fileInfoExt, overrideUrl);

			rv.Data = response.XmlData;
			rv.ExeResult.BankResponse = new BankResponse();
			// The code is the numeric status as text, for example "200" or "204", which is the
			// form ExecuteTask compares against.
			rv.ExeResult.BankResponse.Code = ((int)response.StatusCode).ToString();
			rv.ExeResult.BankResponse.Message = response.XmlData;

			return rv;
		}


		private async Task<XHttpWebResponse> DownloadFileHttpGetTask(string logGuid, FileInfoExt fileInfoExt, string overrideUrl = null)
		{
			await _ftxLogger.InfoTask(_logType, "Entered 'DownloadFileHttpGetTask");

			// Same scheme rule as the acknowledgement: only "Y" forces http.
			var isHttp = _sellazaParams.ForceHTTP == "Y";

			// link
			var link = overrideUrl == null
				? string.Format(isHttp ? "http://{0}{1}?type={2}" : "https://{0}{1}?type={2}", _sellazaParams.Url + "/IHB_Mobile", EvvizaNetConstants.FILE_DOWNLOAD_URL_OPERATION, _documentType)
				: overrideUrl;

			// When overrideUrl is null, the link is scheme + Url + "/IHB_Mobile" + the download
			// operation constant + "?type=" + the document type. Otherwise overrideUrl is used
			// exactly as given.
			XHttpWebRequestPar requestPar = EvvizaNetJob.CreateHttpRequest(HttpMethod.Get, link, null, string.Empty, _sellazaParams);

			await _ftxLogger.InfoTask(_logType, "URL generated for the operation : {0}", link);

			XHttpWebResponse response = await _specificPlatform.HttpWebRequest.PostWithCustomHttpCodes(requestPar);

			await _ftxLogger.InfoTask(_logType, "Download files, StatusCode = \"{0}\" Data =\"{1}\""
				, (int)response.StatusCode, response.XmlData);

			return response;
		}


		#endregion

		#region Methods

		/// <summary>
		/// Turns a non-200 page into a fatal result, taking the result code and description from
		/// the bank's error JSON.
		/// </summary>
		protected async Task<ExeResult> processFailedDownloadResult(EvvizaDataResult downloadResponse)
		{
			await _ftxLogger.InfoTask(_logType, "Entered 'processFailedDownloadResult'");

			EvvizaErrorResponse errorResponse = null;
			ExeResult rv = new ExeResult();
			rv.BankResponse = new BankResponse();

			try
			{
				errorResponse = JsonConvert.DeserializeObject<EvvizaErrorResponse>(downloadResponse.Data);
				rv.Status = ExeStatus.IspFatalError;
				// A null or non-numeric id throws here and falls to the catch, which leaves
				// BankResponse.Message unset.
				rv.Result.ResultCode = Int32.Parse(errorResponse.id);
				rv.Result.ResultDescription = errorResponse.message;
				rv.BankResponse.Message = downloadResponse.Data;
			}
			catch (Exception err)
			{
				rv.Status = ExeStatus.IspFatalError;
				rv.Result.ResultCode = 99;
				rv.Result.ResultDescription = "Error deserializing downloaded file - when error state returned from the server";
				await _ftxLogger.FatalExceptionTask(_logType, err, "Json deserialization error");
			}

			// done, form result
			return rv;
		}

		/// <summary>
		/// The parsed page reaches the caller through _fileContent and _ackLink; assigning
		/// actualResponse does not change the caller's variable.
		/// </summary>
		protected async Task<ExeResult> processValidDownloadResult(EvvizaDataResult downloadResponse, DownloadFileResponse actualResponse)
		{
			await _ftxLogger.InfoTask(_logType, "Entered 'processValidDownloadResult'");

			ExeResult rv = new ExeResult();
			rv.BankResponse = new BankResponse();

			try
			{
				actualResponse = JsonConvert.DeserializeObject<DownloadFileResponse>(downloadResponse.Data);
				// Content is appended before the link is read, so a page whose link list is empty
				// still adds its content. The failing index read then makes the result fatal with
				// code 99.
				_fileContent.Append(actualResponse.content);
				// Only the first link is used as the acknowledge target; any further links are
				// ignored.
				_ackLink = actualResponse.link[0];
				rv.Result.ResultCode = 200;
				rv.Status = ExeStatus.IspContinue;
				rv.Result.ResultDescription = "OK";
				rv.BankResponse.Message = downloadResponse.Data;
				rv.BankResponse.Code = "0";
			}
			catch (Exception err)
			{
				rv.Status = ExeStatus.IspFatalError;
				rv.Result.ResultCode = 99;
				rv.Result.ResultDescription = "Error deserializing downloaded file - when OK state returned from the server";
				await _ftxLogger.FatalExceptionTask(_logType, err, "Json deserialization error");
			}
			return rv;
		}

		/// <summary>
		/// Returns false and logs an error when the platform's decompression fails.
		/// </summary>
		protected async Task<bool> decompressFile(string fullPath)
		{
			bool bRv = _specificPlatform.FileCompression.UncompressFile(fullPath, string.Empty);
			if (!bRv)
			{
				await _ftxLogger.ErrorTask(_logType, "Failed to decompress file");
			}
			return bRv;
		}

		#endregion

	}
}

/*
 * Uploads one payment file to the EvvizaNet service and, when the bank asks for it, signs and
 * confirms the payment. ExecuteTask is the entry point: it downloads the batch item's file, posts
 * it as base64 JSON, and then either stops or passes the bank's reply to the subclass's
 * SignPaymentTask before confirming through ExecuteTransactionTask. Each step reports an ExeResult
 * whose Status decides whether the next step runs, and only IspContinue moves on. Whatever the
 * bank last returned is stored on the batch item as a response file. Failure bodies are turned
 * into a BankResponse by GetBankResponse, either from JSON or from XML depending on the global
 * message mode.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.UI;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

using paymentFile = Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet.paymentFile;
using SessionTypeDTO = Sellaza.Epayment.Ftx.DataContracts.SessionTypeDTO;
using ContractDetailDTO = Sellaza.Epayment.Ftx.DataContracts.ContractDetailDTO;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.EvvizaNet.SessionTypes
{
	public abstract class BaseUploadHandler
	{
		private class UploadUserInput
		{
			public ExeResult ExeResult { get; set; }
			public string CustomerReference { get; set; }
			public string ChargeNotification { get; set; }
		}

		/// <summary>
		/// Built in the constructor from the same dependencies as this handler, so subclasses can
		/// run EvvizaNet dialogs without wiring them again.
		/// </summary>
		protected EvvizaNetDialogManager _evvizaNetDialogManager;

		protected readonly IHelperManager _specificPlatform;
		protected readonly FileManager _fileManager;
		protected readonly IFtxLogManager _ftxLogger;
		protected readonly LogType _logType;
		protected readonly EvvizaParams _sellazaParams;
		protected readonly EvvizaLoginResult _loginResult;

		protected readonly DialogManager _dialogManager;

		protected readonly BatchLogDTO _batchLogDto;

		/// <summary>
		/// Every argument is kept as given, and the file manager and the EvvizaNet dialog manager
		/// are created from these same dependencies.
		/// </summary>
		public BaseUploadHandler(IFtxIntraService ftxIntraService, IHelperManager specificPlatform, IFtxLogManager ftxLogger, LogType logType, BatchLogDTO batchLogDto, EvvizaParams sellazaParams, EvvizaLoginResult loginResult, DialogManager dialogManager)
		{
			_specificPlatform = specificPlatform;
			_ftxLogger = ftxLogger;
			_logType = logType;
			_sellazaParams = sellazaParams;
			_loginResult = loginResult;
			_specificPlatform = specificPlatform;
			_ftxLogger = ftxLogger;
			_logType = logType;
			_fileManager = new FileManager(_specificPlatform, ftxIntraService, ftxLogger, logType);
			_batchLogDto = batchLogDto;
			_dialogManager = dialogManager;

			_evvizaNetDialogManager = new EvvizaNetDialogManager(ftxIntraService, specificPlatform, ftxLogger, logType, batchLogDto, sellazaParams, loginResult, dialogManager);
		}

		public bool SetSessionInactive
		{
			get { return false; }
		}

		/// <summary>
		/// The session type decides the file extension and the upload's fileType: OutDta gives DTA,
		/// and OutP001 gives P001, which is uploaded as PAIN001. Any other type is logged as fatal
		/// and thrown as an exception, not returned as a result. Every path that reaches the bank
		/// stores the last response body on the batch item, and a failure to store it is appended
		/// to the result description rather than changing the status.
		/// </summary>
		public async Task<ExeResult> ExecuteTask(string logGuid, ContractDetailDTO contractDetail, BatchLogItemDTO batchLogItem)
		{
			var exeResult = new ExeResult();

			FileInfoExt fileInfoExt = null;
			EvvizaDataResult operationResult = null;

			FileExtension fileExtension;
			switch (batchLogItem.Type)
			{
				case SessionTypeDTO.OutDta:
					fileExtension = FileExtension.DTA;
					break;
				case SessionTypeDTO.OutP001:
					fileExtension = FileExtension.P001;
					break;
				default:
					await _ftxLogger.FatalTask(_logType, "Not supported session type : \"{0}\"", batchLogItem.Type);
					throw new Exception(string.Format("Not supported session type : \"{0}\"", batchLogItem.Type));
			}

			fileInfoExt = await _fileManager.DownloadFileFromIntraServiceTask(batchLogItem, fileExtension);
			// If the file cannot be found, nothing is sent and the result is IspFatalError with
			// code 99, for example "Cannot locate DTA file".
			if (fileInfoExt == null)
			{
				exeResult.Status = ExeStatus.IspFatalError;
				exeResult.Result.ResultCode = 99;
				exeResult.Result.ResultDescription = string.Format("Cannot locate {0} file", fileExtension.ToString());
				return exeResult;
			}

			await _ftxLogger.DebugTask(_logType, "Parameter : \"{0}\"", batchLogItem.Parameter);
			// The advice type code from the batch item is mapped to one of the charge notification
			// names the bank accepts. The customer reference is always sent empty from here.
			var chargeNotificationIndex = BatchLogUtil.GetAdviceTypeCodeStr(batchLogItem);
			var chargeNotification = GetChargeNotification(chargeNotificationIndex);
			var uploadResult = await UploadPaymentFileTask(logGuid, fileInfoExt, batchLogItem.Type, string.Empty, chargeNotification);
			operationResult = uploadResult;
			var outputFileName = await _fileManager.GenerateResponseFileNameTask("EVVIZA", fileInfoExt.FtxFileInfo.OriginalName, "txt");
			// The extra parameter is only set for DTA sessions and is passed along with each
			// response file stored below.
			var extraParameter = batchLogItem.Type == SessionTypeDTO.OutDta ? "AUTO.PTK.DNT" : string.Empty;
			// The upload did not succeed, so the bank's error body is stored and its result is
			// returned without trying to sign.
			if (operationResult.ExeResult.Status != ExeStatus.IspContinue)
			{
				if (!await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, outputFileName, operationResult.Data, extraParameter))
				{
					await _ftxLogger.ErrorTask(_logType, "Response file is NOT added to BatchLogItemDTO");
					operationResult.ExeResult.Result.ResultDescription += "; Response file is NOT added to BatchLogItemDTO";
				}
				await _ftxLogger.ErrorTask(_logType, "Upload payment file failed {0}", operationResult.ExeResult.ToString());
				return operationResult.ExeResult;
			}

			// Signing is skipped when a PAIN.001 upload answered 204 No Content, or when the reply
			// has no "link" to confirm against. For an empty 204 reply the first test is true, so
			// Contains is never evaluated on the body.
			if ((operationResult.ExeResult.BankResponse.Code == "204" && batchLogItem.Type == SessionTypeDTO.OutP001) || !operationResult.Data.Contains("link"))
			{
				if (!await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, outputFileName, operationResult.Data, extraParameter))
				{
					await _ftxLogger.ErrorTask(_logType, "Response file is NOT added to BatchLogItemDTO");
					operationResult.ExeResult.Result.ResultDescription += "; Response file is NOT added to BatchLogItemDTO";
				}
				await _ftxLogger.DebugTask(_logType, "Sign transaction is not required. {0}", operationResult.ExeResult.ToString());
				return operationResult.ExeResult;
			}

			// Signing is left to the subclass. Its Response is what gets stored if signing does
			// not return IspContinue.
			var signResult = await SignPaymentTask(logGuid, _loginResult.AuthenticationType, operationResult.Data, _batchLogDto, batchLogItem, contractDetail);
			exeResult = signResult.ExeResult;
			var response = signResult.Response;
			if (exeResult.Status == ExeStatus.IspContinue)
			{
				var paymentSigningData = signResult.Data;
				// After signing succeeds, the first link's href is treated as the confirmation
				// URL, and the PUT reply replaces both the stored response and the result.
				var executeTransactionResult = await ExecuteTransactionTask(logGuid, batchLogItem, paymentSigningData.link[0].href);
				response = executeTransactionResult.Data;
				exeResult = executeTransactionResult.ExeResult;
			}

			if (!await _fileManager.AddFile2BatchLogItem(batchLogItem, contractDetail, outputFileName, response, extraParameter))
			{
				await _ftxLogger.ErrorTask(_logType, "Response file is NOT added to BatchLogItemDTO");
				exeResult.Result.ResultDescription += "; Response file is NOT added to BatchLogItemDTO";
			}

			return exeResult;
		}



		/// <summary>
		/// The HTTP status becomes the BankResponse code as a decimal string (for example 204
		/// becomes "204"), and the raw body becomes its message. ExecuteTask relies on that string
		/// when it compares the code with "204".
		/// </summary>
		protected async Task<EvvizaDataResult> UploadPaymentFileTask(string logGuid, FileInfoExt fileInfoExt, SessionTypeDTO sessionTypeDto, string customerRef, string chargeNotification)
		{
			var uploadPaymentFileResult = new EvvizaDataResult();

			XHttpWebResponse httpWebResponse = await UploadPaymentFileHttpPostTask(logGuid, fileInfoExt, sessionTypeDto, customerRef, chargeNotification);

			uploadPaymentFileResult.Data = httpWebResponse.XmlData;

			uploadPaymentFileResult.ExeResult.BankResponse = new BankResponse();
			uploadPaymentFileResult.ExeResult.BankResponse.Code = ((int)httpWebResponse.StatusCode).ToString();
			uploadPaymentFileResult.ExeResult.BankResponse.Message = httpWebResponse.XmlData;

			// Success is 200 for both types, and 204 only for PAIN.001. In any other case a
			// non-empty body goes through processError, which sets IspTerminate and replaces the
			// BankResponse. An empty body gives IspFatalError with code 99.
			if (httpWebResponse.StatusCode == HttpStatusCode.OK || (sessionTypeDto == SessionTypeDTO.OutP001 && httpWebResponse.StatusCode == HttpStatusCode.NoContent))
			{
				uploadPaymentFileResult.ExeResult.Status = ExeStatus.IspContinue;
				uploadPaymentFileResult.ExeResult.Result.ResultCode = 0;
				uploadPaymentFileResult.ExeResult.Result.ResultDescription = "OK";
			}
			else
			{
				if (!string.IsNullOrEmpty(httpWebResponse.XmlData))
					processError(httpWebResponse.XmlData, "Upload file failed.", uploadPaymentFileResult.ExeResult);
				else
				{
					uploadPaymentFileResult.ExeResult.Status = ExeStatus.IspFatalError;
					uploadPaymentFileResult.ExeResult.Result.ResultCode = 99;
					uploadPaymentFileResult.ExeResult.Result.ResultDescription = "Upload file failed.";
				}
			}

			return uploadPaymentFileResult;
		}

		private async Task<XHttpWebResponse> UploadPaymentFileHttpPostTask(string logGuid, FileInfoExt fileInfoExt, SessionTypeDTO sessionTypeDto, string customerRef, string chargeNotification)
		{
			// Any type other than OutDta is labelled PAIN001. ExecuteTask only gets this far with
			// OutDta or OutP001.
			var fileType = (sessionTypeDto == SessionTypeDTO.OutDta) ? "DTA" : "PAIN001";

			var jsonpaymentFile = JsonConvert.SerializeObject(
				new paymentFile
				{
					fileType = fileType,
					fileName = fileInfoExt.FtxFileInfo.OriginalName,
					customerReference = customerRef,
					chargeNotification = chargeNotification,
					fileContentBase64 = Convert.ToBase64String(fileInfoExt.ContentBytes)
				});

			var httpString = _sellazaParams.ForceHTTP == "Y" ? "http://{0}{1}" : "https://{0}{1}";

			var postPaymentFileUrlStr = string.Format(httpString, _sellazaParams.Url + "/IHB_Mobile", EvvizaNetConstants.FILE_UPLOAD_URL_OPERATION);

			// Only PAIN.001 uploads get the configured timeout. DTA uploads pass null to the
			// request builder.
			int? uploadFilesTimeout = sessionTypeDto == SessionTypeDTO.OutP001 ? (int?)_sellazaParams.Pain001UploadTimeout : (int?)null;

			var httpWebRequestPostPar = EvvizaNetJob.CreateHttpRequest(HttpMethod.POST, postPaymentFileUrlStr, uploadFilesTimeout, jsonpaymentFile, _sellazaParams);

			await _ftxLogger.InfoTask(_logType, "UploadPayment SessionType = \"{0}\" OriginalFileName = \"{1}\" - POST Url = \"{2}\" ProxyUrl =\"{3}\" Timeout = \"{4}\"", sessionTypeDto.ToString(), fileInfoExt != null && fileInfoExt.FtxFileInfo != null ? fileInfoExt.FtxFileInfo.OriginalName : string.Empty, httpWebRequestPostPar.Url, httpWebRequestPostPar.ProxyUrl, httpWebRequestPostPar.Timeout);

			// PostWithCustomHttpCodes is used so that non-success status codes come back as a
			// response, which the caller then classifies.
			XHttpWebResponse httpWebResponse = await _specificPlatform.HttpWebRequest.PostWithCustomHttpCodes(httpWebRequestPostPar);

			await _ftxLogger.InfoTask(_logType, "UploadPayment StatusCode = \"{0}\" Data =\"{1}\"", (int)httpWebResponse.StatusCode, httpWebResponse.XmlData);

			return httpWebResponse;
		}

		/// <summary>
		/// Marks the result IspTerminate with code 99 and the caller's message, and takes the
		/// bank's id and message from the error body. Bank code "50574" has its message replaced by
		/// a localized resource text, and every other code keeps the bank's own message.
		/// </summary>
		protected void processError(string bankResult, string sellazaMessage, ExeResult exeResult)
		{
			exeResult.Status = ExeStatus.IspTerminate;
			exeResult.Result.ResultCode = 99;
			exeResult.Result.ResultDescription = sellazaMessage;

			exeResult.BankResponse = GetBankResponse(bankResult);

			if (!string.IsNullOrEmpty(exeResult.BankResponse.Code))
			{
				switch (exeResult.BankResponse.Code)
				{
					case "50574":
						exeResult.BankResponse.Message = StringResource.EVVIZA_Error50574;
						break;
				}
			}
		}

		/// <summary>
		/// Convenience overload that writes into the ExeResult of a typed data result.
		/// </summary>
		protected void processError<T>(string bankResult, string sellazaMessage, EvvizaDataResult<T> operationResult)
		{
			processError(bankResult, sellazaMessage, operationResult.ExeResult);
		}

		/// <summary>
		/// Accepted status codes depend on the type: 200 for DTA and 204 for PAIN.001. Other pairs,
		/// such as 204 for DTA, fall through to IspFatalError.
		/// </summary>
		private ExeResult GetExecuteTransactionResult(int statusCode, string bankResponse, SessionTypeDTO sessionType, string message)
		{
			var result = new ExeResult();
			if ((statusCode == (int)HttpStatusCode.OK && sessionType == SessionTypeDTO.OutDta) || (statusCode == (int)HttpStatusCode.NoContent && sessionType == SessionTypeDTO.OutP001))
			{
				// A non-empty body must parse as an UploadResponse whose status is OK or
				// PARTIAL_OK. Any other status ends in IspTerminate. A parse failure, or a body
				// that parses to null, also ends in IspTerminate, because the exception from
				// reading status is caught below.
				if (!string.IsNullOrEmpty(bankResponse))
				{
					result.Status = ExeStatus.IspContinue;
					result.Result = new Result();
					result.Result.ResultCode = 0;
					result.Result.ResultDescription = "OK";
					try
					{
						var objUploadResponse = JsonConvert.DeserializeObject<UploadResponse>(bankResponse);
						if (objUploadResponse.status == PaymentFileStatus.OK.ToString() || objUploadResponse.status == PaymentFileStatus.PARTIAL_OK.ToString())
						{
							// "NA" stands in for a bank code here, because success replies carry
							// no id and the whole body is kept as the message.
							result.BankResponse = new BankResponse
							{
								Code = "NA",
								Message = bankResponse
							};
						}
						else
						{
							result.Status = ExeStatus.IspTerminate;
							result.Result = new Result
							{
								ResultCode = 99,
								ResultDescription = string.Format("Execute Transaction is not successful Status = {0}", objUploadResponse.status)
							};
						}
					}
					catch (Exception)
					{
						result.Status = ExeStatus.IspTerminate;
						result.Result = new Result
						{
							ResultCode = 99,
							ResultDescription = string.Format("Not possible to deserialize object {0}", bankResponse)
						};
					}
				}
				else if (statusCode == (int)HttpStatusCode.NoContent && sessionType == SessionTypeDTO.OutP001)
				{
					result.Status = ExeStatus.IspContinue;
					result.Result = new Result();
					result.Result.ResultCode = 0;
					result.Result.ResultDescription = "OK";
				}
				else
				{
					result.Status = ExeStatus.IspTerminate;
					result.Result = new Result
					{
						ResultCode = 99,
						ResultDescription = "Unknown EVVIZA response"
					};
				}
			}
			else
			{
				result.Status = ExeStatus.IspFatalError;
				result.Result = new Result
				{
					ResultCode = 99,
					ResultDescription = "Execute Transaction is not successful"
				};
				// The error body is parsed only when present, so BankResponse stays unset for an
				// empty error reply.
				if (!string.IsNullOrEmpty(bankResponse))
					result.BankResponse = GetBankResponse(bankResponse);
			}

			return result;
		}

		/// <summary>
		/// The global MESSAGE_MODE chooses the parser. In JSON mode, id and message come from the
		/// body, and if it cannot be parsed the code is "NA" and the message quotes the body.
		/// Otherwise the code is the text between the first &lt;id&gt; and &lt;/id&gt;, and the
		/// message is the whole body.
		/// </summary>
		private BankResponse GetBankResponse(string strResponse)
		{
			var bankResponse = new BankResponse();
			if (EvvizaNetJob.MESSAGE_MODE == EvvizaNetConstants.MESSAGE_MODE_JSON)
			{
				try
				{
					var evvizaResponse = JsonConvert.DeserializeObject<EvvizaResponse>(strResponse);
					bankResponse.Code = evvizaResponse.id;
					bankResponse.Message = evvizaResponse.message;
				}
				catch (Exception)
				{
					bankResponse.Code = "NA";
					bankResponse.Message = string.Format("Not possible to deserialize json object {0}", strResponse);
				}
			}
			else
			{
				var strResultCode = StringUtil.ExtractSubString(strResponse, "<id>", "</id>");
				bankResponse.Code = strResultCode;
				bankResponse.Message = strResponse;
			}
			return bankResponse;
		}

		/// <summary>
		/// Sends an empty-bodied PUT to the confirmation link from the signing reply, with no
		/// explicit timeout. The raw reply is returned as Data, and the result is judged against
		/// the batch item's session type.
		/// </summary>
		public async Task<EvvizaDataResult> ExecuteTransactionTask(string logGuid, BatchLogItemDTO batchLogItem, string confirmationLink)
		{
			XHttpWebRequestPar httpWebRequestPut;

			EvvizaDataResult operationResult;

			httpWebRequestPut = EvvizaNetJob.CreateHttpRequest(HttpMethod.PUT, confirmationLink, null, string.Empty, _sellazaParams);

			await _ftxLogger.InfoTask(_logType, "ExecuteTransaction {0} Url = \"{1}\" ProxyUrl =\"{2}\" Timeout = \"{3}\"", httpWebRequestPut.Method, httpWebRequestPut.Url, httpWebRequestPut.ProxyUrl, httpWebRequestPut.Timeout);

			var httpWebResponsePut = await _specificPlatform.HttpWebRequest.Put(httpWebRequestPut);

			await _ftxLogger.InfoTask(_logType, "ExecuteTransaction StatusCode = \"{0}\" Data =\"{1}\"", (int)httpWebResponsePut.StatusCode, httpWebResponsePut.XmlData);

			operationResult = new EvvizaDataResult
			{
				Data = httpWebResponsePut.XmlData,
				ExeResult = GetExecuteTransactionResult((int)httpWebResponsePut.StatusCode, httpWebResponsePut.XmlData, batchLogItem.Type, "ExecuteTransaction")
			};

			return operationResult;
		}

		/// <summary>
		/// Subclasses sign according to the login's authentication type. They must return
		/// IspContinue and data with at least one link for ExecuteTask to confirm the transaction.
		/// </summary>
		public abstract Task<EvvizaDataResult<PaymentFileSigningBase>> SignPaymentTask(string logGuid, string authType, string xml, BatchLogDTO batchLogDto, BatchLogItemDTO batchLogItemDto, ContractDetailDTO contractDetailDto);

		private enum chargeNotification
		{
			globalChargeNotification = 0,
			detailedChargeNotification = 1,
			perOperationChargeNotification = 2,
			noChargeNotification = 3
		}

		/// <summary>
		/// Maps the advice type code to the name of an enum member, for example "1" gives
		/// "perOperationChargeNotification". Unknown codes and "0" both give
		/// "noChargeNotification". The name is sent, not the enum's number, so the numbers in the
		/// enum do not affect the request.
		/// </summary>
		private string GetChargeNotification(string index)
		{
			var result = chargeNotification.noChargeNotification.ToString();

			switch (index)
			{
				case "0":
					result = chargeNotification.noChargeNotification.ToString();
					break;
				case "1":
					result = chargeNotification.perOperationChargeNotification.ToString();
					break;
				case "2":
					result = chargeNotification.detailedChargeNotification.ToString();
					break;
				case "3":
					result = chargeNotification.globalChargeNotification.ToString();
					break;
				default:
					result = chargeNotification.noChargeNotification.ToString();
					break;
			}

			return result;
		}
	}
}

/*
 * Downloads bank acknowledgement files after an upload and runs the EBICS HPB exchange that
 * fetches the bank's public keys. Both write their outcome into the shared BatchLogItemDto, in
 * State and DetailInfo, and read connection and contract data from _contract. The acknowledgement
 * path downloads one ACK file, checks its sequence number and maps ACK, NAK or no data onto the
 * item state. The HPB path builds, signs, logs and posts a request, then parses the response. On
 * success it also saves the bank key hashes and checks the bank state.
 */
using System;
using System.Text;
using System.Threading.Tasks;

using ZalviRia.ServiceContracts;

using Sellaza.Epayment.Ftx.CommModule.Contracts;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
	public partial class EbicsStandardob : JobBase
	{
		/// <summary>
		/// Returns true only when a download succeeded with an Ack, whether it was ACK or NAK. Data
		/// types other than Dta, DtaOhneUnterschrift and LsvPlus leave the item untouched and
		/// return false.
		/// </summary>
		protected async Task<bool> DownloadAndAcceptNotReceiptedStatesAndReports(DataType usedDataType, GenericUploadRc rc, bool lastAttempt) {
			bool force = true;
			bool ret = false;
			
			if (usedDataType == DataType.Dta ||
			    usedDataType == DataType.DtaOhneUnterschrift ||
			    usedDataType == DataType.LsvPlus) {
				await FtxLogger.InfoTask(LogType, "Start download ACK file.");

				GenericDownloadRc result = await DownloadStandardOrderAsync(true, true, usedDataType, force);
					
				await FtxLogger.InfoTask(LogType, "End of dnld. (success: {0}; nodata: {1}; datalen: {2}; message: {3}", result.Success ? "true" : "false", result.Nodata ? "true" : "false", result.DataLen, result.ErrMsg.Length == 0 ? "empty" : rc.ErrMsg);
				// The default message comes from the upload result rc, not from the download
				// result.
				string errMsg = string.IsNullOrWhiteSpace(rc.ErrMsg) ? "OK" : rc.ErrMsg;
				bool useErrMsg = true;
				// With no data, only the last attempt records DoneNoData. Earlier attempts clear
				// useErrMsg, so nothing is written and the caller can try again.
				if (result.Nodata) {
					// no file available
					if (lastAttempt) {
						BatchLogItemDto.State = ItemExecStateDTO.DoneNoData;
					} else {
						useErrMsg = false;
					}
				} else {
					if (result.Success && result.Ack != null) {
						ret = true;
						// Convert.ToInt32 throws on a non-numeric SeqNumber. A non-empty result
						// from the check turns an ACK into DoneNoAck.
						string errorMessage = await CheckSequenceNumber(
							System.Convert.ToInt32(result.Ack.SeqNumber),
							GetAcceptSeq(false));
						
						if (result.Ack.MsgConfirm == "ACK") {
							if (string.IsNullOrWhiteSpace(errorMessage)) {
								errMsg = "OK (Confirmed by UBS with 'ACK')";
								BatchLogItemDto.State = ItemExecStateDTO.Done;
							} else {
								errMsg = errorMessage;
								BatchLogItemDto.State = ItemExecStateDTO.DoneNoAck;
							}
						} else {
							errMsg = "Rejected by UBS ('NAK'); Reason: " + result.Ack.ErrorCode;
							BatchLogItemDto.State = ItemExecStateDTO.Failed;
						}
					} else {
						// A failed download, or one without an Ack, keeps the upload's message or
						// "OK" as detail text.
						BatchLogItemDto.State = ItemExecStateDTO.Failed;
					}
				}
				
				if (useErrMsg) {
					BatchLogItemDto.DetailInfo = GetDetailInfo(0, errMsg, null, LogType);
					// Saves a count of 1 and a fixed return text, with the download's no-data
					// flag.
					await SaveJobResult(1, "000000 (EBICS_OK)", result.Nodata, LogType);
				}
			}
			
			return ret;
		}
		
		/// <summary>
		/// Holt Reporting von UBS.
		/// </summary>
		private async Task<string> GetUbsReporting(DataType usedDataType) {
			string ret = string.Empty;

			// Only bank id "230" is polled; any other bank yields an empty string.
			if (_contract.Contract.BankId != "230") {
				return ret;
			}

			// Each pass starts from a reset no-data result. Data types outside the list never
			// download, so they exit on the first pass. Otherwise the loop repeats while ACK files
			// arrive and returns the sequence number of the last one, or empty if none arrived.
			while (true) {
				GenericDownloadRc rc = new GenericDownloadRc();
				rc.Ack = null;
				rc.Nodata = true;
				rc.DataLen = 0;
				rc.ErrMsg = string.Empty;
				rc.SecondJobErrMsg = string.Empty;
				rc.SecondJobRc = 0;
				rc.Success = false;

				if (usedDataType == DataType.Dta ||
				    usedDataType == DataType.DtaOhneUnterschrift ||
				    usedDataType == DataType.LsvPlus ||
				    usedDataType == DataType.MT101) {
					await FtxLogger.InfoTask(LogType, "Start download unexpected ACK file.");
					rc = await DownloadStandardOrderAsync(true, true, usedDataType, false);
					await FtxLogger.InfoTask(LogType, "End of dnld. (success: {0}; nodata: {1}", (rc.Success ? "true" : "false"), (rc.Nodata ? "true" : "false"));
				}

				if (rc.DataLen == 0 || rc.Nodata || rc.Ack == null) {
					return ret;
				}

				ret = rc.Ack.SeqNumber;
			}
		}

		public async Task<ItemExecStateDTO> BankHpbMeldung()
		{
			string errMsg = string.Empty;
			bool success = false;
			
			try
	        {
				string bic = _contract.Contract.BankId;
				string name = _contract.Contract.BankName;
				string ort = _contract.Contract.BankOrt;

				// A malformed contract URL throws here and ends in the catch block.
				Uri uri = new Uri(_contract.Url);
				string protocol = uri.Scheme;
				int port = uri.Port;
				string dns = uri.Host;
				string path = uri.PathAndQuery;
				
				string hostId = _contract.HostId;
				string partnerId = _contract.PartnerId;
				string userId = _contract.UserId;
				int initState = 99;
				string ebicsVersion = "H003";
				bool useCertsAsKeys = false;
				
				
				// Bank keys count as accepted only when the contract's init state is Ready.
				bool bankKeysAccepted = _contract.InitState == EbicsBaseContractDTO.EbicsInitState.Ready;
				
				ClientConfiguration config = new ClientConfiguration(this);
				await config.LoadConfigData(bic, name, ort, protocol, port, dns, path, hostId, partnerId, userId, initState, ebicsVersion, useCertsAsKeys, bankKeysAccepted);
				OrderTypeHpbData request = new OrderTypeHpbData(this.FtxLogger, this.FtxLogType, this._specificPlatform, hostId, partnerId, userId, config, ebicsVersion);
				var reqString = await request.CreateXml();

				string xmlns = EbicsNameSpaces.GetEbicsXmlns(ebicsVersion);
				
				// The request is signed with the HIA authentication keys, and through ref the
				// signed XML replaces reqString.
				this._specificPlatform.CryptoManager.GetCryptoService().SignXmlWithMultipleFragments(false, xmlns, config.KeysHiaAuth.RsaKeys, reqString, ref reqString);
				IXEbicsTestManager xEtm0 = this._specificPlatform.GetXEbicsTestManager(reqString);
				xEtm0.AnalyseMessage(xmlns);
				xEtm0.DisplayDebugResult("Validation Result: HPB Message to send.");
				
				string decl = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
				// The logged copy gets the URL and the local time as XML comments after the
				// declaration. The sent reqString keeps its plain declaration; Replace changes
				// nothing if the declaration text differs.
				string newReqString = decl + new System.Text.StringBuilder().AppendFormat("<!--{0}-->\r\n<!--{1}-->\r\n", uri.AbsoluteUri, System.DateTime.Now);
				
				AddFile2BatchLogItem(reqString.Replace(decl, newReqString), "ReqHpb.xml", "Ebi.001");
				

				string respString = default(string);
				
				// versenden
				this._specificPlatform.HttpWebRequest.Post(protocol, dns, port, path, reqString, out respString);

				// The response is stored before it is interpreted, so it is kept even when the
				// exchange fails.
				AddFile2BatchLogItem(respString, "RespHpb.xml", "Ebi.002");

				IXEbicsTestManager xEtm1 = this._specificPlatform.GetXEbicsTestManager(respString);
				xEtm1.AnalyseMessage(xmlns);
				xEtm1.DisplayDebugResult("Validation Result: Response on HPB Message.");

				string ebicsReturnCode;
				string ebicsReportText;
				string technicalReturnCode;
				string bankReturnCode;
				
				InterpreteEbicsResponse(respString, out ebicsReturnCode, out ebicsReportText, out technicalReturnCode, out bankReturnCode);
				// All three must match: return code "000000", report text "[EBICS_OK]" and bank
				// return code "000000". The technical return code is not checked.
				success = ebicsReturnCode == "000000" && ebicsReportText == "[EBICS_OK]" && bankReturnCode == "000000";

				if (success) {

	                // ParseResponse fills the key data in config that SaveBankKeyHashes stores
	                // next.
	                ResponseTypeHpbData decrypted = new ResponseTypeHpbData(this.SpecificPlatform, respString, config, ebicsVersion);
	                decrypted.ParseResponse();
					
					if (success) {
						await SaveBankKeyHashes(config);
					}
				
					await CheckBankStateWithHpb(success);
				}
					
				// Placeholders {1} to {5} take "HPB", the EBICS return code, the report text, the
				// technical return code and the bank return code.
				string technicalReportFormat = StringResource.DieUebermittlungWar + " {1}.\r\n\n\r" + StringResource.DetailsTechnischeRueckmeldungen + ":\r\n\t" + StringResource.ReturnCode + ": {2}\r\n\t" + StringResource.ReportText + ": {3} ('{4}')\r\n" + StringResource.DetailsFachlicheRueckmeldung + ":\r\n\t" + StringResource.ReturnCode + ": {5}";
				var technicalReport
					= string.Format(technicalReportFormat,
									success ? StringResource.erfolgreich : StringResource.fehlerhaft,
									
									"HPB", ebicsReturnCode, ebicsReportText, technicalReturnCode, bankReturnCode);

				if (success) {
					technicalReport += "\r\n\r\n" + StringResource.DieOeffentlichenSchluesselWurden;
				}

				await FtxLogger.InfoTask(LogType, technicalReport);
				BatchLogItemDto.DetailInfo = GetDetailInfo(
					rc: success ? (int)DatResult.SUCCESS : (int)DatResult.ERROR_BANK_RESP,
					errorText: technicalReport,
					zkbAuftragId: null,
					logType: LogType);
				return success ? ItemExecStateDTO.Done : ItemExecStateDTO.Failed;
			}
			catch (Exception ex)
			{

				// Any exception becomes detail text with ERROR_OTHER and the full exception text,
				// logged by batch log id.
				errMsg = GetDetailInfo(
					rc: (int)DatResult.ERROR_OTHER,
					errorText: string.Format(StringResource.JobKonntenNichtAusgefuehrtWerden, ex.ToString()),
					zkbAuftragId: null,
					logType: Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO.LogType.LogByBatchLogId
					
				);
			}

			// Only the catch path reaches this point with a message, since both outcomes of the
			// try block return earlier.
			if (!string.IsNullOrEmpty(errMsg)) {
				await FtxLogger.InfoTask(LogType, errMsg);
				
				try {
					BatchLogItemDto.DetailInfo = errMsg;
					return ItemExecStateDTO.Failed;
				}
				catch (Exception ex) {
					errMsg = ex.ToString();
				}
				
				// the message for the user
				await FtxLogger.InfoTask(LogType, errMsg);
			}

			
			// Reached only if writing DetailInfo itself threw.
			return ItemExecStateDTO.Failed;
		}
	}
}

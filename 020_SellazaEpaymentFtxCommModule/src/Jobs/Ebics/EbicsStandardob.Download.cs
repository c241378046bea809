/*
 * Downloads one bank order type over EBICS for the job's contract and formally closes the
 * transfer. The requested DataType is mapped to a three-letter order code, the client
 * configuration is loaded from the contract, and a signed initialisation request is posted. The
 * loop then keeps posting transfer requests for further segments, keyed by the transaction id,
 * until the bank reports the last segment. A receipt request then confirms that transaction id.
 * Every request and response is schema-checked and archived as a numbered batch log file. The
 * outcome is saved as the job result for a primary job, or is returned in SecondJobRc and
 * SecondJobErrMsg for a secondary job.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    /// <summary>
    /// bank download order(s) -> download file(s) 
    /// </summary>
    public partial class EbicsStandardob : JobBase
    {
        /// <summary>
        /// Request a download of specific contract data. Should a 'segmented download' be advertised in 
        /// respons to such a Request (initial segment downloed reqest), then subject method will perform
        /// all the necessary sub steps so as to fully retrieve the requested data (aka all segments up 
        /// until the last segment has been sucessfully retrieved and the download has been cleanly as 
        /// well as formally closed as stated in the EbicsSpec.
        /// </summary>
        /// <param name="paramSuccess"></param>
        /// <param name="paramNodata"></param>
        /// <param name="dataType"></param>
        /// <param name="isPrimaryJob"></param>
        /// <returns></returns>
        public async Task<GenericDownloadRc> DownloadStandardOrderAsync(bool paramSuccess, bool paramNodata, DataType dataType, bool isPrimaryJob = true)
        {
            // The result starts from the caller's success and no-data flags; the paths below
            // overwrite them.
            var response = new GenericDownloadRc()
            {
                Success = paramSuccess,
                Nodata = paramNodata,
                SecondJobRc = 0,
                SecondJobErrMsg = string.Empty,
                ErrMsg = string.Empty,
                DataLen = 0,
                Ack = null
            };

            // For a primary job these stay -1 and the placeholder text on every path shown,
            // because only the secondary-job branches overwrite them.
            response.SecondJobRc = -1;
            response.SecondJobErrMsg = "No second error message defined.";

            string xmlns = EbicsNameSpaces.GetEbicsXmlns(_ebicsVersion);
            string parameter = string.Empty;
            // Maps the data type to the order code sent in the request; for example DataType.MT940
            // yields "STA" and DataType.Esr yields "ZB6".
            switch (dataType)
            {
                case DataType.MT940:    //"STA":
                    parameter = "STA";
                    break;
                case DataType.Esr:      //"ZB6":
                    parameter = "ZB6";
                    break;
                case DataType.Devisen:  //"DKI":
                    parameter = "DKI";
                    break;
                case DataType.FT63:     //"ZD1":
                    parameter = "ZD1";
                    break;
                case DataType.Hac:      //"HAC":
                    parameter = "HAC";
                    break;
                case DataType.DtaOhneUnterschrift:  //"ZN1"
                    parameter = "ZN1";
                    break;
                case DataType.Dta:      //"ZN2":
                    parameter = "ZN2";
                    break;
                case DataType.MT101:     // "ZN5"
                    parameter = "ZN5";
                    break;
                case DataType.LsvPlus:     // "ZN7"
                    parameter = "ZN7";
                    break;
                // An unmapped data type fails before any network traffic: rc 9 is recorded either
                // as the job result or in the secondary fields, and the method returns at once.
                default:
                    response.Success = false;
                    response.Nodata = true;
                    response.ErrMsg = string.Format("Unknown 'dataType': {0}", dataType.ToString());
                    if (isPrimaryJob)
                    {
                        await SaveJobResult(9, response.ErrMsg, LogType.LogByBatchLogId);
                    }
                    else
                    {
                        response.SecondJobRc = 9;
                        response.SecondJobErrMsg = response.ErrMsg;
                    }
                    await FtxLogger.InfoTask(this.LogType, response.ErrMsg);
                    return response;
            }

            // The chosen encoding is passed to ParseResponse for every response handled in the
            // loop below.
            var encoding = ResponseTypeDwnldInitialisationData.ExpectedEncoding.defaultEncoding;

            switch (parameter)
            {
                case "ZZ1":
                case "ZZ2":
                case "ZZ3":
                case "ZC1":
                    encoding = ResponseTypeDwnldInitialisationData.ExpectedEncoding.Iso8859dash1;
                    break;
                default:
                    encoding = ResponseTypeDwnldInitialisationData.ExpectedEncoding.defaultEncoding;
                    break;
            }

            // Any exception from here on is caught below and turned into a failed, no-data result
            // with rc 9 and the full exception text.
            try
            {
                var clientCfg = new ClientConfiguration(this);

                var url = new Uri(_contract.Url);
                _bic = _contract.Contract.BankId;
                _name = _contract.Contract.BankName;
                _ort = _contract.Contract.BankOrt;
                _protocol = url.Scheme;
                _port = url.Port;
                _dns = url.Host;
                _path = url.PathAndQuery;
                _hostId = _contract.HostId;
                _partnerId = _contract.PartnerId;
                _userId = _contract.UserId;
                // The init state and the EBICS version are fixed here, whatever the contract
                // holds, before they are handed to the configuration.
                _initState = 99;
                _ebicsVersion = "H003";
                _useCertsAsKeys = false;
                // Bank keys count as accepted only when the contract reached the
                // Ready state; any other state passes false.
                _bankKeysAccepted = _contract.InitState == EbicsBaseContractDTO.EbicsInitState.Ready;

                // The loaded configuration supplies the HIA authentication keys used for every
                // signature below, so this must complete before the first request is built.
                await clientCfg.LoadConfigData(_bic, _name, _ort, _protocol, _port, _dns, _path, _hostId, _partnerId, _userId, _initState, _ebicsVersion, _useCertsAsKeys, _bankKeysAccepted);

                await this.FtxLogger.InfoTask(this.LogType, "DwnLd '{0}'\r\n\tPtk: {1}\r\n\tDNS/Path: {2}/{3}:{4}\r\n\tHostId: {5}\r\n\tP/U-Id: {6}/{7}\r\n\tBIC: {8}", parameter, _protocol, _dns, _path, _port, _hostId, _partnerId, _userId, _bic);

                string httpResp = null;
                ICryptoService cryptoService = null;
                int segmentNumber = 0;
                ResponseTypeDwnldInitialisationData resp = null;

                // Request initial download request xml
                var reqInitData = new ReqInitialisationData(this.FtxLogManager, this.LogType, _specificPlatform, _hostId, _partnerId, _userId, parameter, clientCfg, _ebicsVersion);
                // Only the first pass sends this initialisation XML; later passes send the
                // transfer XML built at the end of each pass.
                string strOutRequest = await reqInitData.CreateXml();

                // Send subject request --> response is segmented or not
                bool isLastSegment = false;
                string returnString = string.Empty;
                string transactionId = string.Empty;
                int datasize = 0;
                int requestNumber = 0;
                // Each pass posts one request and parses the bank's reply; requestNumber names the
                // archive files, so pass 1 writes Req00001.xml and Res00001.xml.
                do
                {
                    requestNumber++;
                    await this.FtxLogger.InfoTask(this.LogType, "Request message: '{0}'", strOutRequest);

                    // Bank key digests are added only while segmentNumber is still 0, which holds
                    // until the first parsed response sets it.
                    if ((parameter != "HEV") && segmentNumber == 0)
                    {
                        reqInitData.AddBankPubKeyDigests(ref strOutRequest);
                    }
                    
                    cryptoService = _specificPlatform.CryptoManager.GetCryptoService();

                    if (parameter != "HEV")
                    {
                        // The request is signed in place through the ref argument, so the posted
                        // and archived text is the signed version.
                        cryptoService.SignXmlWithMultipleFragments(false, EbicsNameSpaces.GetEbicsXmlns(this._ebicsVersion), clientCfg.KeysHiaAuth.RsaKeys, strOutRequest, ref strOutRequest);
                    }
                    await this.FtxLogger.InfoTask(this.LogType, "Request: '{0}'", strOutRequest);

                    // Validation results are only displayed; a failed check does not stop the
                    // request from being sent.
                    var parser = _specificPlatform.GetXEbicsTestManager(strOutRequest);
                    parser.AnalyseMessage(xmlns);
                    parser.DisplayDebugResult(string.Format("Validation Result: Generic Download Message '{0}' to send.", parameter));

                    // Only the archived copy gets the URL and a local timestamp as comments after
                    // the XML declaration; the posted string is unchanged, and the text is
                    // inserted only if the declaration matches exactly.
                    string xmlDecl = @"<?xml version=""1.0"" encoding=""utf-8""?>";
                    string xmlDecl2 = xmlDecl + string.Format("<!--{0}-->\r\n<!--{1}-->\r\n", url.AbsoluteUri, DateTime.Now);
                    AddFile2BatchLogItem(strOutRequest.Replace(xmlDecl, xmlDecl2), string.Format("Req{0}.xml", (requestNumber).ToString("00000")), "Ebi.001");

                    // The post is synchronous and delivers the bank's reply through the out
                    // parameter.
                    this._specificPlatform.HttpWebRequest.Post(_protocol, _dns, _port, _path, strOutRequest, out httpResp);
                    AddFile2BatchLogItem(httpResp, string.Format("Res{0}.xml", (requestNumber).ToString("00000")), "Ebi.002");

                    parser = _specificPlatform.GetXEbicsTestManager(httpResp);
                    parser.AnalyseMessage(xmlns);
                    parser.DisplayDebugResult(string.Format("Validation Result: Response on Generic Download Message '{0}.", parameter));

                    await this.FtxLogger.InfoTask(this.LogType, "Response: '{0}'", httpResp);
                    if (parameter == "HEV")
                    {
                        response.ErrMsg = string.Empty;
                        return response;
                    }

                    //Load response send by bank
                    if (resp == null)
                    {
                        // The response object is created once and refilled with LoadResponseXml on
                        // later passes, so every segment is parsed by the same instance.
                        resp = new ResponseTypeDwnldInitialisationData(_specificPlatform, httpResp, clientCfg, _hostId, _ebicsVersion);
                    }
                    else
                    {
                        resp.LoadResponseXml(httpResp);
                    }

                    resp.ParseResponse(encoding);

                    // An empty SignProofString is logged as a good signature; otherwise the signed
                    // fragment is logged.
                    if (string.IsNullOrEmpty(resp.SignProofString))
                    {
                        await this.FtxLogger.InfoTask(this.LogType, "Signature: OK");
                    }
                    else
                    {
                        await this.FtxLogger.InfoTask(this.LogType, "Signed Fragment: '{0}'", resp.SignProofString);
                    }

                    // Return code, transaction id, data size, segment number and the last-segment
                    // flag are all taken from this result and drive the loop condition.
                    var rc = await DisplayResponseDetRc(resp, parameter);

                    returnString = rc.ReturnString;
                    transactionId = rc.TransactionId;
                    datasize = rc.Datasize;
                    segmentNumber = rc.SegmentNumber;
                    isLastSegment = rc.IsLastSegment;

                    response.DataLen = datasize;
                    // Ack keeps the last non-null value seen, so a later segment without one does
                    // not clear it.
                    if (rc.Ack != null) response.Ack = rc.Ack;

                    // Ein Segment erwartet wurde, dann muss die Transfer-Anfrage gebaut werden.
                    if (!isLastSegment && Convert.ToInt32(returnString) == 0 && !string.IsNullOrEmpty(transactionId))
                    {
                        // build response to previous respons
                        strOutRequest = await reqInitData.CreateTransferXML(transactionId, (segmentNumber + 1), rc.NumSegments);
                    }
                    else
                    {
                        // Leaving here without a last segment still reaches the return-code check
                        // below, which decides whether a receipt is sent.
                        break;
                    }
                }
                while (!isLastSegment);

                // A nonzero return code or a missing transaction id ends the download without a
                // receipt; "090005" counts as success with no data (rc 1), and any other code is a
                // failure (rc 9).
                if ((Convert.ToInt32(returnString) != 0) || (string.IsNullOrEmpty(transactionId)))
                {
                    response.Success = (returnString == "090005"); // 090005 = no data available
                    response.Nodata = true;
                    response.ErrMsg = GetEbicsErrorText(returnString);

                    if (isPrimaryJob)
                    {
                        await SaveJobResult(response.Success ? 1 : 9, response.ErrMsg, LogType.LogByBatchLogId);
                    }
                    else
                    {
                        response.SecondJobRc = response.Success ? 1 : 9;
                        response.SecondJobErrMsg = response.ErrMsg;
                    }

                    await FtxLogger.InfoTask(this.LogType, response.ErrMsg);

                    return response;
                }

                // send TransferReceipt
                var reqConfirm = new ReqConfirmationData(FtxLogManager, FtxLogType, _specificPlatform, _hostId, transactionId, clientCfg, _ebicsVersion);
                strOutRequest = await reqConfirm.CreateXml();

                cryptoService = _specificPlatform.CryptoManager.GetCryptoService();
                // The receipt is signed with the same authentication keys as the download
                // requests.
                cryptoService.SignXmlWithMultipleFragments(false, EbicsNameSpaces.GetEbicsXmlns(this._ebicsVersion), clientCfg.KeysHiaAuth.RsaKeys, strOutRequest, ref strOutRequest);
                var xmlParser = _specificPlatform.GetXEbicsTestManager(strOutRequest);
                xmlParser.AnalyseMessage(xmlns);
                xmlParser.DisplayDebugResult(string.Format("Validation Result: Generic Download Confirm Message on '{0}' to send.", parameter));

                string xmlDecl2b = @"<?xml version=""1.0"" encoding=""utf-8""?>";
                string xmlDecl2c = xmlDecl2b + string.Format("<!--{0}-->\r\n<!--{1}-->\r\n", url.AbsoluteUri, DateTime.Now);
                // The pre-increment continues the file numbering, so after three download passes
                // the receipt is archived as Req00004.xml.
                AddFile2BatchLogItem(strOutRequest.Replace(xmlDecl2b, xmlDecl2c), string.Format("Req{0}.xml", (++requestNumber).ToString("00000")), "Ebi.001");

                // The receipt response is validated and archived, but its content is not
                // inspected; success is set next whatever the bank answers.
                _specificPlatform.HttpWebRequest.Post(_protocol, _dns, _port, _path, strOutRequest, out httpResp);
                AddFile2BatchLogItem(httpResp, string.Format("Res{0}.xml", (requestNumber).ToString("00000")), "Ebi.002");
                xmlParser = _specificPlatform.GetXEbicsTestManager(httpResp);
                xmlParser.AnalyseMessage(xmlns);
                xmlParser.DisplayDebugResult(string.Format("Validation Result: Response on Generic Confirm Download Message on '{0}.", parameter));

                // Reaching this point means data was fetched and the receipt was posted, so the
                // result reports success with data.
                response.Success = true;
                response.Nodata = false;

                if (isPrimaryJob)
                {
                    // A primary job records rc 1 with the EBICS OK text; a secondary job carries
                    // the same values back in the result instead.
                    await SaveJobResult(1, "000000 (EBICS_OK)", LogType.LogByBatchLogId);
                }
                else
                {
                    response.SecondJobRc = 1;
                    response.SecondJobErrMsg = "000000 (EBICS_OK)";
                }

                await FtxLogger.InfoTask(this.LogType, "Daten erfolgreich abgeholt und über 'transactionId' betätigt.");
                return response;
            }
            catch (Exception exc)
            {
                // The caught exception replaces any partial success; the data length and Ack
                // collected so far stay in the result.
                response.Success = false;
                response.Nodata = true;
                response.ErrMsg = string.Format("Error: {0}", exc.ToString());
            }

            // Reached only from the catch; a primary job saves rc 9, a secondary job returns it.
            if (isPrimaryJob)
            {
                await SaveJobResult(9, response.ErrMsg, LogType.LogByBatchLogId);
            }
            else
            {
                response.SecondJobRc = 9;
                response.SecondJobErrMsg = response.ErrMsg;
            }
            await FtxLogger.InfoTask(this.LogType, response.ErrMsg);
            return response;
        }

    } // class

} // namespace

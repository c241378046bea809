/*
 * Uploads a local file to a bank over EBICS in two round trips and reports the outcome in a
 * GenericUploadRc. First it maps the data type to an order type code and copies the contract's
 * connection settings into fields and a ClientConfiguration. It then signs the file and posts an
 * initialisation request, whose response must carry a transaction id. Next it builds a transfer
 * request from that id and the transaction key made for the first request, signs and posts it, and
 * checks the response the same way. Each request and response is copied into the batch log, and
 * failures are saved with job result code 9 and returned rather than thrown, except for MT100.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Runtime.ExceptionServices;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    public partial class
        EbicsStandardob : JobBase
    {
        /// <summary>
        /// General upload method.
        /// </summary>
        public async new Task<GenericUploadRc> UploadExecute(string uploadFile, DataType dataType)
        {
            // First of all, assure the file does exist.
            //  - - - - - - - - - - - - - - - - - - - - - - - - - - - -
            GenericUploadRc returnCode = new GenericUploadRc { Success = false, ErrMsg = string.Empty };
            // Computed from the version field's value on entry, before the try block sets it; it
            // is used only for the message validation calls further down.
            string ebicsXmlnsVersion = EbicsNameSpaces.GetEbicsXmlns(this._ebicsVersion);

            string requestType = string.Empty;

            // Checked before anything else, so a missing file ends the job with code 9 without
            // touching the network or the keys.
            if (!(await this._specificPlatform.FileManager.Exists(uploadFile)))
            {
                // Every early failure follows the same pattern: set Success to false, build
                // ErrMsg, save it with code 9 and return at once.
                returnCode.Success = false;
                returnCode.ErrMsg = string.Format("Cannot find file '{0}'.", uploadFile);
                await this.SaveJobResult(9, returnCode.ErrMsg, this.LogType);
                return returnCode;
            }

            // Maps the caller's data type to the three-letter EBICS order type sent in both
            // requests; for example, DataType.Pain001 becomes "XE2".
            switch (dataType)
            {
                case Contracts.BankProtocols.Ebics.DataType.DtaOhneUnterschrift:
                    requestType = "XKC";
                    break;

                case DataType.Dta:
                    requestType = "XKD";
                    break;

                case DataType.MT100:
                    // This throw sits outside the try block below, so the exception reaches the
                    // caller directly and no job result is saved for it.
                    throw new Exception("MT100 is not a supported format.");

                case DataType.MT101:
                    requestType = "RFT";
                    break;

                case DataType.LsvPlus:
                    requestType = "XL1";
                    break;

                case Contracts.BankProtocols.Ebics.DataType.Pain001:
                    requestType = "XE2";
                    break;

                case Contracts.BankProtocols.Ebics.DataType.Pain008:
                    requestType = "XE3";
                    break;

                case DataType.DtAusIzv:
                    requestType = "IZV";
                    break;

                case DataType.DtAusDte:
                    requestType = "DTE";
                    break;

                case DataType.DtAusIzg:
                    requestType = "IZG";
                    break;

                case DataType.DtAusIzl:
                    requestType = "IZL";
                    break;

                case DataType.DtAusEcs:
                    requestType = "ECS";
                    break;

                case DataType.DtAusPoz:
                    requestType = "POZ";
                    break;

                case DataType.DtAusDtv:
                    requestType = "DTV";
                    break;

                // A data type without a mapping is reported as a failure result instead of an
                // exception.
                default:
                    returnCode.Success = false;
                    returnCode.ErrMsg = string.Format("Unknown 'dataType': {0}", dataType.ToString());
                    await this.SaveJobResult(9, returnCode.ErrMsg, this.LogType);
                    return returnCode;
            }

            // Only for error control: Wrap our code in a try-catch block and finish the task if
            //      any exception raises.
            ExceptionDispatchInfo capturedException = null;
            // Failures inside this block are caught below and turned into a failure result, so the
            // method returns normally instead of throwing.
            try
            {
                // Configure the client side of the Ebics interface (recall the key files
                //      used).
                // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                ClientConfiguration getIniMethodConfiguration = new ClientConfiguration(this);
                // The contract URL is split into the parts that HttpWebRequest.Post takes
                // separately. If the URL has no port, Uri.Port yields the scheme's default, for
                // example 443 for https.
                Uri contractUri = new Uri(this._contract.Url);
                this._bic = this._contract.Contract.BankId;
                this._name = this._contract.Contract.BankName;
                this._ort = this._contract.Contract.BankOrt;
                this._protocol = contractUri.Scheme;
                this._port = contractUri.Port;
                this._dns = contractUri.Host;
                this._path = contractUri.PathAndQuery;
                this._hostId = this._contract.HostId;
                this._partnerId = this._contract.PartnerId;
                this._userId = this._contract.UserId;
                // These fixed values override whatever the fields held before, so every later
                // step, including both namespace lookups, uses version "H003".
                this._initState = 99;
                this._ebicsVersion = "H003";
                this._useCertsAsKeys = false;
                // The bank keys count as accepted only when the contract's init state is exactly
                // Ready.
                this._bankKeysAccepted = (this._contract.InitState ==
                    EbicsBaseContractDTO.EbicsInitState.Ready);
                // Must finish before KeysIni and KeysHiaAuth are read below, since those key sets
                // come from this configuration.
                await getIniMethodConfiguration.LoadConfigData(
                    this._bic,
                    this._name,
                    this._ort,
                    this._protocol,
                    this._port,
                    this._dns,
                    this._path,
                    this._hostId,
                    this._partnerId,
                    this._userId,
                    this._initState,
                    this._ebicsVersion,
                    this._useCertsAsKeys,
                    this._bankKeysAccepted);

                // Logs the connection target in one entry; the placeholders follow the argument
                // order, so {2}/{3}:{4} prints DNS, path and port.
                await this.FtxLogger.InfoTask(this.LogType, 
                    "UpLd '{0}'\r\n" +
                    "\tPtk: {1}\r\n" +
                    "\tDNS/Path: {2}/{3}:{4}\r\n" +
                    "\tHostId: {5}\r\n" +
                    "\tP/U-Id: {6}/{7}\r\n" +
                    "\tBIC: {8}", 
                    requestType,
                    this._protocol, this._dns, this._path, this._port,
                    this._hostId,
                    this._partnerId,
                    this._userId,
                    this._bic);
                // Reused as the out target of both Post calls.
                string responseMessage = string.Empty;

                // Finally! Load the OrderData matching the order to execute.
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                ICryptoService cryptoService = this._specificPlatform.CryptoManager.GetCryptoService();
                // Signs the whole upload file with the KeysIni RSA keys. The resulting signature
                // document travels with the file in the first request.
                string signDataUpLoadFile = cryptoService.GetFileSignatureDataDoc(
                    uploadFile,
                    this._partnerId,
                    this._userId,
                    getIniMethodConfiguration.KeysIni.RsaKeys);

                // The order type code chosen above goes into the request, so both round trips
                // carry the same order type.
                ReqInitialisationData requestOrderData = new ReqInitialisationData(this.FtxLogManager, this.FtxLogType,
                    this._specificPlatform, this._hostId, this._partnerId, this._userId,
                    requestType.ToString(), getIniMethodConfiguration, this._ebicsVersion);
                // This overload takes the file and its signature; the transfer step below uses a
                // different overload that takes a transaction id and key.
                requestOrderData.LoadUploadData(uploadFile, signDataUpLoadFile);

                // Create the main part of the request in Ebics's namespace
                //  (down to 'authenticate="true"'). The plug in this fragment
                //  the missing parts (from 'any' down to '/header/static. In
                //  doing that, we write the signature in, too....
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                string requestMessage = await requestOrderData.CreateXml();

                // Resolved after the version was fixed to "H003", so it can differ from
                // ebicsXmlnsVersion computed at entry.
                string contractXmlns = EbicsNameSpaces.GetEbicsXmlns(this._ebicsVersion);

                // Now, remember the order Ebics request storved in 'requestMessage' only contains
                //  the unique bank public key digest and the 'SignatureValue`-placeholder to put the
                //  authentication signature in. This step is done by 'SignXmlWithMultipleFragments();
                //  visit the service to see its functionality.
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                requestOrderData.AddBankPubKeyDigests(ref requestMessage);
                // Taken from the first request object and kept, because the transfer request below
                // is built by a new object that must reuse the same key.
                IAES transactionKey = requestOrderData.GetTransactionKey();
                // Signs the request with the KeysHiaAuth keys and writes the signed XML back into
                // requestMessage through the ref parameter.
                cryptoService.SignXmlWithMultipleFragments(
                    false,
                    contractXmlns,
                    getIniMethodConfiguration.KeysHiaAuth.RsaKeys,
                    requestMessage,
                    ref requestMessage);

                // The full signed request goes into the info log.
                await this.FtxLogger.InfoTask(this.LogType,
                    string.Format("Request message: '{0}'", requestMessage));

                // Send the message...
                //  - - - - - - - - - - - - - - - - - - - - - - - -
                IXEbicsTestManager x = this._specificPlatform.GetXEbicsTestManager(requestMessage);
                // Validates the outgoing message against the entry-time namespace and only prints
                // the result; nothing here stops the send if validation fails.
                x.AnalyseMessage(ebicsXmlnsVersion);
                x.DisplayDebugResult(string.Format("Validation Result: Generic Upload Message '{0}' to send.", requestType));
                // The declaration string is matched literally, so the comment insertion below only
                // happens if the message starts with exactly this text.
                string xmlVersion = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // Builds a copy of the declaration followed by two XML comments holding the
                // endpoint URI and the local send time.
                string xmlVersionComment = xmlVersion + string.Format("<!--{0}-->\r\n<!--{1}-->\r\n", contractUri.AbsoluteUri, DateTime.Now);
                // Numbers the logged file pairs. With 1 and the "00000" format, the first pair is
                // Req00001.xml and Res00001.xml.
                int fileCount = 1;
                // Only the logged copy gets the URI and time comments; the message actually posted
                // on the next line is unchanged.
                this.AddFile2BatchLogItem(requestMessage.Replace(xmlVersion, xmlVersionComment), string.Format("Req{0}.xml", fileCount.ToString("00000")), "Ebi.001");
                // A blocking call that hands back the bank's reply through the out parameter.
                this._specificPlatform.HttpWebRequest.Post(
                    this._protocol, this._dns, this._port, this._path,
                    requestMessage, out responseMessage);
                // Logged before any validation or parsing, so the raw reply is kept even if
                // parsing throws.
                this.AddFile2BatchLogItem(responseMessage, string.Format("Res{0}.xml", fileCount.ToString("00000")), "Ebi.002");

                // ... and get an answer and check this answer. In case of any error,
                //      cancel operation at once...
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                x = this._specificPlatform.GetXEbicsTestManager(responseMessage);
                // As with the request, the validation result is only displayed and does not
                // control the flow.
                x.AnalyseMessage(ebicsXmlnsVersion);
                x.DisplayDebugResult(string.Format("Validation Result: Response on Generic Upload Message '{0}.", requestType));

                // Create the response parser...
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                ResponseTypeUpldInitialisationData responseParser = new ResponseTypeUpldInitialisationData(
                    this._specificPlatform, responseMessage, getIniMethodConfiguration, this._hostId, this._ebicsVersion);

                // Parse and check the response. Abort on any error...
                // Do not forget to catch ZALVIRIA signature fragment!
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                responseParser.ParseResponse();
                // An empty SignProofString is logged as "Signature: OK"; otherwise the signed
                // fragment text is logged. Either way processing continues.
                if (string.IsNullOrEmpty(responseParser.SignProofString))
                {
                    await this.FtxLogger.InfoTask(this.LogType, "Signature: OK");
                }
                else
                {
                    await this.FtxLogger.InfoTask(this.LogType,
                        string.Format("Signed Fragment: '{0}'",
                        responseParser.SignProofString));
                }

                string ebicsReturnCode;
                string transactionId;
                int ebicsMiddleareturnCode;
                // DisplayResponseDetail returns the EBICS return code and supplies the transaction
                // id and middleware return code through out parameters.
                ebicsReturnCode = this.DisplayResponseDetail(out transactionId, out ebicsMiddleareturnCode, responseParser);

                // No transaction id means the bank did not open an upload transaction. The job
                // fails with the return code, header report text and header code in ErrMsg, and
                // the transfer step never runs.
                if (string.IsNullOrEmpty(transactionId))
                {
                    returnCode.Success = false;
                    returnCode.ErrMsg = string.Format("Upload error: {0} {1} (Header rc: {2})",
                        ebicsReturnCode, responseParser.GetHeaderReportText(), responseParser.GetHeaderRc());
                    await this.SaveJobResult(9, returnCode.ErrMsg, this.FtxLogType);
                    // This return inside the try leaves capturedException null, so the finally
                    // block does not save the result a second time.
                    return returnCode;
                }

                // STEP 2) Transmission...
                // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                requestOrderData = new ReqInitialisationData(this.FtxLogger, this.FtxLogType, this._specificPlatform, this._hostId, this._partnerId, this._userId,
                    requestType.ToString(), getIniMethodConfiguration, this._ebicsVersion);
                // Loads the file again, this time with the transaction id from the first response,
                // the stored transaction key and the value 1.
                requestOrderData.LoadUploadData(uploadFile, transactionId, transactionKey, 1);

                // Generate XML. Only the missing parts (real certificate, digests, pub key, numSegments) getting into the request
                //  (body area missing, including 'transfer-receipt').
                // - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                requestMessage = await requestOrderData.CreateXml();

                // Request message XML is ready. Sign the <original> portion of the XML document and assign result digest to ds:DigestValue
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                cryptoService = this._specificPlatform.CryptoManager.GetCryptoService();
                // Signs in the same way as the first request, with a fresh crypto service and the
                // namespace for "H003".
                cryptoService.SignXmlWithMultipleFragments(
                    false,
                    EbicsNameSpaces.GetEbicsXmlns(this._ebicsVersion),
                    getIniMethodConfiguration.KeysHiaAuth.RsaKeys,
                    requestMessage,
                    ref requestMessage);

                x = this._specificPlatform.GetXEbicsTestManager(requestMessage);
                x.AnalyseMessage(ebicsXmlnsVersion);
                x.DisplayDebugResult(string.Format("Validation Result: Request Transfer Message Tr.ID'{0}.", transactionId));

                // Send the message...
                //  - - - - - - - - - - - - - - - - - - - - - - - -
                xmlVersion = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                xmlVersionComment = xmlVersion + string.Format("<!--{0}-->\r\n<!--{1}-->\r\n", contractUri.AbsoluteUri, DateTime.Now);
                // ++fileCount raises the counter to 2 before formatting, so this pair is logged as
                // Req00002.xml and Res00002.xml.
                this.AddFile2BatchLogItem(requestMessage.Replace(xmlVersion, xmlVersionComment), string.Format("Req{0}.xml", (++fileCount).ToString("00000")), "Ebi.001");
                // Posted to the same endpoint as the first request.
                this._specificPlatform.HttpWebRequest.Post(
                    this._protocol, this._dns, this._port, this._path,
                    requestMessage, out responseMessage);
                this.AddFile2BatchLogItem(responseMessage, string.Format("Res{0}.xml", fileCount.ToString("00000")), "Ebi.002");

                // ... and get an answer and check this answer. In case of any error,
                //      cancel operation at once...
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                x = this._specificPlatform.GetXEbicsTestManager(responseMessage);
                x.AnalyseMessage(ebicsXmlnsVersion);
                x.DisplayDebugResult(string.Format("Validation Result: Response Transfer Message Tr.ID'{0}.", transactionId));

                // Create the response parser...
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                responseParser = new ResponseTypeUpldInitialisationData(
                    this._specificPlatform, responseMessage, getIniMethodConfiguration, this._hostId, this._ebicsVersion);

                // Parse and check the response. Abort on any error...
                // Do not forget to catch ZALVIRIA signature fragment!
                //  - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
                responseParser.ParseResponse();
                // Handled the same way as the first response: the outcome is logged but does not
                // stop the job.
                if (string.IsNullOrEmpty(responseParser.SignProofString))
                {
                    await this.FtxLogger.InfoTask(this.LogType, "Signature: OK");
                }
                else
                {
                    await this.FtxLogger.InfoTask(this.LogType,
                        string.Format("Signed Fragment: '{0}'",
                        responseParser.SignProofString));
                }

                // The transaction id is overwritten with the value from the transfer response,
                // which is what the next check looks at.
                ebicsReturnCode = this.DisplayResponseDetail(out transactionId, out ebicsMiddleareturnCode, responseParser);

                // An empty id here fails the job after the data was already sent, with the same
                // message format as the first check.
                if (string.IsNullOrEmpty(transactionId))
                {
                    returnCode.Success = false;
                    returnCode.ErrMsg = string.Format("Upload error: {0} {1} (Header rc: {2})",
                        ebicsReturnCode, responseParser.GetHeaderReportText(), responseParser.GetHeaderRc());
                    await this.SaveJobResult(9, returnCode.ErrMsg, this.FtxLogType);
                    return returnCode;
                }

                // Reached only when both responses carried a transaction id.
                returnCode.Success = true;

                // A success result with code 1 is saved only when the contract's bank id is not
                // "230"; for that id only the log entry below records the success.
                if (this._contract.Contract.BankId != "230")
                {
                    await this.SaveJobResult(1, "000000 (EBICS_OK)", this.FtxLogType);
                }

                await this.FtxLogger.InfoTask(this.LogType,
                    "Datei erfolgreich übermittelt und über 'transactionId' betätigt.");
            }
            catch (Exception ex)
            {
                // The exception is captured rather than rethrown, so the caller sees it only as
                // ErrMsg, which holds ex.ToString() with the stack trace.
                capturedException = ExceptionDispatchInfo.Capture(ex);
                returnCode.Success = false;
                returnCode.ErrMsg = string.Format("Error: {0}", ex.ToString());
            }
            finally
            {
                // True only when the catch block ran. Failures that returned inside the try
                // already saved their own result, and a successful run saves nothing more here.
                if (capturedException != null && capturedException.SourceException != null)
                {
                    await this.SaveJobResult(9, returnCode.ErrMsg, this.FtxLogType);
                }
            }

            // Reached after a caught exception (Success false) or after a full upload (Success
            // true).
            return returnCode;
        }
    }
}

/*
 * Uploads a file, or a signature over a hash or a blank, to the bank as one EBICS upload
 * transaction and records the outcome as the job result. The public overload turns a DataType into
 * an order type, with the bank code and the dialect deciding some of the mappings, and then calls
 * the transaction overload. A second private overload calls that same transaction overload with a
 * raw order type. The transaction overload reads the contract from the configuration database,
 * builds the signature data and sends a signed initialisation request. It then sends segments
 * under the returned transaction id until the bank marks the last one. Every outcome is reported
 * through the ref flags success and nodata, a saved job result and the log, and the returned
 * string holds the error text or is empty.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using NorviVo.RenvonorPartnerEbics1;
namespace NorviVo
{
    internal partial class ClassEClientJob1
    {
        /// <summary>
        /// Maps a DataType to an upload order type. The file must exist, except for HVE, HVS and
        /// SPR, which sign a hash or a blank instead of a file.
        /// </summary>
        internal string GenericUpload(DataType dataType, ref bool success, ref bool nodata, bool saveJobResult)
        {
            string errorMsg = string.Empty;
            string orderType = string.Empty;
            // filename is the job's upload file; it may be blank only for HVE, HVS and SPR, which
            // sign something other than a file.
            string checkFilename = this.filename;
            string fdlFileformat = string.Empty;
            // Set only for GT836 and MTD10; it reaches the request constructor as
            // uploadWithTransportSignatureOnly.
            bool requestTransportSignatureOnly = false;
            string countryCode;
            // The dialect and the country code both come from the bank code bc; countryCode is
            // passed on to the request unchanged, and the dialect decides the DTA mapping below.
            EbicsDialect ebicsDialect = ClassFrenchDialect.GetEbicsDialect(this.bc, out countryCode);
            // For any type other than HVE, HVS and SPR, a missing file ends the upload here with
            // success false and nodata true; File.Exists also returns false for a null or empty
            // name, so a blank filename fails here too.
            if (dataType != DataType.EbicsHve &&
                dataType != DataType.EbicsHvs &&
                dataType != DataType.EbicsSpr &&
                !File.Exists(checkFilename))
            {
                success = false;
                nodata = true;
                errorMsg = string.Format("Cannot find file '{0}'.", checkFilename);
                this.SaveJobResult(SubJobRcError, errorMsg);
                WriteLog(errorMsg);
                return errorMsg;
            }

            // Each case only picks orderType and, for French FUL uploads, the file format; no
            // request is built until the final call.
            switch (dataType)
            {
                case DataType.Dta:
                    if (ebicsDialect == EbicsDialect.french)
                    {
                        orderType = "FUL";
                        fdlFileformat = ClassFrenchDialect.GetEbicsFxlFileFormat(bc, DataType.Dta);
                    }
                    else
                    {
                        // Outside the French dialect, only bank code 8525 uses DTA; every other
                        // bank uses XKD.
                        switch (this.bc)
                        {
                            case 8525:
                                orderType = "DTA";
                                break;
                            default:
                                orderType = "XKD";
                                break;
                        }
                    }

                    break;
                case DataType.MT100:
                    // This throws instead of returning an error, and the throw happens outside the
                    // transaction overload's try, so it reaches the caller without a saved job
                    // result.
                    throw new Exception("MT100 is not a supported format.");

                case DataType.MT101:
                    orderType = "RFT";
                    break;
                // GT836 and MTD10 always map to FUL with a French file format, whatever dialect
                // the bank code reports.
                case DataType.GT836:
                    orderType = "FUL";
                    fdlFileformat = ClassFrenchDialect.GetEbicsFxlFileFormat(bc, DataType.GT836);
                    // These French FUL uploads are sent with the transport signature only.
                    requestTransportSignatureOnly = true;
                    break;
                case DataType.MTD10:
                    orderType = "FUL";
                    fdlFileformat = ClassFrenchDialect.GetEbicsFxlFileFormat(bc, DataType.MTD10);
                    requestTransportSignatureOnly = true;
                    break;
                case DataType.DtaEil:
                    orderType = "XKE";
                    break;
                case DataType.DtaDispo:
                    orderType = "XKF";
                    break;
                case DataType.DtaTest:
                    orderType = "XKT";
                    break;
                case DataType.DtaEinzel:
                    orderType = "XKG";
                    break;
                case DataType.DtaEinzelExpress:
                    orderType = "XKH";
                    break;
                case DataType.DtaOhneUnterschrift:
                    orderType = "XKC";
                    break;
                case DataType.LsvPlus:
                    orderType = "XL1";
                    break;
                case DataType.pain001_ch:
                    orderType = "XE2";
                    break;
                case DataType.pain001_001_003_xic:
                    // Bank code 8710 sends 001.001.03 as XE2 instead of XIC.
                    switch (this.bc)
                    {
                        case 8710:
                            orderType = "XE2";
                            break;
                        default:
                            orderType = "XIC";
                            break;
                    }

                    break;
                // Both pain.001 variants share the order type CCT.
                case DataType.pain001_003_03_cct:
                case DataType.pain001_001_003:
                    orderType = "CCT";
                    break;
                case DataType.pain008:
                    orderType = "XE3";
                    break;
                // Here the order type comes from the job detail, but the file check above has
                // already required a file.
                case DataType.UploadUsingJobDetail:
                    orderType = this.GetOrderTypeFromJobDetail();
                    break;
                case DataType.DtAus_IZV:
                    orderType = "IZV";
                    break;
                case DataType.DtAus_DTE:
                    orderType = "DTE";
                    break;
                case DataType.DtAus_IZG:
                    orderType = "IZG";
                    break;
                case DataType.DtAus_IZL:
                    orderType = "IZL";
                    break;
                case DataType.DtAus_ECS:
                    orderType = "ECS";
                    break;
                case DataType.DtAus_POZ:
                    orderType = "POZ";
                    break;
                case DataType.DtAus_DTV:
                    orderType = "DTV";
                    break;
                case DataType.DtAzv_AZV:
                    orderType = "AZV";
                    break;
                case DataType.UbsFz01:
                    orderType = "XYA";
                    break;
                case DataType.EbicsSpr:
                    orderType = "SPR";
                    break;
                case DataType.EbicsHve:
                    orderType = "HVE";
                    break;
                case DataType.EbicsHvs:
                    orderType = "HVS";
                    break;
                // A DataType without a case is refused before any contract data is read.
                default:
                    success = false;
                    nodata = true;
                    errorMsg = string.Format("Unknown 'dataType': {0}", dataType.ToString());
                    this.SaveJobResult(SubJobRcError, errorMsg);
                    WriteLog(errorMsg);
                    return errorMsg;
            }

            // fdlFileformat stays empty and requestTransportSignatureOnly stays false except where
            // a case above set them.
            return this.GenericUpload(ebicsDialect, orderType, fdlFileformat, countryCode, requestTransportSignatureOnly, ref success, ref nodata, saveJobResult);
        }

        /// <summary>
        /// Raw order-type overload: German dialect, country "DE", full signature.
        /// </summary>
        private string GenericUpload(string orderType, ref bool success, ref bool nodata, bool saveJobResult)
        {
            // This path has no DataType file check of its own; the transaction overload checks the
            // file by order type instead.
            bool requestTransportSignatureOnly = false;
            return this.GenericUpload(EbicsDialect.german, orderType, string.Empty, "DE", requestTransportSignatureOnly, ref success, ref nodata, saveJobResult);
        }

        /// <summary>
        /// One EBICS upload transaction: signature data, initialisation, then encrypted segments
        /// until the bank marks the last one.
        /// </summary>
        private string GenericUpload(EbicsDialect ebicsDialect, string orderType, string fdlFileformat, string countryCode, bool uploadWithTransportSignatureOnly, ref bool success, ref bool nodata, bool saveJobResult)
        {
            string errorMsg = string.Empty;
            string checkFilename = this.filename;
            // The ZVDF log name depends only on the day of the month, so on day 7 it is
            // ZVDF_07.Log.Txt under logPath, and the same file is used again the next month. The
            // field is set only while it is still empty.
            if (string.IsNullOrEmpty(this.zvdfLog))
            {
                this.zvdfLog = Path.Combine(this.logPath, string.Format("ZVDF_{0}.Log.Txt", DateTime.Today.Day.ToString("00")));
            }

            // This is the same exemption as in the DataType overload, but it is keyed on the order
            // type string, so callers that pass a raw order type are checked as well.
            if (orderType != "HVE" &&
                orderType != "HVS" &&
                orderType != "SPR" &&
                !File.Exists(checkFilename))
            {
                success = false;
                nodata = true;
                errorMsg = string.Format("Cannot find file '{0}'.", checkFilename);
                this.SaveJobResult(SubJobRcError, errorMsg);
                WriteLog(errorMsg);
                return errorMsg;
            }

            // An exception from reading the contract, signing, posting or parsing ends in the
            // catch at the end, which saves the error.
            try
            {
                string bic, ptk, dns, warn, hst, clientUid, bankUid, ebicsVersion;
                SignVersion signVersion;
                string logPathZvdf = Path.Combine(this.logPath, string.Format("ZVDF_{0}.Log.Txt", DateTime.Today.Day.ToString("00")));
                int port;
                // The client configuration supplies the contract parameters and the three key sets
                // used for signing below.
                ClassClientConfiguration currentConfig = this.ReadDatabase();
                int initState;
                // The log entry and the initState check run only when GetContractParameters
                // returns true; the out values feed the request headers and every HTTP post.
                if (currentConfig.GetContractParameters(logPathZvdf, out bic, out ptk, out dns, out warn, out port, out hst, out clientUid, out bankUid, out initState, out ebicsVersion, out signVersion))
                {
                    WriteLog(string.Format(
                        "UpLd '{0}'\r\n\tPtk: {1}\r\n\tDNS/Path: {2}/{3}:{4}\r\n\tHostId: {5}\r\n\tP/U-Id: {6}/{7}\r\n\tBIC: {8}\r\n\tSign Version: {9}",
                        orderType,
                        ptk,
                        dns,
                        warn,
                        port,
                        hst,
                        clientUid,
                        bankUid,
                        bic,
                        signVersion.ToString()));

                    // Only initialisation state 5 allows uploads, the same rule as for downloads.
                    if (initState != 5)
                    {
                        success = false;
                        nodata = true;
                        errorMsg = string.Format("Invalid 'initState': {0}", initState);
                        this.SaveJobResult(SubJobRcError, errorMsg);
                        WriteLog(errorMsg);
                        return errorMsg;
                    }
                }

                string requestDocument;
                string responseDocument = string.Empty;
                // A single signer, built from the INI, authentication and encryption keys,
                // produces the signature data document eus on all three paths.
                ClassSignFile filesSignWithCurrentBankSignedByEbicsTs = new ClassSignFile(currentConfig.keysIni, currentConfig.keysHiaAuth, currentConfig.keysHiaCryp);
                string eus = string.Empty;

                // Only a blank filename takes the HVE, HVS or SPR signature path. For other order
                // types with a blank name, eus stays empty.
                if (string.IsNullOrWhiteSpace(checkFilename))
                {
                    switch (orderType)
                    {
                        case "SPR":
                            string handlePartUploadfileWithHashOneBlankOnly = string.Empty;
                            bool isByteArray = false;
                            // The contract's signVersion decides what is signed; any value other
                            // than A005 or A006 throws, and the catch below saves it as a general
                            // error.
                            switch (signVersion)
                            {
                                case SignVersion.A005:
                                    // SPR signs a single blank: A005 signs its bytes and A006 its
                                    // hash, but the document is built with A006 in both cases.
                                    handlePartUploadfileWithHashOneBlankOnly = filesSignWithCurrentBankSignedByEbicsTs.GetOneBlankByteArray();
                                    isByteArray = true;
                                    break;
                                case SignVersion.A006:
                                    handlePartUploadfileWithHashOneBlankOnly = filesSignWithCurrentBankSignedByEbicsTs.GetHashOfOneBlank();
                                    isByteArray = false;
                                    break;
                                default:
                                    throw new Exception(string.Format("Unknown signature version: '{0}'.", signVersion));
                            }

                            eus = filesSignWithCurrentBankSignedByEbicsTs.GetFileSignatureDataDoc(clientUid, bankUid, SignVersion.A006, handlePartUploadfileWithHashOneBlankOnly, hst, isByteArray);
                            break;

                        case "HVE":
                        case "HVS":
                            // HVE and HVS sign the hash given as <hash value="..."/> in the job's
                            // FTXPARAM XML.
                            string insteadFileHash = this.GetValueFromParameters("hash", string.Empty);
                            // A missing or blank hash parameter ends the job here, because there
                            // is then nothing to sign.
                            if (string.IsNullOrWhiteSpace(insteadFileHash))
                            {
                                success = false;
                                nodata = true;
                                errorMsg = string.Format("There is no file or hash for the upload specified (order type '{0}'.", orderType);
                                this.SaveJobResult(SubJobRcError, errorMsg);
                                WriteLog(errorMsg);
                                return errorMsg;
                            }

                            // The hash is passed as text, not as a byte array, and is signed with
                            // A005.
                            eus = filesSignWithCurrentBankSignedByEbicsTs.GetFileSignatureDataDoc(clientUid, bankUid, SignVersion.A005, insteadFileHash, hst, false);
                            break;
                    }
                }
                else
                {
                    // File uploads are always signed with A005, whatever signVersion the contract
                    // reports.
                    eus = filesSignWithCurrentBankSignedByEbicsTs.GetFileSignatureDataDoc(checkFilename, clientUid, bankUid, SignVersion.A005);
                }

                string ftxParameterForAdditionalLayerInEc;
                // The job's FTX parameter string goes only into the initialisation request; the
                // segment requests below are built without it.
                this.GetFtxParam(this.jobNr, this.modemIniString, out ftxParameterForAdditionalLayerInEc);
                ClassReqInitialisationData request = new ClassReqInitialisationData(hst, clientUid, bankUid, ebicsDialect, orderType, fdlFileformat, countryCode, currentConfig, ebicsVersion, ftxParameterForAdditionalLayerInEc, true, false, uploadWithTransportSignatureOnly);
                // The steps run in a fixed order: load, create the XML, add the bank key digests,
                // then sign. The digests go in before signing so that the signed document already
                // contains them.
                request.LoadUploadData(checkFilename, eus);
                request.CreateXml(out requestDocument);
                request.AddBankPubKeyDigests(ref requestDocument);
                // The transaction key from the initialisation is reused to encrypt every transfer
                // segment.
                RijndaelManaged keySpec = request.GetTransactionKey(); // For transfer phase

                ClassXmlSigning xmlSigning = new ClassXmlSigning(
                    currentConfig.keysIni,
                    currentConfig.keysHiaAuth,
                    currentConfig.keysHiaCryp,
                    ebicsVersion);
                // SignHpbRequest replaces requestDocument with its signed form, and it is used
                // here for the upload request as well.
                xmlSigning.SignHpbRequest(requestDocument, out requestDocument);

                WriteLog(string.Format("Request message: '{0}'", requestDocument));
                // The validation only writes a debug result and nothing checks it, so the message
                // is posted whatever the result.
                ClassTestEbicsMessage1 test1 = new ClassTestEbicsMessage1(requestDocument);
                test1.AnalyseMessage();
                test1.DisplayDebugResult(string.Format("Validation Result: Generic Upload Message '{0}' to send.", orderType));

                ClassHttp httpObj1 = new ClassHttp();
                // The response replaces responseDocument; the same host, path, port and log file
                // serve every post in this transaction.
                httpObj1.Post(ptk, dns, port, warn, requestDocument, out responseDocument, -1, logPathZvdf);

                ClassTestEbicsMessage1 test2 = new ClassTestEbicsMessage1(responseDocument);
                test2.AnalyseMessage();
                test2.DisplayDebugResult(string.Format("Validation Result: Response on Generic Upload Message '{0}.", orderType));

                // The same response parser type reads both the initialisation response and each
                // segment response.
                ClassResponseTypeUpldInitialisationData responseParser = new ClassResponseTypeUpldInitialisationData(responseDocument, currentConfig, hst, ebicsVersion);
                // An empty SignProofString is logged as a valid signature; otherwise the signed
                // fragment is logged.
                responseParser.ParseResponse();
                if (string.IsNullOrEmpty(responseParser.SignProofString))
                {
                    WriteLog("Signature: OK");
                }
                else
                {
                    WriteLog(string.Format("Signed Fragment: '{0}'", responseParser.SignProofString));
                }

                string transactionId; int datasize;
                // DisplayResponseDetail returns the body return code and sets transactionId from
                // the parsed response.
                string bodyReturnCode = this.DisplayResponseDetail(orderType, out transactionId, out datasize, responseParser, ebicsVersion);
                // Without a transaction id the bank refused the upload, so the prepared upload
                // file is deleted and the error is saved.
                if (string.IsNullOrEmpty(transactionId))
                {
                    success = false;
                    nodata = true;
                    errorMsg = string.Format("Upload error: {0} {1} (Header rc: {2} {3})", bodyReturnCode, GetEbicsErrorText(bodyReturnCode), responseParser.GetHeaderRc(), responseParser.GetHeaderReportText());
                    this.SaveJobResult(SubJobRcError, errorMsg);
                    WriteLog(errorMsg);
                    request.DeletePreparedUploadFile();
                    return errorMsg;
                }

                // segmentNumber starts at 0, so the first segment request carries 1. After each
                // response it takes the segment number the response reports, and a null
                // lastSegment counts as not last. For a file in three segments the requests carry
                // 1, 2 and 3, and the loop ends after the response that marks 3 as last.
                bool? lastSegment = null;
                int segmentNumber = 0;
                do
                {
                    // Built fresh for each segment without the FTX parameter; segment numbers
                    // start at 1.
                    request = new ClassReqInitialisationData(hst, clientUid, bankUid, ebicsDialect, orderType, fdlFileformat, countryCode, currentConfig, ebicsVersion, string.Empty, true, false, uploadWithTransportSignatureOnly);
                    // Each segment request takes the transaction id from the previous response and
                    // the transaction key kept from the initialisation.
                    request.LoadUploadData(checkFilename, transactionId, keySpec, segmentNumber + 1);
                    request.CreateXml(out requestDocument);

                    xmlSigning = new ClassXmlSigning(
                        currentConfig.keysIni,
                        currentConfig.keysHiaAuth,
                        currentConfig.keysHiaCryp,
                        ebicsVersion);
                    // Every segment request gets its own signer and is signed separately.
                    xmlSigning.SignHpbRequest(requestDocument, out requestDocument);

                    ClassTestEbicsMessage1 test3 = new ClassTestEbicsMessage1(requestDocument);
                    test3.AnalyseMessage();
                    test3.DisplayDebugResult(string.Format("Validation Result: Request Transfer Message Tr.ID'{0}.", transactionId));

                    ClassHttp httpObj2 = new ClassHttp();
                    httpObj2.Post(ptk, dns, port, warn, requestDocument, out responseDocument, -1, logPathZvdf);

                    ClassTestEbicsMessage1 test4 = new ClassTestEbicsMessage1(responseDocument);
                    test4.AnalyseMessage();
                    test4.DisplayDebugResult(string.Format("Validation Result: Response Transfer Message Tr.ID'{0}.", transactionId));

                    ClassResponseTypeUpldInitialisationData responseParser2 = new ClassResponseTypeUpldInitialisationData(responseDocument, currentConfig, hst, ebicsVersion);
                    responseParser2.ParseResponse();
                    if (string.IsNullOrEmpty(responseParser2.SignProofString))
                    {
                        WriteLog("Signature: OK");
                    }
                    else
                    {
                        WriteLog(string.Format("Signed Fragment: '{0}'", responseParser2.SignProofString));
                    }

                    // transactionId is overwritten by each segment response, so the next iteration
                    // always uses the latest value.
                    bodyReturnCode = this.DisplayResponseDetail(orderType, out transactionId, out datasize, responseParser2, ebicsVersion);
                    if (string.IsNullOrEmpty(transactionId))
                    {
                        // HVE, HVS and SPR can finish without a transaction id; with both codes at
                        // 000000 this counts as success with no data.
                        if (orderType == "HVE" || orderType == "HVS" || orderType == "SPR")
                        {
                            // Both the body return code and the header return code must be 000000;
                            // the OK result is then saved whether or not saveJobResult is set.
                            if (bodyReturnCode == "000000" && responseParser2.GetHeaderRc() == "000000")
                            {
                                success = true;
                                nodata = true;
                                errorMsg = string.Empty;
                                this.SaveJobResult(SubJobRcDownloadOk, "000000 (EBICS_OK)");
                                return errorMsg;
                            }
                        }

                        // This is reached for any other order type, or when either return code
                        // differs from 000000.
                        success = false;
                        nodata = true;
                        errorMsg = string.Format("Upload error: {0} {1} (Header rc: {2} {3})", bodyReturnCode, GetEbicsErrorText(bodyReturnCode), responseParser2.GetHeaderRc(), responseParser2.GetHeaderReportText());
                        this.SaveJobResult(SubJobRcError, errorMsg);
                        WriteLog(errorMsg);
                        // The prepared file is removed on this failure as well, just as after a
                        // refused initialisation.
                        request.DeletePreparedUploadFile();
                        return errorMsg;
                    }

                    responseParser2.GetSegmentInformation(out segmentNumber, out lastSegment);
                }
                while (!lastSegment.HasValue || !lastSegment.Value);

                // After the last segment the prepared upload file is removed, and the flags report
                // that data was sent: success true and nodata false.
                request.DeletePreparedUploadFile();
                success = true;
                nodata = false;
                // When the caller asks for no result (direct UBS key), the OK result is saved
                // later by Execute after the ACK download.
                if (saveJobResult)
                {
                    this.SaveJobResult(SubJobRcDownloadOk, "000000 (EBICS_OK)");
                }

                WriteLog("Datei erfolgreich übermittelt und über 'transactionId' betätigt.");
                return string.Empty;
            }
            // ReSharper disable once CatchAllClause
            catch (Exception error)
            {
                success = false;
                nodata = true;
                errorMsg = string.Format("Error: {0}", error.ToString());
                // The error is always saved here, even when saveJobResult is false, and the
                // returned string is empty.
                this.SaveJobResult(SubJobRcError, errorMsg);
                WriteLog(errorMsg);
                return string.Empty;
            }
        }
    }
}

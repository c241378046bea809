/*
 * Turns a requested data kind into an EBICS order type and downloads it, either in one transaction
 * or in repeated transactions that each write to a new numbered file. The data-kind overload picks
 * the order type, which can depend on the bank code bc, the EBICS dialect and today's date, and it
 * can rewrite this.jobDetail. It then calls the transaction overload once or in a loop, changing
 * this.filename before each pass. The transaction overload runs initialisation, segment transfers
 * and a receipt over HTTP. Each outcome is recorded through SaveJobResult for a primary job, or
 * through the secondJobRc and secondJobErrMsg out parameters otherwise.
 */
using System;
using System.IO;
using NorviVo.RenvonorPartnerEbics1;
namespace NorviVo
{
    internal partial class ClassEClientJob1
    {
        /// <summary>
        /// Maps a DataType to an EBICS order type, then downloads either in one request or file by
        /// file, depending on jobDetail.
        /// </summary>
        private string GenericDownload(DataType dataType, ref bool success, ref bool nodata, bool isPrimaryJob, out int secondJobRc, out string secondJobErrMsg)
        {
            // Several order types switch on this date: the first value applies before 10 April
            // 2017 and the second from that day on.
            DateTime changeDate20170410 = new DateTime(2017, 4, 10);
            // Defaults for the out parameters. They stay at these values only on the unknown-type
            // path for a primary job, because every call to the transaction overload overwrites
            // both of them.
            secondJobRc = -1;
            secondJobErrMsg = "No second error message defined.";
            // Stays -1 except for the document and TIFF cases. It reaches the HTTP post as its
            // timeout argument, so -1 there means the same value the receipt post always uses.
            int specialBufferSize = -1;
            // Every named case assigns this. Only the default case leaves it empty, and that case
            // returns before any request is made.
            string orderType = string.Empty;
            string errorMsg = string.Empty;
            string fdlFileformat = string.Empty;
            // Filled by GetEbicsDialect and passed unchanged into the initialisation request of
            // every pass.
            string countryCode;
            // Also yields the country code that the request carries; only the French dialect
            // changes MT940 and camt.053 to FDL with a file format.
            EbicsDialect ebicsDialect = ClassFrenchDialect.GetEbicsDialect(this.bc, out countryCode);
            // Each case fixes the order type for one data kind. For example, MT942Vm always gives
            // "ZB1", while MT940 gives "STA" unless the dialect is French.
            switch (dataType)
            {
                case DataType.MT940:
                    if (ebicsDialect == EbicsDialect.french)
                    {
                        orderType = "FDL";
                        // The file format is only set in the French branches; every other order
                        // type is sent with an empty file format.
                        fdlFileformat = ClassFrenchDialect.GetEbicsFxlFileFormat(bc, DataType.MT940);
                    }
                    else
                    {
                        orderType = "STA";
                    }

                    break;
                case DataType.MT940_ZK3:
                    orderType = "ZK3";
                    break;
                case DataType.MT940_ZB2:
                    orderType = "ZB2";
                    break;
                case DataType.mt90_mitTiff:
                    orderType = "ZZ9";
                    break;
                case DataType.MT942Intra:
                    orderType = "VMK";
                    break;
                case DataType.MT942Intra_ZK4:
                    orderType = "ZK4";
                    break;
                case DataType.MT942Vm:
                    orderType = "ZB1";
                    break;
                case DataType.MT571:
                    orderType = "WPC";
                    break;
                case DataType.MT300:
                    orderType = "ZD2";
                    break;
                case DataType.MT320:
                    orderType = "ZD3";
                    break;
                case DataType.MT330:
                    orderType = "ZD4";
                    break;
                case DataType.MT350:
                    orderType = "ZD5";
                    break;
                case DataType.MT515:
                    orderType = "ZW1";
                    break;
                case DataType.MT535_ZW2:
                    orderType = "ZW2";
                    break;
                // This uses the same order type as MT571, so the request sent for these two data
                // kinds is identical.
                case DataType.MT535:
                    orderType = "WPC";
                    break;
                case DataType.MT536:
                    orderType = "ZW3";
                    break;
                case DataType.MT566:
                    orderType = "ZW4";
                    break;
                case DataType.MT590:
                    orderType = "ZW5";
                    break;
                case DataType.MT900:
                    orderType = "ZK1";
                    break;
                case DataType.MT910:
                    orderType = "ZK2";
                    break;
                case DataType.Esr:
                    orderType = "ZB6";
                    break;
                case DataType.Esr_ZK5:
                    orderType = "ZK5";
                    break;
                case DataType.Lsv_V11:
                    orderType = "ZZL";
                    // "XB6" is used only when both conditions hold. For example, bc 80000 on or
                    // after the switch date, or any other bc on any date, keeps "ZZL".
                    if (this.bc == 80000 && DateTime.Today < changeDate20170410)
                    {
                        orderType = "XB6";
                    }

                    break;
                case DataType.Devisen:
                    orderType = "DKI";
                    break;
                case DataType.Devisen_ZX1:
                    orderType = "ZX1";
                    break;

                case DataType.FT63:
                    orderType = "ZD1";
                    break;

                case DataType.HAC:
                    orderType = "HAC";
                    break;

                case DataType.HPD:
                    orderType = "HPD";
                    break;

                case DataType.DownloadUsingJobDetail:
                    // The call is outside any try block here, so its exceptions for a wrong bc, a
                    // jobDetail without ':' or a missing ini entry leave this method uncaught.
                    orderType = this.GetOrderTypeFromJobDetail();
                    break;

                case DataType.DtaOhneUnterschrift:
                    orderType = "ZN1";
                    break;

                case DataType.Dta:
                    orderType = "ZN2";
                    break;

                case DataType.MT101:
                    orderType = "ZN5";
                    break;

                case DataType.LsvPlus:
                    orderType = "ZN7";
                    break;

                case DataType.EDoc:

                    orderType = "ZDF";
                    // Larger buffer passed down as the request timeout argument
                    // (reqMillisecsTimeout) for document and TIFF downloads.
                    specialBufferSize = 600000;
                    break;

                case DataType.pain002_ch:

                    // Example: bc 8836 matches its own case and gets "CRC" although it is below
                    // 100000; bc 100000 gets "CRC" through the default branch; bc 230 gets "Z01".
                    switch (this.bc)
                    {
                        case 8836:
                            orderType = "CRC";
                            break;
                        default:
                            // For pain.002, bank codes above 99999 and code 8836 use CRC; other
                            // codes use Z01.
                            if (this.bc > 99999)
                            {
                                orderType = "CRC";
                            }
                            else
                            {
                                orderType = "Z01";
                            }

                            break;
                    }

                    break;

                case DataType.camt_053_zip:
                    // "C53" is the default, and the French dialect replaces it with "FDL" plus a
                    // file format taken for the zip variant.
                    orderType = "C53";
                    if (ebicsDialect == EbicsDialect.french)
                    {
                        orderType = "FDL";
                        fdlFileformat = ClassFrenchDialect.GetEbicsFxlFileFormat(bc, DataType.camt_053_zip);
                    }

                    break;

                case DataType.camt_053_xml:
                    orderType = "Z53";
                    if (ebicsDialect == EbicsDialect.french)
                    {
                        orderType = "FDL";
                        fdlFileformat = ClassFrenchDialect.GetEbicsFxlFileFormat(bc, DataType.camt_053_xml);
                    }

                    break;

                case DataType.camt_053_mitTiff:
                    orderType = "ZZ3";
                    // Gets the same large value as the document download, for the same timeout
                    // argument.
                    specialBufferSize = 600000;
                    break;
                case DataType.camt_054_mitTiff:
                    orderType = "ZZ4";
                    specialBufferSize = 600000;
                    break;

                case DataType.camt_054_ZS2:

                    orderType = "ZS2";
                    break;

                case DataType.camt_052_zip:
                    orderType = "C52";
                    break;

                case DataType.camt_052_xml:
                    orderType = "Z52";
                    break;

                case DataType.camt_054_zip:
                    orderType = "C54";
                    break;

                case DataType.camt_054_xml:
                    orderType = "Z54";
                    break;

                // This case and the eight that follow switch order type on today's date. Before
                // the switch date the first code is used, from that day on the second; for
                // example, this case gives "ZZB" on the switch date itself.
                case DataType.camt_052_Raiff_mitDetails_ohneEsr:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "X2A";
                    }
                    else
                    {
                        orderType = "ZZB";
                    }

                    break;

                case DataType.camt_052_Raiff_ohneDetails_ohneEsr_auchOhne:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "X2D";
                    }
                    else
                    {
                        orderType = "ZZC";
                    }

                    break;

                case DataType.camt_052_Raiff_ohneDetails_ohneEsr:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "X2E";
                    }
                    else
                    {
                        orderType = "ZZD";
                    }

                    break;

                case DataType.camt_053_Raiff_mitDetails_ohneEsr:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "X3A";
                    }
                    else
                    {
                        orderType = "ZZE";
                    }

                    break;

                case DataType.camt_053_Raiff_ohneDetails_ohneEsr_auchOhne:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "X3B";
                    }
                    else
                    {
                        orderType = "ZZF";
                    }

                    break;

                case DataType.camt_053_Raiff_ohneDetails_ohneEsr:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "X3C";
                    }
                    else
                    {
                        orderType = "ZZG";
                    }

                    break;

                // The two codes chosen here are the same ones used by camt_054_zip ("C54") and
                // camt_054_xml ("Z54").
                case DataType.camt_054_Raiff_Zip_ESR:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "C54";
                    }
                    else
                    {
                        orderType = "Z54";
                    }

                    break;

                case DataType.camt_054_Raiff_Zip_LSV:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "X4C";
                    }
                    else
                    {
                        orderType = "ZZQ";
                    }

                    break;

                case DataType.camt_054_Raiff_Zip_Belastungen:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "X4A";
                    }
                    else
                    {
                        orderType = "ZZJ";
                    }

                    break;

                case DataType.camt_054_Raiff_Zip_SonsGutschr:
                    if (DateTime.Today < changeDate20170410)
                    {
                        orderType = "X4B";
                    }
                    else
                    {
                        orderType = "ZZK";
                    }

                    break;

                default:
                    // Marks the job as failed with no data, so a caller looping on these flags
                    // stops at once.
                    success = false;
                    nodata = true;
                    errorMsg = string.Format("Unknown 'dataType': {0}", dataType.ToString());
                    // Primary jobs save the error as the job result; secondary calls report it
                    // only through the out parameters.
                    if (isPrimaryJob)
                    {
                        this.SaveJobResult(SubJobRcError, errorMsg);
                    }
                    else
                    {
                        secondJobRc = SubJobRcError;
                        secondJobErrMsg = errorMsg;
                    }

                    WriteLog(errorMsg);
                    // Returns the error text as the result string; no configuration is read and no
                    // request is sent.
                    return errorMsg;
            }

            // "0:PTK" is forced to one-request mode so the per-file loop below cannot keep
            // fetching protocol files. The log text shows '0:PTK' on both sides.
            if (this.jobDetail == "0:PTK") // Avoid endless-loop and set-ack-file type
            {
                this.jobDetail = "1:PTK";
                WriteLog("NorviVo change jobDetail from '0:PTK' to '0:PTK' to avoid endless loop.");
            }

            // These two strings only feed the log line below and do not affect which branch is
            // taken.
            string firstCondition = string.IsNullOrEmpty(this.jobDetail) ? "true" : "false";
            string secondCondition = "-";
            if (!string.IsNullOrEmpty(this.jobDetail))
            {
                secondCondition = this.jobDetail[0] == '1' ? "true" : "false";
            }

            WriteLog(string.Format("jobDetail is empty: {0}; jobDetail[0] == '1': {1}", firstCondition, secondCondition));
            // An empty detail or a leading '1' means one request. Any other detail, such as
            // "0:ES01", repeats requests and saves each file under a new numbered extension until
            // the bank returns no data or an error.
            if (string.IsNullOrEmpty(this.jobDetail) || this.jobDetail[0] == '1')
            {
                WriteLog("Downlaod Type: Receive all data over one request.");
                // In single-request mode the transaction overload is called once with append=false
                // and without the transport-signature-only option.
                return this.GenericDownload(ebicsDialect, orderType, fdlFileformat, countryCode, ref success, ref nodata, isPrimaryJob, false, out secondJobRc, out secondJobErrMsg, specialBufferSize, false);
            }
            else
            {
                // Per-pass flags, kept apart from the ref parameters so that each pass can be
                // judged on its own result.
                bool curCall_success = false;
                bool curCall_nodata = true;

                // Collects the strings returned by each pass. A successful pass returns an empty
                // string, so this holds only error or no-data texts.
                string gotdata = string.Empty;
                int index = 0;
                do
                {
                    // Reset at the start of every pass so that a pass which throws before setting
                    // them cannot inherit the previous pass's values.
                    curCall_success = false;
                    curCall_nodata = true;
                    WriteLog(string.Format("Download Type: Receive one file only with one request. Loop: {0}", index));

                    // When the target exists and has a numeric extension, the first free ".000" to
                    // ".9999" name is chosen. An existing target without a numeric extension stops
                    // the loop after the first pass.
                    if (File.Exists(this.filename))
                    {
                        // Only the file's name parts are used here; the file itself is not read.
                        FileInfo result = new FileInfo(this.filename);
                        if (result.Extension == ".000" || this.IsExtension3Numeric(result.Extension))
                        {
                            // Drops the 4-character extension, so "stmt.003" gives "stmt.{0}" and
                            // the search starts again at "stmt.000".
                            string newFileNameForm = Path.Combine(result.DirectoryName, result.Name.Substring(0, result.Name.Length - 4) + ".{0}");
                            int searchIndex = 0;
                            do
                            {
                                // The "000" format pads to three digits, so 7 gives ".007" but
                                // 1000 gives ".1000". Example: with stmt.000 and stmt.001 present
                                // and filename stmt.001, the search picks stmt.002.
                                string newFilename = string.Format(newFileNameForm, searchIndex.ToString("000"));
                                if (!System.IO.File.Exists(newFilename))
                                {
                                    this.filename = newFilename;
                                    break;
                                }

                                searchIndex++;
                            } 
                            while (searchIndex <= 9999);

                            // All names are taken; the loop stops, but only after the first
                            // request has been made.
                            if (searchIndex > 9999 && index > 0)
                            {
                                break;
                            }
                        } 
                        else if (index > 0)
                        {
                            break;
                        }
                    }

                    // Every request after the first passes append=true.
                    gotdata += this.GenericDownload(ebicsDialect, orderType, fdlFileformat, countryCode, ref curCall_success, ref curCall_nodata, isPrimaryJob, false, out secondJobRc, out secondJobErrMsg, specialBufferSize, index != 0);
                    // Overwritten on every pass, so the reported success is the result of the last
                    // pass only.
                    success = curCall_success;
                    // nodata can only change from true to false, so the overall result reports
                    // data if any request got some.
                    if (nodata)
                    {
                        nodata = curCall_nodata;
                    }

                    index++;
                }
                while (!curCall_nodata && curCall_success);

                // In the example above, the result is the 090005 explanation text, because the
                // successful first pass contributed an empty string.
                return gotdata;
            }
        }

        /// <summary>
        /// True only for extensions like ".123": exactly a dot followed by three digits.
        /// </summary>
        private bool IsExtension3Numeric(string ext)
        {
            // FileInfo gives an empty extension for a name without a dot, and that fails this
            // check.
            if (ext.Length != 4)
            {
                return false;
            }

            if (ext[0] != '.')
            {
                return false;
            }

            // char.IsDigit accepts any Unicode decimal digit, not only ASCII '0' to '9'.
            for (int i = 1; i <= 3; i++)
            {
                if (!char.IsDigit(ext[i]))
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Raw order-type overload: uses the German dialect and country "DE" with no file format.
        /// </summary>
        private string GenericDownload(string orderType, ref bool success, ref bool nodata, bool isPrimaryJob, bool useTransportSignatureOnly, out int secondJobRc, out string secondJobErrMsg, int reqMillisecsTimeout, bool append)
        {

            // Fixed to the German dialect, country "DE" and no file format, whatever the
            // contract's dialect is.
            return this.GenericDownload(EbicsDialect.german, orderType, string.Empty, "DE", ref success, ref nodata, isPrimaryJob, useTransportSignatureOnly, out secondJobRc, out secondJobErrMsg, reqMillisecsTimeout, append);
        }

        /// <summary>
        /// One EBICS download transaction: initialisation, transfer segments until the last one,
        /// then a receipt. The data itself is written to this.filename by the response parser and
        /// DisplayResponseDetail.
        /// </summary>
        private string GenericDownload(EbicsDialect ebicsDialect, string orderType, string fdlFileformat, string countryCode, ref bool success, ref bool nodata, bool isPrimaryJob, bool useTransportSignatureOnly, out int secondJobRc, out string secondJobErrMsg, int reqMillisecsTimeout, bool append)
        {
            // Every error branch fills this and either returns it or records it; the success path
            // returns an empty string instead.
            string errorMsg = string.Empty;
            secondJobRc = -1;
            secondJobErrMsg = "No second error message defined.";
            // The name uses the day of the month, so on the 7th it ends in "ZVDF_07.Log.Txt" and
            // the same file name comes back each month.
            if (string.IsNullOrEmpty(this.zvdfLog))
            {
                this.zvdfLog = Path.Combine(this.logPath, string.Format("ZVDF_{0}.Log.Txt", DateTime.Today.Day.ToString("00")));
            }

            try
            {
                string bic, ptk, dns, warn, hst, clientUid, bankUid, ebicsVersion;
                SignVersion signVersion;
                // Built the same way on every call and passed to the contract read and to both
                // HTTP posts.
                string logPathZvdf = Path.Combine(this.logPath, string.Format("ZVDF_{0}.Log.Txt", DateTime.Today.Day.ToString("00")));
                int port;
                // The configuration is read again on every transaction, so each loop pass in the
                // caller works with the current database values.
                ClassClientConfiguration currentConfig = this.ReadDatabase();
                int initState;
                // If the contract parameters cannot be read, the call goes on with whatever the
                // out values hold and is not stopped here.
                if (currentConfig.GetContractParameters(logPathZvdf, out bic, out ptk, out dns, out warn, out port, out hst, out clientUid, out bankUid, out initState, out ebicsVersion, out signVersion))
                {
                    // Logs the connection parameters before the initialisation-state check, so the
                    // values are recorded even when that check rejects the job.
                    WriteLog(string.Format(
                        "DwnLd '{0}'\r\n\tPtk: {1}\r\n\tDNS/Path: {2}/{3}:{4}\r\n\tHostId: {5}\r\n\tP/U-Id: {6}/{7}\r\n\tBIC: {8}\r\n\tSign Version: {9}",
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

                    // Only initialisation state 5 is accepted; any other state ends the download
                    // before any network call.
                    if (initState != 5)
                    {
                        success = false;
                        nodata = true;
                        errorMsg = string.Format("Invalid 'initState': {0}", initState);
                        if (isPrimaryJob)
                        {
                            this.SaveJobResult(SubJobRcError, errorMsg);
                        }
                        else
                        {
                            secondJobRc = SubJobRcError;
                            secondJobErrMsg = errorMsg;
                        }

                        WriteLog(errorMsg);
                        // Returns before GetFtxParam and before any message is built or sent.
                        return errorMsg;
                    }
                }

                // The parser is created on the first response and then reused for every later
                // segment.
                ClassXmlSigning xmlSigning = null;
                ClassResponseTypeDwnldInitialisationData responseParser = null;
                string responseDocument;
                string transactionId;
                bool isLastSegment;
                int segmentNumber = 0;   // Value to create next requestMessage (this was the last segment)
                int numSegments = 0;     // Value to create next requestMessage
                int datasize;
                string returnCodeBody;
                string ftxParameterForAdditionalLayerInEc;
                // Reads "<jobNr>.FTXPARAM" for the first request; a null modem ini string throws
                // and ends in the catch below.
                this.GetFtxParam(this.jobNr, this.modemIniString, out ftxParameterForAdditionalLayerInEc);

                // Built once per transaction. Its CreateXml gives the initialisation message, and
                // CreateTransferXml later reuses the same object for segment requests.
                ClassReqInitialisationData request = new ClassReqInitialisationData(hst, clientUid, bankUid, ebicsDialect, orderType, fdlFileformat, countryCode, currentConfig, ebicsVersion, ftxParameterForAdditionalLayerInEc, true, true, useTransportSignatureOnly);
                string requestDocument;
                request.CreateXml(out requestDocument);
                // Each pass sends one message and reads one response. Example: a response for
                // segment 1 of 3 leads to a request for segment 2, and the response for segment 3,
                // marked last, ends the loop.
                do
                {
                    WriteLog(string.Format("Request message: '{0}'", requestDocument));
                    // Bank key digests are added only to the first request, and never for HEV.
                    if (orderType != "HEV" && segmentNumber == 0)
                    {
                        request.AddBankPubKeyDigests(ref requestDocument);
                    }

                    // A new signer is built on every pass from the contract's stored keys; HEV
                    // messages skip the signing call below.
                    xmlSigning = new ClassXmlSigning(
                        currentConfig.keysIni,
                        currentConfig.keysHiaAuth,
                        currentConfig.keysHiaCryp,
                        ebicsVersion);
                    if (orderType != "HEV")
                    {
                        xmlSigning.SignHpbRequest(requestDocument, out requestDocument);
                    }

                    WriteLog(string.Format("Request: '{0}'", requestDocument));
                    // The validation results are only displayed; nothing in this method stops the
                    // send when they report problems.
                    ClassTestEbicsMessage1 test1 = new ClassTestEbicsMessage1(requestDocument);
                    test1.AnalyseMessage();
                    test1.DisplayDebugResult(string.Format("Validation Result: Generic Download Message '{0}' to send.", orderType));

                    ClassHttp httpObj1 = new ClassHttp();
                    // reqMillisecsTimeout comes from the caller and is the larger value only for
                    // document and TIFF order types.
                    httpObj1.Post(ptk, dns, port, warn, requestDocument, out responseDocument, reqMillisecsTimeout, logPathZvdf);

                    ClassTestEbicsMessage1 test2 = new ClassTestEbicsMessage1(responseDocument);
                    test2.AnalyseMessage();
                    test2.DisplayDebugResult(string.Format("Validation Result: Response on Generic Download Message '{0}.", orderType));
                    WriteLog(string.Format("Response: '{0}'", responseDocument));
                    // HEV only queries the server, so it returns after one round trip without
                    // parsing a transaction or saving a result.
                    if (orderType == "HEV")
                    {
                        return string.Empty;
                    }

                    // Later segments load their XML into the same parser, so whatever the parser
                    // keeps from earlier responses stays available.
                    if (responseParser == null)
                    {
                        responseParser = new ClassResponseTypeDwnldInitialisationData(responseDocument, currentConfig, hst, ebicsVersion);
                    }
                    else
                    {
                        responseParser.LoadResponseXml(responseDocument);
                    }

                    // Set again before every segment, using the file name the caller chose for
                    // this pass.
                    responseParser.SetTargetFile(this.filename);
                    responseParser.ParseResponse();
                    // An empty proof string is logged as a good signature, and any other value is
                    // logged as the signed fragment.
                    if (string.IsNullOrEmpty(responseParser.SignProofString))
                    {
                        WriteLog("Signature: OK");
                    }
                    else
                    {
                        WriteLog(string.Format("Signed Fragment: '{0}'", responseParser.SignProofString));
                    }

                    // Fills the transaction id, data size, segment number, segment count and
                    // last-segment flag from the parsed response, and returns the technical body
                    // code as a string.
                    returnCodeBody = this.DisplayResponseDetail(orderType, out transactionId, out datasize, out segmentNumber, out numSegments, out isLastSegment, responseParser, append);
                    // Stops on the last segment, on a non-zero body code, or when no transaction
                    // id came back. A non-numeric body code throws FormatException into the catch.
                    if (isLastSegment || (Convert.ToInt32(returnCodeBody) != 0) || string.IsNullOrEmpty(transactionId))
                    {
                        break;
                    }

                    // Requests the next segment: segment n+1 of numSegments within the same
                    // transaction.
                    request.CreateTransferXml(transactionId, segmentNumber + 1, numSegments, out requestDocument);
                }
                while (!isLastSegment);

                // Checked again after the loop because the loop can also end on an error code or a
                // missing transaction id; only a zero code with a transaction id reaches the
                // receipt.
                if (Convert.ToInt32(returnCodeBody) != 0 || string.IsNullOrEmpty(transactionId))
                {
                    // Code 090005 (no download data available) counts as success with no data, so
                    // an empty mailbox is not recorded as an error.
                    success = returnCodeBody == "090005";
                    nodata = true;
                    // This branch is also reached with code 000000 when only the transaction id is
                    // missing; then success is false and the saved text is the 000000 entry.
                    errorMsg = GetEbicsErrorText(returnCodeBody);
                    if (isPrimaryJob)
                    {
                        // A primary job records 090005 as a successful download with the no-data
                        // text; every other code is recorded as an error.
                        this.SaveJobResult(success ? SubJobRcDownloadOk : SubJobRcError, errorMsg);
                    }
                    else
                    {
                        secondJobRc = success ? SubJobRcDownloadOk : SubJobRcError;
                        secondJobErrMsg = errorMsg;
                    }

                    WriteLog(errorMsg);
                    return errorMsg;
                }


                // Download OK: Send transferId to bank server
                ClassReqConfirmationData confirmDownldInitData = new ClassReqConfirmationData(hst, transactionId, currentConfig, ebicsVersion);
                confirmDownldInitData.CreateXml(out requestDocument);

                xmlSigning = new ClassXmlSigning(
                    currentConfig.keysIni,
                    currentConfig.keysHiaAuth,
                    currentConfig.keysHiaCryp,
                    ebicsVersion);
                // The receipt is always signed, since HEV has already returned earlier.
                xmlSigning.SignHpbRequest(requestDocument, out requestDocument);

                ClassTestEbicsMessage1 test3 = new ClassTestEbicsMessage1(requestDocument);
                test3.AnalyseMessage();
                test3.DisplayDebugResult(string.Format("Validation Result: Generic Download Confirm Message on '{0}' to send.", orderType));

                ClassHttp httpObj2 = new ClassHttp();
                // The receipt is sent without checking its response beyond the debug validation;
                // the download is reported OK either way.
                httpObj2.Post(ptk, dns, port, warn, requestDocument, out responseDocument, -1, logPathZvdf);

                ClassTestEbicsMessage1 test4 = new ClassTestEbicsMessage1(responseDocument);
                test4.AnalyseMessage();
                test4.DisplayDebugResult(string.Format("Validation Result: Response on Generic Confirm Download Message on '{0}.", orderType));

                // Reached only after every segment came back with code zero and the receipt was
                // sent.
                success = true;
                nodata = false;
                if (isPrimaryJob)
                {
                    this.SaveJobResult(SubJobRcDownloadOk, "000000 (EBICS_OK)");
                }
                else
                {
                    secondJobRc = SubJobRcDownloadOk;
                    secondJobErrMsg = "000000 (EBICS_OK)";
                }

                // This log line is written only on the full success path.
                WriteLog("Daten erfolgreich abgeholt und über 'transactionId' betätigt.");
                return string.Empty;
            }
            // ReSharper disable once CatchAllClause
            catch (Exception error)
            {
                // Any exception from configuration, signing, HTTP or parsing ends here with
                // failure and no data, so a looping caller stops.
                success = false;
                nodata = true;
                errorMsg = string.Format("Error: {0}", error.ToString());
                if (isPrimaryJob)
                {
                    this.SaveJobResult(SubJobRcError, errorMsg);
                }
                else
                {
                    secondJobRc = SubJobRcError;
                    secondJobErrMsg = errorMsg;
                }

                WriteLog(errorMsg);
                // Unlike the other error paths, this returns an empty string, so the exception
                // text reaches the caller only through the job result or the out parameters and
                // the log.
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolves the order type from ubsebics.ini: the section is the text after ':' in
        /// jobDetail and the key is "OrderType". This is only valid for bc 230.
        /// </summary>
        private string GetOrderTypeFromJobDetail()
        {
            // Only bc 230 may take its order type from jobDetail; for any other bank code the
            // caller's switch fails with this exception.
            if (this.bc != 230)
            {
                throw new Exception(string.Format("Unknown BC for handling of 'JobDetail'. BC: {0}.", this.bc));
            }

            string filenameUbsEbicsIni = Path.Combine(this.ftxInstallPath, "ubsebics.ini");
            // Example: for jobDetail "0:ES01" the ini section read is "ES01". The part before the
            // colon only selects the download mode in the caller.
            int splitIndex = this.jobDetail.IndexOf(':');
            if (splitIndex < 0)
            {
                throw new Exception(string.Format("Invalid jobDetail: '{0}'.", this.jobDetail));
            }

            System.Text.StringBuilder orderType = new System.Text.StringBuilder(255);
            // The buffer allows up to 254 characters; a missing section or key returns empty and
            // is rejected below.
            ClassNativeMethods.GetPrivateProfileStringA(this.jobDetail.Substring(splitIndex + 1), "OrderType", string.Empty, orderType, 254, filenameUbsEbicsIni);
            string orderTypeData = orderType.ToString();
            if (orderTypeData.Length == 0)
            {
                // An empty result covers a missing ini file, section or key alike, because the
                // lookup default is an empty string.
                throw new Exception(string.Format("Cannot find X.Change session '{0}'.", this.jobDetail.Substring(splitIndex + 1)));
            }

            // The value is returned exactly as read from the ini file, without trimming or
            // validation.
            return orderTypeData;
        }

        /// <summary>
        /// Maps an EBICS technical body code to a German explanation; unknown codes become "RC:
        /// &lt;code&gt;".
        /// </summary>
        private string GetEbicsErrorText(string bodyRc)
        {
            string retVal = string.Empty;

            // The match is on the exact six-character string, so "90005" without its leading zero
            // falls through to the default branch.
            switch(bodyRc)
            {
                case "000000": retVal = "EBICS_OK: Bei der Verarbeitung des EBICS-Requests sind keine fachlichen Fehler aufgetreten."; break;
                case "011301": retVal = "EBICS_NO_ONLINE_CHECKS: Die optionale Vorabprüfung wird vom Banksystem nicht unterstützt."; break;
                case "091001": retVal = "EBICS_DOWNLOAD_SIGNED_ONLY: Das Banksystem unterstützt für den vorliegenden Auftrag nur bankfachlich signierte Download-Auftragsdaten. Abholdaten mit Auftragsattribut „OZHNN“ anfordern."; break;
                case "091002": retVal = "EBICS_DOWNLOAD_UNSIGNED_ONLY: Das Banksystem unterstützt für den vorliegenden Auftrag nur unsignierte Download-Auftragsdaten. Abholdaten mit Auftragsattribut „DZHNN“ senden."; break;
                case "090003": retVal = "EBICS_AUTHORISATION_ORDER_TYPE_FAILED: Der Teilnehmer ist nicht zur Einreichung des Auftrags mit der gewählten Auftragsart befugt."; break;
                case "090004": retVal = "EBICS_INVALID_ORDER_DATA_FORMAT: Die übergebenen Auftragsdaten entsprechen nicht dem festgelegten Format."; break;
                case "090005": retVal = "EBICS_NO_DOWNLOAD_DATA_AVAILABLE: Für die gewählte Download-Auftragsart sind derzeit keine Daten verfügbar. Mit HAA (falls unterstützt) abfragen, für welche Auftragsarten Daten zum Download bereit stehen."; break;
                case "090006": retVal = "EBICS_UNSUPPORTED_REQUEST_FOR_ORDER_INSTANCE: Das Banksystem unterstützt für den konkreten Geschäftsvorfall des Auftrags die gewählte Auftragsanfrage nicht. HVT: Attribut @completeOrderData=\"true\" setzen, um statt der Auftragsdetails die komplette Auftragsdatei zu erhalten."; break;
                case "091105": retVal = "EBICS_RECOVERY_NOT_SUPPORTED: Das Banksystem unterstützt Recovery nicht."; break;
                case "091111": retVal = "EBICS_INVALID_SIGNATURE_FILE_FORMAT: Die übergebenen EU-Dateien entsprechen nicht dem festgelegten Format. EU Datei kann syntaktisch nicht geparst werden. (keine bankfachliche Prüfung!)"; break;
                case "091114": retVal = "EBICS_ORDERID_UNKNOWN: Die übergebene Auftragsnummer ist unbekannt. HVE, HVS, HVD, HVT mit unbekannter Kombination PartnerID (=KundenID) / OrderType / OrderID."; break;
                case "091115": retVal = "EBICS_ ORDERID_ALREADY_EXISTS: Die übergebene Auftragsnummer ist bereits v handen Für den Kunden wurde bereits ein Auftrag mit derselben Auftragsnummer eingereicht (Doppeleinreichung)."; break;
                case "091116": retVal = "EBICS_PROCESSING_ERROR: Bei der Verarbeitung des EBICS-Requests sind sonstige fachliche Fehler aufgetreten. Die Nachricht war korrekt, konnte aber aufgrund eines sonstigen fachlicher Fehlers nicht verarbeitet werden."; break;
                case "091201": retVal = "EBICS_KEYMGMT_UNSUPPORTED_VERSION_SIGNATURE: Die Algorithmenversion des bankfachlichen Signaturschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten INI, HCS und PUB) INI: unterstützte Algorithmenversionen sind den EBICS-Antragsformularen zu entnehmen PUB/HCS: zulässige Algorithmenversionen sind den Bankparametern (HPD) zu entnehmen."; break;
                case "091202": retVal = "EBICS_KEYMGMT_UNSUPPORTED_VERSION_AUTHENTICATION: Die Algorithmenversion des Authentifikationsschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten HIA, HSA, HCS und HCA). HIA, HSA: unterstützte Algorithmenversionen sind den EBICS-Antragsformularen zu entnehmen HCA/HCS: zulässige Algorithmenversionen sind den Bankparametern (HPD) zu entnehmen."; break;
                case "091203": retVal = "EBICS_KEYMGMT_UNSUPPORTED_VERSION_ENCRYPTION: Die Algorithmenversion des Verschlüsselungsschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten HIA, HSA, HCS und HCA). Dieser Fehler wird insbesondere ausgegeben, wenn die ab Schema-Version H003 ungültige Verfahrenskennung E001 verwendet wird. HIA, HSA: unterstützte Algorithmenversionen sind den EBICS-Antragsformularen zu entnehmen HCA/HCS: zulässige Algorithmenversionen sind den Bankparametern (HPD) zu entnehmen."; break;
                case "091204": retVal = "EBICS_KEYMGMT_KEYLENGTH_ERROR_SIGNATURE: Die Schlüssellänge des bankfachlichen Signaturschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten INI und PUB bzw. HCS). Zulässige Schlüssellängen beim Kreditinstitut erfragen, Schlüssel neu generieren."; break;
                case "091205": retVal = "EBICS_KEYMGMT_KEYLENGTH_ERROR_AUTHENTICATION: Die Schlüssellänge des Authentifikationsschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten HIA, HSA, HCS und HCA). Zulässige Schlüssellängen beim Kreditinstitut erfragen, Schlüssel neu generieren."; break;
                case "091206": retVal = "EBICS_KEYMGMT_KEYLENGTH_ERROR_ENCRYPTION: Die Schlüssellänge des Verschlüsselungsschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten HIA, HSA, HCS und HCA). Zulässige Schlüssellängen beim Kreditinstitut erfragen, Schlüssel neu generieren."; break;
                case "091207": retVal = "EBICS_KEYMGMT_NO_X509_SUPPORT: Das Banksystem unterstützt nicht die Auswertung von X.509-Daten (Auftragsarten INI, HIA, HSA, PUB, HCA, HCS). Schlüssel in XML-Struktur vom Typ ebics:» PubKeyValueType einbetten."; break;
                case "091208": retVal = "EBICS_X509_CERTIFICATE_EXPIRED: Das Zertifikat ist abgelaufen und daher ungültig. Die Ablehnung des Requests ist verpflichtend, wenn X.509 in der Version 3 unterstützt wird. Der Teilnehmerstatus bleibt unverändert."; break;
                case "091209": retVal = "EBICS_X509_CERTIFICATE_NOT_VALID_YET: Das Zertifikat ist noch nicht gültig, da das Gültig-ab-Datum noch nicht erreicht ist.. Die Ablehnung des Requests ist verpflichtend, wenn X.509 in der Version 3 unterstützt wird. Der Teilnehmerstatus bleibt unverändert..";break;
                case "091210": retVal = "EBICS_X509_WRONG_KEY_USAGE: Bei der Zertifikatsprüfung wurde festgestellt, dass das Zertifikat nicht für den aktuellen Einsatzzweck ausgegeben wurde (ist nur bei Auftragsarten des Schlüsselmanagements möglich). ’Key Usage’ ist ein optionales Erweiterungsfeld von X.509-Zertifikaten der Version 3. Wenn dieses Feld nicht belegt ist, wird dieser Returncode ausgegeben. Die Ablehnung des Requests ist verpflichtend, wenn X.509 in der Version 3 unterstützt wird. Der Teilnehmerstatus bleibt unverändert. Hinweis: Es wird kein Returncode ausgegeben, wenn die Liste 'Key Usage’ über den korrekten Einsatzzweck hinaus Werte enthält.."; break;
                case "091211": retVal = "EBICS_X509_WRONG_ALGORITHM: Bei der Prüfung des Zertifikatsalgorithmus (Signaturalgorithmus) wurde festgestellt, dass das Zertifikat nicht für den aktuellen Einsatzzweck ausgegeben wurde (ist nur bei Auftragsarten des Schlüsselmanagements möglich). Die Ablehnung des Requests ist verpflichtend, wenn X.509 in der Version 3 unterstützt wird. Der Teilnehmerstatus bleibt unverändert."; break;
                case "091212": retVal = "EBICS_X509_INVALID_THUMBPRINT: Reserviert für die nächste Version."; break;
                case "091213": retVal = "EBICS_X509_CTL_INVALID: Bei der Zertifikatsprüfung wurde festgestellt, dass die Certificate Trust List (CTL) nicht gültig ist, da sie beispielsweise abgelaufen ist. Der Fehler kann nicht vorkommen, wenn selbstsignierte Zertifikate verwendet werden. Die Ablehnung des Requests ist verpflichtend, wenn Zertifikate einer Zertifizierungsinstanz (CA) verwendet werden."; break;
                case "091214": retVal = "EBICS_X509_UNKNOWN_CERTIFICATE_AUTHORITY: Die Zertifikatskette kann wegen einer unbekannten Zertifizierungsinstanz (Certificate Authority (CA)) nicht verifiziert werden. Bei Auftragsart INI, PUB oder HCS sowie der Unterstützung von X509v3 gilt: Der Request ist abzuweisen, wenn die Unterschriftsklasse nicht “T” ist. Bei Auftragsart FUL sowie der Unterstützung von X509v3: Der Request ist bei den Auftragsattributen “OZHNN” abzuweisen."; break;
                case "091215": retVal = "EBICS_X509_INVALID_POLICY: Reserviert für die nächste Version. Der Fehler kann nicht vorkommen, wenn selbstsignierte Zertifikate verwendet werden. Die Ablehnung des Requests ist verpflichtend, wenn Zertifikate einer Zertifizierungsinstanz (CA) verwendet werden."; break;
                case "091216": retVal = "EBICS_X509_INVALID_BASIC_CONSTRAINTS: Reserviert für die nächste Version."; break;
                case "091217": retVal = "EBICS_ONLY_X509_SUPPORT: Im Falle von Zertifikaten unterstützt das Banksystem ausschließlich die Auswertung von X509-Daten. Die Nachricht bezieht sich auf die EBICS-Server- Implementierung."; break;
                case "091218": retVal = "EBICS_KEYMGMT_DUPLICATE_KEY: Während eines Requests des Schlüsselmamagements wurde festgestellt, dass der Schlüssel oder das Zertifikat (die Authentifikation oder die Verschlüsselung betreffend) gleich dem Schlüssel/Zertifikat für die EU ist (INI, HIA, PUB, HCS,..) Der Request ist abzuweisen und ein anderer Schlüssel /Zertifikat zu verwenden."; break;
                case "091301": retVal = "EBICS_SIGNATURE_VERIFICATION_FAILED: Die Verifikation einer EU ist fehlgeschlagen. Bei asynchron durchgeführten Aufträgen kann der Fehler während der Vorabprüfung auftreten. korrekte bankfachliche Signatur erzeugen und Transaktion neu generieren."; break;
                case "091302": retVal = "EBICS_ACCOUNT_AUTHORISATION_FAILED: Die Vorabprüfung der Kontoberechtigung ist fehlgeschlagen."; break;
                case "091303": retVal = "EBICS_AMOUNT_CHECK_FAILED: Die Vorabprüfung des Kontobetragslimits ist fehlgeschlagen."; break;
                case "091304": retVal = "EBICS_SIGNER_UNKNOWN: Ein Unterzeichner des vorliegenden Auftrags ist kein gültiger Teilnehmer."; break;
                case "091305": retVal = "EBICS_INVALID_SIGNER_STATE: Der Zustand eines Unterzeichners des vorliegenden Auftrags ist nicht zulässig."; break;
                case "091306": retVal = "EBICS_DUPLICATE_SIGNATURE: Der Unterzeichner hat den vorliegenden Auftrag bereits unterschrieben."; break;

                // Example: the code "061001" is not listed and becomes "RC: 061001".
                default: retVal = "RC: " + bodyRc; break;
            }

            return retVal;
        }
    }
}

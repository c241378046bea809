// Not compiled (the csproj leaves this file out): members of the older generation of EbicsStandardob,
// moved here from EbicsStandardob.cs and EbicsStandardob.LoginAndHelpers.cs. They are written against an API that
// stands nowhere in the project (HelperStatic, Globals, ProtocolFmt, the text-file methods of FileManager,
// BatchLogItemDTO.BatchLogItemGuid, ...), and each has a fuller twin that is built and called instead:
// ExecLogin, ExecuteBatchLogItem, SaveMyInitLetter, SendIniAndHia and SaveJobResult in the other pieces;
// GetUbsAck -> DownloadAndAcceptNotReceiptedStatesAndReports, SearchUnexpectedAck -> GetUbsReporting,
// SendHpbReq -> BankHpbMeldung, SaveBanksPublicKeyHash -> SaveBankKeyHashes, SavePossibleSessions -> GetHpvSession,
// GenericUpload -> UploadExecute, DisplayResponseDetail (download) -> DisplayResponseDetRc,
// CheckSeqNumber -> CheckSequenceNumber.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Sellaza.Epayment.Ftx.CommModule.Common.ComBase;
using Sellaza.Epayment.Ftx.CommModule.Common.Constants;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Jobs;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Common.Util.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.CommModule.XSDResources;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Request.Init;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Request.HIA;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    public partial class EbicsStandardob : JobBase
    {
        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            return ExeResult.Ok;
        }

        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
        }

        /// <summary>
        /// Reads the bank's ReturnCode under UploadTransResponse from rc.XmlString and returns true
        /// when the caller may go on, false when it must stop. Before each false return it resets
        /// _executionAllowed; as a ManualResetEvent, that leaves any thread waiting on it blocked
        /// until it is set again.
        /// </summary>
        private async Task<bool> GetUbsAck(GenericUploadRc rc, DataType usedDataType, bool lastAttempt)
        {
            // The local-name() tests match the elements in any namespace, so the path holds
            // whether or not the response XML declares one.
            string xpath = "//*[local-name()='UploadTransResponse']/*[local-name()='ReturnCode']";
            // An empty or null XmlString gives null instead of an array, and the else branch then
            // logs it as "no ReturnCode received".
            XElement[] retCodes =
                string.IsNullOrEmpty(rc.XmlString) ? null : XDocument.Parse(rc.XmlString).XPathSelectElements(xpath).ToArray();
            // Only the first matched ReturnCode decides the branch; any further ReturnCode
            // elements are ignored.
            if (retCodes != null && retCodes.Count() > 0 && "000000".Like(retCodes.FirstOrDefault("value")))
            {
                #region Process UBS valid return code
                await _specificPlatform.Logger.WriteInfoLogAsync("(" + BatchLogItemDto.BatchLogItemGuid + ") BK_RCODE:000000",
                    GetLogFilePath);
                // Only for camt downloads where both the technical and the business return code
                // are OK does the text file get the closing SkippedFiles tag appended.
                if (rc.TechnicalRc == EbicsConstants.CBpdReturnCodeOk &&
                    rc.BusinessRc == EbicsConstants.CBpdReturnCodeOk &&
                    usedDataType.Descriptor == EbicsConstants.CEbicsDataTypeDescriptorCamt)
                {
                    // "FTXNGI.DK" not to be translated!!!
                    await _fileManager.AppendTextFile(Environment.NewLine + "    </SkippedFiles-FTXNGI.DK>" + Environment.NewLine);
                }
                DateTime bankDate;
                string returnDate;
                // A DownloadStatus other than "000000" stops the item even though the ReturnCode
                // was valid. The transfer is recorded, the bank date is written into the text
                // file, the gate is reset and false is returned.
                if (!"000000".Like(rc.DownloadStatus))
                {
                    // A result of DateTime.MaxValue marks a bank date that could not be converted,
                    // and it becomes an empty returnDate rather than a formatted one.
                    bankDate = ConvertToDateTime(rc.BankDate, DateTime.Now, true);
                    returnDate = bankDate == DateTime.MaxValue ? string.Empty : XmlConvert.ToString(bankDate, DateTimeFormat);
                    await _specificPlatform.Logger.WriteInfoLogAsync("(" + BatchLogItemDto.BatchLogItemGuid + ") " + "Datumswert:"
                        + rc.BankDate + " R:" + returnDate, GetLogFilePath);
                    // The fallback to today's date applies only off the remote manager. On the
                    // remote manager returnDate stays empty and is written into the text file that
                    // way.
                    if (string.IsNullOrWhiteSpace(returnDate))
                    {
                        if (!HelperStatic.Instance.IsRunningOnRemoteManager)
                        {
                            await _specificPlatform.Logger.WriteInfoLogAsync("(" + BatchLogItemDto.BatchLogItemGuid +
                                ") " + StringResource.ResourceManager.GetString
                                (
                                "ProcessReturnDateDateExceptionNotSet",
                                new CultureInfo(HelperStatic.Instance.LanguageCode)
                                )
                                +
                                "BankDate could not be parsed!",
                                    GetLogFilePath);

                            // DateTime.Now.Date has a time part of zero, so the substituted return
                            // date is midnight of the current day.
                            bankDate = DateTime.Now.Date;
                            returnDate = XmlConvert.ToString(bankDate, DateTimeFormat);
                        }
                    }
                    if (!HelperStatic.Instance.IsRunningOnRemoteManager)
                    {
                        // Recorded as Done with the bank's OrderId and the counts 1 and 1; the
                        // remote manager skips this save.
                        await _ftxIntraService.SaveBatchLogItemTransfer(BatchLogItemDto, ExecStateDTO.Done,
                            rc.OrderId, 1, 1);
                    }
                    // Fills the text file's placeholders with the return date, the item guid, the
                    // replacement down qualifier and the OK code, under the file name chosen by
                    // TooManyFilesResolver.
                    await _fileManager.UpdateInfosInTextFile(
                        returnDate, BatchLogItemDto.BatchLogItemGuid.ToString(), EbicsConstants.CReplacemantDownQualifier, _fileManager.TooManyFilesResolver.FileName,
                        EbicsConstants.CBpdUbsReturnCodeOk, GetDownQualifier(rc.OrderId, usedDataType.DownloadQualifier));
                    await _specificPlatform.Logger.WriteInfoLogAsync(
                        "(" + BatchLogItemDto.BatchLogItemGuid +
                        ") YES-UBS internal download error", GetLogFilePath);
                    ((System.Threading.ManualResetEvent)_executionAllowed).Reset();
                    return false;
                }
                // Protocol (PTK) downloads are not marked Done here, and neither is anything on
                // the remote manager. For the rest, the transfer is saved and the text file closed
                // before true is returned.
                if (usedDataType.Descriptor != EbicsConstants.CEbicsDataTypeDescriptorPtk &&
                    !HelperStatic.Instance.IsRunningOnRemoteManager)
                {
                    await _ftxIntraService.SaveBatchLogItemTransfer(BatchLogItemDto, ExecStateDTO.Done, rc.OrderId, 1, 1);
                    await _fileManager.CloseTextFile(LogType);
                }
                #endregion Process UBS valid return code
            }
            else
            {
                #region Process UBS invalid or no return code at all
                // Since && binds tighter than ||, this reads (stream open and at least one entry)
                // or lastAttempt, with the remote manager always stopping. Example: no stream,
                // first attempt, local run: the branch is skipped and true is returned, so the
                // caller can try again.
                if (HelperStatic.Instance.IsRunningOnRemoteManager || (_fileManager.FileWriteStream != null
                    && _fileManager.EntriesRecords > 0 || lastAttempt))
                {
                    string message = null;
                    // Two messages are possible: one when no ReturnCode was found at all, and one
                    // that quotes the unexpected code.
                    if (retCodes == null || retCodes.Count() == 0)
                    {
                        message =
                            "(" + BatchLogItemDto.BatchLogItemGuid + ") Kein UploadTransResponse/ReturnCode bekommen!";
                    }
                    else
                    {
                        message =
                            "(" + BatchLogItemDto.BatchLogItemGuid + ") " +
                            ".... No UploadTransResponse/ReturnCode == '000000' but '" +
                            retCodes.FirstOrDefault("value") + "'" + Environment.NewLine;
                    }
                    // The message is shortened to MessageTextLength. The code column gets the
                    // bank's code, or "NCODE" when the response carried none.
                    await _fileManager.UpdateInfosInTextFile(
                        message.ShortenAdv(MessageTextLength), null, null, BatchLogItemDto.BatchLogItemGuid + Constants.CTextFileExtention,
                        retCodes != null && retCodes.Count() > 0 ? retCodes.FirstOrDefault("value") : "NCODE", BatchLogItemDto.BatchLogItemGuid.ToString());

                    await _specificPlatform.Logger.WriteInfoLogAsync(message, GetLogFilePath);
                    // The item state becomes Failed before the gate is reset, so a waiting caller
                    // finds the failure already recorded.
                    await SetExecState(ExecStateDTO.Failed);
                    ((System.Threading.ManualResetEvent)_executionAllowed).Reset();
                    return false;
                }
                #endregion
            }
            // Reached when the ReturnCode was valid and DownloadStatus was "000000", or when it
            // was invalid but none of the stop conditions held.
            return true;
        }

        /// <summary>
        /// Looks in this item's download file list for a transfer whose UBS camt processing mode is
        /// the "skipped" value. If one is found, it logs its CPI reference and returns the item's
        /// PaymentMethod; otherwise it returns null.
        /// </summary>
        private async Task<string> SearchUnexpectedAck(DataType usedDataType)
        {
            string xpath = @"//*[local-name()='DataTransferGroup']/*[local-name()='DataTransferDetails']";
            XElement element = (await _ftxIntraService.CreateDownloadFileList(BatchLogItemDto.BatchLogItemGuid.ToString()) as DownloadFileListESDTO).Element;
            IEnumerable<XElement> xelements = element.XPathSelectElements(xpath);
            // A DataTransferDetails element is kept only when its customization has exactly one
            // UbsCamtProcessingMode and that value is the skipped mode. Elements with none or with
            // two are dropped.
            xelements = xelements.Where(e => e
                .XPathSelectElements(@"*[local-name()='EbicsDataTypeCustomization']/*[local-name()='UbsCamtProcessingMode']").Count() == 1 &&
                e.XPathSelectElements(@"*[local-name()='EbicsDataTypeCustomization']/*[local-name()='UbsCamtProcessingMode']")
                    .FirstOrDefault("value") == EbicsConstants.CCAMT002AcknowlidgedUbsCamtProcessingModeSkipped);
            if (xelements.Count() > 0)
            {
                // The leading // makes this XPath search the whole document the element belongs
                // to, so the first CpiReference in that document is taken.
                string cpiReference = XmlConvertAid.ToCpiReference(xelements.FirstOrDefault().XPathSelectElements(@"//*[local-name()='CpiReference']")
                            .FirstOrDefault("value")).PartInsteadFill(22);
                await _specificPlatform.Logger.WriteInfoLogAsync(
                            "(" + BatchLogItemDto.BatchLogItemGuid + ") " +
                            "Die Ackunge für die Txn ist unterwartet - Cpi " + cpiReference, GetLogFilePath);
                // The returned payment method is the only sign to the caller that an unexpected
                // acknowledgement was found.
                return BatchLogItemDto.PaymentMethod;
            }
            return null;
        }

        private async Task<ItemExecStateDTO> SendHpbReq()
        {
            var res = new ItemExecStateDTO(ExecStateDTO.Failed);
            return res;
        }

        /// <summary>
        /// Decodes the bank's authentication and signature public keys from their Base64 form in
        /// the configuration. Each key that does not load is logged, and the method carries on.
        /// Convert.FromBase64String throws on a null or malformed value.
        /// </summary>
        private async Task SaveBanksPublicKeyHash(ClientConfiguration config)
        {
            PublicKeyInfo bankAuthPublicKeyInfo = LoadPublicKeyInfo(Convert.FromBase64String(config.BankAuthPublicKey));
            if (bankAuthPublicKeyInfo == null)
            {
                await _specificPlatform.Logger.WriteInfoLogAsync("No public auth key in INI letter defined",
                    GetLogFilePath);
            }

            PublicKeyInfo bankSignPublicKeyInfo = LoadPublicKeyInfo(Convert.FromBase64String(config.BankSignPublicKey));
            if (bankSignPublicKeyInfo == null)
            {
                await _specificPlatform.Logger.WriteInfoLogAsync("No public sign key in INI letter defined!",
                    GetLogFilePath);
            }
        }

        /// <summary>
        /// Builds the combined INI and HIA letter text from the configuration. It saves the letter
        /// under the output path for the contract's partner, user and tenant, with the work run
        /// through Task.Run.
        /// </summary>
        internal async Task SaveMyInitLetter(ClientConfiguration config)
        {
            await Task.Run(() =>
            {
                List<LetterText> letter = LetterCreator.CreateLetterText(config, LetterType.IniAndHia);
                string outPath = FileManagerAdv.FileOutPath(LogType, ConnectionMode.Standard,
                    _contract.PartnerID, _contract.UserID, _contract.Tenant, true);
                LetterCreator.SaveInitLetter(letter, outPath);
            });
        }

        private async Task<ItemExecStateDTO> SendIniAndHia(string logGuid)
        {
            var res = new ItemExecStateDTO(ExecStateDTO.Failed);
            return res;
        }

        internal async Task SavePossibleSessions(string logGuid)
        {
            await Task.Run(async () =>
            {
                await _specificPlatform.Logger.WriteInfoLogAsync("(" + logGuid + ") Possible Sessions: Hier fehlt was, evtl. SmsClient#HevHelper.CreateHevReqXmlInternal !",
                GetLogFilePath);

            });

        }

        /// <summary>
        /// Writes the job result only when the text file is open and holds at least one entry. It
        /// then records the transfer as Done with the order id from the download file list and
        /// finalizes the file with the result code.
        /// </summary>
        private async Task SaveJobResult(int jobRc, string jobRcText, LogType logType)
        {
            if (_fileManager.FileWriteStream != null && _fileManager.EntriesRecords > 0)
            {
                await _fileManager.UpdateInfosInTextFile(jobRc.ToString(),
                    jobRcText.Shorten(Constants.MessageTextLength),
                    BatchLogItemDto.BatchLogItemGuid.ToString(),
                    _fileManager.TooManyFilesResolver.FileName,
                    string.Empty, null);
                await _ftxIntraService.SaveBatchLogItemTransfer(BatchLogItemDto, ExecStateDTO.Done,
                   (await _ftxIntraService.CreateDownloadFileList(
                       BatchLogItemDto.BatchLogItemGuid.ToString()) as DownloadFileListESDTO).OrderId, 1, 1);
                await _fileManager.FinalizeFile(jobRc.ToString(), 0);
            }
            // The text file is closed on the remote manager or once the item is Done; in any other
            // case it stays open for later writes.
            if (HelperStatic.Instance.IsRunningOnRemoteManager ||
                BatchLogItemDto.ExecState == ExecStateDTO.Done)
            {
                await _fileManager.CloseTextFile(logType);
            }
        }

        /// <summary>
        /// Unlike the other overload, a jobRc of 0 is written as the UBS OK code and any other
        /// value as its number. Both are followed by " EBICS_Code " and the shortened text.
        /// Example: jobRc 91 with text "X" gives "91 EBICS_Code X".
        /// </summary>
        private async Task SaveJobResult(int jobRc, string jobRcText, bool setDoneNoAck, LogType logType)
        {
            if (_fileManager.FileWriteStream != null && _fileManager.EntriesRecords > 0)
            {
                await _fileManager.UpdateInfosInTextFile((jobRc == 0 ? Constants.BpdUbsReturnCodeOk : jobRc.ToString())
                    + " EBICS_Code " + jobRcText.Shorten(Constants.MessageTextLength),
                    Constants.BpdUbsReturnCodeOk,
                    null,
                    _fileManager.TooManyFilesResolver.FileName,
                    string.Empty, null);
                await _ftxIntraService.SaveBatchLogItemTransfer(BatchLogItemDto, ExecStateDTO.Done,
                   (await _ftxIntraService.CreateDownloadFileList(
                       BatchLogItemDto.BatchLogItemGuid.ToString()) as DownloadFileListESDTO).OrderId, 1, 1);
                await _fileManager.FinalizeFile(Constants.BpdUbsReturnCodeOk, 0);
            }
            // With setDoneNoAck false the file is always finalized with the order id. With it
            // true, that happens only once the item is Done. The second argument is 1 for a Done
            // item and 0 otherwise.
            if (!setDoneNoAck || BatchLogItemDto.ExecState == ExecStateDTO.Done)
            {
                await _fileManager.FinalizeFile((await _ftxIntraService.CreateDownloadFileList(
                       BatchLogItemDto.BatchLogItemGuid.ToString()) as DownloadFileListESDTO).OrderId,
                    BatchLogItemDto.ExecState == ExecStateDTO.Done ? 1 : 0);
                // On the remote manager an existing downloaded file is finalized again with the OK
                // code, and the transfer is saved under the resolver's file name.
                if (File.Exists(_fileManager.DownLoadPath))
                {
                    if (HelperStatic.Instance.IsRunningOnRemoteManager)
                    {
                        await _fileManager.FinalizeFile(Constants.BpdUbsReturnCodeOk, 0);
                        await _ftxIntraService.SaveBatchLogItemTransfer(BatchLogItemDto,
                            ExecStateDTO.Done, _fileManager.TooManyFilesResolver.FileName, 1, 1);
                    }
                }
                await _fileManager.CloseTextFile(logType);
            }
        }

        /// <summary>
        /// Uploads one file as an EBICS order: an initialisation request, then transfer requests
        /// per user. It returns Error when _exeStatus ends as IspError (any exception included) and
        /// ISPContinue otherwise.
        /// </summary>
        private async Task<GenericUploadRc> GenericUpload(DataType dataType, string uploadFile)
        {
            try
            {
                int dataLength;
                UInt32 ubsseq;
                string xferRef;
                string dataSize;
                EbicsUpUp up;
                // Parses the order type into the business case and, through the out value, the
                // transfer direction. Only the ubs direction is handled further down.
                EbicsBusinessCases businessCase = ProtocolFmt.Parser(dataType.OrderType, out up);

                // Es wird bei diesem Job nur ein File auf den Bank-Server geschickt, daher ist der SegmentationContext immer first=1, last=1, hierbei ist der segIndex auf 1 fix gesetzt
                await _protocol.CreateSegmentationContext(uploadFile, dataType.OrderAttribute == "OZHNN");

                // Auftrsgsart des aktuellen Auftrags lesen
                dataSize = _protocol.ReadRequestSize((int)(up == EbicsUpUp.ubs ? (_contract.UseTwoEsFiles ? EbicsConstants.HiaOrderOfFirstUpAndDownSignedData : EbicsConstants.HiaOrderOfFirstUpSignedData) : EbicsConstants.HiaOrderOfFirstDownSignedBank));

                // Erzeuge Anfrage
                var initRequest = new InitRequest(_contract, ProtocolVersion.Version, ubsseq = (_contract.UseTwoEsFiles ? (uint)EbicsConstants.SeqF : GetNewUbsAckState().NextSeqNumber), businessCase, EbicsDownUpUnaccepted.Instance, dataSize, _host, dataType, false);

                // ubsseq was assigned inside the constructor call above: the fixed SeqF with two
                // ES files, otherwise the next number from the acknowledgement state. The transfer
                // requests reuse it.
                var initResponse = await initRequest.ExecRequest    (_url);

                // Verarbeite Anfrage
                var initResponseParser = new ResponseTypeUpldInitialisationData(_contract, initResponse.ToStream(), _protocol);
                // The sequence statistic is updated only when the response detail reports the OK
                // literal; otherwise the upload goes on without that update.
                if (DisplayResponseDetail(out xferRef, out dataLength, initResponseParser) == Globals.LITERAL_CODE_OK)
                    await UpdateUbsSeqStatisticUnExpected((int)ubsseq);

                // A true result ends the upload at once with GotResponse. Its out value sets the
                // segment count used by the loops below.
                if (initResponseParser.ProcessingPreparation(out _processedSegments))
                {
                    return GenericUploadRc.GotResponse;
                }

                // Erzeuge Bestand
                _noOfExpectedTransfers = _processedSegments;
                // A numeric return code above zero starts the transfer; zero or less sets IspError
                // and sends nothing.
                int beginTransferRetCode = Globals.ToNumeral(initResponseParser.RetCode);

                if (beginTransferRetCode > 0)
                {
                    int _bodyReturnCode = 0;

                    StartTransmissiom(_noOfExpectedTransfers, FtxLogger, LogType);

                    // Counts i down from _users.Count - 1 to 0, one pass per user, and passes i to
                    // the segmentation context. With no users the loop body never runs.
                    for (int i = _users.Count; --i >= 0; )
                    {
                        var _transferRequest = new TransferInitRequest();

                        // Loop
                        for (int segnr = 1; segnr <= _processedSegments; segnr++)
                        {
                            // Check status
                            if (ExecStatus != ExeStatus.IspContinue)
                                break;

                            // Each segment is checked against ExecStatus first, so a status other
                            // than IspContinue set elsewhere ends the loop before a request is
                            // sent.
                            StartTransferStep(segnr);

                            if (up == EbicsUpUp.ubs)
                            {
                                _transferRequest.Init(_contract, ProtocolVersion.Version, ubsseq, segnr == _processedSegments, false,
                                                   segnr, xferRef, businessCase, EbicsDownUpUnaccepted.Instance, _host, null);

                                // Segmentierungscontext erzeugen
                                await _protocol.UpdateSegmentationContext(segnr, i);

                                // Aufrufen der UB-Methode
                                if (_contract.UseTwoEsFiles)
                                    _transferRequest.UbsBankDataDigest = ProtocolFmt.CreateUbsDataDigest2(_aSymEncryptionData.BankPubDigest, _protocol);

                                // The return code and its text come back through out parameters
                                // next to the response.
                                var transferResponse = await _transferRequest.ExecRequest(_url, out int retCode, out string retCodeText);
                                Globals.InTheNameofDebug(transferResponse);

                                await UpdateUbsSeqStatisticUnExpected((int)ubsseq);

                                // Return code 2000 counts every expected transfer as completed and
                                // leaves the segment loop without parsing the response.
                                if (retCode == 2000) // 2000
                                {
                                    _noOfCompletedTransfers = _noOfExpectedTransfers;
                                    break;
                                }

                                var transResponseParser = new ResponseTypeTransferInitialisation(_contract, transferResponse.ToStream(), _protocol);
                                // A true result means the bank reported an error. Its text goes
                                // into the localized service message and the status becomes
                                // IspError.
                                if (transResponseParser.ProcessingPreparation(out retCodeText))
                                {
                                    _exeStatus = ExeStatus.IspError;

                                    ServiceMsgText = string.Format(Common.Globals.Lang.GetText("module_ebics_msg03"), retCodeText);
                                    break;
                                }

                                // After the first segment that succeeds, the completed count is
                                // set, the uploader runs, the state becomes ProcessedSigned, and
                                // the break leaves the segment loop.
                                _noOfCompletedTransfers = segnr;

                                ProtocolFmt.Processuploader(uploadFile, out string orderId, out int bankBackSignFiles);
                                _itemExecState.State = BatchLogStatus.ProcessedSigned;

                                break;
                            }
                            else
                            {
                                // Any direction other than ubs throws; the catch below turns that
                                // into IspError.
                                throw new Exception("Kein UpUb.");
                            }
                        }
                    }
                    FinishTransmissiom();

                    if (up == EbicsUpUp.ubs)
                    {
                        if (_bodyReturnCode == 0)
                        {
                            throw new Exception("Order creation failed");
                        }
                        else
                        {
                            ServiceMsgText = $"{(_contract.UseTwoEsFiles ? Globals.Lang.GetText("BatchLogItemStatus-15") : Globals.Lang.GetText("BatchLogItemStatus-14"))} {Globals.Lang.GetText("msg_process_012")}";
                        }
                    }
                }
                else
                {
                    _exeStatus = ExeStatus.IspError;
                }
            }
            catch (Exception exc)
            {
                // The exception is kept in _exeException for the caller, and the upload returns
                // Error instead of throwing.
                _exeException = exc;
                _exeStatus = ExeStatus.IspError;
            }

            return (_exeStatus == ExeStatus.IspError ? GenericUploadRc.Error : GenericUploadRc.ISPContinue);
        }

        /// <summary>
        /// Shows a dialog for a non-zero header code and, only if that left the result OK, another
        /// for a non-zero body code. A declined dialog gives Cancel. The two dialogs map the user's
        /// answer to IspError and IspTerminate in opposite ways.
        /// </summary>
        private async Task<DisplayRespDetRc> DisplayResponseDetail(string orderType, ResponseTypeDwnldInitialisationData responseParser)
        {
            //Bankanzeige
            DisplayRespDetRc result = DisplayRespDetRc.OK;
            // st is never filled, so the body-code dialog shows the code without report text.
            string st = String.Empty;

            string bodyReturnCode;

            // The header and body codes are parsed with Convert.ToInt32. A null code counts as 0,
            // and non-numeric text throws.
            responseParser.GetResultDetails(out string headerReturnCode, out string headerReportText, out bodyReturnCode);

            if (Convert.ToInt32(headerReturnCode) != 0)
            {
                using (dynamic dialog = new Globals.ReportMessage(orderType, headerReturnCode, headerReportText, _specificPlatform))
                {
                    await dialog.Display();
                    result = dialog.Result ? DisplayRespDetRc.OK : DisplayRespDetRc.Cancel;
                    // Header dialog: confirming sets IspError and keeps OK; declining sets
                    // IspTerminate and Cancel, which also skips the body check.
                    _exeStatus = dialog.Result ? ExeStatus.IspError : ExeStatus.IspTerminate; // Korrektur
                }
            }

            if (result == DisplayRespDetRc.OK && Convert.ToInt32(bodyReturnCode) != 0)
            {
                using (dynamic dialog = new Globals.ReportMessage(orderType, bodyReturnCode, st, _specificPlatform))
                {
                    await dialog.Display();
                    result = dialog.Result ? DisplayRespDetRc.OK : DisplayRespDetRc.Cancel;
                    // Body dialog: confirming sets IspTerminate, declining sets IspError and
                    // Cancel.
                    _exeStatus = dialog.Result ? ExeStatus.IspTerminate : ExeStatus.IspError; // Korrektur
                }
            }

            return result;
        }

        /// <summary>
        /// Checks a received UBS sequence number, and only with two ES files. It returns a
        /// localized message quoting the old and the expected number when the check reports a
        /// mismatch. It returns null when the number is accepted or there is nothing to check.
        /// </summary>
        private async Task<string> CheckSeqNumber(int receivedSeqNumber, bool acceptAnySeq)
        {
            // The awaited task is already complete, so the method still runs to its end without
            // yielding.
            await Task.FromResult(0);

            if (_contract.UseTwoEsFiles)
            {
                string configName, hostId;
                _contract.UBSAckStatusGet(out configName, out hostId);

                switch (configName)
                {
                    case EbicsConstants.UBSAckIntervalFile:
                        // The per-host states are stored as one serialized dictionary in a file
                        // token. A null result from deserialization becomes an empty dictionary,
                        // so an unknown host id is skipped.
                        var settings = SerializationUtil.DeserializeFromStream<Dictionary<string, UbsAckState>>(_fileManager.GetFileToken(FileToken.UbsAckState).ToStream()) ?? new Dictionary<string, UbsAckState>();

                        if (settings.ContainsKey(hostId))
                        {
                            UbsAckState ubsSeqStatisticInDB = settings[hostId];

                            // A true result returns the message before the updated state is
                            // stored, so the stored state for that host stays as it was.
                            if (ubsSeqStatisticInDB.UpdateExpectation(receivedSeqNumber, acceptAnySeq))
                                return Common.Globals.Lang.GetText("module_ebics_sequence_exp", ubsSeqStatisticInDB.OldSequenceNumber, ubsSeqStatisticInDB.ExpectedSequenceNumber);

                            settings[hostId] = ubsSeqStatisticInDB;
                            // Only an accepted number gets its updated state written back to the
                            // file token.
                            _fileManager.StoreFileToken(FileToken.UbsAckState, SerializationUtil.SerializeToString(settings));
                        }
                        break;

                    case EbicsConstants.UBSAckIntervalDbms:
                        {
                            // In database mode a fresh state is read each time. A mismatch updates
                            // the unexpected-sequence statistic with the received number before
                            // the message is returned.
                            UbsAckState ubsSeqStatisticInDB = GetNewUbsAckState();
                            if (ubsSeqStatisticInDB.UpdateExpectation(receivedSeqNumber, acceptAnySeq))
                            {
                                await UpdateUbsSeqStatisticUnExpected(receivedSeqNumber);
                                return Common.Globals.Lang.GetText("module_ebics_sequence_exp", ubsSeqStatisticInDB.OldSequenceNumber, ubsSeqStatisticInDB.ExpectedSequenceNumber);
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            // Null means the sequence number was accepted, or the contract does not use two ES
            // files.
            return null;
        }
    }
}

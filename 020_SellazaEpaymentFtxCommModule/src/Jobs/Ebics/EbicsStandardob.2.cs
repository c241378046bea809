namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    #region using

    using Sellaza.Epayment.Common.DataContracts;
    using Sellaza.Epayment.Ftx.CommModule.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Contracts;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common;
    using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
    using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Request.Init;
    using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Response;
    using Sellaza.Epayment.Ftx.DataContracts;
    using Sellaza.Epayment.Ftx.InternalContracts;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Request.HIA;
    using Common;

    #endregion

    public partial class EbicsStandardob : JobBase
    {
        #region Private methods

        private async Task<GenericUploadRc> GenericUpload(DataType dataType, string uploadFile)
        {
            try
            {
                int dataLength;
                UInt32 ubsseq;
                string xferRef;
                string dataSize;
                EbicsUpUp up;
                // The parser maps the order type to the business case and also sets up, which
                // decides below whether segments are sent at all.
                EbicsBusinessCases businessCase = ProtocolFmt.Parser(dataType.OrderType, out up);

                // Es wird bei diesem Job nur ein File auf den Bank-Server geschickt, daher ist der SegmentationContext immer first=1, last=1, hierbei ist der segIndex auf 1 fix gesetzt
                await _protocol.CreateSegmentationContext(uploadFile, dataType.OrderAttribute == "OZHNN");

                // Auftrsgsart des aktuellen Auftrags lesen
                dataSize = _protocol.ReadRequestSize((int)(up == EbicsUpUp.ubs ? (_contract.UseTwoEsFiles ? EbicsConstants.HiaOrderOfFirstUpAndDownSignedData : EbicsConstants.HiaOrderOfFirstUpSignedData) : EbicsConstants.HiaOrderOfFirstDownSignedBank));

                // Erzeuge Anfrage
                var initRequest = new InitRequest(_contract, ProtocolVersion.Version, ubsseq = (_contract.UseTwoEsFiles ? (uint)EbicsConstants.SeqF : GetNewUbsAckState().NextSeqNumber), businessCase, EbicsDownUpUnaccepted.Instance, dataSize, _host, dataType, false);

                var initResponse = await initRequest.ExecRequest    (_url);

                // Verarbeite Anfrage
                var initResponseParser = new ResponseTypeUpldInitialisationData(_contract, initResponse.ToStream(), _protocol);
                // This call throws unless the header return code is exactly 0. The statistic is
                // updated only when the returned body code equals the OK literal.
                if (DisplayResponseDetail(out xferRef, out dataLength, initResponseParser) == Globals.LITERAL_CODE_OK)
                    await UpdateUbsSeqStatisticUnExpected((int)ubsseq);

                // A true result means the init response already settles the order. No segments are
                // sent and the caller gets GotResponse.
                if (initResponseParser.ProcessingPreparation(out _processedSegments))
                {
                    return GenericUploadRc.GotResponse;
                }

                // Erzeuge Bestand
                _noOfExpectedTransfers = _processedSegments;
                // Only a positive return code starts the transfer. Zero or a negative value marks
                // the job as Error without sending anything.
                int beginTransferRetCode = Globals.ToNumeral(initResponseParser.RetCode);

                if (beginTransferRetCode > 0)
                {
                    int _bodyReturnCode = 0;

                    StartTransmissiom(_noOfExpectedTransfers, FtxLogger, LogType);

                    // Users are walked from last to first. An empty user list sends nothing but
                    // still finishes the transmission below.
                    for (int i = _users.Count; --i >= 0; )
                    {
                        var _transferRequest = new TransferInitRequest();

                        // Loop
                        for (int segnr = 1; segnr <= _processedSegments; segnr++)
                        {
                            // Check status
                            if (ExecStatus != ExeStatus.IspContinue)
                                break;

                            StartTransferStep(segnr);

                            if (up == EbicsUpUp.ubs)
                            {
                                // The last-segment flag is true only when segnr equals
                                // _processedSegments. For example, with 3 segments only segment 3
                                // is flagged.
                                _transferRequest.Init(_contract, ProtocolVersion.Version, ubsseq, segnr == _processedSegments, false,
                                                   segnr, xferRef, businessCase, EbicsDownUpUnaccepted.Instance, _host, null);

                                // Segmentierungscontext erzeugen
                                await _protocol.UpdateSegmentationContext(segnr, i);

                                // Aufrufen der UB-Methode
                                if (_contract.UseTwoEsFiles)
                                    _transferRequest.UbsBankDataDigest = ProtocolFmt.CreateUbsDataDigest2(_aSymEncryptionData.BankPubDigest, _protocol);

                                // retCode and retCodeText come straight from the transfer call.
                                // retCodeText is overwritten by the parser below.
                                var transferResponse = await _transferRequest.ExecRequest(_url, out int retCode, out string retCodeText);
                                Globals.InTheNameofDebug(transferResponse);

                                await UpdateUbsSeqStatisticUnExpected((int)ubsseq);

                                // Return code 2000 counts every expected transfer as completed and
                                // ends the segment loop for this user.
                                if (retCode == 2000) // 2000
                                {
                                    _noOfCompletedTransfers = _noOfExpectedTransfers;
                                    break;
                                }

                                var transResponseParser = new ResponseTypeTransferInitialisation(_contract, transferResponse.ToStream(), _protocol);
                                // A true result means the bank rejected the segment. The job
                                // becomes Error and the bank text goes into the service message.
                                if (transResponseParser.ProcessingPreparation(out retCodeText))
                                {
                                    _exeStatus = ExeStatus.IspError;

                                    ServiceMsgText = string.Format(Common.Globals.Lang.GetText("module_ebics_msg03"), retCodeText);
                                    break;
                                }

                                _noOfCompletedTransfers = segnr;

                                ProtocolFmt.Processuploader(uploadFile, out string orderId, out int bankBackSignFiles);
                                _itemExecState.State = BatchLogStatus.ProcessedSigned;

                                // The loop is left after the first processed segment, so each user
                                // gets at most one transfer request here.
                                break;
                            }
                            else
                            {
                                // Order types other than ubs throw. The catch below turns this
                                // into an Error result.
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
                // Every exception is kept for the caller and forces the Error status.
                _exeException = exc;
                _exeStatus = ExeStatus.IspError;
            }

            // Any status other than Error, including IspAbort, is reported as ISPContinue.
            return (_exeStatus == ExeStatus.IspError ? GenericUploadRc.Error : GenericUploadRc.ISPContinue);
        }

        private async Task<DisplayRespDetRc> DisplayResponseDetail(string orderType, ResponseTypeDwnldInitialisationData responseParser)
        {
            //Bankanzeige
            DisplayRespDetRc result = DisplayRespDetRc.OK;
            string st = String.Empty;

            string bodyReturnCode;

            // The header and body codes are parsed with Convert.ToInt16. A null code counts as 0,
            // and non-numeric text throws.
            responseParser.GetResultDetails(out string headerReturnCode, out string headerReportText, out bodyReturnCode);

            // A non-zero header code shows the bank text and lets the user confirm or cancel.
            if (Convert.ToInt16(headerReturnCode) != 0)
            {
                using (dynamic dialog = new Globals.ReportMessage(orderType, headerReturnCode, headerReportText, _specificPlatform))
                {
                    await dialog.Display();
                    result = dialog.Result ? DisplayRespDetRc.OK : DisplayRespDetRc.Cancel;
                    _exeStatus = dialog.Result ? ExeStatus.IspError : ExeStatus.IspTerminate; // Korrektur
                }
            }

            // The body code dialog appears only if the header step did not end in Cancel. It shows
            // an empty report text.
            if (result == DisplayRespDetRc.OK && Convert.ToInt16(bodyReturnCode) != 0)
            {
                using (dynamic dialog = new Globals.ReportMessage(orderType, bodyReturnCode, st, _specificPlatform))
                {
                    await dialog.Display();
                    result = dialog.Result ? DisplayRespDetRc.OK : DisplayRespDetRc.Cancel;
                    _exeStatus = dialog.Result ? ExeStatus.IspTerminate : ExeStatus.IspError; // Korrektur
                }
            }

            return result;
        }

        private string DisplayResponseDetail(out string transactionId, out int datasize, ResponseTypeUpldInitialisationData responseParser)
        {
            //Bankanzeige
            responseParser.GetResultDetails(out string headerReturnCode, out string headerReportText, out string bodyReturnCode, out transactionId, out string transactionPhase);

            datasize = 0;
            string transId = transactionId;

            // The dialog runs on a pool thread, and Wait blocks the caller until the user closes
            // it. Header codes 0 and 1 set IspContinue without a dialog.
            Task.Run(async () =>
            {
                if (Globals.ToNumeral(headerReturnCode) != 0 && Globals.ToNumeral(headerReturnCode) != 1)
                {
                    using (dynamic dialog = new Globals.ReportMessage($"*** ED:D:11 Id: {transId}", headerReturnCode, headerReportText, _specificPlatform))
                    {
                        await dialog.Display();
                        _exeStatus = ExeStatus.IspError;
                    }
                }
                else
                {
                    _exeStatus = ExeStatus.IspContinue;
                }
            }).Wait();

            // A header code of 1 passes the dialog check but still throws here. So does an empty
            // code.
            if (string.IsNullOrEmpty(headerReturnCode) || Convert.ToInt32(headerReturnCode) != 0)
            {
                throw new Exception($"Error: {headerReportText} (Code: {headerReturnCode})");
            }

            // The caller compares this body code with the OK literal.
            return bodyReturnCode;
        }

        private async Task FinAsync()
        {
             await Common.AwaiterHelper.FinaliseAsync();
        }

        private async Task<bool> FinWithResultAsync()
        {
            await Common.AwaiterHelper.FinaliseAsync();

            return false;
        }

        private async Task InitAsync(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger, BatchLogDTO batchLog, 
            BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto, string languageCode, LogType logType)
        {
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto, languageCode, logType);

            _fileManager = new FileManager(SpecificPlatform, ftxIntraService, ftxLogger, logType);
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            // A fresh GUID ties the entry and exit log lines of one login together.
            string logGuid = Guid.NewGuid().ToString();

            await FtxLogger.InfoTask(LogType, "LogGuid = \"{0}\" Entered EbicsJob.ExecLogin: BatchLogDTO.Id = \"{1}\" BatchLogItemDTO.Id = \"{2}\" ContractDetailDto.Number = \"{3}\"",
                logGuid, BatchLogDto.Id, item.Id, ContractDetailDto.Number);

            BatchLogItemDto = item;
            // Sessions are saved before the login reports IspContinue. The status is always
            // IspContinue unless saving throws.
            await SavePossibleSessions(logGuid);

            ExeStatus exeStatus = ExeStatus.IspContinue;

            await FtxLogger.DebugTask(LogType, "LogGuid = \"{0}\" Exit EbicsJob.ExecLogin:  ExeStatus = \"{1}\"", logGuid, exeStatus);

            return new ExeResult { Status = exeStatus };
        }

        private async Task ErfolgIniMeldungSpeichern(bool isOk)
        {
            await Task.FromResult(0);
        }

        private async Task ErfolgHiaMeldungSpeichern(bool isOk)
        {
            await Task.FromResult(0);
        }

        private async Task ErfolgHpbMeldungSpeichern(bool isOk)
        {
            await Task.FromResult(0);
        }

        private async Task UpdateUbsSeqStatisticUnExpected(int lastSeqNumber)
        {
            await Task.FromResult(0);
        }

        private async Task<string> CheckSeqNumber(int receivedSeqNumber, bool acceptAnySeq)
        {
            await Task.FromResult(0);

            // Sequence numbers are checked only with two ES files. In every other case null means
            // no mismatch.
            if (_contract.UseTwoEsFiles)
            {
                string configName, hostId;
                _contract.UBSAckStatusGet(out configName, out hostId);

                switch (configName)
                {
                    case EbicsConstants.UBSAckIntervalFile:
                        // A missing token file yields an empty dictionary. An unknown host then
                        // stores nothing and returns null.
                        var settings = SerializationUtil.DeserializeFromStream<Dictionary<string, UbsAckState>>(_fileManager.GetFileToken(FileToken.UbsAckState).ToStream()) ?? new Dictionary<string, UbsAckState>();

                        if (settings.ContainsKey(hostId))
                        {
                            UbsAckState ubsSeqStatisticInDB = settings[hostId];

                            // True means the received number differs from the expectation. The
                            // message names the old and expected numbers, and the updated state is
                            // not stored.
                            if (ubsSeqStatisticInDB.UpdateExpectation(receivedSeqNumber, acceptAnySeq))
                                return Common.Globals.Lang.GetText("module_ebics_sequence_exp", ubsSeqStatisticInDB.OldSequenceNumber, ubsSeqStatisticInDB.ExpectedSequenceNumber);

                            // The state is written back only when the number matched.
                            settings[hostId] = ubsSeqStatisticInDB;
                            _fileManager.StoreFileToken(FileToken.UbsAckState, SerializationUtil.SerializeToString(settings));
                        }
                        break;

                    case EbicsConstants.UBSAckIntervalDbms:
                        {
                            // The database variant reads the state from the session of the current
                            // item type.
                            UbsAckState ubsSeqStatisticInDB = GetNewUbsAckState();
                            if (ubsSeqStatisticInDB.UpdateExpectation(receivedSeqNumber, acceptAnySeq))
                            {
                                await UpdateUbsSeqStatisticUnExpected(receivedSeqNumber);
                                return Common.Globals.Lang.GetText("module_ebics_sequence_exp", ubsSeqStatisticInDB.OldSequenceNumber, ubsSeqStatisticInDB.ExpectedSequenceNumber);
                            }
                        }
                        break;

                    // Unknown configuration names skip the check.
                    default:
                        break;
                }
            }

            return null;
        }

        private UbsAckState GetNewUbsAckState()
        {
            // The first session whose type matches the current item wins.
            foreach (SessionDTO session in _contract.Contract.Sessions)
                if (session.Type == BatchLogItemDto.Type)
                    return new UbsAckState(session.SentSequenceNumber, session.ExpectedSequenceNumber, session.SequenceErrorAt);

            // With no matching session, counting starts as sent 0, expected 1.
            return new UbsAckState(0, 1);
        }

        /// <summary>
        /// If no session matches, the passed state stays unchanged.
        /// </summary>
        private void SetNewUbsAckState(ref UbsAckState ubsAckState)
        {
            foreach (SessionDTO session in _contract.Contract.Sessions)
                if (session.Type == BatchLogItemDto.Type)
                {
                    ubsAckState.SetPastValues(session.SentSequenceNumber, session.ExpectedSequenceNumber, session.SequenceErrorAt);
                    return;
                }
        }

        #endregion
    }
}

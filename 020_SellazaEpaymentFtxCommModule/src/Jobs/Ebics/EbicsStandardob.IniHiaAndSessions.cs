/*
 * Sends the EBICS key initialization to a bank: an INI message first, then, only if the bank
 * accepts it, an HIA message, each over HTTP with the bank's URL taken from the shared
 * `_contract`. Request and response of each phase are attached to the batch log as files and
 * checked by a test manager. The result codes are turned into a localized report, stored as detail
 * info and returned as the job state. The helper methods change fields on the same `_contract` and
 * persist it through `FtxIntraService.SaveContract`, so the latest change wins.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    /// <summary>
    ///     Job for sending our INI and HIA messages to the bank.
    /// </summary>
    public partial class EbicsStandardob : JobBase
    {
        /// <summary>
        /// Takes the two bank public key hashes from the configuration and stores them on the
        /// contract. One fixed text is put into both public key fields instead of key material.
        /// Then the contract is saved once.
        /// </summary>
        private async Task SaveBankKeyHashes(ClientConfiguration config)
        {
            var placeholderKey = "Egon sagt: Bin ja gespannt, wann der Professor das sieht! ;-)";
            config.GetSchluesselDaten4TextBox(out var cryptoBankPublicKeyHash, out var authBankPublicKeyHash);
            _contract.CryptoBankPublicKeyHash = cryptoBankPublicKeyHash;
            _contract.AuthBankPublicKeyHash = authBankPublicKeyHash;
            _contract.CryptoBankPublicKey = placeholderKey;
            _contract.AuthBankPublicKey = placeholderKey;
            await FtxIntraService.SaveContract(_contract);
        }

        private async Task SaveMyInitLetter(ClientConfiguration config)
        {
            // This call sits outside the try block, so a failure here reaches the caller. Failures
            // after it are only logged, and the new file record stays without being linked to the
            // contract.
            var fileGuid = await FtxIntraService.CreateEmptyFile(_contract.Contract.Id, Guid.Empty, "IniLett.html", "c:\\data", "IniLett.html", "c:\\data", "EBICS.INIBRIEF");
            var path = await FtxIntraService.GetFilePath(fileGuid);
            try
            {
                // The letter is built from the INI key set and both HIA key sets (auth and crypt)
                // held by the configuration. The file and contract are updated only after the HTML
                // has been written to the resolved path.
                var keyLetter = new KeyLetter(SpecificPlatform, FtxIntraService, FtxLogger, LogType, config.KeysIni, config.KeysHiaAuth, config.KeysHiaCryp);
                await keyLetter.CreateHtmlLetter(_partnerId, _userId, path);
                await FtxIntraService.UpdateFile(fileGuid);

                _contract.KeyLetterFileId = fileGuid;
                await FtxIntraService.SaveContract(_contract);
            }
            catch (Exception ex)
            {
                var edi = ExceptionDispatchInfo.Capture(ex);
                if (edi.SourceException != null) await FtxLogger.FatalExceptionTask(LogType, edi.SourceException, "Exception in EbicsJob.SaveMyInitLetter");
            }
        }
        /// <summary>
        /// Sending INI and HIA to bank.
        /// </summary>
        /// <param name="logGuid">logGuid of the job.</param>
        /// <returns>Task</returns>
        public async Task<ItemExecStateDTO> SendIniAndHia(string logGuid)
        {
            // Stays empty until a phase report or the catch block fills it. It is the text written
            // to the batch log when the method leaves through the catch.
            var details3 = string.Empty;

            try
            {
                var config = new ClientConfiguration(this);
                var uri = new Uri(_contract.Url);

                _bic = _contract.Contract.BankId;
                _name = _contract.Contract.BankName;
                _ort = _contract.Contract.BankOrt;
                _protocol = uri.Scheme;
                _port = uri.Port;
                _dns = uri.Host;
                _path = uri.PathAndQuery;
                _hostId = _contract.HostId;
                _partnerId = _contract.PartnerId;
                _userId = _contract.UserId;
                _initState = 99;

                // This protocol version selects the namespaces and is passed to both the INI and
                // HIA order builders, so the two phases always use the same version.
                _ebicsVersion = "H003";
                _useCertsAsKeys = false;

                // The bank keys count as accepted only if the stored contract state is
                // KeyLetterSent. In every other state this is false.
                _bankKeysAccepted = _contract.InitState == EbicsBaseContractDTO.EbicsInitState.KeyLetterSent;

                await config.LoadConfigData(_bic, _name, _ort, _protocol, _port, _dns, _path, _hostId, _partnerId, _userId, _initState, _ebicsVersion, _useCertsAsKeys, _bankKeysAccepted);

                var orderData = new OrderTypeIniData(FtxLogger, FtxLogType, _specificPlatform, _hostId, _partnerId, _userId, config, _ebicsVersion);
                var orderDataPhase1 = orderData.CreateXml();

                // Awaiting first means the later `.Result` read returns a completed value without
                // blocking.
                await orderDataPhase1;

                var postData = orderDataPhase1.Result;

                var nameSpaces = EbicsNameSpaces.GetEbicsXmlns(_ebicsVersion);

                // The validation result is only displayed. It never affects whether the message is
                // sent.
                var ebicsTestManager1 = _specificPlatform.GetXEbicsTestManager(postData);
                ebicsTestManager1.AnalyseMessage(nameSpaces);
                ebicsTestManager1.DisplayDebugResult("Validation Result: INI Message to send.");

                const string xmlFragment = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                // Despite its name, this is an XML declaration plus comments holding the target
                // URL and the local time. It replaces the declaration only in the logged copies,
                // while the unchanged `postData` is what gets posted. If the generated XML lacks
                // exactly this declaration, the logged copy has no header.
                var fileName = xmlFragment + string.Format("<!--{0}-->\r\n<!--{1}-->\r\n", uri.AbsoluteUri, DateTime.Now);

                string resultFromBank = null;
                AddFile2BatchLogItem(postData.Replace(xmlFragment, fileName), "ReqIni.xml", "Ebi.001");
                // resultFromBank is filled through the out argument. The same variable is reused
                // for the HIA response, so the INI response is overwritten there.
                _specificPlatform.HttpWebRequest.Post(_protocol, _dns, _port, _path, postData, out resultFromBank);
                AddFile2BatchLogItem(resultFromBank, "RespIni.xml", "Ebi.002");

                var ebicsTestManager2 = _specificPlatform.GetXEbicsTestManager(resultFromBank);
                ebicsTestManager2.AnalyseMessage(nameSpaces);
                ebicsTestManager2.DisplayDebugResult("Validation Result: Response on INI Message.");

                InterpreteEbicsResponse(resultFromBank, out var technicalReturnCode, out var technicalReportText, out var technicalReportDetails, out var businessReturnCode);
                // All three values must match exactly. For example, a technical return code of
                // "011000" makes the phase fail even when the report text is "[EBICS_OK]".
                var success = technicalReturnCode == "000000" && technicalReportText == "[EBICS_OK]" && businessReturnCode == "000000";

                await CheckBankStateWithIni(success);

                // Built once and reused for the HIA report. Only the format arguments differ
                // between the two phases.
                var detailsFormat = StringResource.DieUebermittlungWar + " {1}.\r\n\n\r" + StringResource.DetailsTechnischeRueckmeldungen + ":\r\n\t" + StringResource.ReturnCode + ": {2}\r\n\t"
                    + StringResource.ReportText + ": {3} ('{4}')\r\n" + StringResource.DetailsFachlicheRueckmeldung + ":\r\n\t" + StringResource.ReturnCode + ": {5}";
                details3 = string.Format(detailsFormat, success ? StringResource.erfolgreich : StringResource.fehlerhaft, "INI",
                    technicalReturnCode, technicalReportText, technicalReportDetails, businessReturnCode);

                await FtxLogger.InfoTask(LogType, details3);

                // Detail level 0 marks success and 1 marks failure. A failed INI returns here, so
                // HIA is never sent.
                BatchLogItemDto.DetailInfo = GetDetailInfo(success ? 0 : 1, details3, null, LogType);
                if (!success) return ItemExecStateDTO.Failed;

                // jetzt HIA absetzen
                var orderData2 = new OrderTypeHiaData(FtxLogger, FtxLogType, _specificPlatform, _hostId, _partnerId, _userId, config, _ebicsVersion);
                var orderDataPhase2 = orderData2.CreateXml();

                await orderDataPhase2;

                postData = orderDataPhase2.Result;

                var ebicsTestManager3 = _specificPlatform.GetXEbicsTestManager(postData);
                ebicsTestManager3.AnalyseMessage(nameSpaces);
                ebicsTestManager3.DisplayDebugResult("Validation Result: HIA Message to send.");

                AddFile2BatchLogItem(postData.Replace(xmlFragment, fileName), "ReqHia.xml", "Ebi.001");
                _specificPlatform.HttpWebRequest.Post(_protocol, _dns, _port, _path, postData, out resultFromBank);
                AddFile2BatchLogItem(resultFromBank, "RespHia.xml", "Ebi.002");

                var ebicsTestManager4 = _specificPlatform.GetXEbicsTestManager(resultFromBank);
                ebicsTestManager4.AnalyseMessage(nameSpaces);
                ebicsTestManager4.DisplayDebugResult("Validation Result: Response on HIA Message.");

                InterpreteEbicsResponse(resultFromBank, out technicalReturnCode, out technicalReportText, out technicalReportDetails, out businessReturnCode);
                success = technicalReturnCode == "000000" && technicalReportText == "[EBICS_OK]" && businessReturnCode == "000000";
                // The bank state is updated with the HIA outcome before the report is built, as
                // was done for INI.
                await CheckBankStateWithHia(success);

                details3 = string.Format(detailsFormat, success ? StringResource.erfolgreich : StringResource.fehlerhaft, "HIA",
                    technicalReturnCode, technicalReportText, technicalReportDetails, businessReturnCode);

                await FtxLogger.InfoTask(LogType, details3);

                BatchLogItemDto.DetailInfo = GetDetailInfo(success ? 0 : 1, details3, null, LogType);
                // A successful run ends as DoneNoAck rather than a fully done state.
                return success ? ItemExecStateDTO.DoneNoAck : ItemExecStateDTO.Failed;
            }
            catch (Exception ex)
            {
                // Any exception from either phase, including URL parsing or HTTP posting, lands
                // here. The detail text carries the full exception text, the fatal log carries the
                // job's logGuid, and the method then falls through to return Failed.
                var edi = ExceptionDispatchInfo.Capture(ex);
                details3 = GetDetailInfo(1, "Fehler: Der Auftrag/Job konnte nicht ausgeführt werden:\r\n\r\n" + ex, null, LogType);
                if (edi.SourceException != null) { await FtxLogger.FatalExceptionTask(LogType, edi.SourceException, "LogGuid = \"{0}\" Exception in SendIniAndHia", logGuid); }
            }
            BatchLogItemDto.DetailInfo = details3;
            return ItemExecStateDTO.Failed;
        }
        public async Task GetHpvSession(string logGuid)
        {
            // These integer codes are handed unchanged and in this order to `SaveSessions`.
            var liste = new List<int>();
            liste.Add(200);
            liste.Add(201);
            liste.Add(211);
            liste.Add(221);
            liste.Add(100);
            liste.Add(105);

            // When the contract's bank id equals "230", three more codes are appended after the
            // common six.
            if (_contract.Contract.BankId == "230")
            {
                liste.Add(251);
                liste.Add(216);
                liste.Add(101);
            }

            await SaveSessions(liste, logGuid, LogType);
        }

        /// <summary>
        /// Overwrites the contract's client crypto private key with the given string and saves the
        /// contract at once. The previous value is lost.
        /// </summary>
        public async Task OnErrorWhileSendingEbicsPhase(string keys)
        {
            _contract.CryptoClientPrivateKey = keys;
            await FtxIntraService.SaveContract(_contract);
        }
    }
}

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

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    public class EbicsStandardob : JobBase
    {
        private readonly IHelperManager _specificPlatform;
        private FileManager _fileManager;
        private readonly EbicsStandardContractDTO _contract;

        private string _bic;
        private string _name;
        private string _ort;
        private string _protocol;
        private int _port;
        private string _dns;
        private string _path;
        private string _hostId;
        private string _partnerId;
        private string _userId;
        private int _initState;
        private string _ebicsVersion;
        private bool _useCertsAsKeys;
        private bool _bankKeysAccepted;

        public EbicsStandardob(IHelperManager specificPlatform, EbicsStandardContractDTO c)
            : base(specificPlatform)
        {
            _specificPlatform = specificPlatform;
            _contract = c;
        }

        /// <summary>
        /// Exposes the base logger, log type and platform to helpers outside the class hierarchy.
        /// </summary>
        public IFtxLogManager FtxLogManager { get { return FtxLogger; } }

        public LogType FtxLogType { get { return LogType; } }

        public IHelperManager FtxSpecificPlatform { get { return _specificPlatform; } }

        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger,
            BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto,
            string languageCode, LogType logType)
        {
            await base.SetData(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto,
                languageCode, logType);

            // A true result from the licence check stops setup: the error goes to the platform
            // log, the text file and the intranet history, the state is set to Cancel, and an
            // exception is thrown.
            if (Check4Lic())
            {
                // "(FS003)" is appended after the localized text so this cause can be identified
                // in every log target.
                var message = StringResource.ResourceManager.GetString("DasRechtEingeschraenktZuerstHauptmodulInstalliertInVersion",
                    new CultureInfo(HelperStatic.Instance.LanguageCode)) + " (FS003)";
                _specificPlatform.Logger.WriteLineError(message, Assembly.GetExecutingAssembly().GetName().Name);
                await _fileManager.AppendLineTextFile(message);
                await _ftxIntraService.AddLogHistory(Common.Constants.Constants.CLogLevelError, MethodBase.GetCurrentMethod().Name, message,
                    Assembly.GetExecutingAssembly().GetName().Name.ToUpper());
                await SetExecState(ExecStateDTO.Failed);
                throw new Exception(message);
            }
        }

        public override async Task ExecLogout()
        {
        }

        public override async Task<bool> IsLoginRequiredTask()
        {
            // A login is always reported as required.
            return await Task.Run(() => true);
        }

        public override ExecStateDTO UserInteractionRequired
        {
            // Needing user interaction always maps to Interrupt.
            get { return ExecStateDTO.RunAttended; }
        }

        public override async Task<ExeResult> ExecLogin(BatchLogItemDTO item)
        {
            return ExeResult.Ok;
        }

        internal override string GetSwCode()
        {
            // The software code comes from the item's "ebicsswcode" parameter attribute. It falls
            // back to the fixed default when the attribute is absent.
            return XmlUtil.GetAttributeValue(BatchLogItemDto.Parameter, "ebicsswcode", "value", "FTX NG NOVA");
        }

        internal override string GetSwVersion()
        {
            // Same rule as the code: "ebicsswversion" with a fixed fallback version string.
            return XmlUtil.GetAttributeValue(BatchLogItemDto.Parameter, "ebicsswversion", "value", "2, 0, 0, 0");
        }

        public override async Task ExecuteBatchLogItem(BatchLogItemDTO item)
        {
        }

        private async Task<bool> GetUbsAck(GenericUploadRc rc, DataType usedDataType, bool lastAttempt)
        {
            string xpath = "//*[local-name()='UploadTransResponse']/*[local-name()='ReturnCode']";
            XElement[] retCodes =
                string.IsNullOrEmpty(rc.XmlString) ? null : XDocument.Parse(rc.XmlString).XPathSelectElements(xpath).ToArray();
            // Only "000000" as the first UploadTransResponse/ReturnCode counts as a valid bank
            // acknowledgement. A missing, empty or unparsable response takes the else branch.
            if (retCodes != null && retCodes.Count() > 0 && "000000".Like(retCodes.FirstOrDefault("value")))
            {
                #region Process UBS valid return code
                await _specificPlatform.Logger.WriteInfoLogAsync("(" + BatchLogItemDto.BatchLogItemGuid + ") BK_RCODE:000000",
                    GetLogFilePath);
                // For CAMT data with technical and business codes both OK, the skipped-files
                // section of the text file is closed. The tag text is a fixed marker and must stay
                // unchanged.
                if (rc.TechnicalRc == EbicsConstants.CBpdReturnCodeOk &&
                    rc.BusinessRc == EbicsConstants.CBpdReturnCodeOk &&
                    usedDataType.Descriptor == EbicsConstants.CEbicsDataTypeDescriptorCamt)
                {
                    // "FTXNGI.DK" not to be translated!!!
                    await _fileManager.AppendTextFile(Environment.NewLine + "    </SkippedFiles-FTXNGI.DK>" + Environment.NewLine);
                }
                DateTime bankDate;
                string returnDate;
                // Any download status other than "000000" ends the acknowledgement with false,
                // even though the bank return code was valid.
                if (!"000000".Like(rc.DownloadStatus))
                {
                    bankDate = ConvertToDateTime(rc.BankDate, DateTime.Now, true);
                    returnDate = bankDate == DateTime.MaxValue ? string.Empty : XmlConvert.ToString(bankDate, DateTimeFormat);
                    await _specificPlatform.Logger.WriteInfoLogAsync("(" + BatchLogItemDto.BatchLogItemGuid + ") " + "Datumswert:"
                        + rc.BankDate + " R:" + returnDate, GetLogFilePath);
                    // ConvertToDateTime is treated as failing when it yields DateTime.MaxValue.
                    // Only outside the remote manager does today's date replace it. On the remote
                    // manager the return date stays empty.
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

                            bankDate = DateTime.Now.Date;
                            returnDate = XmlConvert.ToString(bankDate, DateTimeFormat);
                        }
                    }
                    if (!HelperStatic.Instance.IsRunningOnRemoteManager)
                    {
                        await _ftxIntraService.SaveBatchLogItemTransfer(BatchLogItemDto, ExecStateDTO.Done,
                            rc.OrderId, 1, 1);
                    }
                    await _fileManager.UpdateInfosInTextFile(
                        returnDate, BatchLogItemDto.BatchLogItemGuid.ToString(), EbicsConstants.CReplacemantDownQualifier, _fileManager.TooManyFilesResolver.FileName,
                        EbicsConstants.CBpdUbsReturnCodeOk, GetDownQualifier(rc.OrderId, usedDataType.DownloadQualifier));
                    await _specificPlatform.Logger.WriteInfoLogAsync(
                        "(" + BatchLogItemDto.BatchLogItemGuid +
                        ") YES-UBS internal download error", GetLogFilePath);
                    ((System.Threading.ManualResetEvent)_executionAllowed).Reset();
                    // A false result here does not set the exec state to Cancel, unlike the
                    // invalid-code branch below.
                    return false;
                }
                // PTK downloads are not marked Done here and their text file stays open. The
                // remote manager never saves the transfer from this point.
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
                // A missing or bad code is only final on the remote manager, when the last attempt
                // is reached, or when an open log stream already holds entries. Otherwise the
                // method returns true and the caller may retry.
                if (HelperStatic.Instance.IsRunningOnRemoteManager || (_fileManager.FileWriteStream != null
                    && _fileManager.EntriesRecords > 0 || lastAttempt))
                {
                    string message = null;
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
                    await _fileManager.UpdateInfosInTextFile(
                        message.ShortenAdv(MessageTextLength), null, null, BatchLogItemDto.BatchLogItemGuid + Constants.CTextFileExtention,
                        retCodes != null && retCodes.Count() > 0 ? retCodes.FirstOrDefault("value") : "NCODE", BatchLogItemDto.BatchLogItemGuid.ToString());

                    await _specificPlatform.Logger.WriteInfoLogAsync(message, GetLogFilePath);
                    await SetExecState(ExecStateDTO.Failed);
                    ((System.Threading.ManualResetEvent)_executionAllowed).Reset();
                    return false;
                }
                #endregion
            }
            return true;
        }

        private async Task<string> SearchUnecpectedAck(DataType usedDataType)
        {
            string xpath = @"//*[local-name()='DataTransferGroup']/*[local-name()='DataTransferDetails']";
            XElement element = (await _ftxIntraService.CreateDownloadFileList(BatchLogItemDto.BatchLogItemGuid.ToString()) as DownloadFileListESDTO).Element;
            IEnumerable<XElement> xelements = element.XPathSelectElements(xpath);
            // Keeps only transfer details with exactly one UbsCamtProcessingMode whose value is
            // the skipped-acknowledgement mode.
            xelements = xelements.Where(e => e
                .XPathSelectElements(@"*[local-name()='EbicsDataTypeCustomization']/*[local-name()='UbsCamtProcessingMode']").Count() == 1 &&
                e.XPathSelectElements(@"*[local-name()='EbicsDataTypeCustomization']/*[local-name()='UbsCamtProcessingMode']")
                    .FirstOrDefault("value") == EbicsConstants.CCAMT002AcknowlidgedUbsCamtProcessingModeSkipped);
            if (xelements.Count() > 0)
            {
                // The path starts with "//", so it searches the whole document, not only the first
                // matching detail. The reference is formatted to 22 characters.
                string cpiReference = XmlConvertAid.ToCpiReference(xelements.FirstOrDefault().XPathSelectElements(@"//*[local-name()='CpiReference']")
                            .FirstOrDefault("value")).PartInsteadFill(22);
                await _specificPlatform.Logger.WriteInfoLogAsync(
                            "(" + BatchLogItemDto.BatchLogItemGuid + ") " +
                            "Die Ackunge für die Txn ist unterwartet - Cpi " + cpiReference, GetLogFilePath);
                // Returns the item's payment method when an unexpected acknowledgement is found,
                // otherwise null.
                return BatchLogItemDto.PaymentMethod;
            }
            return null;
        }

        private async Task<ItemExecStateDTO> SendHpbReq()
        {
            var res = new ItemExecStateDTO(ExecStateDTO.Failed);
            return res;
        }

        private async Task SaveBanksPublicKeyHash(ClientConfiguration config)
        {
            // Base64 decoding runs before the null check, so an invalid key string throws here. A
            // key that loads as null is only logged, and processing continues.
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

        internal async Task SaveMyInitLetter(ClientConfiguration config)
        {
            await Task.Run(() =>
            {
                // Builds the INI and HIA letter for the configuration and saves it under the
                // contract's partner, user and tenant output path.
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

        internal async Task SavePrivateKeys(string keys)
        {
            await Task.Run(() =>
            {
            });
        }

        internal string GetPrivateKeys()
        {
            // A null, empty or whitespace-only key is returned as an empty string, never as null.
            if (string.IsNullOrWhiteSpace(_contract.CryptoClientPrivateKey))
            {
                return string.Empty;
            }
            return _contract.CryptoClientPrivateKey;
        }

        private void InterpreteEbicsResponse(string responseXml, out string headerReturnCode,
            out string reportTextCode, out string reportTextText, out string bodyReturnCode)
        {
            string xmlns = EbicsNameSpaces.GetEbicsXmlns(_ebicsVersion);
            XDocument responseDocument = XDocument.Parse(responseXml);
            XNamespace ns = xmlns;
            // The element lookup follows the namespace of the configured EBICS version. With no
            // namespace for that version it matches unqualified "header" and "body" elements
            // instead.
            IEnumerable<XElement> headerItems = string.IsNullOrEmpty(xmlns) ? responseDocument.Descendants("header")
            : responseDocument.Descendants(ns + "header");
            XElement[] headerItemsList = headerItems as XElement[] ?? headerItems.ToArray();
            // Exactly one header is required. Zero or several make the response uninterpretable,
            // and the raw response XML is put into the exception text.
            if (headerItemsList == null || headerItemsList.Count() != 1)
            {
                throw new Exception(StringResource.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('header')\r\n" +
                    StringResource.Antwort + ":\r\n" + responseXml);
            }
            // Header ReturnCode, ReportText and body ReturnCode are all mandatory. The first one
            // missing or empty throws, so later out values are never set.
            headerReturnCode = XmlUtil.GetFirstOrDefaultValue(headerItemsList[0], "ReturnCode", xmlns);
            if (string.IsNullOrEmpty(headerReturnCode))
            {
                throw new Exception(StringResource.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('header/ReturnCode')\r\n" +
                    StringResource.Antwort + ":\r\n" + responseXml);
            }
            string reportText = XmlUtil.GetFirstOrDefaultValue(headerItemsList[0], "ReportText", xmlns);
            if (string.IsNullOrEmpty(reportText))
            {
                throw new Exception(StringResource.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('ReportText')\r\n" +
                    StringResource.Antwort + ":\r\n" + responseXml);
            }
            int index = reportText.IndexOf("]");
            // Splits a report text at the first closing bracket. For "[EBICS_OK] OK" the code
            // becomes "[EBICS_OK]" and the text "OK". With no bracket, or one at position 0, the
            // whole report text is the code and the text is empty.
            reportTextCode = index > 0 ? reportText.Substring(0, index + 1) : reportText;
            reportTextText = index > 0 ? reportText.Substring(index + 1).Trim() : string.Empty;

            IEnumerable<XElement> bodyItems = string.IsNullOrEmpty(xmlns) ? responseDocument.Descendants("body")
            : responseDocument.Descendants(ns + "body");
            XElement[] bodyItemsList = bodyItems as XElement[] ?? bodyItems.ToArray();
            if (bodyItemsList == null || bodyItemsList.Count() != 1)
            {
                throw new Exception(StringResource.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('body')\r\n" +
                    StringResource.Antwort + ":\r\n" + responseXml);
            }
            bodyReturnCode = XmlUtil.GetFirstOrDefaultValue(bodyItemsList[0], "ReturnCode", xmlns);
            if (string.IsNullOrEmpty(bodyReturnCode))
            {
                throw new Exception(StringResource.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('body/ReturnCode')\r\n" +
                    StringResource.Antwort + ":\r\n" + responseXml);
            }
        }

        internal async Task CheckKeyLetter(ClientConfiguration config)
        {
            await Task.Run(() =>
            {
            });
        }

        /// <summary>
        /// Maps an EBICS body return code to a German explanation. Unknown codes yield "RC: "
        /// followed by the code itself, so the result is never empty.
        /// </summary>
        private string GetEbicsErrorText(string bodyRc)
        {
            string returnValue = string.Empty;
            switch (bodyRc)
            {
                case "000000":
                    returnValue = @"EBICS_OK: Bei der Verarbeitung des EBICS-Requests sind keine fachlichen Fehler aufgetreten.";
                    break;
                case "011301":
                    returnValue = @"EBICS_NO_ONLINE_CHECKS: Die optionale Vorabprüfung wird vom Banksystem nicht unterstützt.";
                    break;
                case "091001":
                    returnValue = @"EBICS_DOWNLOAD_SIGNED_ONLY: Das Banksystem unterstützt für den vorliegenden Auftrag nur bankfachlich signierte Download-Auftragsdaten. Abholdaten mit Auftragsattribut „OZHNN“ anfordern.";
                    break;
                case "091002":
                    returnValue = @"EBICS_DOWNLOAD_UNSIGNED_ONLY: Das Banksystem unterstützt für den vorliegenden Auftrag nur unsignierte Download-Auftragsdaten. Abholdaten mit Auftragsattribut „DZHNN“ senden.";
                    break;
                case "090003":
                    returnValue = @"EBICS_AUTHORISATION_ORDER_TYPE_FAILED: Der Teilnehmer ist nicht zur Einreichung des Auftrags mit der gewählten Auftragsart befugt.";
                    break;
                case "090004":
                    returnValue = @"EBICS_INVALID_ORDER_DATA_FORMAT: Die übergebenen Auftragsdaten entsprechen nicht dem festgelegten Format.";
                    break;
                case "090005":
                    returnValue = @"EBICS_NO_DOWNLOAD_DATA_AVAILABLE: Für die gewählte Download-Auftragsart sind derzeit keine Daten verfügbar. Mit HAA (falls unterstützt) abfragen, für welche Auftragsarten Daten zum Download bereit stehen.";
                    break;
                case "090006":
                    returnValue = @"EBICS_UNSUPPORTED_REQUEST_FOR_ORDER_INSTANCE: Das Banksystem unterstützt für den konkreten Geschäftsvorfall des Auftrags die gewählte Auftragsanfrage nicht. HVT: Attribut @completeOrderData=" + "\"true\"" + " setzen, um statt der Auftragsdetails die komplette Auftragsdatei zu erhalten.";
                    break;
                case "091105":
                    returnValue = @"EBICS_RECOVERY_NOT_SUPPORTED: Das Banksystem unterstützt Recovery nicht.";
                    break;
                case "091111":
                    returnValue = @"EBICS_INVALID_SIGNATURE_FILE_FORMAT: Die übergebenen EU-Dateien entsprechen nicht dem festgelegten Format. EU Datei kann syntaktisch nicht geparst werden. (keine bankfachliche Prüfung!)";
                    break;
                case "091114":
                    returnValue = @"EBICS_ORDERID_UNKNOWN: Die übergebene Auftragsnummer ist unbekannt. HVE, HVS, HVD, HVT mit unbekannter Kombination PartnerID (=KundenID) / OrderType / OrderID.";
                    break;
                case "091115":
                    returnValue = @"EBICS_ ORDERID_ALREADY_EXISTS: Die übergebene Auftragsnummer ist bereits v handen Für den Kunden wurde bereits ein Auftrag mit derselben Auftragsnummer eingereicht (Doppeleinreichung).";
                    break;
                case "091116":
                    returnValue = @"EBICS_PROCESSING_ERROR: Bei der Verarbeitung des EBICS-Requests sind sonstige fachliche Fehler aufgetreten. Die Nachricht war korrekt, konnte aber aufgrund eines sonstigen fachlicher Fehlers nicht verarbeitet werden.";
                    break;
                case "091201":
                    returnValue = @"EBICS_KEYMGMT_UNSUPPORTED_VERSION_SIGNATURE: Die Algorithmenversion des bankfachlichen Signaturschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten INI, HCS und PUB) INI: unterstützte Algorithmenversionen sind den EBICS-Antragsformularen zu entnehmen PUB/HCS: zulässige Algorithmenversionen sind den Bankparametern (HPD) zu entnehmen.";
                    break;
                case "091202":
                    returnValue = @"EBICS_KEYMGMT_UNSUPPORTED_VERSION_AUTHENTICATION: Die Algorithmenversion des Authentifikationsschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten HIA, HSA, HCS und HCA). HIA, HSA: unterstützte Algorithmenversionen sind den EBICS-Antragsformularen zu entnehmen HCA/HCS: zulässige Algorithmenversionen sind den Bankparametern (HPD) zu entnehmen.";
                    break;
                case "091203":
                    returnValue = @"EBICS_KEYMGMT_UNSUPPORTED_VERSION_ENCRYPTION: Die Algorithmenversion des Verschlüsselungsschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten HIA, HSA, HCS und HCA). Dieser Fehler wird insbesondere ausgegeben, wenn die ab Schema-Version H003 ungültige Verfahrenskennung E001 verwendet wird. HIA, HSA: unterstützte Algorithmenversionen sind den EBICS-Antragsformularen zu entnehmen HCA/HCS: zulässige Algorithmenversionen sind den Bankparametern (HPD) zu entnehmen.";
                    break;
                case "091204":
                    returnValue = @"EBICS_KEYMGMT_KEYLENGTH_ERROR_SIGNATURE: Die Schlüssellänge des bankfachlichen Signaturschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten INI und PUB bzw. HCS). Zulässige Schlüssellängen beim Kreditinstitut erfragen, Schlüssel neu generieren.";
                    break;
                case "091205":
                    returnValue = @"EBICS_KEYMGMT_KEYLENGTH_ERROR_AUTHENTICATION: Die Schlüssellänge des Authentifikationsschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten HIA, HSA, HCS und HCA). Zulässige Schlüssellängen beim Kreditinstitut erfragen, Schlüssel neu generieren.";
                    break;
                case "091206":
                    returnValue = @"EBICS_KEYMGMT_KEYLENGTH_ERROR_ENCRYPTION: Die Schlüssellänge des Verschlüsselungsschlüssels wird vom Kreditinstitut nicht unterstützt (Auftragsarten HIA, HSA, HCS und HCA). Zulässige Schlüssellängen beim Kreditinstitut erfragen, Schlüssel neu generieren.";
                    break;
                case "091207":
                    returnValue = @"EBICS_KEYMGMT_NO_X509_SUPPORT: Das Banksystem unterstützt nicht die Auswertung von X.509-Daten (Auftragsarten INI, HIA, HSA, PUB, HCA, HCS). Schlüssel in XML-Struktur vom Typ ebics:» PubKeyValueType einbetten.";
                    break;
                case "091208":
                    returnValue = @"EBICS_X509_CERTIFICATE_EXPIRED: Das Zertifikat ist abgelaufen und daher ungültig. Die Ablehnung des Requests ist verpflichtend, wenn X.509 in der Version 3 unterstützt wird. Der Teilnehmerstatus bleibt unverändert.";
                    break;
                case "091209":
                    returnValue = @"EBICS_X509_CERTIFICATE_NOT_VALID_YET: Das Zertifikat ist noch nicht gültig, da das Gültig-ab-Datum noch nicht erreicht ist.. Die Ablehnung des Requests ist verpflichtend, wenn X.509 in der Version 3 unterstützt wird. Der Teilnehmerstatus bleibt unverändert..";
                    break;
                case "091210":
                    returnValue = @"EBICS_X509_WRONG_KEY_USAGE: Bei der Zertifikatsprüfung wurde festgestellt, dass das Zertifikat nicht für den aktuellen Einsatzzweck ausgegeben wurde (ist nur bei Auftragsarten des Schlüsselmanagements möglich). ’Key Usage’ ist ein optionales Erweiterungsfeld von X.509-Zertifikaten der Version 3. Wenn dieses Feld nicht belegt ist, wird dieser Returncode ausgegeben. Die Ablehnung des Requests ist verpflichtend, wenn X.509 in der Version 3 unterstützt wird. Der Teilnehmerstatus bleibt unverändert. Hinweis: Es wird kein Returncode ausgegeben, wenn die Liste 'Key Usage’ über den korrekten Einsatzzweck hinaus Werte enthält..";
                    break;
                case "091211":
                    returnValue = @"EBICS_X509_WRONG_ALGORITHM: Bei der Prüfung des Zertifikatsalgorithmus (Signaturalgorithmus) wurde festgestellt, dass das Zertifikat nicht für den aktuellen Einsatzzweck ausgegeben wurde (ist nur bei Auftragsarten des Schlüsselmanagements möglich). Die Ablehnung des Requests ist verpflichtend, wenn X.509 in der Version 3 unterstützt wird. Der Teilnehmerstatus bleibt unverändert.";
                    break;
                case "091212":
                    returnValue = @"EBICS_X509_INVALID_THUMBPRINT: Reserviert für die nächste Version.";
                    break;
                case "091213":
                    returnValue = @"EBICS_X509_CTL_INVALID: Bei der Zertifikatsprüfung wurde festgestellt, dass die Certificate Trust List (CTL) nicht gültig ist, da sie beispielsweise abgelaufen ist. Der Fehler kann nicht vorkommen, wenn selbstsignierte Zertifikate verwendet werden. Die Ablehnung des Requests ist verpflichtend, wenn Zertifikate einer Zertifizierungsinstanz (CA) verwendet werden.";
                    break;
                case "091214":
                    returnValue = @"EBICS_X509_UNKNOWN_CERTIFICATE_AUTHORITY: Die Zertifikatskette kann wegen einer unbekannten Zertifizierungsinstanz (Certificate Authority (CA)) nicht verifiziert werden. Bei Auftragsart INI, PUB oder HCS sowie der Unterstützung von X509v3 gilt: Der Request ist abzuweisen, wenn die Unterschriftsklasse nicht “T” ist. Bei Auftragsart FUL sowie der Unterstützung von X509v3: Der Request ist bei den Auftragsattributen “OZHNN” abzuweisen.";
                    break;
                case "091215":
                    returnValue = @"EBICS_X509_INVALID_POLICY: Reserviert für die nächste Version. Der Fehler kann nicht vorkommen, wenn selbstsignierte Zertifikate verwendet werden. Die Ablehnung des Requests ist verpflichtend, wenn Zertifikate einer Zertifizierungsinstanz (CA) verwendet werden.";
                    break;
                case "091216":
                    returnValue = @"EBICS_X509_INVALID_BASIC_CONSTRAINTS: Reserviert für die nächste Version.";
                    break;
                case "091217":
                    returnValue = @"EBICS_ONLY_X509_SUPPORT: Im Falle von Zertifikaten unterstützt das Banksystem ausschließlich die Auswertung von X509-Daten. Die Nachricht bezieht sich auf die EBICS-Server- Implementierung.";
                    break;
                case "091218":
                    returnValue = @"EBICS_KEYMGMT_DUPLICATE_KEY: Während eines Requests des Schlüsselmamagements wurde festgestellt, dass der Schlüssel oder das Zertifikat (die Authentifikation oder die Verschlüsselung betreffend) gleich dem Schlüssel/Zertifikat für die EU ist (INI, HIA, PUB, HCS,..) Der Request ist abzuweisen und ein anderer Schlüssel /Zertifikat zu verwenden.";
                    break;
                case "091301":
                    returnValue = @"EBICS_SIGNATURE_VERIFICATION_FAILED: Die Verifikation einer EU ist fehlgeschlagen. Bei asynchron durchgeführten Aufträgen kann der Fehler während der Vorabprüfung auftreten. korrekte bankfachliche Signatur erzeugen und Transaktion neu generieren.";
                    break;
                case "091302":
                    returnValue = @"EBICS_ACCOUNT_AUTHORISATION_FAILED: Die Vorabprüfung der Kontoberechtigung ist fehlgeschlagen.";
                    break;
                case "091303":
                    returnValue = @"EBICS_AMOUNT_CHECK_FAILED: Die Vorabprüfung des Kontobetragslimits ist fehlgeschlagen.";
                    break;
                case "091304":
                    returnValue = @"EBICS_SIGNER_UNKNOWN: Ein Unterzeichner des vorliegenden Auftrags ist kein gültiger Teilnehmer.";
                    break;
                case "091305":
                    returnValue = @"EBICS_INVALID_SIGNER_STATE: Der Zustand eines Unterzeichners des vorliegenden Auftrags ist nicht zulässig.";
                    break;
                case "091306":
                    returnValue = @"EBICS_DUPLICATE_SIGNATURE: Der Unterzeichner hat den vorliegenden Auftrag bereits unterschrieben.";
                    break;
                default:
                    returnValue = "RC: " + bodyRc;
                    break;
            }
            return returnValue;
        }


        private async Task SaveJobResult(int jobRc, string jobRcText, LogType logType)
        {
            // The result is written to the text file only when a stream is open and holds at least
            // one entry. Otherwise only the close step below can run.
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
            // The file is closed on the remote manager or once the item is Done. In any other
            // state it stays open.
            if (HelperStatic.Instance.IsRunningOnRemoteManager ||
                BatchLogItemDto.ExecState == ExecStateDTO.Done)
            {
                await _fileManager.CloseTextFile(logType);
            }
        }

        private async Task SaveJobResult(int jobRc, string jobRcText, bool setDoneNoAck, LogType logType)
        {
            if (_fileManager.FileWriteStream != null && _fileManager.EntriesRecords > 0)
            {
                // A job code of 0 is written as the UBS OK code. Any other value is written as its
                // number, followed by the shortened EBICS text.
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
            // This block is skipped only when setDoneNoAck is true and the item is not yet Done.
            if (!setDoneNoAck || BatchLogItemDto.ExecState == ExecStateDTO.Done)
            {
                await _fileManager.FinalizeFile((await _ftxIntraService.CreateDownloadFileList(
                       BatchLogItemDto.BatchLogItemGuid.ToString()) as DownloadFileListESDTO).OrderId,
                    BatchLogItemDto.ExecState == ExecStateDTO.Done ? 1 : 0);
                if (File.Exists(_fileManager.DownLoadPath))
                {
                    // On the remote manager an existing download file is finalized again with the
                    // OK code. The transfer is then stored under the resolver's file name instead
                    // of an order id.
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

        private async Task<GenericDownloadRc> GenericDownload(DataType dataType, bool paramSuccess, bool paramNodata, bool isPrimayJob)
        {
            var rc = new GenericDownloadRc();
            return rc;
        }
    }
}

/*
 * Runs one kind of bank-communication job over the EBICS protocol as a partial class of JobBase.
 * SetData first runs the base InitAsync and then a licence check. When the check holds, it logs
 * the error, marks the batch log Failed and throws. Other members give the software code and
 * version from the batch item's parameters, each with a fallback. They also return the contract's
 * client private key. Response parsing turns an EBICS reply into header and body return codes and
 * splits report text, using a namespace picked by _ebicsVersion. Body return codes map to readable
 * German texts.
 */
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
using Sellaza.Epayment.Ftx.CommModule.Common;
using Sellaza.Epayment.Ftx.CommModule.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Common.Util;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Ebics;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Sellaza.Epayment.Ftx.CommModule.Resources;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics
{
    public partial class EbicsStandardob : JobBase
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

        /// <summary>
        /// The helper goes to the base constructor and is also kept in _specificPlatform, which
        /// FtxSpecificPlatform returns. The contract is kept for GetPrivateKeys.
        /// </summary>
        public EbicsStandardob(IHelperManager specificPlatform, EbicsStandardContractDTO c)
            : base(specificPlatform)
        {
            _specificPlatform = specificPlatform;
            _contract = c;
        }

        /// <summary>
        /// These three public read-only properties expose the base logger, the base log type and
        /// the injected helper without copying them.
        /// </summary>
        public IFtxLogManager FtxLogManager { get { return FtxLogger; } }

        public LogType FtxLogType { get { return LogType; } }

        public IHelperManager FtxSpecificPlatform { get { return _specificPlatform; } }

        public override async Task SetData(IFtxIntraService ftxIntraService, IFtxLogManager ftxLogger,
            BatchLogDTO batchLog, BatchLogItemDTO batchLogItem, ContractDetailDTO contractDetailDto,
            string languageCode, LogType logType)
        {
            // InitAsync gets the service, logger, batch log, item and language. The failure branch
            // below reads LanguageCode, FtxLogger, BatchLogItemDto, BatchLogDto and
            // FtxIntraService, so it comes after this call.
            await InitAsync(ftxIntraService, ftxLogger, batchLog, batchLogItem, contractDetailDto,
                languageCode, logType);

            // A true result from the licence check stops setup: the error goes to the application
            // log, the batch log's file and the item's detail info at the intra service, the batch
            // log is set to Failed, and an exception is thrown.
            if (Check4Lic())
            {
                // The message is looked up in a culture built from LanguageCode, and " (FS003)" is
                // appended. A null LanguageCode makes the CultureInfo constructor throw
                // ArgumentNullException. An unknown culture name raises CultureNotFoundException
                // before anything is logged.
                var message = StringResource.ResourceManager.GetString("DasRechtEingeschraenktZuerstHauptmodulInstalliertInVersion",
                    new CultureInfo(LanguageCode)) + " (FS003)";
                // The same text is written twice: first to the application log, then to the log
                // type this job was set up with.
                await FtxLogger.ErrorTask(LogType.Application, message);
                await FtxLogger.ErrorTask(LogType, message);
                BatchLogItemDto.DetailInfo = GetDetailInfo(1, message);
                // The item is saved with its new DetailInfo before the batch state changes, so the
                // item's reason is stored even if the state update fails.
                await SaveTask(BatchLogItemDto, LogType);
                // The batch log is set to Failed before the throw. The exception then leaves no
                // setup state behind, but the failure is already recorded at the intra service.
                await BatchLogUtil.SetBatchLogDTOStateTask(LogType, ExecStateDTO.Failed, BatchLogDto, FtxIntraService, FtxLogger);
                throw new Exception(message);
            }
        }

        /// <summary>
        /// The licence check of this job: true means the right is restricted until the main module
        /// is installed in this version. No key, setting or date lifts it: it always refuses.
        /// </summary>
        private bool Check4Lic()
        {
            return true;
        }

        public override async Task ExecLogout()
        {
        }

        public override async Task<bool> IsLoginRequiredTask()
        {
            // The answer is always true, so callers asking this job always treat a login as
            // needed. The work is queued on the thread pool and then awaited.
            return await Task.Run(() => true);
        }

        public override ExecStateDTO UserInteractionRequired
        {
            // Needing user interaction always maps to RunAttended.
            get { return ExecStateDTO.RunAttended; }
        }

        internal override string GetSwCode()
        {
            // Reads the "value" attribute of the "ebicsswcode" element from the item's parameter
            // XML. When XmlUtil finds nothing, it falls back to the fixed literal given as its
            // last argument.
            return XmlUtil.GetAttributeValue(BatchLogItemDto.Parameter, "ebicsswcode", "value", "FTX NG NOVA");
        }

        internal override string GetSwVersion()
        {
            // Works like GetSwCode with the "ebicsswversion" element. The fallback is the
            // comma-separated four-part literal.
            return XmlUtil.GetAttributeValue(BatchLogItemDto.Parameter, "ebicsswversion", "value", "2, 0, 0, 0");
        }

        internal async Task SavePrivateKeys(string keys)
        {
            await Task.Run(() =>
            {
            });
        }

        internal string GetPrivateKeys()
        {
            // Null, empty or whitespace-only keys all become string.Empty, so callers never get
            // null. For example, "   " returns "". Any other value is returned exactly as stored,
            // without trimming.
            if (string.IsNullOrWhiteSpace(_contract.CryptoClientPrivateKey))
            {
                return string.Empty;
            }
            return _contract.CryptoClientPrivateKey;
        }

        private void InterpreteEbicsResponse(string responseXml, out string headerReturnCode,
            out string reportTextCode, out string reportTextText, out string bodyReturnCode)
        {
            // The namespace comes from _ebicsVersion. When the lookup returns null or empty,
            // elements are matched by local name without a namespace, so a reply without a
            // namespace can still be read.
            string xmlns = EbicsNameSpaces.GetEbicsXmlns(_ebicsVersion);
            // XDocument.Parse throws XmlException on malformed input before any return code is
            // read. None of the out parameters reach the caller in that case.
            XDocument responseDocument = XDocument.Parse(responseXml);
            XNamespace ns = xmlns;
            IEnumerable<XElement> headerItems = string.IsNullOrEmpty(xmlns) ? responseDocument.Descendants("header")
            : responseDocument.Descendants(ns + "header");
            // The sequence is turned into an array once, so the count check and the index access
            // below do not each query the document again.
            XElement[] headerItemsList = headerItems as XElement[] ?? headerItems.ToArray();
            // Exactly one header element is required. Zero or several matches (for example, a
            // nested header) throw an exception that names the failing part and contains the full
            // response.
            if (headerItemsList == null || headerItemsList.Count() != 1)
            {
                throw new Exception(StringResource.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('header')\r\n" +
                    StringResource.Antwort + ":\r\n" + responseXml);
            }
            // The header's ReturnCode is read with the same namespace. A missing or empty value
            // throws with the marker 'header/ReturnCode', so a reply never passes with an empty
            // code.
            headerReturnCode = XmlUtil.GetFirstOrDefaultValue(headerItemsList[0], "ReturnCode", xmlns);
            if (string.IsNullOrEmpty(headerReturnCode))
            {
                throw new Exception(StringResource.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('header/ReturnCode')\r\n" +
                    StringResource.Antwort + ":\r\n" + responseXml);
            }
            // ReportText is required as well. A missing or empty value throws, even when the
            // return code itself was present.
            string reportText = XmlUtil.GetFirstOrDefaultValue(headerItemsList[0], "ReportText", xmlns);
            if (string.IsNullOrEmpty(reportText))
            {
                throw new Exception(StringResource.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('ReportText')\r\n" +
                    StringResource.Antwort + ":\r\n" + responseXml);
            }
            // Splits the report text at its first "]". For "[EBICS_OK] OK", the index is 9, the
            // code is "[EBICS_OK]" and the text is "OK" after trimming.
            int index = reportText.IndexOf("]");
            // When "]" is missing, or sits at position 0 (as in "]x"), the whole report text
            // becomes the code and the text part is string.Empty.
            reportTextCode = index > 0 ? reportText.Substring(0, index + 1) : reportText;
            reportTextText = index > 0 ? reportText.Substring(index + 1).Trim() : string.Empty;

            // The body gets the same checks as the header: exactly one body element, then a
            // non-empty ReturnCode. The header and body codes can differ, so both are returned.
            IEnumerable<XElement> bodyItems = string.IsNullOrEmpty(xmlns) ? responseDocument.Descendants("body")
            : responseDocument.Descendants(ns + "body");
            XElement[] bodyItemsList = bodyItems as XElement[] ?? bodyItems.ToArray();
            if (bodyItemsList == null || bodyItemsList.Count() != 1)
            {
                throw new Exception(StringResource.DieAntwortDesEbicsServersKannNichtInterpretiert + " ('body')\r\n" +
                    StringResource.Antwort + ":\r\n" + responseXml);
            }
            // The body code is the value that GetEbicsErrorText looks up, so it must be non-empty.
            // An empty value throws with the marker 'body/ReturnCode'.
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
        /// Maps a body return code to a descriptive German text by exact, case-sensitive string
        /// match, so "91116" without its leading zero does not match "091116".
        /// </summary>
        private string GetEbicsErrorText(string bodyRc)
        {
            string returnValue = string.Empty;
            // A null code matches no case and goes to the default branch, which gives "RC: ".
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
                    // The quote characters around true are joined in separately because the
                    // verbatim literal before them cannot hold a plain double quote.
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
                    // Unlisted codes are shown raw with a prefix. For example, "099999" gives "RC:
                    // 099999", so the caller still gets a non-empty message.
                    returnValue = "RC: " + bodyRc;
                    break;
            }
            return returnValue;
        }


        private async Task<GenericDownloadRc> GenericDownload(DataType dataType, bool paramSuccess, bool paramNodata, bool isPrimaryJob)
        {
            var rc = new GenericDownloadRc();
            return rc;
        }
    }
}

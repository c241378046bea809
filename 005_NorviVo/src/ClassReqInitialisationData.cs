/*
 * Builds the request data for an order's initialisation and transfer phases. The constructor sets
 * defaults for an ebicsRequest in the Initialisation phase, then picks the order attribute, order
 * id use and nonce use from the uppercased order type; unlisted types fall back to their first
 * letter and then to the caller's direction flags. Uploads are prepared afterwards with one of the
 * LoadUploadData overloads, and downloads continue segment by segment through CreateTransferXml.
 * AddBankPubKeyDigests edits an already built message to add SHA-256 digests of the bank's stored
 * public keys. All methods work on the protected fields inherited from ClassOrderTypeBaseData.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Ionic.Zip;

namespace NorviVo
{
    /// <summary>
    /// Summary description for ReqInitialisationData.
    /// </summary>
    class ClassReqInitialisationData : ClassOrderTypeBaseData
    {
        //===========================================================================
        /// <summary>
        /// constructor
        /// </summary>
        public ClassReqInitialisationData(string hostId, string partnerId, string userId, ClassEClientJob1.EbicsDialect ebicsDialect,
            string orderType, string fdlFileformat, string countryCode, ClassClientConfiguration config, 
            string ebicsVersion, string jobParameter, bool directionKnown, bool isReceive, bool uploadWithTransportSignatureOnly)
          : base(ebicsVersion, jobParameter)
        {
            this.hostId = hostId;
            this.partnerId = partnerId;
            this.userId = userId;
            this.config = config;

            // The order type is uppercased before the switch, so "hpd" and "HPD" take the same
            // branch. orderType must not be null, and an order type that reaches the default
            // branch must not be empty, because its first character is read there.
            this.orderdetailsOrderType = orderType.ToUpper();
            this.useXmldsigReference = true;
            // A nonce is generated for every order type here; the HEV branch clears it again, and
            // whether it is used depends on useNonce, which the download branch and the upload and
            // transfer methods set.
            this.CreateNonce(out this.nonce);

            this.sendPubKeys = false;
            this.useStandardOrderParams = true;
            this.transactionPhase = "Initialisation";

            // Segment counting stays off for the initialisation request; the LoadUploadData
            // overload that takes a user signature turns it on for uploads.
            this.calculateNumberOfSegments = false;

            this.rootElementName = "ebicsRequest";

            this.ebicsDialect = ebicsDialect;

            this.fdlFileformat = fdlFileformat;

            this.countryCode = countryCode;

            switch (orderdetailsOrderType)
            {
                // -------------------------------------------------
                case "HEV":
                    // HEV gets its own ebicsHEVRequest root, so the XML-DSig reference, nonce,
                    // standard order parameters, transaction phase and order attribute set above
                    // are all cleared again and isHev is raised.
                    this.useXmldsigReference = false;
                    this.nonce = string.Empty;
                    this.sendPubKeys = false;
                    this.useStandardOrderParams = false;
                    this.transactionPhase = string.Empty;
                    this.calculateNumberOfSegments = false;
                    this.rootElementName = "ebicsHEVRequest";
                    this.orderdetailsOrderAttribute = string.Empty;
                    this.isHev = true;
                    break;

                // -------------------------------------------------
                case "FTB":  // Kundenspezifisches Uploadformat
                case "RFT":
                case "XKC":
                case "XKD":
                case "DTA":  // DE, AT
                case "IZV":  // DE
                case "DTE":  // AT
                case "IZG":
                case "IZL":
                case "ECS":
                case "POZ":  // PL
                case "DTV": // SE
                case "AZV": // PL
                case "CCT":
                case "CDD":
                case "FUL": // Declaration and manifest messages for PL in versions 3.01, 2.01 and 3.0 (only)
                case "GenericSendFile": // For RU
                    // Upload order types send an order id. The attribute is "DZHNN" when the
                    // upload carries only a transport signature and "OZHNN" otherwise; for
                    // example, FTB with uploadWithTransportSignatureOnly false gets "OZHNN". The
                    // default case also jumps here for unlisted X types and for sends whose
                    // direction is known.
                    this.useOrderId = true;
                    this.orderdetailsOrderAttribute = uploadWithTransportSignatureOnly ? "DZHNN" : "OZHNN";
                    break;

                // -------------------------------------------------
                case "HVE": // Inkassodirektzugang-Nachbereitung mit Ergebnissen
                case "HVS": // Inkassodirektzugang-Nachbereitung ohne Ergebnisse
                case "SPR":
                    // These order types send an order id with the fixed attribute "UZHNN",
                    // whatever the transport-signature flag says.
                    this.useOrderId = true;
                    this.orderdetailsOrderAttribute = "UZHNN";
                    break;

                // -------------------------------------------------
                case "C52": // Kundenspezifischer Downloadservice
                case "C53": // Kundenspezifischer Downloadservice
                case "C54": // Kundenspezifischer Downloadservice
                case "Z52":
                case "Z53":
                case "ZZ3":
                case "Z54":
                case "ZS2":
                case "ZZ4":
                case "HPD":  // DE, AT downloadfiles
                case "ZC1":  // DE
                case "DKI":  // AT downloadfiles
                case "ZX1":  // AT
                case "HKD":  // AT downloadfiles
                case "PTK":  // AT
                case "STA":  // AT auszugsdaten
                case "ZB2":  // AT
                case "ZZ9":
                case "VMK":  // DE, AT downloadfiles
                case "ZB3":  // DE
                case "ZB1":  // DE
                case "HAC":  // ALLE downloadfiles
                case "WPC":  // AT
                case "FDL": // For RU
                case "ZB6":
                // ---------------------------------------
                // Additional ZKA formats
                case "X2A": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "X2D": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "X2E": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "X3A": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "X3B": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "X3C": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "X4C": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "X4A": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "X4B": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "XB6": // ZKA-SEPA Avisbericht - Abschluss der Prozesskette
                case "ZK3": // ZKA-Avisformate + Preisinformation
                case "ZK4": // ZKA-Avisformate + Preisinformation
                case "ZZB": // ZKA-Camt-Format SEPA (Avisbericht - Abschluss der Prozesskette)
                case "ZZC": // ZKA-Camt-Format SEPA (Avisbericht - Abschluss der Prozesskette)
                case "ZZD": // ZKA-Camt-Format SEPA (Avisbericht - Abschluss der Prozesskette)
                case "ZZE": // ZKA-Camt-Format SEPA (Avisbericht - Abschluss der Prozesskette)
                case "ZZF": // ZKA-Camt-Format SEPA (Avisbericht - Abschluss der Prozesskette)
                case "ZZG": // ZKA-Camt-Format SEPA (Avisbericht - Abschluss der Prozesskette)
                case "ZZQ": // ZKA-Camt-Format SEPA (Avisbericht - Abschluss der Prozesskette)
                case "ZZJ": // ZKA-Camt-Format (Avisbericht - Abschluss der Prozesskette)
                case "ZZK": // ZKA-Camt-Format (Avisbericht - Abschluss der Prozesskette)
                case "ZZL": // ZKA-Camt-Format (Avisbericht - Abschluss der Prozesskette)
                case "ZD2": // ZKA-Avisbericht
                case "ZD3": // ZKA-Avisbericht
                case "ZD4": // ZKA-Avisbericht
                case "ZD5": // ZKA-Avisbericht
                case "ZW1": // ZKA-Kompaktformate für Avis und Preisinformationen
                case "ZW2": // ZKA-Kompaktformate für Avis und Preisinformationen
                case "ZW3": // ZKA-Kompaktformate für Avis und Preisinformationen
                case "ZW4": // ZKA-Kompaktformate für Avis und Preisinformationen
                case "ZW5": // ZKA-Kompaktformate für Avis und Preisinformationen
                case "ZK1": // ZKA-Avisformate + Preisinformation
                case "ZK2": // ZKA-Avisformate + Preisinformation
                case "ZK5": // ZKA-Avisformate + Preisinformation
                // ---------------------------------------
                case "HTD": // Teilnehmerinformationen abholen
                case "HAA": // Liste der verfuegbaren Auftragsarten abholen
                case "HVU": // Status von VEU-Aufträgen abholen
                case "HVZ": // Zusatzinformationen von VEU-Aufträgen abholen
                case "HVD": // VEU-Auftragsdetails abholen
                case "HVT": // VEU-Transaktionsdetails abholen
                case "GenericDownldFile": // For RU
                    // Download order types, including those the default case jumps to, use a
                    // nonce, send no order id and use "DZHNN".
                    this.useNonce = true;
                    this.useOrderId = false;
                    this.orderdetailsOrderAttribute = "DZHNN";
                    break;

                // -------------------------------------------------
                default:
                    // Unlisted order types are classified by their first letter before the
                    // direction flags are looked at. For example, "ZQ7" is handled as a download
                    // and "XQ7" as an upload, whatever directionKnown and isReceive say.
                    if (orderdetailsOrderType[0] == 'Z')
                    {   // bankspezifische Downloadservices
                        goto case "C52";
                    }
                    if (orderdetailsOrderType[0] == 'X')
                    {   // bankspezifischer Uploadservice
                        goto case "FTB";
                    }

                    // wenn die bearbeitungsrichtung inaktiv oder yellow ist,
                    // wird letztendlich versucht einen Download oder Upload zu machen,
                    // die fehlende Information, ob Senden oder Empfangen,
                    // wird von außen per Dialog erfragt
                    // dann kommen wir hier rein
                    if (directionKnown == false)
                    {
                        // With the direction still unknown, the request gets download-style order
                        // id and attribute settings; unlike the download branch, useNonce is left
                        // as it was.
                        this.useOrderId = false;
                        this.orderdetailsOrderAttribute = "DZHNN";
                        break;
                    }

                    // ---------------------------
                    // Download-uploadOrderDetailsOrderAttribute
                    if (isReceive == true)
                    {
                        // A known receive direction takes the download settings; anything else
                        // that reaches the end of the default case is treated as an upload.
                        goto case "C52";
                    }

                    // ---------------------------
                    // Senden-uploadOrderDetails
                    goto case "FTB";
                    // -------------------------------------------------
            }

            return;
        }

        //=================================================================
        internal void LoadUploadData(string sourceFile, string userSignatureData)
        {
            // Prepares the upload's initialisation request: the nonce and segment counting are
            // switched on, and the source file and user signature data are stored on the inherited
            // fields for message building.
            this.useNonce = true;

            this.calculateNumberOfSegments = true;

            this.sourceFile = sourceFile;

            this.userSignatureData = userSignatureData;
        }

        //=================================================================
        internal void LoadUploadData(string sourceFile, string transactionId, RijndaelManaged transactionKeyAesAlg, int segmentNumber)
        {
            // -----------------------------
            this.useTransactionId = true;
            // Switches this object to the Transfer phase for one upload segment. The segment is
            // identified by the transaction id and segment number, and the caller's AES algorithm
            // object is stored with them.
            this.transactionPhase = "Transfer";
            this.useSegmentNumber = true;

            // -----------------------------
            this.sourceFile = sourceFile;
            this.ebicsTransactionId = transactionId;

            // The AES algorithm object is stored by reference, so later changes the caller makes
            // to it are seen through this field.
            this.transactionKeyAesAlg = transactionKeyAesAlg;
            this.segmentNumber = segmentNumber;
        }

        //================================================================
        internal void AddBankPubKeyDigests(ref string msgXml)
        {
            //=======================
            XmlDocument doc = new XmlDocument();
            // msgXml must be well-formed XML. On success the parameter is replaced by the
            // re-serialized document; on any exception it is left untouched.
            doc.LoadXml(msgXml);
            // Elements are matched by local name in the EBICS namespace for this.ebicsVersion, so
            // a message built for another version finds no static element and throws.
            XmlNodeList nodeListResponse = doc.GetElementsByTagName("static", ClassEbicsNameSpaces1.GetEbicsXmlns(this.ebicsVersion));

            if (nodeListResponse.Count == 0)
            {
                throw new Exception("Cannot finde node <static>");
            }

            XmlElement staticElement = (XmlElement)nodeListResponse[0];

            //=======================
            XmlNodeList nodeListStatic = staticElement.GetElementsByTagName("OrderDetails", ClassEbicsNameSpaces1.GetEbicsXmlns(this.ebicsVersion));

            if (nodeListStatic.Count == 0)
            {
                throw new Exception("Cannot finde node <OrderDetails>");
            }

            // Starting node for insert BankPubKeyDigests after
            XmlElement startNode = (XmlElement)nodeListStatic[0];

            string authVersion = string.Empty;
            string authAlgo = string.Empty;
            string authenticationDigestB64 = string.Empty;
            string encrVersion = string.Empty;
            string encrAlgo = string.Empty;
            string encryptionDigestB64 = string.Empty;
            // The digests and their Version and Algorithm attributes come from the bank keys
            // stored for this.hostId.
            this.GetBankPubKeyDigestsData(out authVersion, out authAlgo, out authenticationDigestB64, out encrVersion, out encrAlgo, out encryptionDigestB64);

            // create element <BankPubKeyDigests>
            XmlElement bankPubKeysDigestsElement = doc.CreateElement("BankPubKeyDigests", ClassEbicsNameSpaces1.GetEbicsXmlns(this.ebicsVersion));

            // create element <Authentication>
            XmlElement authenticationElement = doc.CreateElement("Authentication", ClassEbicsNameSpaces1.GetEbicsXmlns(this.ebicsVersion));
            authenticationElement.SetAttribute("Version", authVersion);
            authenticationElement.SetAttribute("Algorithm", authAlgo);
            authenticationElement.InnerText = authenticationDigestB64;

            bankPubKeysDigestsElement.AppendChild(authenticationElement);

            // create element <Encryption>
            XmlElement encryptionElement = doc.CreateElement("Encryption", ClassEbicsNameSpaces1.GetEbicsXmlns(this.ebicsVersion));
            encryptionElement.SetAttribute("Version", encrVersion);
            encryptionElement.SetAttribute("Algorithm", encrAlgo);
            encryptionElement.InnerText = encryptionDigestB64;

            bankPubKeysDigestsElement.AppendChild(encryptionElement);

            // The new element is placed directly after OrderDetails, with Authentication before
            // Encryption in the order they were appended.
            staticElement.InsertAfter(bankPubKeysDigestsElement, startNode);

            msgXml = doc.OuterXml;
        }

        //=================================================================
        private void GetBankPubKeyDigestsData(out string authVersion, out string authAlgo, out string authenticationDigestB64,
            out string encrVersion, out string encrAlgo, out string encryptionDigestB64)
        {
            // Both digests are labelled with the inherited ebicsDigestMethod.
            authAlgo = ebicsDigestMethod;
            encrAlgo = ebicsDigestMethod;

            string autExponentB64;
            string autModulusB64;
            string encrExponentB64;
            string encrModulusB64;

            // Reads from the configuration the bank's Base64 exponent, modulus and version for
            // both the authentication key and the encryption key of this host.
            this.config.GetBancsPublicKeys(this.hostId, out autExponentB64, out autModulusB64, out authVersion, out encrExponentB64, out encrModulusB64, out encrVersion);

            // An exponent that decodes to 257 or 129 bytes with a leading zero byte loses that
            // byte, leaving 256 or 128 bytes; any other length keeps the zero. Reading the first
            // byte requires a non-empty exponent.
            byte[] bytes = Convert.FromBase64String(autExponentB64);
            if (bytes[0] == 0)
            {
                if (bytes.Length == 257 || bytes.Length == 129)
                {
                    bytes = bytes.Skip(1).ToArray();
                }
            }

            string exponentHexString = ToHexString(bytes, false);
            // Both key parts become lowercase hex without separators before hashing; the modulus
            // keeps all its bytes.
            string modHexString = ToHexString(Convert.FromBase64String(autModulusB64), false);
            authenticationDigestB64 = this.CreateHash(modHexString, exponentHexString);

            // The encryption key goes through the same steps as the authentication key above.
            bytes = Convert.FromBase64String(encrExponentB64);
            if (bytes[0] == 0)
            {
                if (bytes.Length == 257 || bytes.Length == 129)
                {
                    bytes = bytes.Skip(1).ToArray();
                }
            }

            exponentHexString = ToHexString(bytes, false);
            modHexString = ToHexString(Convert.FromBase64String(encrModulusB64), false);
            encryptionDigestB64 = this.CreateHash(modHexString, exponentHexString);
        }

        //================================================================
        static string ToHexString(byte[] bytes, bool withBlanks)
        {
            // Each byte takes two characters, or three when withBlanks adds a trailing space.
            int lineLength = (withBlanks == true) ? 3 : 2;
            char[] c = new char[]
            {
                '0', '1', '2', '3', '4', '5', '6', '7',
                '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'
            };

            char[] result = new char[bytes.Length * lineLength];
            for (int i = 0; i < bytes.Length; i++)
            {
                int b = bytes[i];
                // The high nibble picks the first character and the low nibble the second. For
                // example, 0xAB gives "ab", and {0x01, 0xAB} gives "01ab", or "01 ab " with
                // blanks.
                result[i * lineLength + 0] = c[b >> 4];
                result[i * lineLength + 1] = c[b & 0xF];
                if (withBlanks == true)
                {
                    result[i * lineLength + 2] = ' ';
                }
            }

            return new string(result);
        }

        //================================================================
        private string CreateHash(string exponent, string modulus)
        {
            // Leading '0' characters of the first argument are removed, then both strings are
            // joined by one space and their ASCII bytes are hashed with SHA-256. For example,
            // "00ff" and "c3" become "ff c3" before hashing, and the hash is returned as Base64.
            while (exponent[0] == '0') 
                exponent = exponent.Substring(1);

            string exponentModulus = string.Format("{0} {1}", exponent, modulus);

            byte[] exponentModulusBin = System.Text.Encoding.ASCII.GetBytes(exponentModulus);

            SHA256Managed shaManaged = new SHA256Managed();
            return Convert.ToBase64String(shaManaged.ComputeHash(exponentModulusBin));
        }

        //================================================================
        internal void CreateTransferXml(string transactionId, int segmentNr, int maxSegments, out string msg)
        {
            // Reuses this object for a download transfer request. The nonce is turned off, the
            // segment number and maximum segment count are set together with the transaction id,
            // and CreateXml then writes the message to msg.
            this.transactionPhase = "Transfer";
            this.useNonce = false;
            this.useSegmentNumber = true;
            this.segmentNumber = segmentNr;
            this.maxSegmentsToReceive = maxSegments;
            this.useTransactionId = true;
            this.ebicsTransactionId = transactionId;
            this.CreateXml(out msg);
        }
    }
}

/*
 * Builds the XML text of an EBICS request for one order and, for uploads, prepares a
 * zlib-compressed, AES-encrypted, Base64-encoded copy of the source file from which segments are
 * cut. Subclass constructors set the protected fields to choose the root element, order type,
 * flags and keys. CreateXml then reads those fields, asks the client configuration for key XML,
 * order IDs and bank keys, and writes the header, mutable and body sections in that order.
 * GenerateTransactionKey creates the AES transaction key once per instance, and PrepareUploadFile,
 * GetDataTransferAnswerParts and GetTransactionKey all share it. A request that sets
 * useSegmentNumber with a sourceFile reads the prepared file, so a request with
 * calculateNumberOfSegments must have created that file before.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Ionic.Zlib;

namespace NorviVo
{
    class ClassOrderTypeBaseData
    {
        #region fields

        /// <summary>
        /// Written as the Revision attribute of every non-HEV root element.
        /// </summary>
        protected const string ebicsRevision = "1";
        protected const string xmlns_ds = "http://www.w3.org/2000/09/xmldsig#";
        /// <summary>
        /// Algorithm attribute of EncryptionPubKeyDigest; CreateHash computes the matching SHA-256
        /// digest.
        /// </summary>
        protected const string ebicsDigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
        /// <summary>
        /// Namespace used only by the HEV request, which does not depend on ebicsVersion.
        /// </summary>
        protected const string XmlnsEbicsH000 = "http://www.ebics.org/H000";
        /// <summary>
        /// Version attribute written on EncryptionPubKeyDigest.
        /// </summary>
        protected const string ebicsEncryptionVersion = "E002";

        /// <summary>
        /// Used both to count NumSegments from the prepared file length and as the number of
        /// characters read per segment in GetUploadFileOrderData; the prepared file holds Base64
        /// text, so each character is one byte and the two units agree.
        /// </summary>
        private const int segmentSize = 1048576;    // 1MB

        /// <summary>
        /// Chooses whether CreateXml writes orderdataString as text or orderdata as Base64 into
        /// OrderData; only the upload-segment path sets it.
        /// </summary>
        protected bool useOrderDataString;              // true, when orderdataString is set
        /// <summary>
        /// Raw order payload; when sendPubKeys is set, CreateXml overwrites it with the
        /// zlib-compressed public key XML, and the writer Base64-encodes it into OrderData.
        /// </summary>
        protected byte[] orderdata;
        /// <summary>
        /// Base64 text of one upload segment, written into OrderData as it is, without further
        /// encoding.
        /// </summary>
        protected string orderdataString;
        /// <summary>
        /// Left null for "naked" use; CreateXml then generates new RSA keys for the key XML and
        /// writes a fixed OrderID instead of asking the configuration.
        /// </summary>
        protected ClassClientConfiguration config;

        // Order type specific "defaults".

        protected string ebicsVersion = "H003";
        protected string hostId = string.Empty;
        protected string partnerId = string.Empty;
        protected string userId = string.Empty;
        /// <summary>
        /// The next three values are written into the Product element of the static header when no
        /// TransactionID is used.
        /// </summary>
        protected string productInstituteId = "Melbetra AG, (Digital Payment)";
        protected string productLanguage = "de";
        protected string product = "SELLAZA.FTX NG (NorviVo) 4.4.0.24";

        /// <summary>
        /// Default order type that subclasses overwrite; it drives every switch in CreateXml and
        /// passes through GetOrderdetailsOrderType before it is written.
        /// </summary>
        protected string orderdetailsOrderType = "???";
        /// <summary>
        /// Written verbatim as OrderAttribute; the H3K subclass uses OZNNN and the HIA subclass
        /// DZNNN.
        /// </summary>
        protected string orderdetailsOrderAttribute = "DZNNN";
        protected string securityMedium = "0000";       // 0000 = software file
        /// <summary>
        /// Set for key-transfer orders; makes CreateXml compress the public key XML into orderdata
        /// and build a body with content.
        /// </summary>
        protected bool sendPubKeys;
        /// <summary>
        /// Honoured only when ebicsVersion is H003; requests for other versions never get an
        /// OrderID element.
        /// </summary>
        protected bool useOrderId;
        /// <summary>
        /// When set, nonce is written together with the current UTC timestamp; CreateXml does not
        /// fill nonce itself, and CreateNonce yields 32 hex characters for it.
        /// </summary>
        protected bool useNonce;
        protected string nonce = string.Empty;
        /// <summary>
        /// Read only on the HEV path, where it adds an explicit declaration of the ebics prefix.
        /// </summary>
        protected bool useXmldsigReference;
        /// <summary>
        /// Enables the order-type specific parameter element inside OrderDetails, unless a
        /// dialect-specific FDL or FUL element was already written.
        /// </summary>
        protected bool useStandardOrderParams;
        /// <summary>
        /// Replaces PartnerID, UserID, Product, OrderDetails, SecurityMedium and NumSegments in the
        /// static header with the single TransactionID of a running transaction.
        /// </summary>
        protected bool useTransactionId;
        /// <summary>
        /// Turns the body into a TransferReceipt carrying transferReceiptCode instead of a
        /// DataTransfer.
        /// </summary>
        protected bool useTransferReceipt;
        /// <summary>
        /// Makes CreateXml build the prepared upload file and write NumSegments; SPR, HVE and HVS
        /// skip the file and send 0.
        /// </summary>
        protected bool calculateNumberOfSegments;
        /// <summary>
        /// Adds SegmentNumber to the mutable header and, when sourceFile is set, loads the current
        /// segment of the prepared file as the order data.
        /// </summary>
        protected bool useSegmentNumber;
        /// <summary>
        /// Selects the short HEV request, which holds only HostID and has no header or body.
        /// </summary>
        protected bool isHev;
        /// <summary>
        /// Local name of the request root element, also used as the HEV element name.
        /// </summary>
        protected string rootElementName = string.Empty;
        /// <summary>
        /// An empty phase produces an empty mutable element, and no SegmentNumber is written then.
        /// </summary>
        protected string transactionPhase = string.Empty;      // leave empty, if not supported by the order type.
        protected string ebicsTransactionId = string.Empty;
        protected string transferReceiptCode = string.Empty;
        /// <summary>
        /// One-based for uploads: segment 1 reads from the file start, segment n from offset
        /// (n-1)*segmentSize.
        /// </summary>
        protected int segmentNumber;                        // NumSegments response or needed for H003-upload & download.
        /// <summary>
        /// A download request whose segmentNumber has reached this value is flagged
        /// lastSegment="true".
        /// </summary>
        protected int maxSegmentsToReceive;                 // for H004+ download
        /// <summary>
        /// Path of the plain upload file; the prepared file is this path with prepFileExtension
        /// appended.
        /// </summary>
        protected string sourceFile = string.Empty;
        /// <summary>
        /// For H3K the configuration fills it during CreateXml; when it is non-empty, the body
        /// switches to the SignatureData layout.
        /// </summary>
        protected string userSignatureData = string.Empty;
        /// <summary>
        /// Created lazily and then reused, so the key that encrypts the upload file is also the one
        /// RSA-encrypted for the bank.
        /// </summary>
        protected RijndaelManaged transactionKeyAesAlg;
        protected ClassCertificate1 certificate;
        /// <summary>
        /// Key file and password used for INI and H3K key XML; INI serializes the stored keys when
        /// no file or certificate is given.
        /// </summary>
        protected string privateKeyFile = string.Empty;
        protected string privateKeyFilePwd = string.Empty;
        /// <summary>
        /// For HIA, takes certificate, revocation and chain files from the configuration instead of
        /// the stored authentication key.
        /// </summary>
        protected bool frenchWay;
        /// <summary>
        /// Only the ElleliaXml10 dialect gets FDLOrderParams or FULOrderParams with countryCode and
        /// fdlFileformat.
        /// </summary>
        protected ClassEClientJob1.EbicsDialect ebicsDialect;
        protected string fdlFileformat;
        protected string countryCode;
        /// <summary>
        /// Optional XML text; each parameter is the value attribute of the first element with a
        /// given tag name, parsed anew on every lookup.
        /// </summary>
        protected string jobParameter = string.Empty;
        /// <summary>
        /// Suffix of the file holding the compressed, encrypted and Base64-encoded upload data.
        /// </summary>
        protected string prepFileExtension = ".Prep.B64";

        #endregion

        #region constructor

        /// <summary>
        /// Stores only the version and the job parameters; subclass constructors set every other
        /// order-specific field afterwards, and all of that must happen before CreateXml runs.
        /// </summary>
        public ClassOrderTypeBaseData(string ebicsVersion, string jobParameter)
        {
            this.ebicsVersion = ebicsVersion;       // Caution! Some order types redefine this fields value!
            this.jobParameter = jobParameter;
        }

        #endregion



        /// <summary>
        /// Produces 32 uppercase hex characters from 16 random bytes.
        /// </summary>
        protected void CreateNonce(out string nonce)
        {
            nonce = BytesToHexString(CreateNonceByteArray(16));
        }

        /// <summary>
        /// Returns numBytes bytes from the cryptographic random number generator; a count of 0
        /// yields an empty array.
        /// </summary>
        protected static byte[] CreateNonceByteArray(int numBytes)
        {
#pragma warning disable CA5394
            RNGCryptoServiceProvider rngServiceProvider = new RNGCryptoServiceProvider();   // strong random number generator.
#pragma warning restore CA5394
            byte[] bytes = new byte[numBytes];
            rngServiceProvider.GetBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, e.g. {0x0A, 0xFF} gives "0AFF";
        /// GetDataTransferAnswerParts lower-cases the result before hashing.
        /// </summary>
        protected static string BytesToHexString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.Append(string.Format("{0:X2}", bytes[i]));
            }
            return sb.ToString();
        }

        public void CreateXml(out string ebicsRequestXml)
        {
            ebicsRequestXml = string.Empty;

            // Filled only by the key-XML step below and used only when sendPubKeys is set;
            // otherwise the compressed payload is an empty string.
            string publicKeyXml = string.Empty;

            if (config == null) // only "naked" initialization without accessing ebics order functions.
            {
                // New RSA keys are generated only to produce A005 key XML when there is no
                // configuration to take stored keys from.
                ClassKeyHandling keyHandling = new ClassKeyHandling();
                keyHandling.CreateRsaKeys();
                keyHandling.CreateXmlSigVersionA005(partnerId, userId, out publicKeyXml);
            }
            else
            {
                // Only INI, HIA and H3K produce key XML here; for every other order type
                // publicKeyXml stays empty.
                switch (orderdetailsOrderType)
                {
                    case "INI":
                        // Without a key file or a certificate, the stored INI keys are serialized;
                        // otherwise the certificate and the private key file with its password are
                        // used.
                        if (string.IsNullOrEmpty(privateKeyFile) || certificate == null)
                        {
                            config.keysIni.CreateXmlSigVersionA005(partnerId, userId, out publicKeyXml);
                        }
                        else
                        {
                            config.keysIni.CreateXmlSigVersionA005(partnerId, userId, certificate,
                                privateKeyFile, privateKeyFilePwd, out publicKeyXml);
                        }
                        break;

                    case "HIA":
                        if (frenchWay)
                        {
                            string authCertFile, authRevocationFile, authChainFile;
                            // Certificate, revocation and chain file names for the authentication
                            // and the encryption key are looked up by these keys and passed on to
                            // the key XML builder.
                            config.GetCertFileDetails("{RSA@HIA_AUTH}", out authCertFile,
                                out authRevocationFile, out authChainFile);

                            string cryptCertFile, cryptRevocationFile, cryptChainFile;
                            config.GetCertFileDetails("{RSA@HIA_CRAPT}", out cryptCertFile,
                                out cryptRevocationFile, out cryptChainFile);

                            config.keysHiaCryp.CreateXmlKeyVersionXandE002(partnerId, userId,
                                authCertFile, authRevocationFile, authChainFile,
                                cryptCertFile, cryptRevocationFile, cryptChainFile,
                                ClassEbicsNameSpaces1.GetEbicsXmlns(ebicsVersion), out publicKeyXml);
                        }
                        else
                        {
                            // Default HIA path: the stored encryption key serializes itself
                            // together with the stored authentication key.
                            config.keysHiaCryp.CreateXmlKeyVersionXandE002(config.keysHiaAuth, partnerId, userId,
                                ClassEbicsNameSpaces1.GetEbicsXmlns(ebicsVersion), out publicKeyXml);
                        }
                        break;

                    case "H3K":
                        // Also fills userSignatureData, which later switches the body to the
                        // SignatureData layout.
                        config.CreateXmlAllKeyVersions(privateKeyFile, privateKeyFilePwd, certificate, partnerId, userId,
                            ClassEbicsNameSpaces1.GetEbicsXmlns(ebicsVersion), out publicKeyXml, out userSignatureData);
                        ClassLogger.DebugLog(string.Format("H3K signature data:\r\n{0}\r\n", userSignatureData));
                        break;
                }
                ClassLogger.DebugLog(string.Format("INI/HIA/H3K public key order data:\r\n{0}\r\n", publicKeyXml));
            }

            if (sendPubKeys)
            {
                // Public keys travel zlib-compressed; the writer Base64-encodes orderdata when it
                // writes OrderData.
                orderdata = ZlibStream.CompressString(publicKeyXml);
            }

            // This reads from the prepared file, so that file must already exist from an earlier
            // PrepareUploadFile run for the same sourceFile.
            if (useSegmentNumber && !string.IsNullOrEmpty(sourceFile))
            {
                // UlXXX (H003)
                orderdataString = GetUploadFileOrderData();
                useOrderDataString = true;
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            // Every line break in the output is normalized to a single LF.
            settings.NewLineChars = "\n";
            settings.NewLineHandling = NewLineHandling.Replace;
            StringBuilder stringBuilder = new StringBuilder();
            // Writing into a StringBuilder makes the XML declaration name utf-16, which is why the
            // encoding name is swapped to utf-8 when the text is returned.
            XmlWriter writer = XmlWriter.Create(stringBuilder, settings);
            writer.WriteStartDocument();

            // HEV returns early with a root holding only HostID in the H000 namespace.
            if (isHev) // HEV special handling
            {
                writer.WriteStartElement("ebics", rootElementName, XmlnsEbicsH000);

                if (useXmldsigReference)
                {
                    writer.WriteAttributeString("xmlns", "ebics", null, XmlnsEbicsH000);
                }

                writer.WriteElementString("ebics", "HostID", XmlnsEbicsH000, hostId);

                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Close();

                // Only the encoding name in the declaration changes; the caller must encode the
                // string as UTF-8 for the text to match it.
                ebicsRequestXml = stringBuilder.ToString().Replace("\"utf-16\"", "\"utf-8\"");
                return;
            }

            // not HEV

            writer.WriteStartElement(rootElementName, ClassEbicsNameSpaces1.GetEbicsXmlns(ebicsVersion));

            // Version repeats ebicsVersion, which also selected the root namespace above.
            writer.WriteAttributeString("Version", ebicsVersion);
            writer.WriteAttributeString("Revision", ebicsRevision);


            //--------------------------
            // header part
            //--------------------------

            writer.WriteStartElement("header");
            writer.WriteAttributeString("authenticate", "true");

            writer.WriteStartElement("static");

            writer.WriteElementString("HostID", hostId);

            if (useNonce) // needed for: INI/HIA only for H003. For other requests the nonce is not provided.
            {
                writer.WriteElementString("Nonce", nonce);
                // Round-trip "o" format of the current time converted to UTC.
                writer.WriteElementString("Timestamp", DateTime.Now.ToUniversalTime().ToString("o"));
            }

            // Follow-up requests of a running transaction identify themselves by TransactionID
            // alone.
            if (useTransactionId)
            {
                writer.WriteElementString("TransactionID", ebicsTransactionId);
            }
            else
            {
                writer.WriteElementString("PartnerID", partnerId);
                writer.WriteElementString("UserID", userId);

                writer.WriteStartElement("Product");
                writer.WriteAttributeString("InstituteID", productInstituteId);
                writer.WriteAttributeString("Language", productLanguage);
                writer.WriteString(product);
                writer.WriteEndElement();

                writer.WriteStartElement("OrderDetails");
                // A few internal codes are mapped to the code sent to the bank, e.g. ZN1 is
                // written as XKC, while the switches below still test the unmapped code.
                writer.WriteElementString("OrderType", GetOrderdetailsOrderType(orderdetailsOrderType));

                // The configuration supplies the next OrderID per host, partner and order type;
                // for other versions no OrderID is written.
                if (useOrderId && ebicsVersion == "H003")
                {
                    // Caution: "naked" access doesn't have a config object available.
                    if (config == null)
                    {
                        writer.WriteElementString("OrderID", "AAAA");
                    }
                    else
                    {
                        writer.WriteElementString("OrderID", config.GetNextOrderID(hostId, partnerId,
                            orderdetailsOrderType));
                    }
                }

                writer.WriteElementString("OrderAttribute", orderdetailsOrderAttribute);

                bool hasOrderTypeParams = false;    // Special handling of nee FDL/FUL order parameters for some banks

                if (ebicsDialect == ClassEClientJob1.EbicsDialect.ElleliaXml10)
                {
                    switch (orderdetailsOrderType)
                    {
                        case "FDL":
                            writer.WriteStartElement("FDLOrderParams");
                            writer.WriteStartElement("FileFormat");
                            writer.WriteAttributeString("CountryCode", countryCode);
                            writer.WriteString(fdlFileformat);
                            writer.WriteEndElement();       // FileFormat
                            writer.WriteEndElement();       // FDLOrderParams
                            hasOrderTypeParams = true;
                            break;

                        case "FUL":
                            writer.WriteStartElement("FULOrderParams");
                            writer.WriteStartElement("FileFormat");
                            writer.WriteAttributeString("CountryCode", countryCode);
                            writer.WriteString(fdlFileformat);
                            writer.WriteEndElement();       // FileFormat
                            writer.WriteEndElement();       // FULOrderParams
                            hasOrderTypeParams = true;
                            break;
                    }
                }


                // Skipped once a dialect-specific FDL or FUL element exists, so OrderDetails never
                // gets both kinds of parameters.
                if (useStandardOrderParams && !hasOrderTypeParams)
                {
                    switch (orderdetailsOrderType)
                    {
                        // Caution! Some banks don't want an empty StandardOrderParams element, but requests
                        // with content <start/> und <end/>.
                        case "HVU":
                            // HVU and HVZ send empty parameter elements.
                            writer.WriteElementString("HVUOrderParams", string.Empty);
                            break;

                        case "HVZ":
                            writer.WriteElementString("HVZOrderParams", string.Empty);
                            break;

                        case "HVD":
                            writer.WriteStartElement("HVDOrderParams");
                            // PartnerID, OrderType and OrderID come from jobParameter and are
                            // empty strings when absent.
                            GetEbicsHvdOrderParams(out string hvdPartnerId, out string hvdOrderType, out string hvdOrderId);
                            writer.WriteElementString("PartnerID", hvdPartnerId);
                            writer.WriteElementString("OrderType", hvdOrderType);
                            writer.WriteElementString("OrderID", hvdOrderId);
                            writer.WriteEndElement();
                            break;

                        case "HVT":
                            writer.WriteStartElement("HVTOrderParams");
                            // Defaults when absent: completeOrderData false, fetchLimit 100,
                            // fetchOffset 0; non-numeric values make Convert.ToInt32 throw.
                            GetEbicsHvtOrderParams(out string hvtPartnerId, out string hvtOrderType,
                                out string hvtOrderId, out bool hvtCompleteOrderData, out int fetchLimit,
                                out int fetchOffset);
                            writer.WriteElementString("PartnerID", hvtPartnerId);
                            writer.WriteElementString("OrderType", hvtOrderType);
                            writer.WriteElementString("OrderID", hvtOrderId);

                            writer.WriteStartElement("OrderFlags");
                            writer.WriteAttributeString("completeOrderData",
                                hvtCompleteOrderData ? "true" : "false");
                            writer.WriteAttributeString("fetchLimit", fetchLimit.ToString());
                            writer.WriteAttributeString("fetchOffset", fetchOffset.ToString());
                            writer.WriteEndElement();

                            writer.WriteEndElement();
                            break;

                        case "HVE":
                            writer.WriteStartElement("HVEOrderParams");
                            GetEbicsHveHvsOrderParams(out bool hveDependsLocalFile, out string hvePartnerId,
                                out string hveOrderType, out string hveOrderId, out string hveHash);
                            writer.WriteElementString("PartnerID", hvePartnerId);
                            writer.WriteElementString("OrderType", hveOrderType);
                            writer.WriteElementString("OrderID", hveOrderId);
                            writer.WriteEndElement();
                            break;

                        case "HVS":
                            writer.WriteStartElement("HVSOrderParams");
                            GetEbicsHveHvsOrderParams(out bool hvsDependsLocalFile, out string hvsPartnerId,
                                out string hvsOrderType, out string hvsOrderId, out string hvsHash);
                            writer.WriteElementString("PartnerID", hvsPartnerId);
                            writer.WriteElementString("OrderType", hvsOrderType);
                            writer.WriteElementString("OrderID", hvsOrderId);
                            writer.WriteEndElement();
                            break;

                        case "STA":
                        case "C52":
                        case "C53":
                            // A DateRange is written only when jobParameter holds a daterange
                            // element with both start and end; otherwise StandardOrderParams is
                            // empty.
                            if (GetEbicsDateRangeParams(out string start, out string end))
                            {
                                writer.WriteStartElement("StandardOrderParams");
                                writer.WriteStartElement("DateRange");
                                writer.WriteElementString("Start", start);
                                writer.WriteElementString("End", end);
                                writer.WriteEndElement();   // DateRange
                                writer.WriteEndElement();   // StandardOrderParams
                            }
                            else
                            {
                                writer.WriteElementString("StandardOrderParams", string.Empty);
                            }
                            break;

                        default:
                            // Any other order type with useStandardOrderParams gets an empty
                            // StandardOrderParams.
                            writer.WriteElementString("StandardOrderParams", string.Empty);
                            break;
                    }
                }

                writer.WriteEndElement();   // OrderDetails

                writer.WriteElementString("SecurityMedium", securityMedium);

                if (calculateNumberOfSegments)
                {
                    long numSegments = 0;

                    // For all other order types the source file is compressed, encrypted and
                    // Base64-encoded here, which also creates the transaction key.
                    if (orderdetailsOrderType != "SPR" &&
                        orderdetailsOrderType != "HVE" &&
                        orderdetailsOrderType != "HVS")
                    {
                        PrepareUploadFile(out string preparedFileName, out long preparedFileLength);
                        // The count is rounded up to whole segments, e.g. 2,500,000 bytes gives 2
                        // full segments of 1,048,576 plus a remainder, so 3; an empty prepared
                        // file gives 0.
                        numSegments = preparedFileLength / segmentSize;
                        if (numSegments * segmentSize < preparedFileLength)
                        {
                            numSegments++;
                        }
                    }
                    writer.WriteElementString("NumSegments", numSegments.ToString());
                }
            }

            writer.WriteEndElement();   // static


            // Without a phase, mutable is written as an empty element.
            if (string.IsNullOrEmpty(transactionPhase))
            {
                writer.WriteElementString("mutable", "");
            }
            else
            {
                writer.WriteStartElement("mutable");

                writer.WriteElementString("TransactionPhase", transactionPhase);

                // Transfer requests carry a lastSegment attribute; requests in other phases carry
                // only the number.
                if (useSegmentNumber)
                {
                    if (transactionPhase == "Transfer")
                    {
                        // We have to treat Transfer Phase special, because of <SegmentNumber lastSegment=".."/>

                        writer.WriteStartElement("SegmentNumber");

                        // Uploads compare with the prepared file's segment count, and downloads
                        // from H004 on compare with maxSegmentsToReceive; H003 downloads get no
                        // attribute.
                        if (!string.IsNullOrEmpty(sourceFile))
                        {
                            // upload file "lastSegment" calculated in this method.
                            writer.WriteAttributeString("lastSegment", IsLastSegment() ? "true" : "false");
                        }
                        else if (string.Compare(ebicsVersion, "H004") >= 0)     // downloadloop
                        {
                            // current value of maxSegmentsToReceive tells us the info: lastSegment.
                            writer.WriteAttributeString("lastSegment", IsLastRequestedSegment() ? "true" : "false");
                        }

                        // For uploads this is also the segment that GetUploadFileOrderData loaded
                        // into the body.
                        writer.WriteString(segmentNumber.ToString());

                        writer.WriteEndElement();       // SegmentNumber
                    }
                    else
                    {
                        writer.WriteElementString("SegmentNumber", segmentNumber.ToString());
                    }
                }

                writer.WriteEndElement();       // mutable
            }

            writer.WriteEndElement();       // header



            //--------------------------
            // body part <body>...</body>
            //--------------------------

            if (sendPubKeys || useTransferReceipt || !string.IsNullOrEmpty(userSignatureData) ||
                (useSegmentNumber && !string.IsNullOrEmpty(sourceFile)))
            {
                // A body with content is built only for key transfer, receipts, signature data or
                // an upload segment.
                writer.WriteStartElement("body");

                // A receipt request sends only the receipt code, even if other flags are also set.
                if (useTransferReceipt)
                {
                    writer.WriteStartElement("TransferReceipt");
                    writer.WriteAttributeString("authenticate", "true");
                    writer.WriteElementString("ReceiptCode", transferReceiptCode);
                    writer.WriteEndElement();       // TransferReceipt
                }
                else
                {
                    writer.WriteStartElement("DataTransfer");

                    // process: H3K is a bit different.
                    if (!string.IsNullOrEmpty(userSignatureData))
                    {
                        // For H3K this stays empty until the compressed signature data is computed
                        // below.
                        string signatureDataB64 = string.Empty;
                        
                        // We need to add <DataEncryptionInfo>, but the content must be filled after <SignatureData> has
                        // been filled with data, because the encrypted <OrderData> depends on the content of
                        // <SignatureData>...
                        if (orderdetailsOrderType != "H3K")
                        {
                            // For non-H3K signature orders, the digest of the bank's encryption
                            // key and the RSA-encrypted transaction key precede the signature
                            // data, which is encrypted with that same key.
                            writer.WriteStartElement("DataEncryptionInfo", ClassEbicsNameSpaces1.GetEbicsXmlns(ebicsVersion));
                            writer.WriteAttributeString("authenticate", "true");

                            // Compresses and AES-encrypts userSignatureData and returns the key
                            // digest, the wrapped key and the ciphertext, each in Base64.
                            GetDataTransferElementDataForSignatureData(out string encryptionPubKeyDigestB64,
                                out string transactionKeyB64, out signatureDataB64);

                            // Hash Algorithm is "sha256". URL: "http://www.w3.org/2001/04/xmlenc#sha256"
                            writer.WriteStartElement("EncryptionPubKeyDigest", ClassEbicsNameSpaces1.GetEbicsXmlns(ebicsVersion));
                            writer.WriteAttributeString("Algorithm", ebicsDigestMethod);
                            writer.WriteAttributeString("Version", ebicsEncryptionVersion);
                            writer.WriteString(encryptionPubKeyDigestB64);
                            writer.WriteEndElement();

                            writer.WriteElementString("TransactionKey", ClassEbicsNameSpaces1.GetEbicsXmlns(ebicsVersion),
                                transactionKeyB64);
                            writer.WriteEndElement();       // DataEncryptionInfo
                        }
                        
                        writer.WriteStartElement("SignatureData");
                        writer.WriteAttributeString("authenticate", "true");

                        if (orderdetailsOrderType == "H3K")
                        {
                            // H3K: compress user signature data
                            signatureDataB64 = Convert.ToBase64String(ZlibStream.CompressString(userSignatureData));
                        }

                        if (!string.IsNullOrEmpty(signatureDataB64))
                        {
                            writer.WriteString(signatureDataB64);
                        }

                        writer.WriteEndElement();       // SignatureData

                        if (orderdetailsOrderType == "H3K")
                        {
                            // H3K also carries the compressed key XML from orderdata next to the
                            // signature data.
                            writer.WriteStartElement("OrderData");
                            writer.WriteBase64(orderdata, 0, orderdata.Length);
                            writer.WriteEndElement();       // OrderData
                        }
                    }
                    else
                    {
                        // 'normal', non signature data dependend order types: just add the data.
                        writer.WriteStartElement("OrderData");
                        // Upload segments are already Base64 text; any other payload is raw bytes
                        // that the writer Base64-encodes.
                        if (useOrderDataString)
                        {
                            writer.WriteString(orderdataString);
                        }
                        else
                        {
                            // orderdata must have been set, by sendPubKeys or by a subclass, or
                            // this line throws.
                            writer.WriteBase64(orderdata, 0, orderdata.Length);
                        }
                        writer.WriteEndElement();       // OrderData
                    }                    
                     
                    writer.WriteEndElement();       // DataTransfer
                }

                writer.WriteEndElement();   // body
            }
            else
            {
                // Requests with nothing to transfer still need the body element, written empty.
                writer.WriteElementString("body", "");
            }


            writer.WriteEndElement();       // ebicsUnsecuredRequest = rootElementName
            
            writer.WriteEndDocument();
            writer.Close();

            // Same encoding-name swap as in the HEV branch.
            ebicsRequestXml = stringBuilder.ToString().Replace("\"utf-16\"", "\"utf-8\"");
        }

        /// <summary>
        /// Returns true only when the first daterange element in jobParameter has both a start and
        /// an end attribute, whose values pass on unchecked; a daterange with only start yields
        /// false and null outputs.
        /// </summary>
        private bool GetEbicsDateRangeParams(out string dateRangeStart, out string dateRangeEnd)
        {
            dateRangeStart = dateRangeEnd = null;

            if (string.IsNullOrWhiteSpace(jobParameter))
            {
                return false;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            // Malformed jobParameter makes LoadXml throw, which aborts CreateXml.
            doc.LoadXml(jobParameter);

            XmlNodeList daterange = doc.GetElementsByTagName("daterange");
            if (daterange.Count == 0)
            {
                return false;
            }

            if (!((XmlElement)daterange[0]).HasAttribute("start"))
            {
                return false;
            }

            if (!((XmlElement)daterange[0]).HasAttribute("end"))
            {
                return false;
            }

            dateRangeStart = ((XmlElement)daterange[0]).GetAttribute("start");
            dateRangeEnd = ((XmlElement)daterange[0]).GetAttribute("end");
            return true;
        }

        /// <summary>
        /// Shared by HVE and HVS; dependsLocalFile is true exactly when there are no job
        /// parameters.
        /// </summary>
        private void GetEbicsHveHvsOrderParams(out bool dependsLocalFile, out string partnerId, out string orderType,
            out string orderId, out string hash)
        {
            dependsLocalFile = string.IsNullOrWhiteSpace(jobParameter);
            partnerId = GetValueFromParameters("partnerid", string.Empty);
            orderType = GetValueFromParameters("ordertype", string.Empty);
            orderId = GetValueFromParameters("orderid", string.Empty);
            hash = GetValueFromParameters("hash", string.Empty);
        }

        private void GetEbicsHvtOrderParams(out string partnerId, out string orderType, out string orderId,
            out bool completeOrderData, out int fetchLimit, out int fetchOffset)
        {
            partnerId = GetValueFromParameters("partnerid", string.Empty);
            orderType = GetValueFromParameters("ordertype", string.Empty);
            orderId = GetValueFromParameters("orderid", string.Empty);

            // Only the exact lower-case text "true" counts as true.
            string completeorderdata = GetValueFromParameters("completeorderdata", "false");
            completeOrderData = completeorderdata == "true";

            string limit = GetValueFromParameters("fetchlimit", "100");
            fetchLimit = Convert.ToInt32(limit);

            string offset = GetValueFromParameters("fetchoffset", "0");
            fetchOffset = Convert.ToInt32(offset);
        }

        private void GetEbicsHvdOrderParams(out string partnerId, out string orderType, out string orderId)
        {
            partnerId = GetValueFromParameters("partnerid", string.Empty);
            orderType = GetValueFromParameters("ordertype", string.Empty);
            orderId = GetValueFromParameters("orderid", string.Empty);
        }

        /// <summary>
        /// Parses jobParameter on every call and returns the value attribute of the first element
        /// with the tag name, e.g. orderid with &lt;p&gt;&lt;orderid value="A1"/&gt;&lt;/p&gt;
        /// gives "A1". Missing parameters, a missing element or a missing attribute all return
        /// defaultValue, and tag names are case-sensitive.
        /// </summary>
        internal string GetValueFromParameters(string nodeName, string defaultValue)
        {
            if (string.IsNullOrWhiteSpace(jobParameter))
            {
                return defaultValue;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(jobParameter);

            XmlNodeList nodes = doc.GetElementsByTagName(nodeName);
            if (nodes.Count == 0)
            {
                return defaultValue;
            }

            if (!((XmlElement)nodes[0]).HasAttribute("value"))
            {
                return defaultValue;
            }

            return ((XmlElement)nodes[0]).GetAttribute("value");
        }

        /// <summary>
        /// Maps ZN1, ZN2 and ZN7 to XKC, XKD and XL1; every other code passes through unchanged.
        /// </summary>
        private string GetOrderdetailsOrderType(string origOrderType)
        {
            switch (origOrderType)
            {
                case "ZN1":
                    return "XKC";
                case "ZN2":
                    return "XKD";
                case "ZN7":
                    return "XL1";
                default:
                    return origOrderType;
            }
        }

        /// <summary>
        /// Creates the AES transaction key once per instance; later calls return at once, so the
        /// upload file, the signature data and the RSA-wrapped key all use one key.
        /// </summary>
        private void GenerateTransactionKey()
        {
            if (transactionKeyAesAlg != null)
            {
                return;
            }

            transactionKeyAesAlg = new RijndaelManaged();
            byte[] iv = new byte[16];                                           // filled with '0' by default...
            transactionKeyAesAlg.IV = iv;
            // This padding, key and IV are copied into every encryptor built from the transaction
            // key.
            transactionKeyAesAlg.Padding = PaddingMode.ISO10126;
            // KeySize must be set before GenerateKey for it to produce a 16-byte key.
            transactionKeyAesAlg.KeySize = 128;
            transactionKeyAesAlg.GenerateKey();
        }

        /// <summary>
        /// Source bytes pass through zlib compression, then AES encryption with the transaction
        /// key, then Base64 encoding into the prepared file; the length returned is that of the
        /// Base64 file, from which segments are cut.
        /// </summary>
        private void PrepareUploadFile(out string preparedFileName, out long preparedFileLength)
        {
            preparedFileName = sourceFile + prepFileExtension;
            preparedFileLength = 0;
            int r;
            byte[] buffer = new byte[1024];

            // An earlier prepared file is deleted because File.OpenWrite does not truncate an
            // existing file, and leftover bytes would change the length and the segments.
            if (File.Exists(preparedFileName))
            {
                File.Delete(preparedFileName);
            }

            // Must run before the encryptor below is built so that a key exists.
            GenerateTransactionKey();

#pragma warning disable CA2202

            // Open destination file.
            using (Stream outFileStream = File.OpenWrite(preparedFileName))
            {  
                // Base64 encode.
                using (CryptoStream base64Stream = new CryptoStream(outFileStream, new ToBase64Transform(),
                    CryptoStreamMode.Write))
                {
                    // Encrypt.
                    using (RijndaelManaged aesAlg = new RijndaelManaged())
                    {
                        // A separate algorithm instance gets the shared key, IV and padding, so
                        // disposing it at the end of the using block leaves transactionKeyAesAlg
                        // usable.
                        aesAlg.Key = transactionKeyAesAlg.Key;
                        aesAlg.IV = transactionKeyAesAlg.IV;
                        aesAlg.Padding = transactionKeyAesAlg.Padding;
                        ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                        using (CryptoStream cryptoStream = new CryptoStream(base64Stream, encryptor,
                            CryptoStreamMode.Write))
                        {
                            // Compress.
                            using (ZlibStream compressStream = new ZlibStream(cryptoStream, CompressionMode.Compress))
                            {
                                // The source file is copied in 1024-byte chunks; closing the
                                // nested streams inner-first flushes the compressor, the final
                                // padded AES block and the last Base64 group in that order.
                                using (Stream readStream = File.OpenRead(sourceFile))
                                {
                                    while ((r = readStream.Read(buffer, 0, buffer.Length)) != 0)
                                    {
                                        compressStream.Write(buffer, 0, r);
                                    }
                                }
                            }
                        }
                    }
                }
            }

#pragma warning restore CA2202

            // The length is read only after every stream is closed, so the final AES block and the
            // Base64 padding are counted.
            FileInfo fileInfo = new FileInfo(preparedFileName);
            preparedFileLength = fileInfo.Length;
        }

        /// <summary>
        /// Returns segment segmentNumber of the prepared file as text: segmentSize characters while
        /// more segments follow, or the rest of the file for the last one; segment 3, for example,
        /// starts at offset 2,097,152.
        /// </summary>
        private string GetUploadFileOrderData()
        {
            string fullFileName = sourceFile + prepFileExtension;
            if (string.IsNullOrEmpty(sourceFile))
            {
                throw new Exception("Invalid 'sourceFile' name.");
            }

            FileStream fileStream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read);

            // Segment numbers 0 and 1 both read from the start of the file.
            if (segmentNumber > 1)
            {
                fileStream.Seek((segmentNumber - 1) * segmentSize, SeekOrigin.Begin);
            }

            // Base64 text is ASCII, so reading it with Encoding.Default yields one character per
            // byte and keeps the seek offset and the character count in step.
            StreamReader sr = new StreamReader(fileStream, Encoding.Default);
            string fileData = string.Empty;

            if (!sr.EndOfStream)
            {
                // IsLastSegment determines the segment count again from the prepared file's size.
                if (!IsLastSegment())
                {
                    // read defined number of chars from file, to get a segment.
                    char[] buffer = new char[segmentSize];
                    sr.ReadBlock(buffer, 0, segmentSize);
                    StringBuilder sb = new StringBuilder(segmentSize, segmentSize);
                    sb.Append(buffer);
                    fileData = sb.ToString();
                }
                else
                {
                    // read all available chars in this file.
                    fileData = sr.ReadToEnd();
                }
            }

            sr.Close();
            fileStream.Close();

            // A segment number past the end of the file leaves fileData empty and fails here.
            if (string.IsNullOrEmpty(fileData))
            {
                throw new Exception("No 'data to send' found.");
            }

            return fileData;
        }

        /// <summary>
        /// Counts segments of the existing prepared file with the same rounding as CreateXml, e.g.
        /// exactly 1,048,576 bytes gives 1 and 1,048,577 gives 2; SPR, HVE and HVS always report 0,
        /// and a missing file throws.
        /// </summary>
        private int GetNumSegments()
        {
            if (orderdetailsOrderType == "HVE" ||
                orderdetailsOrderType == "HVS" ||
                orderdetailsOrderType == "SPR")
            {
                return 0;
            }

            string fullFileName;

            if (string.IsNullOrEmpty(sourceFile))
            {
                throw new Exception("'sourceFile' is NULL or empty.");
            }

            fullFileName = sourceFile + prepFileExtension;

            if (!File.Exists(fullFileName))
            {
                throw new FileNotFoundException("GetNumSegments() cannot find file.", fullFileName);
            }

            FileInfo fileInfo = new FileInfo(fullFileName);
            long numSegments = fileInfo.Length / segmentSize;
            if (numSegments * segmentSize < fileInfo.Length)
            {
                numSegments++;
            }
            return Convert.ToInt32(numSegments);
        }

        private bool IsLastSegment()
        {
            // With 0 segments (SPR, HVE, HVS), every segment number counts as the last one.
            return segmentNumber >= GetNumSegments();
        }
        
        private bool IsLastRequestedSegment()
        {
            // For downloads, lastSegment is true once the requested count is reached, e.g. segment
            // 3 of a maximum of 3.
            return segmentNumber >= maxSegmentsToReceive;
        }

        private void GetDataTransferElementDataForSignatureData(out string encryptionPubKeyDigestB64,
            out string transactionKeyB64, out string signatureDataB64)
        {
            // Fails before any bank key lookup or encryption when there is no signature data.
            if (string.IsNullOrEmpty(userSignatureData))
            {
                throw new Exception("'userSignatureData' is NULL or empty.");
            }

            GetDataTransferAnswerParts(userSignatureData, out encryptionPubKeyDigestB64, out transactionKeyB64,
                out signatureDataB64);
        }

        /// <summary>
        /// This function creates key data for with can be added to
        /// <code>DataEncryptionInfo</code> 's child elements
        /// specified in EBICS 2.5 specification in chapter "11.4.8 Transfer of b ank -t echnical signatures via
        /// EBICS download".
        /// </summary>
        protected void GetDataTransferAnswerParts(string plainOrderDataText, out string encryptionDigestB64,
            out string transactionKeyB64, out string orderDataB64)
        {
            // The configuration supplies the bank's public keys for this host as Base64 modulus
            // and exponent; only the encryption key is used below.
            config.GetBancsPublicKeys(hostId, out string publicKeyAuthVersion, out string publicKeyAuthModulusB64,
                out string publicKeyAuthExponentB64, out string publicKeyCryptModulusB64, out string publicKeyCryptExponentB64,
                out string publicKeyCryptVersion);

            RSAParameters bankKeyParamsPublic = new RSAParameters();
            bankKeyParamsPublic.Exponent = Convert.FromBase64String(publicKeyCryptExponentB64);
            bankKeyParamsPublic.Modulus = Convert.FromBase64String(publicKeyCryptModulusB64);

            // Dropping the leading zero byte leaves a 256- or 128-byte modulus for both the digest
            // and the RSA import.
            if (bankKeyParamsPublic.Modulus[0] == 0 &&
                (bankKeyParamsPublic.Modulus.Length == 257 || bankKeyParamsPublic.Modulus.Length == 129))
            {
                // if MSB is 0, must remove this MSB if value length is 256+1 = 257 or 128+1 = 129
                bankKeyParamsPublic.Modulus = bankKeyParamsPublic.Modulus.Skip(1).ToArray();
            }

            // Lower-case hex of the exponent and the modulus feed the digest; CreateHash then
            // strips leading zeros, so exponent "010001" is hashed as "10001".
            string modulusHex = BytesToHexString(bankKeyParamsPublic.Modulus).ToLower();
            string exponentHex = BytesToHexString(bankKeyParamsPublic.Exponent).ToLower();
            encryptionDigestB64 = CreateHash(exponentHex, modulusHex);

            // Reuses the key already created by PrepareUploadFile, if one exists.
            GenerateTransactionKey();
            // mitOaepPadding false selects PKCS#1 v1.5 padding for wrapping the AES key with the
            // bank's public key.
            byte[] transactionKeyEncrypted = RsaEncrypt(transactionKeyAesAlg.Key, bankKeyParamsPublic,
                mitOaepPadding: false, out string signatureAlgorithm);

            transactionKeyB64 = Convert.ToBase64String(transactionKeyEncrypted);

            // Compress
            byte[] compressedPlainOrderData = ZlibStream.CompressString(plainOrderDataText);

            // Encrypt
            byte[] orderDataEncrypted = EncryptStringToBytesAes(compressedPlainOrderData, transactionKeyAesAlg.Key,
                transactionKeyAesAlg.IV, transactionKeyAesAlg.Padding);

            // The data is compressed, then AES-encrypted, then Base64-encoded, the same order as
            // in PrepareUploadFile.
            orderDataB64 = Convert.ToBase64String(orderDataEncrypted);
        }

        /// <summary>
        /// Hashes the ASCII string "exponent modulus" (hex without leading zeros, joined by one
        /// space) with SHA-256 and returns it in Base64; e.g. exponent "010001" and modulus
        /// "00c3..." are hashed as "10001 c3...".
        /// </summary>
        private string CreateHash(string exponent, string modulus)
        {
            // The publicKey must contain NO HEADERS on the beginning of the BASE64 string to be hashed.
            // remove leading '0'.
            while (exponent[0] == '0')
            {
                exponent = exponent.Substring(1);
            }
            while (modulus[0] == '0')
            {
                modulus = modulus.Substring(1);
            }

            // concatenate modulus and exponent values
            string hashBase = string.Format("{0} {1}", exponent, modulus);

            // get hash as bytes
            byte[] bytesToHash = System.Text.Encoding.ASCII.GetBytes(hashBase);

            SHA256Managed sha = new SHA256Managed();
            byte[] hashResult = sha.ComputeHash(bytesToHash);

            // return base64 coded result
            return Convert.ToBase64String(hashResult);
        }

        /// <summary>
        /// Encrypts with the public key only; mitOaepPadding true selects OAEP with SHA-1, false
        /// PKCS#1 v1.5.
        /// </summary>
        private static byte[] RsaEncrypt(byte[] klartext, RSAParameters schluessel, bool mitOaepPadding,
            out string signatureAlgorithm)       // use "PKCS1 padding" (mitOaepPadding = false) for EBICS 2.4+2.5.
        {
            try
            {
                RSA rsa = RSA.Create();

                rsa.ImportParameters(schluessel);
                byte[] verschluesselt = rsa.Encrypt(klartext, mitOaepPadding ? RSAEncryptionPadding.OaepSHA1 :
                    RSAEncryptionPadding.Pkcs1);
                signatureAlgorithm = rsa.SignatureAlgorithm;
                // Clears the key material held by the RSA instance once the ciphertext is
                // produced.
                rsa.Clear();
                return verschluesselt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Encrypts plainByteArray in memory with the given key, IV and padding and returns the
        /// ciphertext; empty or null input, key or IV throws ArgumentNullException.
        /// </summary>
        private static byte[] EncryptStringToBytesAes(byte[] plainByteArray, byte[] key, byte[] iV,
            PaddingMode padding)
        {
            // Check arguments.
            if (plainByteArray == null || plainByteArray.Length == 0)
            {
                throw new ArgumentNullException("plainByteArray");
            }
            if (key == null || key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (iV == null || iV.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }

            // Declare the stream used to encrypt to an in memory
            // array of bytes.
            MemoryStream msEncrypt = null;

            // Declare the RijndaelManaged object
            // used to encrypt the data.
            RijndaelManaged aesAlg = null;

            // Declare the stream used to encrypt to an in memory
            // array of bytes.
            CryptoStream csEncrypt = null;

            byte[] encrypted = null;

            try
            {
                // Create a RijndaelManaged object
                // with the specified key and IV.
                aesAlg = new RijndaelManaged();
                aesAlg.Key = key;
                aesAlg.IV = iV;
                aesAlg.Padding = padding;


                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                msEncrypt = new MemoryStream();
                csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);

                //Write all data to the stream.
                csEncrypt.Write(plainByteArray, 0, plainByteArray.Length);
                // FlushFinalBlock writes the padded last block into the MemoryStream; without it
                // the copied ciphertext would lack that block.
                csEncrypt.FlushFinalBlock();

                //Read encrypted data from the MemoryStream
                encrypted = msEncrypt.ToArray();
            }
            finally
            {
                // Clean things up.

                // Close the streams.
                if (csEncrypt != null)
                {
                    csEncrypt.Close();
                }

                if (msEncrypt != null)
                {
                    msEncrypt.Close();
                }

                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                {
                    // Clear releases the key material held by this local algorithm instance.
                    aesAlg.Clear();
                }
            }

            // Return the encrypted bytes from the memory stream.
            return encrypted;
        }

        /// <summary>
        /// Hands out the shared transaction key; it throws until PrepareUploadFile or a
        /// signature-data request has created it.
        /// </summary>
        public RijndaelManaged GetTransactionKey()
        {
            if (transactionKeyAesAlg == null)
            {
                throw new Exception("No transactionkey defined.");
            }
            return transactionKeyAesAlg;
        }

        /// <summary>
        /// Removes the prepared upload file if it exists; nothing happens otherwise.
        /// </summary>
        public void DeletePreparedUploadFile()
        {
            string fullFileName = sourceFile + prepFileExtension;
            if (File.Exists(fullFileName))
            {
                File.Delete(fullFileName);
            }
        }        
    }
}

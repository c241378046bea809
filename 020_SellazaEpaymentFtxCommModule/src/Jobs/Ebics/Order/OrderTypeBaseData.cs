/*
 * Builds the XML text of an EBICS request from protected fields that derived constructors set
 * before CreateXml is called. CreateXml first prepares the order data. For INI, HIA or H3K this is
 * public key XML, compressed with zlib when keys are sent; for a segmented upload it is a
 * compressed and AES-encrypted segment of sourceFile. It then writes either a short HEV document
 * with only a HostID or a full request with header, mutable and body parts. Signature data is
 * encrypted through AesManager with the bank's public key read from Config. The OrderID and
 * segment counts are awaited from Config and the platform file manager.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.Crypto;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using Ionic.Zlib;
using System.Xml;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order {
    /// <summary>
    /// Holds the identifiers and switches that decide which elements CreateXml writes; each request
    /// kind sets them in its constructor, and fields it leaves alone keep the defaults below.
    /// </summary>
    public class OrderTypeBaseData {
        protected const string ebicsRevision = "1";
        protected const string xmlns_ds = "http://www.w3.org/2000/09/xmldsig#";
        protected const string ebicsDigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
        protected const string XmlnsEbicsH000 = "http://www.ebics.org/H000";
        protected const string ebicsEncryptionVersion = "E002";
        /// <summary>
        /// Segment size in bytes (1048576 = 1024 × 1024); the same value is passed when reading a
        /// segment and when counting segments, so the two stay consistent.
        /// </summary>
        private const int segmentSize = 1048576;
        /// <summary>
        /// Bytes written into OrderData; a segmented upload overwrites the compressed key data
        /// because that step runs second in CreateXml.
        /// </summary>
        protected byte[] orderdata;
        protected ClientConfiguration Config;
        protected bool sendPubKeys;
        protected bool useOrderId;
        protected bool useNonce;
        protected bool useXmldsigReference;
        protected bool useStandardOrderParams;
        protected bool useTransactionId;
        protected bool useTransferReceipt;
        protected bool calculateNumberOfSegments;
        protected bool useSegmentNumber;
        protected bool isHev;
        /// <summary>
        /// Compared with &gt;= against a segment count, so the segment whose number equals the
        /// count counts as the last one.
        /// </summary>
        protected int segmentNumber;
        protected int maxSegmentsToReceive;
        /// <summary>
        /// Supplies the IV, key and padding used to encrypt upload segments; GetTransactionKey
        /// throws while it is null.
        /// </summary>
        protected IAES transactionKeyAesAlg;
        protected IX509Certificate certificate;
        protected IFtxLogManager _logger;
        protected LogType _logType;
        private IHelperManager _specificPlatform;
        protected AESManager AesManager;

        protected string ebicsVersion = "H003";
        protected string hostId = string.Empty;
        protected string PartnerId = string.Empty;
        protected string UserId = string.Empty;
        protected string productInstituteId = "Melbetra AG, (E-Payment)";
        protected string productLanguage = "de";
        protected string product = "SELLAZA.FTX NG (EBICS) 1.0.2.0";
        protected string orderdetailsOrderType = "???";
        protected string orderdetailsOrderAttribute = "DZNNN";
        protected string securityMedium = "0000"; // Plain bank-technical key
        protected string nonce = string.Empty;

        protected string rootElementName = string.Empty;
        protected string transactionPhase = string.Empty;
        protected string ebicsTransactionId = string.Empty;
        protected string transferReceiptCode = string.Empty;
        protected string sourceFile = string.Empty;
        protected string userSignatureData = string.Empty;

        protected string privateKeyFile = string.Empty;
        protected string privateKeyFilePwd = string.Empty;

        /// <summary>
        /// Only the logger, platform helper and version are set here; the AESManager is built over
        /// the platform crypto manager, and all other fields wait for the derived constructor.
        /// </summary>
        public OrderTypeBaseData(IFtxLogManager logger, LogType logType, IHelperManager specificPlatform, string ebicsVersion) {
            this.ebicsVersion = ebicsVersion;
            _logger = logger;
            _logType = logType;
            _specificPlatform = specificPlatform;
            this.AesManager = new AESManager(specificPlatform.CryptoManager);
        }

        /// <summary>
        /// 16 random bytes become 32 hex characters, because BytesToHexString writes two digits per
        /// byte.
        /// </summary>
        protected void CreateNonce(out string nonce) {
            nonce = BytesToHexString(CreateNonceByteArray(16));
        }

        protected byte[] CreateNonceByteArray(int numBytes) {
            return _specificPlatform.CryptoManager.GetRandomNumberGenerator().GetBytes(numBytes);
        }

        /// <summary>
        /// Gets bytes to HexString.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        protected static string BytesToHexString(byte[] bytes) {
            StringBuilder hexString = new StringBuilder(64);

            for (int i = 0; i < bytes.Length; i++) {
                hexString.Append(String.Format("{0:X2}", bytes[i]));
            }

            return hexString.ToString();
        }

        /// <summary> Create xml content according to the given EBICS protocol V2.5 order_type
        /// </summary>
        public async Task<string> CreateXml() {
            StringBuilder stringBuilder;
            XmlWriter xmlWriter;

            string content = string.Empty;
            string pubKeyOrderData = string.Empty;

            #region Create pub key order data
            // Without a configuration only INI key data can be made, from a new KeyHandling; a
            // null Config also makes the OrderID below a constant.
            if (Config == null) {
                // INI
                var keyHandling = new KeyHandling(_specificPlatform.CryptoManager);
                keyHandling.CreateXmlSigVersionA005(PartnerId, UserId, out pubKeyOrderData);
            } else {
                // Order types other than these three leave pubKeyOrderData empty. Only H3K fills
                // userSignatureData, which later selects the SignatureData branch of the body.
                switch (orderdetailsOrderType) {
                    case "INI":
                        Config.KeysIni.CreateXmlSigVersionA005(PartnerId, UserId, out pubKeyOrderData);
                        break;
                    case "HIA":
                        Config.KeysHiaCryp.CreateXmlKeyVersionXandE002(Config.KeysHiaAuth, PartnerId, UserId, EbicsNameSpaces.GetEbicsXmlns(ebicsVersion), out pubKeyOrderData);
                        break;
                    case "H3K":
                        Config.CreateXmlAllKeyVersions(this.privateKeyFile, this.privateKeyFilePwd, this.certificate, this.PartnerId, this.UserId, EbicsNameSpaces.GetEbicsXmlns(ebicsVersion), out pubKeyOrderData, out this.userSignatureData);
                        await this._logger.DebugTask(this._logType, string.Format("{0} signature data:\r\n{1}\r\n", orderdetailsOrderType, userSignatureData));
                        break;
                }
                await this._logger.DebugTask(this._logType, string.Format("INI/HIA/H3K public key order data:\r\n{0}\r\n", pubKeyOrderData));
            }
            #endregion

            #region Compress public key order data
            // Key XML is zlib-compressed before it is stored; the body writes orderdata only in
            // this compressed form, as base64.
            if (sendPubKeys) {
                orderdata = ZlibStream.CompressString(pubKeyOrderData);
            }
            // For a segmented upload with a source file, the current segment replaces any key data
            // in orderdata.
            if (useSegmentNumber && !string.IsNullOrEmpty(sourceFile)) {
                // for segmented send
                orderdata = await GetUploadFileOrderData();
            }
            #endregion

            #region Create content data
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.NewLineChars = "\n";
            // Line breaks inside written text are replaced by "\n", so the output does not depend
            // on the platform's newline.
            xmlWriterSettings.NewLineHandling = NewLineHandling.Replace;
            stringBuilder = new StringBuilder();
            xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings);

            xmlWriter.WriteStartDocument();

            // The HEV form has no header or body: the root element in the H000 namespace holds
            // only HostID.
            if (isHev) {
                #region HEV
                xmlWriter.WriteStartElement("ebics", rootElementName, XmlnsEbicsH000);
                if (useXmldsigReference) {
                    xmlWriter.WriteAttributeString("xmlns", "ebics", null, XmlnsEbicsH000);
                }

                xmlWriter.WriteElementString("ebics", "HostID", XmlnsEbicsH000, hostId);
                #endregion
            } else {
                #region header
                // Every other request uses the namespace of its EBICS version and carries Version
                // and Revision attributes on the root.
                xmlWriter.WriteStartElement(rootElementName, EbicsNameSpaces.GetEbicsXmlns(ebicsVersion));
                xmlWriter.WriteAttributeString("Version", ebicsVersion);
                xmlWriter.WriteAttributeString("Revision", ebicsRevision);
                xmlWriter.WriteStartElement("header");
                xmlWriter.WriteAttributeString("authenticate", "true");

                #region static
                xmlWriter.WriteStartElement("static");
                xmlWriter.WriteElementString("HostID", hostId);

                // Nonce and Timestamp are written together; the timestamp is the current time in
                // UTC, in round-trip "o" format.
                if (useNonce) {
                    xmlWriter.WriteElementString("Nonce", nonce);
                    xmlWriter.WriteElementString("Timestamp", DateTime.Now.ToUniversalTime().ToString("o"));     // Ex: 2014-09-22T09:30:47.019Z   == ISO 8601  https://msdn.microsoft.com/en-us/library/az4se3k1(v=vs.110).aspx
                }

                // Follow-up steps of a transaction name only the TransactionID; partner, user,
                // product and order details are then left out of the static header.
                if (useTransactionId) {
                    xmlWriter.WriteElementString("TransactionID", ebicsTransactionId);
                } else {
                    xmlWriter.WriteElementString("PartnerID", PartnerId);
                    xmlWriter.WriteElementString("UserID", UserId);

                    xmlWriter.WriteStartElement("Product");
                    xmlWriter.WriteAttributeString("InstituteID", productInstituteId);
                    xmlWriter.WriteAttributeString("Language", productLanguage);
                    xmlWriter.WriteString(product);
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("OrderDetails");
                    // The order type written may differ from orderdetailsOrderType (see
                    // GetOrderdetailsOrderType); the H3K checks and the OrderID lookup still use
                    // the unmapped value.
                    xmlWriter.WriteElementString("OrderType", GetOrderdetailsOrderType(orderdetailsOrderType));
                    if (useOrderId) {
                        if (ebicsVersion == "H003") {   //  In DTAUS EBICS v2.4  OrderID is not supported anymore.
                            // Without a configuration a fixed OrderID is written; otherwise Config
                            // supplies the next ID for this host, partner and order type.
                            if (Config == null) {
                                xmlWriter.WriteElementString("OrderID", "AAAA");
                            } else {
                                string newOrderID = await Config.GetNextOrderID(hostId, PartnerId, orderdetailsOrderType);
                                xmlWriter.WriteElementString("OrderID", newOrderID);
                            }
                        }
                    }
                    xmlWriter.WriteElementString("OrderAttribute", orderdetailsOrderAttribute);

                    if (useStandardOrderParams) {
                        xmlWriter.WriteElementString("StandardOrderParams", string.Empty);
                    }

                    xmlWriter.WriteEndElement(); // end OrderDetails
                    xmlWriter.WriteElementString("SecurityMedium", securityMedium);

                    // The segment count comes from the file manager, using the same segmentSize
                    // that GetUploadFileOrderData reads with.
                    if (calculateNumberOfSegments) {
                        int numsegments = await _specificPlatform.FileManager.GetNumSegments(sourceFile, segmentSize);
                        xmlWriter.WriteElementString("NumSegments", numsegments.ToString());
                    }
                }

                xmlWriter.WriteEndElement(); // end static

                #endregion

                #region mutable
                // With no transaction phase an empty mutable element is written.
                if (string.IsNullOrEmpty(transactionPhase)) {
                    xmlWriter.WriteElementString("mutable", "");
                } else {
                    xmlWriter.WriteStartElement("mutable");
                    xmlWriter.WriteElementString("TransactionPhase", transactionPhase);

                    if (useSegmentNumber) {
                        // Outside the Transfer phase the segment number is written without a
                        // lastSegment flag.
                        if (transactionPhase != "Transfer") {
                            xmlWriter.WriteElementString("SegmentNumber", segmentNumber.ToString());
                        } else {
                            xmlWriter.WriteStartElement("SegmentNumber");
                            bool lastSegment = await IsLastSegment();
                            // If we already even know about the last segment, report the flag now
                            if (!string.IsNullOrEmpty(sourceFile)) {
                                xmlWriter.WriteAttributeString("lastSegment", lastSegment ? "true" : "false");
                            } else {
                                // String comparison of version names: e.g. "H004" and "H005" pass,
                                // "H003" does not, so H003 requests get no flag here.
                                if (ebicsVersion.CompareTo("H004") >= 0) {
                                    // In H004 the flag can tell which segment we are requesting.
                                    xmlWriter.WriteAttributeString("lastSegment", IsLastRequestedSegment() ? "true" : "false");
                                }
                            }
                            xmlWriter.WriteString(segmentNumber.ToString());
                            xmlWriter.WriteEndElement();
                        }
                    }

                    xmlWriter.WriteEndElement(); // End mutable
                }
                #endregion

                xmlWriter.WriteEndElement(); // End header
                #endregion

                #region body
                // Add body for initial requests and download requests
                if (sendPubKeys || useTransferReceipt || !string.IsNullOrEmpty(userSignatureData) || useSegmentNumber && !string.IsNullOrEmpty(sourceFile)) {
                    // Reached when keys are sent, a receipt is confirmed, signature data exists,
                    // or a file segment is uploaded; && binds tighter than ||, so that last case
                    // needs both useSegmentNumber and a sourceFile.
                    xmlWriter.WriteStartElement("body");

                    // A receipt body holds only TransferReceipt with its ReceiptCode, and no
                    // DataTransfer.
                    if (useTransferReceipt) {
                        xmlWriter.WriteStartElement("TransferReceipt");
                        xmlWriter.WriteAttributeString("authenticate", "true");
                        xmlWriter.WriteElementString("ReceiptCode", transferReceiptCode);
                        xmlWriter.WriteEndElement();
                    } else {
                        xmlWriter.WriteStartElement("DataTransfer");

                        if (!string.IsNullOrEmpty(userSignatureData)) {
                            string itsSignatureDataB64 = string.Empty;

                            // For order types other than H3K the signature data is AES-encrypted,
                            // and DataEncryptionInfo carries the digest of the bank's encryption
                            // key and the encrypted transaction key that come from that step.
                            if (orderdetailsOrderType != "H3K") {
                                #region DataEncryptionInfo
                                xmlWriter.WriteStartElement("DataEncryptionInfo", EbicsNameSpaces.GetEbicsXmlns(ebicsVersion));
                                xmlWriter.WriteAttributeString("authenticate", "true");

                                string itsEncryptionDigestB64, itsTransactionKeyB64;
                                GetDataTransferElementDataForSignatureData(out itsEncryptionDigestB64, out itsTransactionKeyB64, out itsSignatureDataB64);

                                xmlWriter.WriteStartElement("EncryptionPubKeyDigest", EbicsNameSpaces.GetEbicsXmlns(ebicsVersion));
                                xmlWriter.WriteAttributeString("Algorithm", ebicsDigestMethod);
                                xmlWriter.WriteAttributeString("Version", ebicsEncryptionVersion);
                                xmlWriter.WriteString(itsEncryptionDigestB64);
                                xmlWriter.WriteEndElement();
                                xmlWriter.WriteElementString("TransactionKey", EbicsNameSpaces.GetEbicsXmlns(ebicsVersion), itsTransactionKeyB64);

                                xmlWriter.WriteEndElement();
                                #endregion
                            }

                            #region SignatureData
                            xmlWriter.WriteStartElement("SignatureData");
                            xmlWriter.WriteAttributeString("authenticate", "true");
                            // H3K signature data is only zlib-compressed and base64-encoded, not
                            // encrypted, which is why DataEncryptionInfo was skipped for it.
                            if (orderdetailsOrderType == "H3K") {
                                itsSignatureDataB64 = Convert.ToBase64String(ZlibStream.CompressString(userSignatureData));
                            }
                            // If no signature text was produced, SignatureData is written as an
                            // empty element.
                            if (!string.IsNullOrEmpty(itsSignatureDataB64)) {
                                xmlWriter.WriteString(itsSignatureDataB64);
                            }
                            xmlWriter.WriteEndElement();
                            #endregion

                            // H3K sends also OrderData even for uploading (this is not specified in EBICS yet 2016-03-18)
                            if (orderdetailsOrderType == "H3K") {
                                xmlWriter.WriteStartElement("OrderData");
                                xmlWriter.WriteBase64(orderdata, 0, orderdata.Length);
                                xmlWriter.WriteEndElement();
                            }
                        } else {
                            // Use public key order data only in INI or HIA requests
                            xmlWriter.WriteStartElement("OrderData");
                            // orderdata must be set by now, either from the public key data or
                            // from a file segment; with null, reading its Length throws.
                            xmlWriter.WriteBase64(orderdata, 0, orderdata.Length);
                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();

                } else {
                    // Requests with none of the body cases above get an empty body element.
                    xmlWriter.WriteElementString("body", "");
                }
                #endregion
            }

            // Closes the root element in both the HEV and the full form.
            xmlWriter.WriteEndElement(); // End document
            xmlWriter.WriteEndDocument();

            // Disposing flushes the writer, so the StringBuilder holds the whole document before
            // it is read.
            xmlWriter.Dispose();

            // A writer over a StringBuilder declares encoding "utf-16"; only this declaration text
            // is changed to "utf-8", and the returned string itself is not re-encoded.
            content = stringBuilder.ToString().Replace("\"utf-16\"", "\"utf-8\"");
            #endregion

            return content;
        }

        /// <summary>
        /// Four order codes are mapped to other codes for the OrderType element; every other value,
        /// including an empty string, is returned unchanged.
        /// </summary>
        private string GetOrderdetailsOrderType(string origOrderType) {
            switch (origOrderType) {
                case "ZN1":
                    return "XKC";
                case "ZN2":
                    return "XKD";
                case "ZN5":
                    return "RFT";
                case "ZN7":
                    return "XL1";
                default:
                    return origOrderType;
            }
        }

        /// <summary>
        /// Get compressed and encrypted data from the last segment of the source file
        /// </summary>
        /// <returns></returns>
        private async Task<byte[]> GetUploadFileOrderData() {
            byte[] fileSegment;
            byte[] compressedFileSegment;

            // Get segment from the source file
            if (string.IsNullOrEmpty(sourceFile)) {
                throw new Exception("Invalid 'sourceFile' name.");
            }
            byte[] result = await _specificPlatform.FileManager.ReadFile(sourceFile, segmentNumber, segmentSize);
            fileSegment = result;

            if (fileSegment == null) {
                throw new Exception("No 'data to send' found.");
            }
            compressedFileSegment = ZlibStream.CompressBuffer(fileSegment);

            #region Encrypt segmentdata
            // A new AES object takes the IV, key and padding of transactionKeyAesAlg, so every
            // segment is encrypted with the same transaction key; that field must be set before
            // this runs.
            var segmentEncryption = _specificPlatform.CryptoManager.Aes();
            segmentEncryption.IV = this.transactionKeyAesAlg.IV;
            segmentEncryption.Key = this.transactionKeyAesAlg.Key;
            segmentEncryption.Padding = this.transactionKeyAesAlg.Padding;
            return segmentEncryption.Encrypt(compressedFileSegment);

            #endregion
        }

        /// <summary>
        /// Asks the file manager for the segment count each time; e.g. with 3 segments, segment 3
        /// gives true and segment 2 gives false.
        /// </summary>
        private async Task<bool> IsLastSegment() {
            int numsegments = await _specificPlatform.FileManager.GetNumSegments(sourceFile, segmentSize);
            return segmentNumber >= numsegments;
        }

        /// <summary>
        /// Same test as IsLastSegment, but against maxSegmentsToReceive instead of a file's segment
        /// count.
        /// </summary>
        private bool IsLastRequestedSegment() {
            return segmentNumber >= maxSegmentsToReceive;
        }


        /// <summary>
        /// Requires non-empty userSignatureData and encrypts it through GetDataTransferAnswerParts;
        /// the three outputs are base64 text.
        /// </summary>
        private void GetDataTransferElementDataForSignatureData(out string encryptionPubKeyDigestB64, out string transactionKeyB64, out string signatureDataB64) {
            if (string.IsNullOrEmpty(userSignatureData)) {
                throw new Exception("'userSignatureData' is NULL or empty.");
            }

            GetDataTransferAnswerParts(userSignatureData, out encryptionPubKeyDigestB64, out transactionKeyB64, out signatureDataB64);
        }

        /// <summary>
        /// Needs a non-null Config: it fetches the bank's encryption public key for hostId, with
        /// modulus in the fourth out position and exponent in the fifth. AesManager then encrypts
        /// the text and returns the digest, the encrypted transaction key and the ciphertext, all
        /// in base64.
        /// </summary>
        protected void GetDataTransferAnswerParts(string plainOrderDataText, out string encryptionDigestB64, out string transactionKeyB64, out string orderDataB64) {
            string unusedBankParam1;
            string unusedBankParam2;
            string unusedBankParam3;
            string bankE002PublicExponent;
            string bankE002PublicModulus;
            string unusedBankParam6;
            Config.GetBancsPublicKeys(hostId, out unusedBankParam1, out unusedBankParam2, out unusedBankParam3, out bankE002PublicModulus, out bankE002PublicExponent, out unusedBankParam6);

            #region AES encrypt plain order text with instance AES settings and ServerE00A key
            AESResponse response = this.AesManager.Encrypt(plainOrderDataText, bankE002PublicExponent, bankE002PublicModulus);
            encryptionDigestB64 = response.EncryptionDigestB64;
            transactionKeyB64 = response.TransactionKeyB64;
            orderDataB64 = response.CipherB64;
            #endregion
        }

        /// <summary>
        /// Throws instead of returning null, so callers always get a key or an exception.
        /// </summary>
        public IAES GetTransactionKey() {
            if (transactionKeyAesAlg == null) {
                throw new Exception("No transactionkey defined.");
            }

            return transactionKeyAesAlg;
        }
    }
}

using System;
using System.Xml;
using Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Order {
    /// <summary>
    /// Initialisation request of an upload or download order (ebicsRequest), and the transfer
    /// requests that follow it. The order type decides the order attribute and whether a nonce or
    /// an order id is written; HEV asks only for the bank's EBICS versions.
    /// </summary>
    internal class ReqInitialisationData : OrderTypeBaseData {
        private readonly IHelperManager _specificPlatform;

        #region Constructor
        public ReqInitialisationData(
            IFtxLogManager logger, LogType logType, IHelperManager specificPlatform,
            string hostId, string partnerId, string userId, string orderType, ClientConfiguration config, string ebicsVersion)
            : base(logger, logType, specificPlatform, ebicsVersion) {
            _specificPlatform = specificPlatform;
            this.hostId = hostId;

            PartnerId = partnerId;
            UserId = userId;
            Config = config;
            orderdetailsOrderType = orderType.ToUpper();

            useXmldsigReference = true;
            CreateNonce(out nonce);
            sendPubKeys = false;
            useStandardOrderParams = true;
            transactionPhase = "Initialisation";
            rootElementName = "ebicsRequest";

            switch (orderdetailsOrderType) {
                case "HEV":
                    useXmldsigReference = false;
                    nonce = string.Empty;
                    useStandardOrderParams = false;
                    transactionPhase = string.Empty;
                    rootElementName = "ebicsHEVRequest";
                    orderdetailsOrderAttribute = string.Empty;
                    isHev = true;
                    break;
                // Uploads: the order is signed (OZHNN) and gets an order id.
                case "RFT":
                case "IZV":
                case "DTE":
                case "IZG":
                case "IZL":
                case "ECS":
                case "POZ":
                case "DTV":
                    useOrderId = true;
                    orderdetailsOrderAttribute = "OZHNN";
                    break;
                default:
                    // Bank-specific X types are uploads, every other type a download.
                    if (orderdetailsOrderType[0] == 'X') {
                        goto case "RFT";
                    }
                    useNonce = true;
                    useOrderId = false;
                    orderdetailsOrderAttribute = "DZHNN";
                    break;
            }
        }
        #endregion

        /// <summary>
        /// First request of an upload: the file's segments are counted and the user's signature
        /// goes along, encrypted with the transaction key that the segments use later.
        /// </summary>
        internal void LoadUploadData(string sourceFile, string userSignatureData) {
            useNonce = true;
            calculateNumberOfSegments = true;
            this.sourceFile = sourceFile;
            this.userSignatureData = userSignatureData;
            transactionKeyAesAlg = AesManager.TransactionKey;
        }

        /// <summary>
        /// Transfer request of an upload: one segment of the file, encrypted with the transaction
        /// key of the first request.
        /// </summary>
        internal void LoadUploadData(string sourceFile, string transactionId, IAES transactionKey, int segmentNumber) {
            useTransactionId = true;
            transactionPhase = "Transfer";
            useSegmentNumber = true;
            this.sourceFile = sourceFile;
            ebicsTransactionId = transactionId;
            transactionKeyAesAlg = transactionKey;
            this.segmentNumber = segmentNumber;
        }

        /// <summary>
        /// Writes the digests of the bank's accepted public keys (X002, E002) into the request's
        /// static header, after OrderDetails.
        /// </summary>
        internal void AddBankPubKeyDigests(ref string msgXml) {
            string xmlns = EbicsNameSpaces.GetEbicsXmlns(ebicsVersion);
            var doc = new XmlDocument();
            doc.LoadXml(msgXml);
            XmlNodeList staticNodes = doc.GetElementsByTagName("static", xmlns);
            if (staticNodes.Count == 0) {
                throw new Exception("Cannot find node <static>");
            }
            var staticElement = (XmlElement)staticNodes[0];
            XmlNodeList orderDetailsNodes = staticElement.GetElementsByTagName("OrderDetails", xmlns);
            if (orderDetailsNodes.Count == 0) {
                throw new Exception("Cannot find node <OrderDetails>");
            }

            string authModulusB64, authExponentB64, authVersion, cryptModulusB64, cryptExponentB64, cryptVersion;
            Config.GetBancsPublicKeys(hostId, out authModulusB64, out authExponentB64, out authVersion, out cryptModulusB64, out cryptExponentB64, out cryptVersion);

            XmlElement digests = doc.CreateElement("BankPubKeyDigests", xmlns);
            digests.AppendChild(CreateDigest(doc, xmlns, "Authentication", authVersion, authExponentB64, authModulusB64));
            digests.AppendChild(CreateDigest(doc, xmlns, "Encryption", cryptVersion, cryptExponentB64, cryptModulusB64));
            staticElement.InsertAfter(digests, orderDetailsNodes[0]);

            msgXml = doc.OuterXml;
        }

        private XmlElement CreateDigest(XmlDocument doc, string xmlns, string elementName, string version, string exponentB64, string modulusB64) {
            XmlElement element = doc.CreateElement(elementName, xmlns);
            element.SetAttribute("Version", version);
            element.SetAttribute("Algorithm", ebicsDigestMethod);
            element.InnerText = Convert.ToBase64String(KeyHandling.PublicKeyHash(_specificPlatform.CryptoManager, Convert.FromBase64String(exponentB64), Convert.FromBase64String(modulusB64)));
            return element;
        }

        /// <summary>
        /// Transfer request of a download for the given segment; with H004 the last requested
        /// segment is flagged from numSegments.
        /// </summary>
        internal System.Threading.Tasks.Task<string> CreateTransferXML(string transactionId, int segmentNumber, int numSegments) {
            transactionPhase = "Transfer";
            useNonce = false;
            useSegmentNumber = true;
            this.segmentNumber = segmentNumber;
            maxSegmentsToReceive = numSegments;
            useTransactionId = true;
            ebicsTransactionId = transactionId;
            return CreateXml();
        }
    }
}

/*
 * Parses EBICS XML replies once a request has been answered: download segments, the HPB key
 * management reply and upload replies. Every parser loads the text with LoadResponse, checks the
 * root name and reads header and body through SingleElement, which demands exactly one match. Each
 * parser hands its results back through ref or out parameters and returns 0. Only the download
 * parser keeps state: the segments of one transaction must reach the same instance in order. The
 * first segment stores the decrypted transaction key and a fresh buffer, later ones append their
 * text, and the last decodes the whole.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ZalviRia.Ebics;
using ZalviRia.ServiceContracts;

namespace ZalviRia
{
    /// <summary>
    /// Reads the bank's EBICS responses: download segments (AuthSignature checked with the bank's
    /// authentication key, the transaction key decrypted with our encryption key, the order data
    /// AES-decrypted and inflated once the last segment is in), the HPB key management response and
    /// upload responses. Structural faults are thrown; return codes come back as they are.
    /// </summary>
    public class XEbicsManager : IXEbicsManager
    {
        /// <summary>
        /// Attribute values are lowered before they are compared with the algorithm names, so the
        /// names are written in lower case; this one serves both the AuthSignature's DigestMethod
        /// and the EncryptionPubKeyDigest.
        /// </summary>
        private const string EbicsDigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
        private const string DsNameSpace = "http://www.w3.org/2000/09/xmldsig#";
        /// <summary>
        /// Required for both the CanonicalizationMethod and the Transform of the AuthSignature.
        /// </summary>
        private const string C14NAlgorithm = "http://www.w3.org/tr/2001/rec-xml-c14n-20010315";

        /// <summary>
        /// A download's transaction key arrives with its first segment and its order data is only
        /// whole with the last one, so both are kept per transaction id in between.
        /// </summary>
        private readonly Dictionary<string, byte[]> _transactionKeys = new Dictionary<string, byte[]>();
        /// <summary>
        /// Entries live from a transaction's first segment until its last segment, which removes
        /// both.
        /// </summary>
        private readonly Dictionary<string, StringBuilder> _orderDataBuffers = new Dictionary<string, StringBuilder>();

        /// <summary>
        /// Parses one download segment. Return codes and report text are always read out, even when
        /// they report an error; in that case the order data is skipped and resultOrderData stays
        /// empty. resultOrderData gets text only on the last segment, and resultNumSegments keeps
        /// the caller's value when the header has no NumSegments.
        /// </summary>
        public int ParseDownloadEbicsResponse(
            string responseXml,
            string ebicsNameSpace,
            string expectedEncoding,
            string hostId,
            byte[] exponent,
            byte[] modulus,
            string keysHiaCrypModulusString,
            string keysHiaCrypExponentString,
            IRSACryptoServiceProvider keysHiaCrypRsaKeys,
            ref string resultHeaderReturnCode,
            ref string resultHeaderReportText,
            ref string resultBodyReturnCode,
            ref string resultTransactionId,
            ref string resultTransactionPhase,
            ref int resultNumSegments,
            ref int resultSegmentNumber,
            ref bool resultIsLastSegment,
            ref string resultOrderData,
            ref string signProofString)
        {
            XmlDocument responseDoc = LoadResponse(responseXml, "ebicsresponse");
            XmlElement xeHeader = SingleElement(responseDoc.DocumentElement, "header", ebicsNameSpace, "<header>");
            resultHeaderReturnCode = SingleElement(xeHeader, "ReturnCode", ebicsNameSpace, "<ReturnCode> (in <header>)").InnerText;
            resultHeaderReportText = SingleElement(xeHeader, "ReportText", ebicsNameSpace, "<ReportText> (in <header>)").InnerText;
            XmlElement xeBody = SingleElement(responseDoc.DocumentElement, "body", ebicsNameSpace, "<body>");
            resultBodyReturnCode = SingleElement(xeBody, "ReturnCode", ebicsNameSpace, "<ReturnCode> (in <body>)").InnerText;

            // The signature is checked before anything is decrypted.
            XmlElement xeAuthSignature = SingleElement(responseDoc.DocumentElement, "AuthSignature", ebicsNameSpace, "<AuthSignature>");
            // This check comes before the return codes are looked at, so even a reply that reports
            // an error throws when its signature fails.
            CheckAuthSignature(responseDoc, xeAuthSignature, exponent, modulus, ref signProofString);

            resultTransactionId = FirstText(xeHeader, "TransactionID", ebicsNameSpace);
            resultTransactionPhase = FirstText(xeHeader, "TransactionPhase", ebicsNameSpace);
            string numSegments = FirstText(xeHeader, "NumSegments", ebicsNameSpace);
            if (!string.IsNullOrEmpty(numSegments))
            {
                resultNumSegments = ToInt(numSegments, "<NumSegments>");
            }

            // Without a SegmentNumber the response is one whole piece.
            resultSegmentNumber = 0;
            resultIsLastSegment = true;
            // For example, a SegmentNumber with text 3 and lastSegment "true" gives 3 and true;
            // any attribute value other than "false" counts as true, and a missing attribute
            // counts as false.
            XmlNodeList xnl = xeHeader.GetElementsByTagName("SegmentNumber", ebicsNameSpace);
            if (xnl.Count > 0)
            {
                resultSegmentNumber = string.IsNullOrEmpty(xnl[0].InnerText) ? 0 : ToInt(xnl[0].InnerText, "<SegmentNumber>");
                string lastSegment = ((XmlElement)xnl[0]).GetAttribute("lastSegment");
                resultIsLastSegment = !string.IsNullOrEmpty(lastSegment) && lastSegment.ToLower() != "false";
            }

            resultOrderData = string.Empty;
            // Unless both return codes are "000000" and there is a transaction id, the codes are
            // returned without touching the body's data.
            if (resultHeaderReturnCode != "000000" || resultBodyReturnCode != "000000" || string.IsNullOrEmpty(resultTransactionId))
            {
                return 0;
            }

            // Segment number 0 (none given) or 1 opens the transaction and replaces any key and
            // buffer left under the same id.
            if (resultSegmentNumber < 2)
            {
                _transactionKeys[resultTransactionId] = DecryptTransactionKey(xeBody, ebicsNameSpace, keysHiaCrypModulusString, keysHiaCrypExponentString, keysHiaCrypRsaKeys);
                _orderDataBuffers[resultTransactionId] = new StringBuilder();
            }
            // A later segment cannot be decrypted if this instance never saw its transaction's
            // first segment.
            if (!_transactionKeys.ContainsKey(resultTransactionId))
            {
                throw new Exception(string.Format("No transaction key for transaction '{0}'.", resultTransactionId));
            }

            XmlElement xeDataTransfer = xeBody["DataTransfer", ebicsNameSpace];
            XmlElement xeOrderData = xeDataTransfer == null ? null : xeDataTransfer["OrderData", ebicsNameSpace];
            if (xeOrderData == null)
            {
                throw new Exception("Node <OrderData> not found.");
            }
            // The pieces are joined in arrival order and base64-decoded only once all of them are
            // in, so a piece need not end on a whole base64 group.
            _orderDataBuffers[resultTransactionId].Append(xeOrderData.InnerText.Trim());

            if (resultIsLastSegment)
            {
                byte[] key = _transactionKeys[resultTransactionId];
                byte[] cipher = Convert.FromBase64String(_orderDataBuffers[resultTransactionId].ToString());
                // The entries are removed before decrypting, so a failed decryption or inflate
                // still clears them, and the transaction has to start over at its first segment.
                _transactionKeys.Remove(resultTransactionId);
                _orderDataBuffers.Remove(resultTransactionId);
                // expectedEncoding must be a name that Encoding.GetEncoding knows, such as
                // "UTF-8"; an unknown name throws.
                resultOrderData = Encoding.GetEncoding(expectedEncoding).GetString(Inflate(DecryptAes(cipher, key)));
            }
            return 0;
        }

        /// <summary>
        /// Reads the HPB reply that carries the bank's public keys. No AuthSignature is checked,
        /// because these are the keys that later checks rely on. The two ReturnCode elements must
        /// exist, but their values are not compared, so decryption goes ahead whatever they hold.
        /// </summary>
        public int ParseEbicsKeyManagementResponse(
            string responseXml,
            string ebicsNameSpace,
            string keysHiaCrypModulusString,
            string keysHiaCrypExponentString,
            IRSACryptoServiceProvider keysHiaCrypRsaKeys,
            out string xmlFragment,
            out string hostId,
            out string modulusAuthB64,
            out string exponentAuthB64,
            out string versionAuth,
            out string modulusCryptB64,
            out string exponentCryptB64,
            out string versionCrypt,
            out bool accepted,
            out DateTime tsReceived,
            out DateTime? tsAccespted)
        {
            XmlDocument responseDoc = LoadResponse(responseXml, "ebicskeymanagementresponse");
            XmlElement xeHeader = SingleElement(responseDoc.DocumentElement, "header", ebicsNameSpace, "<header>");
            SingleElement(xeHeader, "ReturnCode", ebicsNameSpace, "<ReturnCode> (in <header>)");
            XmlElement xeBody = SingleElement(responseDoc.DocumentElement, "body", ebicsNameSpace, "<body>");
            SingleElement(xeBody, "ReturnCode", ebicsNameSpace, "<ReturnCode> (in <body>)");

            byte[] key = DecryptTransactionKey(xeBody, ebicsNameSpace, keysHiaCrypModulusString, keysHiaCrypExponentString, keysHiaCrypRsaKeys);
            string orderData = SingleElement(xeBody, "OrderData", ebicsNameSpace, "<OrderData>").InnerText;
            // Unlike download order data, this order data is always read as UTF-8 and is handled
            // in one piece.
            xmlFragment = Encoding.UTF8.GetString(Inflate(DecryptAes(Convert.FromBase64String(orderData), key)));

            // The bank's keys: the first of each kind counts.
            var doc = new XmlDocument();
            doc.LoadXml(xmlFragment);
            // FirstElement throws, naming the element, when any of these is missing; further
            // matches are ignored.
            XmlElement xeAuth = FirstElement(doc.DocumentElement, "AuthenticationPubKeyInfo", ebicsNameSpace);
            XmlElement xeEncrypt = FirstElement(doc.DocumentElement, "EncryptionPubKeyInfo", ebicsNameSpace);
            hostId = FirstElement(doc.DocumentElement, "HostID", ebicsNameSpace).InnerText;
            modulusAuthB64 = FirstElement(xeAuth, "Modulus", DsNameSpace).InnerText;
            exponentAuthB64 = FirstElement(xeAuth, "Exponent", DsNameSpace).InnerText;
            versionAuth = FirstElement(xeAuth, "AuthenticationVersion", ebicsNameSpace).InnerText;
            modulusCryptB64 = FirstElement(xeEncrypt, "Modulus", DsNameSpace).InnerText;
            exponentCryptB64 = FirstElement(xeEncrypt, "Exponent", DsNameSpace).InnerText;
            versionCrypt = FirstElement(xeEncrypt, "EncryptionVersion", ebicsNameSpace).InnerText;

            // Keys just received wait for the user to accept them.
            accepted = false;
            // The receive time is taken as local time.
            tsReceived = DateTime.Now;
            tsAccespted = null;
            return 0;
        }

        /// <summary>
        /// Reads an upload reply; unlike a download it also requires exactly one TransactionPhase,
        /// and it checks no signature.
        /// </summary>
        public int ParseUploadEbicsResponse(
            string responseXml,
            string ebicsNameSpace,
            ref string resultHeaderReturnCode,
            ref string resultHeaderReportText,
            ref string resultBodyReturnCode,
            ref string resultTransactionId,
            ref string resultTransactionPhase)
        {
            XmlDocument responseDoc = LoadResponse(responseXml, "ebicsresponse");
            XmlElement xeHeader = SingleElement(responseDoc.DocumentElement, "header", ebicsNameSpace, "<header>");
            resultHeaderReturnCode = SingleElement(xeHeader, "ReturnCode", ebicsNameSpace, "<ReturnCode> (in <header>)").InnerText;
            resultTransactionPhase = SingleElement(xeHeader, "TransactionPhase", ebicsNameSpace, "<TransactionPhase> (in <header>)").InnerText;
            XmlElement xeBody = SingleElement(responseDoc.DocumentElement, "body", ebicsNameSpace, "<body>");
            resultBodyReturnCode = SingleElement(xeBody, "ReturnCode", ebicsNameSpace, "<ReturnCode> (in <body>)").InnerText;
            resultHeaderReportText = SingleElement(xeHeader, "ReportText", ebicsNameSpace, "<ReportText> (in <header>)").InnerText;
            resultTransactionId = FirstText(xeHeader, "TransactionID", ebicsNameSpace);
            // Without a transaction id the phase is cleared too, so the caller sees both empty.
            if (string.IsNullOrEmpty(resultTransactionId))
            {
                resultTransactionPhase = string.Empty;
            }
            return 0;
        }

        private static XmlDocument LoadResponse(string responseXml, string rootName)
        {
            // Whitespace is kept because the digest and signature are computed over the text as
            // received, and dropping it would change what is checked.
            var responseDoc = new XmlDocument { PreserveWhitespace = true };
            responseDoc.LoadXml(responseXml);
            // The root's local name is lowered first, so "ebicsResponse" matches "ebicsresponse";
            // LocalName leaves out any prefix.
            if (responseDoc.DocumentElement.LocalName.ToLower() != rootName)
            {
                throw new Exception(string.Format("Unknown Root-Element <{0}>", responseDoc.DocumentElement.LocalName));
            }
            return responseDoc;
        }

        private static XmlElement SingleElement(XmlElement parent, string localName, string nameSpace, string description)
        {
            // GetElementsByTagName searches all descendants, not only children, so a same-named
            // element deeper down also counts against the one-match rule.
            XmlNodeList xnl = parent.GetElementsByTagName(localName, nameSpace);
            if (xnl.Count != 1)
            {
                throw new Exception(string.Format("Node {0} not found.", description));
            }
            return (XmlElement)xnl[0];
        }

        private static XmlElement FirstElement(XmlElement parent, string localName, string nameSpace)
        {
            XmlNodeList xnl = parent.GetElementsByTagName(localName, nameSpace);
            if (xnl.Count == 0)
            {
                throw new Exception(string.Format("Node <{0}> not found.", localName));
            }
            return (XmlElement)xnl[0];
        }

        private static string FirstText(XmlElement parent, string localName, string nameSpace)
        {
            XmlNodeList xnl = parent.GetElementsByTagName(localName, nameSpace);
            // A missing element gives an empty string rather than an error.
            return xnl.Count == 0 ? string.Empty : xnl[0].InnerText;
        }

        private static int ToInt(string text, string description)
        {
            try
            {
                // For example, "12" gives 12, while "12a" throws, wrapped with the element's
                // description.
                return Convert.ToInt32(text);
            }
            catch (Exception x)
            {
                throw new Exception("Invalid " + description, x);
            }
        }

        /// <summary>
        /// Checks the algorithms the AuthSignature names, then its digest and signature with the
        /// bank's authentication key. A wrong digest or signature throws; before a wrong signature
        /// throws, signProofString gets the text that was signed (the "sign proof").
        /// </summary>
        private static void CheckAuthSignature(XmlDocument responseDoc, XmlElement authSignature, byte[] exponent, byte[] modulus, ref string signProofString)
        {
            // Each pair names an element of the signature and the Algorithm attribute it must
            // carry; each element must occur exactly once in the AuthSignature, and a differing
            // value throws, naming both.
            var expected = new[]
            {
                new[] { "CanonicalizationMethod", C14NAlgorithm },
                new[] { "SignatureMethod", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256" },
                new[] { "Transform", C14NAlgorithm },
                new[] { "DigestMethod", EbicsDigestMethod }
            };
            foreach (string[] item in expected)
            {
                string algorithm = SingleElement(authSignature, item[0], DsNameSpace, item[0]).GetAttribute("Algorithm");
                if (algorithm.ToLower() != item[1])
                {
                    throw new Exception(string.Format("Invalid {0} ({1})", item[0], algorithm));
                }
            }

            // The verifier works on the whole document and checks it with the bank's
            // authentication key, built from the exponent and modulus bytes.
            var verifier = new XmlSignaturesAndDigests1(responseDoc);
            bool digestOk;
            bool signatureOk;
            bool verified = verifier.VerifyDigestAndSignature(new RSAParameters { Exponent = exponent, Modulus = modulus }, out digestOk, out signatureOk);
            if (!digestOk)
            {
                Logger.DebugLog("Invalid fragment for digest:\r\n'" + verifier.GetSavedString2CheckDigest() + "'");
                throw new Exception("Wrong DigestValue");
            }
            // signProofString keeps the caller's value when the digest fails, is emptied when all
            // checks pass, and holds the signed text only when the signature fails.
            signProofString = verified ? string.Empty : verifier.GetSavedString2Verify2();
            if (!verified)
            {
                Logger.DebugLog("Invalid fragment for signature:\r\n'" + verifier.GetSavedString2Verify2() + "'");
                throw new Exception("Wrong SignatureValue");
            }
        }

        /// <summary>
        /// The bank encrypts the AES transaction key for our encryption key (E002): the digest it
        /// names must be ours, then our private key (PKCS#1 v1.5) opens it.
        /// </summary>
        private static byte[] DecryptTransactionKey(XmlElement xeBody, string ebicsNameSpace, string modulusString, string exponentString, IRSACryptoServiceProvider rsaKeys)
        {
            // Our key's modulus and exponent strings are used only to rebuild the digest; the RSA
            // object does the decryption.
            byte[] encryptedKey = Convert.FromBase64String(SingleElement(xeBody, "TransactionKey", ebicsNameSpace, "<TransactionKey>").InnerText);
            XmlElement xeDigest = SingleElement(xeBody, "EncryptionPubKeyDigest", ebicsNameSpace, "<EncryptionPubKeyDigest>");
            string version = xeDigest.GetAttribute("Version");
            string algorithm = xeDigest.GetAttribute("Algorithm");
            // Version and algorithm are compared case-insensitively; the digest itself must match
            // the base64 text exactly.
            if (version.ToUpper() != "E002")
            {
                throw new Exception(string.Format("Invalid Digest Version (received: {0}, expected: {1}", version, "E002"));
            }
            if (algorithm.ToLower() != EbicsDigestMethod)
            {
                throw new Exception(string.Format("Invalid Digest Algorithm (received: {0}, expected: {1}", algorithm, EbicsDigestMethod));
            }
            if (xeDigest.InnerText != CreateHash(exponentString, modulusString))
            {
                throw new Exception("Invalid EncryptionPubKeyDigest");
            }
            return rsaKeys.Decrypt(encryptedKey, false);
        }

        /// <summary>
        /// Base64 SHA-256 of "exponent modulus" (hex, leading zeros dropped), as EBICS digests a key.
        /// </summary>
        private static string CreateHash(string exponent, string modulus)
        {
            // For example, exponent "010001" and modulus "00AB12" give the text "10001 AB12"; the
            // hex letters keep the case they were passed in.
            string exponentModulus = string.Format("{0} {1}", exponent.TrimStart('0'), modulus.TrimStart('0'));
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(exponentModulus)));
            }
        }

        /// <summary>
        /// AES-CBC with the all-zero IV of E002. The padding is read as ISO 10126 (which also covers
        /// the ANSI X9.23 padding that EBICS uses); data that does not fit it is taken unpadded.
        /// </summary>
        private static byte[] DecryptAes(byte[] cipher, byte[] key)
        {
            // ISO 10126 removal reads only the last byte as the pad length, so X9.23 padding
            // (zeros, then the length) also decrypts. When that byte is not a valid length, the
            // loop tries again without padding and returns every byte.
            foreach (PaddingMode padding in new[] { PaddingMode.ISO10126, PaddingMode.None })
            {
                try
                {
                    using (var aes = Aes.Create())
                    {
                        aes.Padding = padding;
                        using (var decryptor = aes.CreateDecryptor(key, new byte[16]))
                        {
                            return decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
                        }
                    }
                }
                catch (CryptographicException)
                {
                    // Only the second attempt's failure reaches the caller, for example a cipher
                    // whose length is not a multiple of 16.
                    if (padding == PaddingMode.None)
                    {
                        throw;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The order data is a zlib stream: a two-byte header, then deflate.
        /// </summary>
        private static byte[] Inflate(byte[] zlibData)
        {
            // The first two bytes are skipped as the zlib header; data shorter than two bytes
            // makes the MemoryStream constructor throw.
            using (var input = new MemoryStream(zlibData, 2, zlibData.Length - 2))
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                deflate.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}

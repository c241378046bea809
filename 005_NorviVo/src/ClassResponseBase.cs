/*
 * Holds a parsed EBICS response together with checking and decryption helpers for derived classes.
 * The constructor loads the XML with whitespace preserved and resolves the EBICS namespace for the
 * given version; LoadResponseXml can later swap in another response while keeping that namespace
 * and the configuration. CheckAuthSignature validates the algorithm names in the bank's
 * authentication signature, takes the bank's public authentication key from the configuration
 * through GetBankKey, and hands digest and signature checking to ClassXmlSignaturesAndDigests1.
 * RsaDecrypt and DecryptToBytesAes decrypt with RSA and AES, and CreateHash builds a Base64
 * SHA-256 value from a hex exponent and modulus.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace NorviVo
{
    /// <summary>
    /// Summary description for ClassEbicsResponse.
    /// </summary>
    class ClassResponseBase
    {
        /// <summary>
        /// Selects which stored key part GetBankKey returns. Only the four Public values are mapped
        /// there; the other two leave the lookup empty and make it throw.
        /// </summary>
        protected enum RsaKeyType
        {
            BancsPubAuth = 0,
            BancsPubCrypt = 1,
            PublicAuthExp = 2,
            PublicAuthModulus = 3,
            PublicCryptExp = 4,
            PublicCryptModulus = 5,
        }

        /// <summary>
        /// namespace
        /// </summary>
        protected string ebicsNameSpace;

        /// <summary>
        /// Compared against the lowercased DigestMethod algorithm in CheckAuthSignature, so it must
        /// stay lowercase.
        /// </summary>
        protected const string EbicsDigestMethod = "http://www.w3.org/2001/04/xmlenc#sha256";
        protected const string DsNameSpace = "http://www.w3.org/2000/09/xmldsig#";
        protected const string XmldsiGsharp = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// response XmlDocument
        /// </summary>
        protected XmlDocument responseDoc;

        /// <summary>
        /// configuration
        /// </summary>
        protected ClassClientConfiguration config;

        /// <summary>
        /// Set by CheckAuthSignature once the digest has matched: empty when the signature
        /// verifies, otherwise the string the signature was checked against.
        /// </summary>
        public string SignProofString = string.Empty;

        //===========================================================================
        public ClassResponseBase(string responseXml, ClassClientConfiguration config, string ebicsVersion)
        {
            this.ebicsNameSpace = ClassEbicsNameSpaces1.GetEbicsXmlns(ebicsVersion);
            this.responseDoc = new XmlDocument();
            // Whitespace is preserved so the canonical form of the signed parts matches the text
            // the bank sent; dropping it would change digests and signatures.
            this.responseDoc.PreserveWhitespace = true;
            this.responseDoc.LoadXml(responseXml);
            this.config = config;
        }

        //===========================================================================
        public void LoadResponseXml(string responseXml)
        {
            // Replaces only the document. The namespace and configuration from the constructor
            // stay, so the new response must use the same EBICS version.
            this.responseDoc = new XmlDocument();
            this.responseDoc.PreserveWhitespace = true;
            this.responseDoc.LoadXml(responseXml);
        }

        //===========================================================================
        protected void CheckAuthSignature(XmlElement authSigElement, string hostId)
        {
            //<SignatureValue>
            XmlNode signatureValueNode = this.GetFirstNode(authSigElement, "SignatureValue", ClassResponseBase.DsNameSpace);
            // GetFirstNode throws unless exactly one SignatureValue exists below authSigElement,
            // and a value that is not Base64 makes the conversion throw.
            string signatureValue = signatureValueNode.InnerText;
            byte[] signatureValueBytes = Convert.FromBase64String(signatureValue);

            //<CanonicalizationMethod>
            string algorithm = string.Empty;
            // Each algorithm element must occur exactly once. Its Algorithm attribute is compared
            // case-insensitively by lowercasing, and a missing attribute gives an empty string
            // that fails the comparison.
            XmlNode algorithmNode = this.GetFirstNode(authSigElement, "CanonicalizationMethod", ClassResponseBase.DsNameSpace);
            if (algorithmNode.NodeType == XmlNodeType.Element)
            {
                XmlElement algorithmElement = (XmlElement)algorithmNode;
                algorithm = algorithmElement.HasAttribute("Algorithm") ? algorithmElement.GetAttribute("Algorithm") : string.Empty;
            }
            if (algorithm.ToLower() != "http://www.w3.org/tr/2001/rec-xml-c14n-20010315")
            {
                throw new Exception(string.Format("Invalid CanonicalizationMethod ({0})", algorithm));
            }

            //<SignatureMethod>
            algorithm = string.Empty;
            algorithmNode = this.GetFirstNode(authSigElement, "SignatureMethod", ClassResponseBase.DsNameSpace);
            if (algorithmNode.NodeType == XmlNodeType.Element)
            {
                XmlElement algorithmElement = (XmlElement)algorithmNode;
                algorithm = algorithmElement.HasAttribute("Algorithm") ? algorithmElement.GetAttribute("Algorithm") : string.Empty;
            }
            if (algorithm.ToLower() != "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256")
            {
                throw new Exception(string.Format("Invalid SignatureMethod ({0})", algorithm));
            }

            //<Transform>
            algorithm = string.Empty;
            // Only one Transform is allowed, since GetFirstNode rejects more than one match.
            algorithmNode = this.GetFirstNode(authSigElement, "Transform", ClassResponseBase.DsNameSpace);
            if (algorithmNode.NodeType == XmlNodeType.Element)
            {
                XmlElement algorithmElement = (XmlElement)algorithmNode;
                algorithm = algorithmElement.HasAttribute("Algorithm") ? algorithmElement.GetAttribute("Algorithm") : string.Empty;
            }
            if (algorithm.ToLower() != "http://www.w3.org/tr/2001/rec-xml-c14n-20010315")
            {
                throw new Exception(string.Format("Invalid Transform ({0})", algorithm));
            }

            //<DigestMethod>
            algorithm = string.Empty;
            algorithmNode = this.GetFirstNode(authSigElement, "DigestMethod", ClassResponseBase.DsNameSpace);
            if (algorithmNode.NodeType == XmlNodeType.Element)
            {
                XmlElement algorithmElement = (XmlElement)algorithmNode;
                algorithm = algorithmElement.HasAttribute("Algorithm") ? algorithmElement.GetAttribute("Algorithm") : string.Empty;
            }
            if (algorithm.ToLower() != ClassResponseBase.EbicsDigestMethod)
            {
                throw new Exception(string.Format("Invalid DigestMethod ({0})", algorithm));
            }

            // regulare key
            RSAParameters rsaParam = new RSAParameters();
            // The key is the bank's authentication exponent and modulus stored for hostId, with a
            // leading zero byte removed by GetBankKey where that rule applies.
            rsaParam.Exponent = this.GetBankKey(hostId, ClassResponseBase.RsaKeyType.PublicAuthExp);
            rsaParam.Modulus = this.GetBankKey(hostId, ClassResponseBase.RsaKeyType.PublicAuthModulus);

            // When the marker file exists, the response document, the signature value and both key
            // parts are written to files for debugging; the verification itself is the same either
            // way.
            if (File.Exists("c:\\_transfer\\debug.sign.txt"))
            {
                responseDoc.Save(@"c:\_transfer\debug.sign.responseDoc.xml");
                using (TextWriter writer = File.CreateText(@"c:\_transfer\debug.sign.signatureValueB64.txt"))
                {
                    writer.Write(signatureValue);
                }
                using (TextWriter writer = File.CreateText(@"c:\_transfer\debug.sign.key-Exponent-B64.txt"))
                {
                    writer.Write(Convert.ToBase64String(rsaParam.Exponent));
                }
                using (TextWriter writer = File.CreateText(@"c:\_transfer\debug.sign.key-Modulus-B64.txt"))
                {
                    writer.Write(Convert.ToBase64String(rsaParam.Modulus));
                }
            }

            ClassXmlSignaturesAndDigests1 classXmlUtility = new ClassXmlSignaturesAndDigests1(this.responseDoc);
            bool digestOk;
            bool signatureOk;
            // VerifyDigestAndSignature reports the digest and signature results separately. The
            // digest is checked first, so a wrong digest is reported as such and never as a
            // signature failure.
            bool signatureVerified = classXmlUtility.VerifyDigestAndSignature(rsaParam, out digestOk, out signatureOk);
            if (digestOk == false)
            {
                ClassLogger.DebugLog("Invalid fragment for digest:\r\n'" + classXmlUtility.GetSavedString2CheckDigest() + "'");
                throw new Exception("Wrong DigestValue");
            }

            // SignProofString is set before the throw below, so a caller that catches the
            // exception can still read the verified string.
            this.SignProofString = signatureVerified ? string.Empty : classXmlUtility.GetSavedString2Verify2();

            if (File.Exists("c:\\_transfer\\debug.sign.txt"))
            {
                using (TextWriter writer = File.CreateText(@"c:\_transfer\debug.sign.string2Verify2.txt"))
                {
                    writer.Write(classXmlUtility.GetSavedString2Verify2());
                }
            }

            if (signatureVerified == false)
            {
                ClassLogger.DebugLog("Invalid fragment for signature:\r\n'" + this.SignProofString + "'");
                throw new Exception("Wrong SignatureValue");
            }
        }

        //===========================================================================
        private XmlNode GetFirstNode(XmlElement sourceFragment, string localName, string namespaceUri)
        {
            // Searches all descendants, not only direct children; zero or several matches both
            // raise an exception naming the element and namespace.
            XmlNodeList nodes = sourceFragment.GetElementsByTagName(localName, namespaceUri);
            if (nodes == null || nodes.Count != 1)
            {
                throw new Exception("Invalid Request (" + localName + " (" + namespaceUri + "))");
            }
            return nodes[0];
        }

        //===========================================================================
        private void GetParentAttributes(XmlNode xmlNode, ref string xmlndDsString, ref string xmlnsXsiString)
        {
            // Walks from xmlNode up through its parents, filling each of the two ref values from
            // the first element that has the attribute. Values already set are never overwritten,
            // so the nearest ancestor wins, and the walk stops as soon as both are found or at the
            // top.
            if (!string.IsNullOrEmpty(xmlndDsString) && !string.IsNullOrEmpty(xmlnsXsiString))
            {
                return;
            }

            if (xmlNode == null)
            {
                return;
            }

            // we are looking for a fragment: <SignatureValue xmlns:ds="http://www.w3.org/2000/09/xmldsig#" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">
            // ownerDocument of a fragment is null; we cannot add xmlns to the fragment --> we need to find a "useable" node
            // we are looking for an element-node with an complete xmlns:ds

            if (xmlNode.NodeType == XmlNodeType.Element)
            {
                XmlElement xmlElement = xmlNode as XmlElement;

                if (string.IsNullOrEmpty(xmlndDsString) && xmlElement.HasAttribute("xmlns:ds"))
                {
                    xmlndDsString = xmlElement.GetAttribute("xmlns:ds");
                }

                if (string.IsNullOrEmpty(xmlnsXsiString) && xmlElement.HasAttribute("xmlns:xsi"))
                {
                    xmlnsXsiString = xmlElement.GetAttribute("xmlns:xsi");
                }

                if (!string.IsNullOrEmpty(xmlndDsString) && !string.IsNullOrEmpty(xmlnsXsiString))
                {
                    return;
                }
            }

            if (xmlNode.ParentNode != null)
            {
                this.GetParentAttributes(xmlNode.ParentNode, ref xmlndDsString, ref xmlnsXsiString);
            }
        }

        //===========================================================================
        /// <summary>
        /// get key
        /// </summary>
        /// <param name="rsaKeyType"></param>
        /// <returns></returns>
        protected byte[] GetBankKey(string hostId, ClassResponseBase.RsaKeyType rsaKeyType)
        {
            // Only the first row for hostId is used; no row at all raises an exception.
            var foundPartnerKeyrow = this.config.dataSetClientConfig.DataTablePartnerKeys.Where(pk => pk.HostID == hostId).ToArray();

            if (foundPartnerKeyrow.Length == 0)
            {
                throw new Exception(string.Format("No keys for HostId '{0}' found.", hostId));
            }

            string searchedB64string = string.Empty;
            switch (rsaKeyType)
            {
                case ClassResponseBase.RsaKeyType.PublicAuthExp:
                    searchedB64string = foundPartnerKeyrow[0].ExponentAuthB64;
                    break;
                case ClassResponseBase.RsaKeyType.PublicAuthModulus:
                    searchedB64string = foundPartnerKeyrow[0].ModulusAuthB64;
                    break;
                case ClassResponseBase.RsaKeyType.PublicCryptExp:
                    searchedB64string = foundPartnerKeyrow[0].ExponentCryptB64;
                    break;
                case ClassResponseBase.RsaKeyType.PublicCryptModulus:
                    searchedB64string = foundPartnerKeyrow[0].ModulusCryptB64;
                    break;
                default:
                    break;
            }

            // A key part that is missing or empty in the row is treated like a missing host.
            if (string.IsNullOrEmpty(searchedB64string))
            {
                throw new Exception(string.Format("No keys for HostId '{0}' found. (Invalid 'searchedB64string')", hostId));
            }

            byte[] bytes = Convert.FromBase64String(searchedB64string);
            // A 257- or 129-byte value starting with zero is returned without that byte, so 257
            // bytes become 256; other values are returned unchanged.
            if (bytes[0] == 0)
            {
                if (bytes.Length == 257 || bytes.Length == 129)
                {
                    return bytes.Skip(1).ToArray();
                }
            }

            return bytes;
        }

        //===========================================================================
        /// <summary>
        /// Create Digest
        /// </summary>
        /// <returns></returns>
        protected string CreateHash(string exponent, string modulus)
        {
            // Unlike CreateHash in ClassReqInitialisationData, leading '0' characters are stripped
            // from both hex strings. For example, "010001" and "00c3" become "10001 c3", whose
            // ASCII bytes are hashed with SHA-256 and returned as Base64.
            while (exponent[0] == '0')
                exponent = exponent.Substring(1);

            while (modulus[0] == '0')
                modulus = modulus.Substring(1);

            string exponentModulus = string.Format("{0} {1}", exponent, modulus);

            byte[] exponentModulusBin = System.Text.Encoding.ASCII.GetBytes(exponentModulus);

            SHA256Managed shaManaged = new SHA256Managed();
            return Convert.ToBase64String(shaManaged.ComputeHash(exponentModulusBin));
        }

        //===========================================================================
        /// <summary>
        /// RSA decrypt
        /// </summary>
        /// <returns></returns>
        protected byte[] RsaDecrypt(byte[] cryptedText, RSAParameters schluessel, bool mitOaepPadding)
        {
            try
            {
                // mitOaepPadding chooses OAEP with SHA-1 or PKCS#1 v1.5 padding, and schluessel
                // must include the private key parts for decryption to succeed.
                RSA rSACng = RSA.Create();
                rSACng.ImportParameters(schluessel);
                byte[] decryptedText = rSACng.Decrypt(
                    cryptedText,
                    mitOaepPadding ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);
                // Clear releases the key object; any exception from the import or the decryption
                // is thrown again to the caller.
                rSACng.Clear();

                return decryptedText;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //===========================================================================
        /// <summary>
        /// decode cFrypted Text with aes-algorithm
        /// </summary>
        /// <param name="cipheredText"></param>
        /// <param name="key"></param>
        /// <param name="iV"></param>
        /// <returns></returns>
        protected byte[] DecryptToBytesAes(byte[] cipheredText, byte[] key, byte[] iV)
        {
            try
            {
                // Padding modes are tried in a fixed order, and the first that decrypts without an
                // exception is returned. ISO10126 removes as many trailing bytes as the final
                // byte's value, for example five when it is 0x05. Errors from the first four tries
                // are discarded, and only an ANSIX923 failure reaches the caller.
                return this.DecryptToBytesAes1(cipheredText, key, iV, PaddingMode.ISO10126);
            }
            catch (Exception)
            {

            }
            try
            {
                return this.DecryptToBytesAes1(cipheredText, key, iV, PaddingMode.None);
            }
            catch (Exception)
            {
            }
            try
            {
                return this.DecryptToBytesAes1(cipheredText, key, iV, PaddingMode.PKCS7);
            }
            catch (Exception)
            {
            }
            try
            {
                return this.DecryptToBytesAes1(cipheredText, key, iV, PaddingMode.Zeros);
            }
            catch (Exception)
            {
            }
            return this.DecryptToBytesAes1(cipheredText, key, iV, PaddingMode.ANSIX923);
        }

        //===========================================================================
        /// <summary>
        /// decode cFrypted Text with aes-algorithm
        /// </summary>
        /// <param name="cipheredText"></param>
        /// <param name="key"></param>
        /// <param name="iV"></param>
        /// <returns></returns>
        private byte[] DecryptToBytesAes1(byte[] cipheredText, byte[] key, byte[] iV, PaddingMode paddingMode)
        {
            // Check arguments.
            if (cipheredText == null || cipheredText.Length == 0)
                throw new ArgumentNullException("cipherText");
            // Null or empty inputs raise ArgumentNullException, which DecryptToBytesAes catches
            // for every padding mode except the last.
            if (key == null || key.Length == 0)
                throw new ArgumentNullException("Key");
            if (iV == null || iV.Length == 0)
                throw new ArgumentNullException("Key");

            // Declare the streams used
            // to decrypt to an in memory
            // array of bytes.
            MemoryStream msDecrypt = null;
            CryptoStream csDecrypt = null;

            RijndaelManaged aesManaged = null;
            byte[] clearText = null;

            try
            {
                // Create a RijndaelManaged object
                // with the specified key and IV.
                aesManaged = new RijndaelManaged();
                aesManaged.Key = key;
                aesManaged.IV = iV;
                // The block size stays at the RijndaelManaged default of 128 bits, so the IV must
                // be 16 bytes; key sizes the algorithm does not support are rejected when the key
                // is set.
                aesManaged.Padding = paddingMode;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform aesDecryptor = aesManaged.CreateDecryptor(aesManaged.Key, aesManaged.IV);

                // Create the streams used for decryption.
                msDecrypt = new MemoryStream(cipheredText);
                // Decryption happens while reading: CopyTo pulls all plaintext through the
                // CryptoStream, and padding is removed at the end of the stream according to
                // paddingMode.
                csDecrypt = new CryptoStream(msDecrypt, aesDecryptor, CryptoStreamMode.Read);

                // Read the decrypted bytes from the decrypting stream
                // into a byte array.
                using (MemoryStream msPlain = new MemoryStream())
                {
                    csDecrypt.CopyTo(msPlain);
                    clearText = msPlain.ToArray();
                }
            }
            finally
            {
                // Clean things up.

                // Close the streams.
                if (csDecrypt != null)
                    csDecrypt.Close();

                // The finally block closes both streams and clears the algorithm object whether or
                // not decryption threw, so a failed padding attempt leaves nothing open before the
                // next mode is tried.
                if (msDecrypt != null)
                    msDecrypt.Close();

                // Clear the RijndaelManaged object.
                if (aesManaged != null)
                    aesManaged.Clear();
            }

            return clearText;
        }
    }
}

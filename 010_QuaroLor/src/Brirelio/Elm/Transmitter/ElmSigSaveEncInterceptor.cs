/*
 * Intercepts WCF messages for the ELM salary-declaration service and rebuilds their WS-Security
 * headers by hand with System.Security.Cryptography.Xml. On send, the envelope is loaded into an
 * XmlDocument. Any body the channel already encrypted is decrypted and the channel's Security
 * header is dropped. A new header is built with a timestamp, a binary security token and an
 * RSA-SHA1 signature over timestamp and body, then the document is optionally logged, the offline
 * flag is checked and the body is encrypted for the service certificate. On receive, the
 * EncryptedKey reference is rewritten to issuer and serial, the body is decrypted with the client
 * key, and an unsigned salary-declaration fault is thrown as a typed FaultException; every step
 * hands back a new message because a WCF message can be read only once.
 */
namespace Brirelio.Elm.Transmitter
{
    using System;
    using System.Diagnostics;
	using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Security;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;
    using Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationContainer;
    using norletra.Util.MessageInterceptor;

    /// <summary>
    ///     Contains specific handling for ELM.
    /// </summary>
    internal class ElmSigSaveEncInterceptor : ChannelMessageInterceptor
    {
        /// <summary>
        /// Object identifier of the X.509 subject key identifier extension, used to read the key id
        /// that names the service certificate in the EncryptedKey's token reference.
        /// </summary>
        protected const string SKI_OID = "2.5.29.14";
        /// <summary>
        /// When false, OnSend still builds, signs and logs the message but then throws
        /// OfflineException instead of encrypting and returning it.
        /// </summary>
        private readonly bool Online;
        /// <summary>
        /// Only together with a non-empty RequestFilename does OnSend write the signed, not yet
        /// encrypted request to disk.
        /// </summary>
        private readonly bool LogMessages;
        private readonly string RequestFilename;
        private readonly string ResponseFilename;
        /// <summary>
        /// Signs outgoing and decrypts incoming messages, so it needs an accessible private key
        /// unless ProtectionLevel is None; when null, OnReceive leaves messages untouched.
        /// </summary>
        private readonly X509Certificate2 ClientCertificate;
        /// <summary>
        /// Its public key wraps the body's session key; it is read only when ProtectionLevel is
        /// EncryptAndSign.
        /// </summary>
        private readonly X509Certificate2 ServiceCertificate;
        /// <summary>
        /// None sends without any Security header, Sign adds the signature only, and EncryptAndSign
        /// also encrypts the body and makes testSOAPFault reject a plain non-fault response.
        /// </summary>
        private ProtectionLevel ProtectionLevel;

        /// <summary>
        /// Creates an interceptor that signs, encrypts and logs ELM messages.
        /// </summary>
        /// <param name="ProtectionLevel">Protection applied to outgoing messages.</param>
        /// <param name="Online">Specifies, if the client goes online to ELM server.</param>
        /// <param name="LogMessages">Specifies if the messages are logged to the filesystem.</param>
        /// <param name="RequestFilename">Path to the request log file.</param>
        /// <param name="ResponseFilename">Path to the response log file. In the current version not used.</param>
        /// <param name="ClientCertificate">Clientzertifikat.</param>
        /// <param name="ServiceCertificate">Servicezertifikat.</param>
        public ElmSigSaveEncInterceptor(ProtectionLevel ProtectionLevel, bool Online, bool LogMessages, string RequestFilename, string ResponseFilename, X509Certificate2 ClientCertificate, X509Certificate2 ServiceCertificate)
        {
            // Values are stored without checks; a missing certificate only fails later, in the
            // send or receive step that uses it.
            this.ProtectionLevel = ProtectionLevel;
            this.Online = Online;
            this.LogMessages = LogMessages;
            this.RequestFilename = RequestFilename;
            this.ResponseFilename = ResponseFilename;
            this.ClientCertificate = ClientCertificate;
            this.ServiceCertificate = ServiceCertificate;
        }

        /// <summary>
        /// Order matters here: the channel's encryption is undone before its header is removed, the
        /// signature covers the plain body, the log is written before encryption so it stays
        /// readable, and the offline check follows logging so offline runs still produce the file.
        /// </summary>
        [DebuggerNonUserCode()]
        public override void OnSend(ref System.ServiceModel.Channels.Message message)
        {
            // WriteMessage consumes the message, so it is buffered once here and the result is
            // always handed back through the ref parameter.
            MemoryStream ms = new MemoryStream();
            XmlTextWriter tw = new XmlTextWriter(ms, Encoding.UTF8);
            message.WriteMessage(tw);
            tw.Flush();
            // Rewinds so the document loads from the first byte written.
            ms.Position = 0;

            XmlDocument doc = new XmlDocument();
            // Whitespace is kept so the markup that is signed matches what is later serialized.
            doc.PreserveWhitespace = true;
            doc.Load(ms);

            // Needs the original message's security property, so it runs before the header is
            // removed.
            DecryptChannelEncryptedBody(doc, message);
            RemoveOrigSecurityHeader(doc);
            XmlElement securityHeaderXmlElement = null;
            // With ProtectionLevel None the header stays null; encryption below is reached only
            // under EncryptAndSign, which always creates it.
            if (ProtectionLevel != ProtectionLevel.None)
            {
                securityHeaderXmlElement = doc.CreateElement("wsse", "Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                // Expects a SOAP 1.1 envelope with a Header; only the first match is used.
                XmlElement headerXmlElement = (XmlElement)doc.DocumentElement.GetElementsByTagName("Header", "http://schemas.xmlsoap.org/soap/envelope/")[0];
                headerXmlElement.AppendChild(securityHeaderXmlElement);

                // Adds timestamp, token and signature to the new header and gives the body a
                // wsu:Id that the later content-only encryption leaves in place.
                SignXml(doc, ClientCertificate, securityHeaderXmlElement);
            }

            // Saves the document as it stands: signed, with the body still readable.
            if (LogMessages && !String.IsNullOrEmpty(RequestFilename))
            {
                Save(doc, ref message);
            }

            if (!Online)
            {
                // Raised after logging, so offline mode is a dry run whose only output is the
                // request file.
                throw new OfflineException("Offline mode. Abort sending.");
            }

            if (ProtectionLevel == ProtectionLevel.EncryptAndSign)
            {
                // Runs after signing, so the signature's digest covers the plaintext body.
                EncryptXml(doc, ServiceCertificate, securityHeaderXmlElement);
            }

            // The final document is reparsed from its string form into a message of the same SOAP
            // version; Int32.MaxValue lifts the header size limit.
            XmlTextReader reader = new XmlTextReader(new StringReader(doc.OuterXml));
            System.ServiceModel.Channels.Message result = System.ServiceModel.Channels.Message.CreateMessage(reader, Int32.MaxValue, message.Version);
            message = result;
        }

        /// <summary>
        /// Only the token reference rewrite and the fault handling run on receive.
        /// </summary>
        [DebuggerNonUserCode()]
        public override void OnReceive(ref System.ServiceModel.Channels.Message message)
        {
            ModifySecurityTokenReference(ref message);
            
        }

		/// <summary>
		/// Copies the settings into a fresh interceptor; the two certificate objects are shared by
		/// reference.
		/// </summary>
		public override ChannelMessageInterceptor Clone()
		{
			return new ElmSigSaveEncInterceptor(ProtectionLevel, Online, LogMessages, RequestFilename, ResponseFilename, ClientCertificate, ServiceCertificate);
		}

		/// <summary>
		/// Writes the message to the file and then rebuilds it from the same buffer, because
		/// writing consumed the original.
		/// </summary>
		[DebuggerNonUserCode()]
        private void SaveMessage(ref System.ServiceModel.Channels.Message message, string filename)
        {
            if (LogMessages && !String.IsNullOrEmpty(filename))
            {
                MemoryStream ms = new MemoryStream();
                XmlTextWriter tw = new XmlTextWriter(ms, Encoding.UTF8);
                message.WriteMessage(tw);
                tw.Flush();
                ms.Position = 0;

                // FileMode.Create truncates an existing file.
                FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create);
                ms.WriteTo(fs);
                fs.Flush();
                fs.Close();

                // Reads from position 0, since WriteTo copies the buffer without moving the
                // position.
                XmlTextReader reader = new XmlTextReader(ms);
                System.ServiceModel.Channels.Message result = System.ServiceModel.Channels.Message.CreateMessage(reader, Int32.MaxValue, message.Version);
                message = result;
            }
        }

        /// <summary>
        /// Runs only with a client certificate; otherwise the received message passes through
        /// unchanged, fault checks included.
        /// </summary>
        private void ModifySecurityTokenReference(ref System.ServiceModel.Channels.Message message)
        {
            if (ClientCertificate != null)
            {
                MemoryStream ms = new MemoryStream();
                XmlTextWriter tw = new XmlTextWriter(ms, Encoding.UTF8);
                message.WriteMessage(tw);
                tw.Flush();
                ms.Position = 0;

                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.Load(ms);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                
                nsmgr.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
                nsmgr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
                nsmgr.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
                nsmgr.AddNamespace("soapenc", "http://schemas.xmlsoap.org/soap/encoding/");
                nsmgr.AddNamespace("e", "http://www.w3.org/2001/04/xmlenc#");

                // An EncryptedKey in the Security header marks an encrypted response; plain
                // responses skip the rewrite.
                System.Xml.XmlNode keyInfoNode = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security/e:EncryptedKey/ds:KeyInfo", nsmgr);
                if (keyInfoNode != null)
                {
                    // Assumes the KeyInfo holds a wsse:SecurityTokenReference with a KeyIdentifier
                    // child.
                    XmlNode securityTokenReferenceNode = keyInfoNode.SelectSingleNode("wsse:SecurityTokenReference", nsmgr);
                    XmlNode keyIdentifierNode = securityTokenReferenceNode.SelectSingleNode("wsse:KeyIdentifier", nsmgr);
                    XmlElement x509Data = doc.CreateElement("ds", "X509Data", "http://www.w3.org/2000/09/xmldsig#");
                    XmlElement x509IssuerSerial = doc.CreateElement("ds", "X509IssuerSerial", "http://www.w3.org/2000/09/xmldsig#");
                    XmlElement x509IssuerName = doc.CreateElement("ds", "X509IssuerName", "http://www.w3.org/2000/09/xmldsig#");
                    x509IssuerName.InnerText = ClientCertificate.Issuer;
                    XmlElement x509SerialNumber = doc.CreateElement("ds", "X509SerialNumber", "http://www.w3.org/2000/09/xmldsig#");
                    // SerialNumber is a hex string and is written in decimal, e.g. "1A" becomes
                    // "26"; more than 16 significant hex digits make Int64.Parse throw
                    // OverflowException.
                    x509SerialNumber.InnerText = Int64.Parse(ClientCertificate.SerialNumber, NumberStyles.HexNumber).ToString();

                    // Builds X509Data, X509IssuerSerial, then name and serial, and swaps it in for
                    // the KeyIdentifier.
                    x509Data.AppendChild(x509IssuerSerial);
                    x509IssuerSerial.AppendChild(x509IssuerName);
                    x509IssuerSerial.AppendChild(x509SerialNumber);
                    securityTokenReferenceNode.ReplaceChild(x509Data, keyIdentifierNode);
                }

                // Works on the rewritten document, where the X509Data it lifts up already exists.
                testSOAPFault(doc);

                // Rebuilt from the edited document because WriteMessage consumed the original
                // message.
                XmlTextReader reader = new XmlTextReader(new StringReader(doc.OuterXml));
                System.ServiceModel.Channels.Message result = System.ServiceModel.Channels.Message.CreateMessage(reader, Int32.MaxValue, message.Version);
                message = result;
            }
        }

        /// <summary>
        /// Decrypts the response body, strips EncryptedKey and ReferenceList from the header, then
        /// decides: an unsigned SalaryDeclarationFault becomes
        /// FaultException&lt;SalaryDeclarationFaultType&gt;, a never-encrypted response without
        /// that fault under EncryptAndSign becomes MessageSecurityException, and anything else
        /// returns with doc edited in place.
        /// </summary>
        private void testSOAPFault(XmlDocument doc)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            nsmgr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            nsmgr.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            nsmgr.AddNamespace("soapenc", "http://schemas.xmlsoap.org/soap/encoding/");
            nsmgr.AddNamespace("e", "http://www.w3.org/2001/04/xmlenc#");
            // Namespace of the salary-declaration fault detail searched for after decryption.
            nsmgr.AddNamespace("sdst", "http://www.brirelio.ch/schema/sd/20090803/SalaryDeclarationServiceTypes");

            XmlNode encryptedKeyNode = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security/e:EncryptedKey", nsmgr);
            // Records whether the header had an EncryptedKey; the final check uses this flag
            // instead of inspecting the body.
            bool wasEncrypted = true;

            //decrypt SOAP fault
            if (encryptedKeyNode != null)
            {
                System.Xml.XmlNode x509DataNode = encryptedKeyNode.SelectSingleNode(".//ds:X509Data", nsmgr);
                // X509Data sits under SecurityTokenReference under KeyInfo, so two ParentNode
                // steps reach KeyInfo.
                System.Xml.XmlNode tmpKeyNode = x509DataNode.ParentNode.ParentNode;
                // Clearing KeyInfo and putting X509Data directly under it gives
                // EncryptedKey.LoadXml a standard X509Data clause instead of the token reference.
                tmpKeyNode.RemoveAll();

                tmpKeyNode.AppendChild(x509DataNode);
                System.Xml.XmlNode encryptedDataNode = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Body/e:EncryptedData", nsmgr);
                // Without body EncryptedData, decryption is skipped but the header cleanup below
                // still runs.
                if (encryptedDataNode != null)
                {
                    EncryptedKey encryptedKey = new EncryptedKey();
                    encryptedKey.LoadXml((XmlElement)encryptedKeyNode);

                    
                    // EncryptedXml works on the same document so ReplaceData edits it in place;
                    // the key is unwrapped with OAEP only when the EncryptedKey names the RSA-OAEP
                    // URI, otherwise with PKCS#1 v1.5.
                    EncryptedXml encryptedXml = new EncryptedXml(doc);
                    // Mono's EncryptedXml finds no certificate in the store for an X509Data (its store
                    // lookup comes back empty), so the key is opened with the client certificate's own.
                    byte[] symKey = EncryptedXml.DecryptKey(encryptedKey.CipherData.CipherValue, (RSA)ClientCertificate.PrivateKey, encryptedKey.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl);

                    EncryptedData encryptedData = new EncryptedData();
                    encryptedData.LoadXml((XmlElement)encryptedDataNode);
                    // The cipher is chosen by substring of the algorithm URI: one containing aes,
                    // such as the aes256-cbc URI, selects Rijndael, one containing tripledes
                    // selects TripleDES; the match is case-sensitive and anything else throws.
                    string alg = encryptedData.EncryptionMethod.KeyAlgorithm;
                    SymmetricAlgorithm symAlg = null;

                    if (alg.Contains("aes"))
                    {
                        symAlg = SymmetricAlgorithm.Create("Rijndael");
                    }
                    else if (alg.Contains("tripledes"))
                    {
                        symAlg = SymmetricAlgorithm.Create("TripleDES");
                    }
                    else
                    {
                        throw new Exception("Illegal encryption algorithm");
                    }
                    // The key size follows the unwrapped key's length, e.g. 32 bytes gives
                    // AES-256.
                    symAlg.Key = symKey;

                    // DecryptData takes the IV from the front of the cipher value, so only the key
                    // is set.
                    byte[] soapFaultData = encryptedXml.DecryptData(encryptedData, symAlg);
                    // Replaces the EncryptedData element with the decrypted content, leaving the
                    // clear fault or reply in the body.
                    encryptedXml.ReplaceData((XmlElement)encryptedDataNode, soapFaultData);
                }

                System.Xml.XmlNode securityNode = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security", nsmgr);
                // Removed so the returned message no longer refers to encryption that has been
                // undone.
                securityNode.RemoveChild(encryptedKeyNode);

                System.Xml.XmlNode refListNode = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security/e:ReferenceList", nsmgr);
                if (refListNode != null)
                {
                    securityNode.RemoveChild(refListNode);
                }
            }
            else
            {
                wasEncrypted = false; //security was not encrypted
            }

            //check if soap fault was signed
            System.Xml.XmlNode signatureNode = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security/ds:Signature", nsmgr);
            // throw SOAPFaultException
            System.Xml.XmlNode soapFaultNode = doc.SelectSingleNode("/soapenv:Envelope/soapenv:Body/soapenv:Fault/detail/sdst:SalaryDeclarationFault", nsmgr);
            // Only unsigned faults are thrown here; a signed fault and ordinary replies return
            // without an exception.
            if (soapFaultNode != null && signatureNode == null)
            {
                // Deserializes the fault detail element's markup through ElmUtils.
                SalaryDeclarationFaultType deserializableException = ElmUtils.GetSalaryDeclarationFault(soapFaultNode.OuterXml);
                FaultException<SalaryDeclarationFaultType> exception = new System.ServiceModel.FaultException<SalaryDeclarationFaultType>(deserializableException);
                throw exception;
            }
            else if (!wasEncrypted && soapFaultNode == null && this.ProtectionLevel == ProtectionLevel.EncryptAndSign)
            {
                // A client configured for EncryptAndSign refuses a plain, non-fault response.
                throw new MessageSecurityException("Der erforderliche Nachrichtenteil \"Body\", \"http://schemas.xmlsoap.org/soap/envelope/\" war nicht verschlüsselt.");
            }
        }

        /// <summary>
        /// Writes the document to RequestFilename, overwriting it; the null encoding lets
        /// XmlTextWriter use UTF-8.
        /// </summary>
        protected void Save(XmlDocument Doc, ref System.ServiceModel.Channels.Message message)
        {
            //write unencrypted soap message
            XmlTextWriter xwriter = new XmlTextWriter(RequestFilename, null);
            Doc.WriteTo(xwriter);
            xwriter.Close();
        }

        /// <summary>
        /// Mono's message security encrypts the body whatever the ProtectionLevelBehavior asks for and
        /// keeps the key only in the message's security property, so the body is opened again here:
        /// the ELM signature and encryption expect it in the clear.
        /// </summary>
        private static void DecryptChannelEncryptedBody(XmlDocument Doc, System.ServiceModel.Channels.Message message)
        {
            // Matches by local name, so Body and EncryptedData are found under any envelope
            // namespace.
            XmlElement encryptedDataElement = Doc.SelectSingleNode("/*/*[local-name()='Body']/*[local-name()='EncryptedData']") as XmlElement;
            // SecurityMessageProperty keeps the key in a non-public EncryptionKey field, reached
            // by reflection.
            System.Reflection.FieldInfo keyField = typeof(SecurityMessageProperty).GetField("EncryptionKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Any missing piece means there is nothing to undo, and the document is left as
            // loaded.
            if (encryptedDataElement == null || keyField == null || message.Properties.Security == null)
            {
                return;
            }
            EncryptedData encryptedData = new EncryptedData();
            encryptedData.LoadXml(encryptedDataElement);
            EncryptedXml encryptedXml = new EncryptedXml(Doc);
            // The stored key bytes are used as an AES key; the IV comes from the cipher value.
            RijndaelManaged key = new RijndaelManaged();
            key.Key = (byte[])keyField.GetValue(message.Properties.Security);
            // Swaps the EncryptedData for its plaintext so the body can be signed afresh.
            encryptedXml.ReplaceData(encryptedDataElement, encryptedXml.DecryptData(encryptedData, key));
        }

        /// <summary>
        /// Removes only the first wsse:Security element in document order, dropping the channel's
        /// header before the new one is added.
        /// </summary>
        protected void RemoveOrigSecurityHeader(XmlDocument Doc)
        {
            // remove orig security node
            XmlNodeList security = Doc.DocumentElement.GetElementsByTagName("Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            // GetElementsByTagName never returns null; the count test leaves a header-less
            // envelope unchanged.
            if (security != null && security.Count > 0)
            {
                System.Xml.XmlNode secNode = security[0];
                System.Xml.XmlNode parent = secNode.ParentNode;
                parent.RemoveChild(secNode);
            }
        }

        // adapted from article "How To: Encrypt XML Elements with X.509 Certificates" by Microsoft.
        protected static void EncryptXml(XmlDocument Doc, X509Certificate2 cert, XmlElement securityHeaderXmlElement)
        {
            //Set to overcome wsdl 1.1 2001 error that mustUnderstand must be set in the wsse:Security namespace in order to encrypt the body element:
            XmlAttribute mustUnderstandAttribute = Doc.CreateAttribute("s", "mustUnderstand", "http://schemas.xmlsoap.org/soap/envelope/");
            mustUnderstandAttribute.Value = "1"; //true || 0 for false
            // The attribute is in the SOAP 1.1 envelope namespace with prefix s.
            securityHeaderXmlElement.Attributes.Append(mustUnderstandAttribute);

            // Ties the EncryptedData to the EncryptedKey's DataReference; the GUID keeps it unique
            // per message.
            String edID = "ED-" + Guid.NewGuid().ToString();

            // Find the element by name.
            XmlNodeList elementsByName = Doc.DocumentElement.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/");
            // Only the Body's content is encrypted, so the Body element and its wsu:Id stay in
            // place for the signature reference.
            XmlElement elementToEncrypt = (XmlElement)elementsByName[0];

            // Create a new Symmetric key. 
            // This key is used to encrypt the SOAP body.
            RijndaelManaged sessionKey = new RijndaelManaged();
            // 256 bits must match the XmlEncAES256Url set on the EncryptionMethod below.
            sessionKey.KeySize = 256;

            // Create an EncryptedXml object.
            EncryptedXml eXml = new EncryptedXml(Doc);

            // Encrypt the element with the symmetric key.
            byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, sessionKey, true);

            // Create an EncryptedData object and populate it.
            EncryptedData edElement = new EncryptedData();

            edElement.Id = edID;
            // Element-content type states that the cipher replaces the Body's children, matching
            // the true content flag passed to EncryptData and ReplaceElement.
            edElement.Type = EncryptedXml.XmlEncElementContentUrl;

            // Create an EncryptionMethod element so that the 
            // receiver knows which algorithm to use for decryption.
            edElement.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);

            // Set the cipherValue to the encrypted element
            edElement.CipherData.CipherValue = encryptedElement;

            // Create a new encrypted key and initialize 
            // it with the asymmetrically encrypted element.
            EncryptedKey eKey = new EncryptedKey();
            // Wraps the session key with the service certificate's RSA public key using PKCS#1
            // v1.5 (false means no OAEP), matching the rsa-1_5 URI set below.
            byte[] encryptedKey = EncryptedXml.EncryptKey(sessionKey.Key, (RSACryptoServiceProvider)cert.PublicKey.Key, false);

            // Create a new CipherData element.
            eKey.CipherData = new CipherData(encryptedKey);
            eKey.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);

            eKey.KeyInfo = new KeyInfo();
            // The key is named by the service certificate's subject key identifier instead of
            // embedding the certificate.
            KeyInfoNode tokenReferenceKeyInfoClause = new KeyInfoNode(createSecurityTokenReference(Doc, cert));
            eKey.KeyInfo.AddClause(tokenReferenceKeyInfoClause);

            DataReference dataReference = new DataReference(edID);
            // Lists the EncryptedData by id in the EncryptedKey's ReferenceList.
            eKey.ReferenceList.Add(dataReference);

            // Replace the element from the original XmlDocument object with the EncryptedData element.
            EncryptedXml.ReplaceElement(elementToEncrypt, edElement, true);

            // GetXml builds the element in its own document, so it is imported before insertion.
            System.Xml.XmlNode importNode = Doc.ImportNode(eKey.GetXml(), true);
            // Prepended, so the EncryptedKey precedes the timestamp, token and signature added
            // during signing.
            securityHeaderXmlElement.PrependChild(importNode);
        }

        // adapted from article "How To: Sign XML with X.509 Certificates" by Microsoft.
        protected static void SignXml(XmlDocument Doc, X509Certificate2 cert, XmlElement securityHeaderXmlElement)
        {
            // Timestamp and token are appended and the body gets its wsu:Id first, so every
            // referenced id exists before ComputeSignature resolves it; the Signature element is
            // appended last.
            String timestampID = createAndAppendTimestamp(Doc, securityHeaderXmlElement);
            String binarySecurityTokenID = createAndAppendBinarySecurityToken(Doc, cert, securityHeaderXmlElement);
            String bodyID = appendWsuIdToBody(Doc);

            // The subclass resolves wsu:Id values, which the base SignedXml id lookup does not
            // match.
            CustomIdSignedXml signedXml = new CustomIdSignedXml(Doc);

            // Set the KeyInfo element.
            signedXml.SigningKey = cert.PrivateKey;
            // RSA-SHA1 over SignedInfo canonicalized with exclusive C14N; cert.PrivateKey must be
            // available.
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            
            // KeyInfo points at the BinarySecurityToken by its id instead of carrying the key.
            XmlElement securityTokenReference = createSecurityTokenReference(Doc, binarySecurityTokenID);
            KeyInfoClause keyInfoClause = new KeyInfoNode(securityTokenReference);
            signedXml.KeyInfo.AddClause(keyInfoClause);

            Reference timestampReference = new Reference();
            // Exclusive C14N keeps namespace declarations from outside the referenced element out
            // of its digest.
            Transform exctransform = new System.Security.Cryptography.Xml.XmlDsigExcC14NTransform();
            timestampReference.AddTransform(exctransform);
            timestampReference.Uri = "#" + timestampID;

            Reference bodyReference = new Reference();
            Transform exctransform2 = new System.Security.Cryptography.Xml.XmlDsigExcC14NTransform();
            bodyReference.AddTransform(exctransform2);
            bodyReference.Uri = "#" + bodyID;

            // Add the references to the SignedXml object.
            signedXml.AddReference(timestampReference);
            // SignedInfo lists the timestamp reference first, then the body.
            signedXml.AddReference(bodyReference);
            

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            securityHeaderXmlElement.AppendChild(Doc.ImportNode(xmlDigitalSignature, true));
        }

        /// <summary>
        /// Tags the first SOAP 1.1 Body with a fresh wsu:Id such as "Body-" plus a GUID and returns
        /// it for the signature reference.
        /// </summary>
        private static String appendWsuIdToBody(XmlDocument Doc)
        {
            String bodyID = "Body-" + Guid.NewGuid().ToString();
            
            XmlNodeList bodyNodeList = Doc.DocumentElement.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/");
            XmlElement bodyXmlElement = (XmlElement)bodyNodeList[0];
            XmlAttribute idAttribute = Doc.CreateAttribute("wsu", "Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            idAttribute.Value = bodyID;
            bodyXmlElement.Attributes.Append(idAttribute);
            
            return bodyID;
        }

        /// <summary>
        /// Appends a wsu:Timestamp with its wsu:Id, Created and Expires to the security header and
        /// returns the id.
        /// </summary>
        private static String createAndAppendTimestamp(XmlDocument Doc, XmlElement securityHeaderXmlElement)
        {
            String timestampID = "Timestamp-" + Guid.NewGuid().ToString();
            
            XmlElement timestamp = Doc.CreateElement("wsu", "Timestamp", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            
            XmlAttribute attribute = Doc.CreateAttribute("wsu", "Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            attribute.Value = timestampID;
            timestamp.Attributes.Append(attribute);
            
            securityHeaderXmlElement.AppendChild(timestamp);
            
            XmlElement created = Doc.CreateElement("wsu", "Created", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            // One clock read feeds both values, so Expires is always exactly 30 minutes after
            // Created.
            DateTime now = DateTime.Now;
            // RoundtripKind writes a local DateTime with its UTC offset.
            XmlText createdText = Doc.CreateTextNode( XmlConvert.ToString(now, XmlDateTimeSerializationMode.RoundtripKind) );
            created.AppendChild(createdText);
            timestamp.AppendChild(created);
            
            XmlElement expires = Doc.CreateElement("wsu", "Expires", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            createdText = Doc.CreateTextNode( XmlConvert.ToString(now.AddMinutes(30), XmlDateTimeSerializationMode.RoundtripKind) );
            expires.AppendChild(createdText);
            timestamp.AppendChild(expires);

            return timestampID;
        }

        /// <summary>
        /// Builds the EncryptedKey's reference: a KeyIdentifier holding the certificate's subject
        /// key identifier in base64.
        /// </summary>
        private static XmlElement createSecurityTokenReference(XmlDocument Doc, X509Certificate2 cert)
        {
            XmlElement securityTokenReference = Doc.CreateElement("wsse", "SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

            XmlElement keyIdentifier = Doc.CreateElement("wsse", "KeyIdentifier", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            securityTokenReference.AppendChild(keyIdentifier);

            XmlAttribute attribute = Doc.CreateAttribute("ValueType");
            attribute.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier";
            
            keyIdentifier.Attributes.Append(attribute);

            attribute = Doc.CreateAttribute("EncodingType");
            attribute.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";

            keyIdentifier.Attributes.Append(attribute);

			// The indexer gives null when the certificate has no such extension.
			X509SubjectKeyIdentifierExtension subjectKeyIdentifierExtension = (X509SubjectKeyIdentifierExtension)cert.Extensions[SKI_OID];

            if (subjectKeyIdentifierExtension == null)
            {
                // Without the extension, the identifier is computed from the public key, as a
                // non-critical extension.
                subjectKeyIdentifierExtension = new X509SubjectKeyIdentifierExtension(cert.PublicKey, false);
            }   

			// RawData is a DER OCTET STRING, so the first two bytes are its tag and length; a
			// 20-byte identifier arrives as 22 bytes and 20 remain.
			byte[] skiData = subjectKeyIdentifierExtension.RawData.Skip(2).ToArray();
			XmlText valueXmlNode = Doc.CreateTextNode(Convert.ToBase64String(skiData));
            
            keyIdentifier.AppendChild(valueXmlNode);

            return securityTokenReference;
        }

        /// <summary>
        /// Builds the signature's KeyInfo reference: a wsse:Reference to a token in the same
        /// message, by "#" plus its id, typed as X509v3.
        /// </summary>
        private static XmlElement createSecurityTokenReference(XmlDocument Doc, string securityTokenReferenceURI)
        {
            XmlElement securityTokenReference = Doc.CreateElement("wsse", "SecurityTokenReference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

            XmlElement reference = Doc.CreateElement("wsse", "Reference", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

            XmlAttribute attribute = Doc.CreateAttribute("URI");
            attribute.Value = "#" + securityTokenReferenceURI;

            reference.Attributes.Append(attribute);

            attribute = Doc.CreateAttribute("ValueType");
            attribute.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";

            reference.Attributes.Append(attribute);

            securityTokenReference.AppendChild(reference);

            return securityTokenReference;
        }

        /// <summary>
        /// Appends the certificate as a BinarySecurityToken and returns its wsu:Id, which the
        /// signature's KeyInfo references.
        /// </summary>
        private static String createAndAppendBinarySecurityToken(XmlDocument Doc, X509Certificate2 cert, XmlElement securityHeaderXmlElement)
        {
            String binarySecurityTokenID = "BST-" + Guid.NewGuid().ToString();
            XmlElement bst = Doc.CreateElement("wsse", "BinarySecurityToken", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
            XmlAttribute attribute = Doc.CreateAttribute("ValueType");
            attribute.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
            bst.Attributes.Append(attribute);

            attribute = Doc.CreateAttribute("EncodingType");
            attribute.Value = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
            bst.Attributes.Append(attribute);

            attribute = Doc.CreateAttribute("wsu", "Id", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");
            attribute.Value = binarySecurityTokenID;

            bst.Attributes.Append(attribute);

            // X509ContentType.Cert exports only the public certificate in DER form, here
            // base64-encoded.
            XmlText encodedTextXmlNode = Doc.CreateTextNode(Convert.ToBase64String(cert.Export(X509ContentType.Cert)));
            bst.AppendChild(encodedTextXmlNode);
            securityHeaderXmlElement.AppendChild(bst);
            return binarySecurityTokenID;
        }
    }

    /// <summary>
    /// SignedXml whose id lookup also matches namespaced Id attributes such as wsu:Id.
    /// </summary>
    internal class CustomIdSignedXml : SignedXml
    {
        /// <summary>
        /// Attribute local names tried once the base lookup fails.
        /// </summary>
        private static readonly string[] idAttrs = new[] { "Id" };

        public CustomIdSignedXml(XmlDocument doc)
            :base(doc)
        {
        }

        /// <summary>
        /// Tries the base lookup first, then an XPath search for any element with an attribute of
        /// local name Id, in any namespace, equal to id; the first match in document order wins,
        /// and null means none. E.g. "Timestamp-&lt;guid&gt;" fails in the base lookup because the
        /// attribute is wsu:Id, and the XPath then finds wsu:Timestamp.
        /// </summary>
        public override XmlElement GetIdElement(XmlDocument doc, string id)
        {
            XmlElement idElem = base.GetIdElement(doc, id);
            if (idElem != null)
                return idElem;

            // detect if Timestamp.Id attribute value equals to id
            foreach (string attr in idAttrs)
            {
                // The id is placed inside double quotes within the XPath expression.
                idElem = doc.SelectSingleNode("//*[@*[local-name()='" + attr + "']=\"" + id + "\"]") as XmlElement;
                if (idElem != null)
                {
                    break;
                }
            }
            return idElem;
        }
    }
}

/*
 * Converts WCF messages to XmlDocument and back, signs an outgoing envelope in WS-Security style,
 * and checks the signature of a reply. Editing a message follows a set order: MessageToXmlDocument
 * consumes it, the document is changed, and XmlDocumentToMessage builds the message that is sent
 * on. SignXml adds a timestamp, the certificate token and the signature to a security header that
 * the caller has already placed in the document. The checker verifies the reply against a given
 * certificate and throws MessageSecurityException when the signature is missing or does not match.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Xml;

namespace QuaroLor.Brirelio.Elm.Transmitter4.SecurityExtended
{
    /// <summary>
    /// Moves messages between WCF and XmlDocument so the interceptors can work on the envelope.
    /// </summary>
    public static class SecurityUtils
    {
        /// <summary>
        /// Writes the whole envelope into a document; the message is consumed, so callers build a
        /// new one from the document afterwards.
        /// </summary>
        public static XmlDocument MessageToXmlDocument(Message message)
        {
            // Whitespace nodes are kept because canonicalization digests them, so dropping them
            // would change the signed bytes.
            var document = new XmlDocument { PreserveWhitespace = true };
            var navigator = document.CreateNavigator();
            // The nodes are added to the document only when the writer is disposed, so the return
            // must stay outside this block.
            using (var writer = navigator.AppendChild())
            {
                message.WriteMessage(writer);
            }
            return document;
        }

        public static Message XmlDocumentToMessage(XmlDocument document, MessageVersion version)
        {
            // Passing int.MaxValue as the header size limit lets large security headers be read
            // back in full.
            return Message.CreateMessage(new XmlNodeReader(document), int.MaxValue, version);
        }

        /// <summary>
        /// Removes the first wsse:Security element, if any.
        /// </summary>
        public static void RemoveOrigSecurityHeader(XmlDocument document)
        {
            // The search covers every descendant with this local name and namespace, not only
            // header children; an empty result leaves the document unchanged.
            var security = document.DocumentElement.GetElementsByTagName("Security", ElmUtils.NS_WSSE);
            if (security.Count > 0)
                security[0].ParentNode.RemoveChild(security[0]);
        }

        /// <summary>
        /// Writes the message to the file (overwriting it) and hands on an equal copy.
        /// </summary>
        public static void SaveMessage(ref Message message, string filename)
        {
            // The version is read first so the rebuilt message keeps the same SOAP and addressing
            // version.
            var version = message.Version;
            var document = MessageToXmlDocument(message);
            document.Save(filename);
            message = XmlDocumentToMessage(document, version);
        }

        /// <summary>
        /// "#id" gives "id".
        /// </summary>
        public static string ExtractIdFromLocalUri(string uri)
        {
            // Every leading '#' is removed, so "##a" gives "a", and a string with no '#' comes
            // back unchanged.
            return uri.TrimStart('#');
        }
    }

    /// <summary>
    /// Signs a SOAP message as WS-Security 1.0 describes: a timestamp, the certificate as binary
    /// security token, and one signature over timestamp and body.
    /// </summary>
    public static class SignUtils
    {
        public static void SignXml(XmlDocument document, X509Certificate2 certificate, XmlElement securityHeader)
        {
            var timestamp = document.CreateElement(ElmUtils.PREFIX_WSU, "Timestamp", ElmUtils.NS_WSU);
            var timestampId = SetWsuId(timestamp, "Timestamp-");
            var now = DateTime.UtcNow;
            // Created and Expires both come from one `now`, so a message created at 10:00:00Z
            // expires at exactly 10:30:00Z.
            timestamp.AppendChild(document.CreateElement(ElmUtils.PREFIX_WSU, "Created", ElmUtils.NS_WSU)).InnerText = XmlConvert.ToString(now, XmlDateTimeSerializationMode.Utc);
            timestamp.AppendChild(document.CreateElement(ElmUtils.PREFIX_WSU, "Expires", ElmUtils.NS_WSU)).InnerText = XmlConvert.ToString(now.AddMinutes(30), XmlDateTimeSerializationMode.Utc);
            securityHeader.AppendChild(timestamp);

            var token = document.CreateElement(ElmUtils.PREFIX_WSSE, "BinarySecurityToken", ElmUtils.NS_WSSE);
            token.SetAttribute("ValueType", ElmUtils.NS_X509TokenProfile10 + "#X509v3");
            token.SetAttribute("EncodingType", ElmUtils.NS_SOAP_MESSAGE_SECURITY + "#Base64Binary");
            var tokenId = SetWsuId(token, "BST-");
            // Exporting with X509ContentType.Cert writes only the public DER certificate, never
            // the private key.
            token.InnerText = Convert.ToBase64String(certificate.Export(X509ContentType.Cert));
            securityHeader.AppendChild(token);

            // Only the first soapenv:Body is signed.
            var body = (XmlElement)document.DocumentElement.GetElementsByTagName("Body", ElmUtils.NS_SOAPENV)[0];
            var bodyId = SetWsuId(body, "Body-");

            var signedXml = new CustomIdSignedXml(document) { SigningKey = certificate.PrivateKey };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            // The timestamp is already in the header, so both "#id" references can resolve when
            // ComputeSignature runs.
            foreach (var id in new[] { timestampId, bodyId })
            {
                var reference = new Reference("#" + id);
                reference.AddTransform(new XmlDsigExcC14NTransform());
                signedXml.AddReference(reference);
            }
            // KeyInfo points to the token by its wsu:Id instead of embedding the certificate a
            // second time.
            var tokenReference = document.CreateElement(ElmUtils.PREFIX_WSSE, "SecurityTokenReference", ElmUtils.NS_WSSE);
            var tokenLink = (XmlElement)tokenReference.AppendChild(document.CreateElement(ElmUtils.PREFIX_WSSE, "Reference", ElmUtils.NS_WSSE));
            tokenLink.SetAttribute("URI", "#" + tokenId);
            tokenLink.SetAttribute("ValueType", ElmUtils.NS_X509TokenProfile10 + "#X509v3");
            signedXml.KeyInfo.AddClause(new KeyInfoNode(tokenReference));
            signedXml.ComputeSignature();
            // GetXml returns an element owned by another document, so it is imported here. The
            // signature is appended last in the header, after the timestamp and the token.
            securityHeader.AppendChild(document.ImportNode(signedXml.GetXml(), true));
        }

        private static string SetWsuId(XmlElement element, string prefix)
        {
            // A new GUID makes each id unique per call, for example "Body-" followed by 36
            // characters.
            var id = prefix + Guid.NewGuid();
            var attribute = element.OwnerDocument.CreateAttribute(ElmUtils.PREFIX_WSU, "Id", ElmUtils.NS_WSU);
            attribute.Value = id;
            element.Attributes.Append(attribute);
            return id;
        }
    }

    /// <summary>
    /// Checks the ds:Signature of a reply's wsse:Security header against the service certificate.
    /// </summary>
    public static class SignatureChecker
    {
        public static void CheckSignature(XmlDocument document, X509Certificate2 serviceCertificate)
        {
            // Only a signature directly under the header's wsse:Security matches, and the first
            // one found is used.
            var signature = document.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security/ds:Signature", ElmUtils.GetXmlNamespaceManager(document));
            if (signature == null)
                throw new MessageSecurityException("The reply is not signed.");
            var signedXml = new CustomIdSignedXml(document);
            signedXml.LoadXml((XmlElement)signature);
            // With verifySignatureOnly set to true, only the key of serviceCertificate is checked;
            // the certificate chain is not validated.
            if (!signedXml.CheckSignature(serviceCertificate, true))
                throw new MessageSecurityException("The signature of the reply is not valid for the service certificate.");
        }
    }
}

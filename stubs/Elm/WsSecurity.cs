// Part of the ELM distributor stand-in: the WS-Security 1.0 work (X.509 token profile) the
// distributor does on SOAP 1.1 envelopes: it opens a request that is signed and whose body is
// encrypted for the distributor's certificate, and seals a reply the same way for the client.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Elm.StandIn
{
    public static class WsSecurity
    {
        public const string NsWsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const string NsWsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        private const string TokenProfile = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0";
        private const string MessageSecurity = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0";

        private static XmlNamespaceManager Names(XmlDocument document)
        {
            var names = new XmlNamespaceManager(document.NameTable);
            names.AddNamespace("s", SoapServer.NsSoap);
            names.AddNamespace("wsse", NsWsse);
            names.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
            names.AddNamespace("e", EncryptedXml.XmlEncNamespaceUrl);
            return names;
        }

        /// <summary>The first element of the body.</summary>
        public static XmlElement BodyContent(XmlDocument document)
        {
            return document.SelectSingleNode("/s:Envelope/s:Body/*", Names(document)) as XmlElement;
        }

        /// <summary>
        /// Decrypts the body with the distributor's private key; false when the request carries no
        /// encrypted key.
        /// </summary>
        public static bool Decrypt(XmlDocument document, RSA privateKey)
        {
            var names = Names(document);
            var keyElement = (XmlElement)document.SelectSingleNode("/s:Envelope/s:Header/wsse:Security/e:EncryptedKey", names);
            var dataElement = (XmlElement)document.SelectSingleNode("/s:Envelope/s:Body/e:EncryptedData", names);
            if (keyElement == null || dataElement == null)
                return false;
            var encryptedKey = new EncryptedKey();
            encryptedKey.LoadXml(keyElement);
            var encryptedData = new EncryptedData();
            encryptedData.LoadXml(dataElement);
            SymmetricAlgorithm algorithm = encryptedData.EncryptionMethod.KeyAlgorithm.Contains("aes") ? (SymmetricAlgorithm)Aes.Create() : TripleDES.Create();
            algorithm.Key = EncryptedXml.DecryptKey(encryptedKey.CipherData.CipherValue, privateKey, encryptedKey.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl);
            var encryptedXml = new EncryptedXml(document);
            encryptedXml.ReplaceData(dataElement, encryptedXml.DecryptData(encryptedData, algorithm));
            keyElement.ParentNode.RemoveChild(keyElement);
            return true;
        }

        /// <summary>
        /// Checks the signature with the certificate of the binary security token it refers to and
        /// returns that certificate; null when the envelope is unsigned or the signature is wrong.
        /// </summary>
        public static X509Certificate2 Verify(XmlDocument document)
        {
            var names = Names(document);
            var signature = (XmlElement)document.SelectSingleNode("/s:Envelope/s:Header/wsse:Security/ds:Signature", names);
            var tokenReference = signature?.SelectSingleNode("ds:KeyInfo/wsse:SecurityTokenReference/wsse:Reference/@URI", names);
            if (tokenReference == null)
                return null;
            var token = WsuIdSignedXml.FindById(document, tokenReference.Value.TrimStart('#'));
            var certificate = new X509Certificate2(Convert.FromBase64String(token.InnerText));
            var signedXml = new WsuIdSignedXml(document);
            signedXml.LoadXml(signature);
            return signedXml.CheckSignature(certificate, true) ? certificate : null;
        }

        /// <summary>
        /// Signs timestamp and body with the distributor's certificate, then encrypts the body
        /// content (AES-256, key by RSA-OAEP) for the client's certificate.
        /// </summary>
        public static void Seal(XmlDocument document, X509Certificate2 own, X509Certificate2 client)
        {
            Sign(document, own);
            Encrypt(document, client);
        }

        /// <summary>Signs timestamp and body with the distributor's certificate.</summary>
        public static void Sign(XmlDocument document, X509Certificate2 own)
        {
            var header = (XmlElement)document.SelectSingleNode("/s:Envelope/s:Header", Names(document));
            var security = (XmlElement)header.AppendChild(document.CreateElement("wsse", "Security", NsWsse));
            security.Attributes.Append(document.CreateAttribute("s", "mustUnderstand", SoapServer.NsSoap)).Value = "1";

            var timestamp = (XmlElement)security.AppendChild(document.CreateElement("wsu", "Timestamp", NsWsu));
            timestamp.AppendChild(document.CreateElement("wsu", "Created", NsWsu)).InnerText = XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc);
            var token = (XmlElement)security.AppendChild(document.CreateElement("wsse", "BinarySecurityToken", NsWsse));
            token.SetAttribute("ValueType", TokenProfile + "#X509v3");
            token.SetAttribute("EncodingType", MessageSecurity + "#Base64Binary");
            token.InnerText = Convert.ToBase64String(own.RawData);
            var body = (XmlElement)document.DocumentElement.GetElementsByTagName("Body", SoapServer.NsSoap)[0];

            var signedXml = new WsuIdSignedXml(document) { SigningKey = own.PrivateKey };
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            foreach (var element in new[] { timestamp, body })
            {
                var reference = new Reference("#" + SetId(element));
                reference.AddTransform(new XmlDsigExcC14NTransform());
                signedXml.AddReference(reference);
            }
            var tokenReference = document.CreateElement("wsse", "SecurityTokenReference", NsWsse);
            var link = (XmlElement)tokenReference.AppendChild(document.CreateElement("wsse", "Reference", NsWsse));
            link.SetAttribute("URI", "#" + SetId(token));
            link.SetAttribute("ValueType", TokenProfile + "#X509v3");
            signedXml.KeyInfo.AddClause(new KeyInfoNode(tokenReference));
            signedXml.ComputeSignature();
            security.AppendChild(document.ImportNode(signedXml.GetXml(), true));
        }

        /// <summary>
        /// Encrypts the body content (AES-256, key by RSA-OAEP) for the client's certificate, named by
        /// its subject key identifier or, for Mono's WCF client, which reads no other, its SHA-1
        /// thumbprint; the encrypted key goes first in the security header.
        /// </summary>
        public static void Encrypt(XmlDocument document, X509Certificate2 client, bool byThumbprint = false)
        {
            var security = (XmlElement)document.SelectSingleNode("/s:Envelope/s:Header/wsse:Security", Names(document));
            var body = (XmlElement)document.DocumentElement.GetElementsByTagName("Body", SoapServer.NsSoap)[0];
            using (var sessionKey = Aes.Create())
            {
                sessionKey.KeySize = 256;
                var encryptedData = new EncryptedData
                {
                    Id = "ED-" + Guid.NewGuid(),
                    Type = EncryptedXml.XmlEncElementContentUrl,
                    EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url),
                };
                encryptedData.CipherData.CipherValue = new EncryptedXml(document).EncryptData(body, sessionKey, true);
                var encryptedKey = new EncryptedKey
                {
                    Id = "EK-" + Guid.NewGuid(),
                    CipherData = new CipherData(EncryptedXml.EncryptKey(sessionKey.Key, (RSA)client.PublicKey.Key, true)),
                    EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSAOAEPUrl),
                };
                encryptedKey.KeyInfo.AddClause(new KeyInfoNode(KeyIdentifier(document, client, byThumbprint)));
                encryptedKey.ReferenceList.Add(new DataReference("#" + encryptedData.Id));
                security.PrependChild(document.ImportNode(encryptedKey.GetXml(), true));
                EncryptedXml.ReplaceElement(body, encryptedData, true);
            }
        }

        /// <summary>A token reference naming the certificate by its subject key identifier or thumbprint.</summary>
        private static XmlElement KeyIdentifier(XmlDocument document, X509Certificate2 certificate, bool byThumbprint)
        {
            var extension = certificate.Extensions.OfType<X509SubjectKeyIdentifierExtension>().FirstOrDefault()
                ?? new X509SubjectKeyIdentifierExtension(certificate.PublicKey, false);
            var reference = document.CreateElement("wsse", "SecurityTokenReference", NsWsse);
            var identifier = (XmlElement)reference.AppendChild(document.CreateElement("wsse", "KeyIdentifier", NsWsse));
            identifier.SetAttribute("ValueType", byThumbprint ? "http://docs.oasis-open.org/wss/oasis-wss-soap-message-security-1.1#ThumbprintSHA1" : TokenProfile + "#X509SubjectKeyIdentifier");
            identifier.SetAttribute("EncodingType", MessageSecurity + "#Base64Binary");
            identifier.InnerText = Convert.ToBase64String(byThumbprint ? certificate.GetCertHash() : extension.RawData.Skip(2).ToArray());
            return reference;
        }

        private static string SetId(XmlElement element)
        {
            var id = element.LocalName + "-" + Guid.NewGuid();
            element.Attributes.Append(element.OwnerDocument.CreateAttribute("wsu", "Id", NsWsu)).Value = id;
            return id;
        }

        /// <summary>SignedXml that also finds elements by wsu:Id.</summary>
        private class WsuIdSignedXml : SignedXml
        {
            public WsuIdSignedXml(XmlDocument document) : base(document) { }

            public static XmlElement FindById(XmlDocument document, string id)
            {
                return document.SelectSingleNode("//*[@*[local-name()='Id']='" + id + "']") as XmlElement;
            }

            public override XmlElement GetIdElement(XmlDocument document, string id)
            {
                return base.GetIdElement(document, id) ?? FindById(document, id);
            }
        }
    }
}

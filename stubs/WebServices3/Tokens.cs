// Stand-in for the WSE 3.0 security tokens (Microsoft.Web.Services3.Security.Tokens), which no
// package registry serves: X.509 certificate tokens (written as wsse:BinarySecurityToken and named
// by their subject key identifier), encrypted session keys (xenc:EncryptedKey) and the managers
// that 014 asks for. Mono's X509Store keeps no private keys, so a token remembers the private key
// of each certificate it is made with, and a token found later in a store signs and decrypts with
// that key.
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Microsoft.Web.Services3.Security.Tokens
{
    /// <summary>
    /// Tokens that arrive in a message are rebuilt from XML, and FromXml keeps their wsu:Id so that
    /// a wsse:Reference can match it. Tokens named by key identifier are looked up in
    /// CurrentUser\My by comparing base64 subject key identifiers, taken from the certificate's
    /// extension or, when it has none, from the SHA-1 of its public key. An EncryptedKeyToken must
    /// have Decrypt run before DecryptReferences, and EncryptedKeyTokenManager.VerifyToken is what
    /// runs it; only Decrypt sets the session key that each referenced xenc:EncryptedData is
    /// decrypted with. SessionKeys maps both short names and XML Encryption URIs to the same
    /// algorithms, so settings and loaded messages share it.
    /// </summary>
    public abstract class SecurityToken
    {
        protected SecurityToken()
        {
            Id = "SecurityToken-" + Guid.NewGuid();
        }

        /// <summary>
        /// The wsu:Id of the token in a message.
        /// </summary>
        public string Id { get; internal set; }
    }

    public class X509SecurityToken : SecurityToken
    {
        internal const string ValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
        internal const string Base64Binary = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
        private static readonly Dictionary<string, AsymmetricAlgorithm> privateKeys = new Dictionary<string, AsymmetricAlgorithm>();

        public X509SecurityToken(X509Certificate2 certificate)
        {
            Certificate = certificate;
            if (certificate.HasPrivateKey)
                lock (privateKeys)
                    privateKeys[certificate.Thumbprint] = certificate.PrivateKey;
        }

        public X509Certificate2 Certificate { get; private set; }

        public KeyIdentifier KeyIdentifier
        {
            get { return new KeyIdentifier(Convert.ToBase64String(SubjectKeyIdentifier(Certificate))); }
        }

        internal RSA PrivateKey
        {
            get
            {
                AsymmetricAlgorithm key = null;
                lock (privateKeys)
                    privateKeys.TryGetValue(Certificate.Thumbprint, out key);
                if (key == null && Certificate.HasPrivateKey)
                    key = Certificate.PrivateKey;
                if (key == null)
                    throw new SecurityException("The private key of " + Certificate.Subject + " is not at hand.");
                return (RSA)key;
            }
        }

        internal static byte[] SubjectKeyIdentifier(X509Certificate2 certificate)
        {
            foreach (X509Extension extension in certificate.Extensions)
            {
                X509SubjectKeyIdentifierExtension ski = extension as X509SubjectKeyIdentifierExtension;
                if (ski != null)
                {
                    string hex = ski.SubjectKeyIdentifier;
                    byte[] bytes = new byte[hex.Length / 2];
                    for (int i = 0; i < bytes.Length; i++)
                        bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
                    return bytes;
                }
            }
            using (SHA1 sha1 = SHA1.Create())
                return sha1.ComputeHash(certificate.GetPublicKey());
        }

        internal XmlElement GetXml(XmlDocument document)
        {
            XmlElement token = document.CreateElement("wsse", "BinarySecurityToken", Security.SecextNamespace);
            token.SetAttribute("ValueType", ValueType);
            token.SetAttribute("EncodingType", Base64Binary);
            XmlAttribute id = document.CreateAttribute("wsu", "Id", Security.UtilityNamespace);
            id.Value = Id;
            token.Attributes.Append(id);
            token.InnerText = Convert.ToBase64String(Certificate.RawData);
            return token;
        }

        internal static X509SecurityToken FromXml(XmlElement element)
        {
            X509SecurityToken token = new X509SecurityToken(new X509Certificate2(Convert.FromBase64String(element.InnerText)));
            token.Id = element.GetAttribute("Id", Security.UtilityNamespace);
            return token;
        }

        /// <summary>
        /// The certificate of CurrentUser\My with the key identifier; null if there is none.
        /// </summary>
        internal static X509SecurityToken FindInStore(KeyIdentifier keyIdentifier)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                foreach (X509Certificate2 certificate in store.Certificates)
                    if (Convert.ToBase64String(SubjectKeyIdentifier(certificate)) == keyIdentifier.Identifier)
                        return new X509SecurityToken(certificate);
                return null;
            }
            finally
            {
                store.Close();
            }
        }
    }

    /// <summary>
    /// A subject key identifier, base64.
    /// </summary>
    public class KeyIdentifier
    {
        internal const string ValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509SubjectKeyIdentifier";

        public KeyIdentifier(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; private set; }
    }

    /// <summary>
    /// A wsse:SecurityTokenReference: a key identifier, or a wsse:Reference to a token of the
    /// message by its wsu:Id.
    /// </summary>
    public class SecurityTokenReference
    {
        internal SecurityTokenReference()
        {
        }

        public SecurityTokenReference(XmlElement element)
        {
            XmlElement keyIdentifier = element["KeyIdentifier", Security.SecextNamespace];
            if (keyIdentifier != null)
                KeyIdentifier = new KeyIdentifier(keyIdentifier.InnerText.Trim());
            XmlElement reference = element["Reference", Security.SecextNamespace];
            if (reference != null)
                Reference = reference.GetAttribute("URI").TrimStart('#');
        }

        public KeyIdentifier KeyIdentifier { get; set; }

        internal string Reference { get; set; }

        public XmlElement GetXml(XmlDocument document)
        {
            XmlElement element = document.CreateElement("wsse", "SecurityTokenReference", Security.SecextNamespace);
            if (KeyIdentifier != null)
            {
                XmlElement keyIdentifier = document.CreateElement("wsse", "KeyIdentifier", Security.SecextNamespace);
                keyIdentifier.SetAttribute("ValueType", KeyIdentifier.ValueType);
                keyIdentifier.SetAttribute("EncodingType", X509SecurityToken.Base64Binary);
                keyIdentifier.InnerText = KeyIdentifier.Identifier;
                element.AppendChild(keyIdentifier);
            }
            else
            {
                XmlElement reference = document.CreateElement("wsse", "Reference", Security.SecextNamespace);
                reference.SetAttribute("URI", "#" + Reference);
                reference.SetAttribute("ValueType", X509SecurityToken.ValueType);
                element.AppendChild(reference);
            }
            return element;
        }

        internal static SecurityTokenReference FromKeyInfo(KeyInfo keyInfo)
        {
            foreach (KeyInfoClause clause in keyInfo)
            {
                KeyInfoNode node = clause as KeyInfoNode;
                if (node != null && node.Value.LocalName == "SecurityTokenReference")
                    return new SecurityTokenReference(node.Value);
            }
            throw new SecurityException("The key info names no security token.");
        }
    }

    /// <summary>
    /// A session key encrypted for a certificate, and the message parts encrypted with it.
    /// </summary>
    public class EncryptedKeyToken : SecurityToken
    {
        private readonly EncryptedKey encryptedKey = new EncryptedKey();

        public EncryptedKeyToken(XmlElement element)
        {
            encryptedKey.LoadXml(element);
        }

        internal byte[] Key { get; private set; }

        /// <summary>
        /// Decrypts the session key with the private key of the certificate it was encrypted for.
        /// </summary>
        internal void Decrypt()
        {
            SecurityTokenReference reference = SecurityTokenReference.FromKeyInfo(encryptedKey.KeyInfo);
            X509SecurityToken token = reference.KeyIdentifier == null ? null : X509SecurityToken.FindInStore(reference.KeyIdentifier);
            if (token == null)
                throw new SecurityException("No certificate of CurrentUser\\My matches the key the message was encrypted for.");
            bool oaep = encryptedKey.EncryptionMethod.KeyAlgorithm == EncryptedXml.XmlEncRSAOAEPUrl;
            Key = EncryptedXml.DecryptKey(encryptedKey.CipherData.CipherValue, token.PrivateKey, oaep);
        }

        internal void DecryptReferences(XmlDocument document)
        {
            foreach (EncryptedReference reference in encryptedKey.ReferenceList)
            {
                XmlElement element = Security.FindById(document, reference.Uri.TrimStart('#'));
                if (element == null)
                    throw new SecurityException("The encrypted part " + reference.Uri + " is missing.");
                System.Security.Cryptography.Xml.EncryptedData data = new System.Security.Cryptography.Xml.EncryptedData();
                data.LoadXml(element);
                SymmetricAlgorithm algorithm = SessionKeys.Create(data.EncryptionMethod.KeyAlgorithm);
                algorithm.Key = Key;
                new EncryptedXml(document).ReplaceData(element, new EncryptedXml().DecryptData(data, algorithm));
            }
        }
    }

    public abstract class SecurityTokenManager
    {
        public static SecurityTokenManager GetSecurityTokenManagerByTokenType(string tokenType)
        {
            // Only the X.509 v3 token type has a manager in this stub, and any other type throws
            // NotSupportedException, unlike WSE 3.0, which also has managers for other token
            // types, such as username tokens.
            if (tokenType == X509SecurityToken.ValueType)
                return X509SecurityTokenManager.Instance;
            throw new NotSupportedException("No token manager for " + tokenType + ".");
        }

        /// <summary>
        /// Throws when the token can't be used.
        /// </summary>
        public virtual void VerifyToken(SecurityToken token)
        {
        }
    }

    /// <summary>
    /// The process-wide settings for X.509 tokens: how a session key is wrapped for a certificate
    /// (RSA15 or RSAOAEP) and which session key encrypts a body (AES128, AES192, AES256, TripleDES).
    /// </summary>
    public class X509SecurityTokenManager : SecurityTokenManager
    {
        internal static readonly X509SecurityTokenManager Instance = new X509SecurityTokenManager();

        private X509SecurityTokenManager()
        {
            DefaultKeyAlgorithm = "RSAOAEP";
            DefaultSessionKeyAlgorithm = "AES128";
        }

        public string DefaultKeyAlgorithm { get; set; }
        public string DefaultSessionKeyAlgorithm { get; set; }
    }

    public class EncryptedKeyTokenManager : SecurityTokenManager
    {
        public override void VerifyToken(SecurityToken token)
        {
            ((EncryptedKeyToken)token).Decrypt();
        }
    }

    /// <summary>
    /// Session key algorithms by their names and their XML Encryption URIs.
    /// </summary>
    internal static class SessionKeys
    {
        public static SymmetricAlgorithm Create(string algorithm)
        {
            switch (algorithm)
            {
                case "TripleDES":
                case EncryptedXml.XmlEncTripleDESUrl:
                    return TripleDES.Create();
                case "AES128":
                case EncryptedXml.XmlEncAES128Url:
                    return Aes(128);
                case "AES192":
                case EncryptedXml.XmlEncAES192Url:
                    return Aes(192);
                case "AES256":
                case EncryptedXml.XmlEncAES256Url:
                    return Aes(256);
            }
            throw new NotSupportedException("Unknown session key algorithm " + algorithm + ".");
        }

        public static string Url(SymmetricAlgorithm algorithm)
        {
            if (algorithm is TripleDES)
                return EncryptedXml.XmlEncTripleDESUrl;
            return algorithm.KeySize == 128 ? EncryptedXml.XmlEncAES128Url : algorithm.KeySize == 192 ? EncryptedXml.XmlEncAES192Url : EncryptedXml.XmlEncAES256Url;
        }

        private static SymmetricAlgorithm Aes(int size)
        {
            SymmetricAlgorithm aes = System.Security.Cryptography.Aes.Create();
            aes.KeySize = size;
            return aes;
        }
    }
}

// Stand-in for the WSE 3.0 security elements (Microsoft.Web.Services3.Security), which no package
// registry serves: a message signature (XML Signature with exclusive canonicalization over the
// wsu:Id-marked body, timestamp and addressing headers, its key named by a reference to the
// signer's binary security token) and an encryption of the body's content with a new session key
// wrapped for a certificate (XML Encryption), both as WS-Security 1.0 writes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3.Security
{
    /// <summary>
    /// Sign picks its targets from SignatureOptions, gives each one a wsu:Id through Security.Id,
    /// signs them with the token's private key, names the key by a SecurityTokenReference to the
    /// token's Id, and keeps the resulting SignedInfo. Verify finds the signing token among the
    /// message's tokens or in the store, checks the signature, and swaps each loaded Reference for
    /// a SignatureReference whose TargetElement is found by wsu:Id; WsSignedXml resolves references
    /// the same way. EncryptedData replaces the body's content with xenc:EncryptedData and returns
    /// the xenc:EncryptedKey that carries the wrapped session key.
    /// </summary>
    public class MessageSignature
    {
        private readonly X509SecurityToken token;
        private SignedInfo signedInfo = new SignedInfo();

        public MessageSignature(SecurityToken token)
        {
            // Any token other than X509SecurityToken fails this cast with InvalidCastException in
            // this stub, unlike WSE 3.0, which also signs with other kinds of token, such as
            // username tokens.
            this.token = (X509SecurityToken)token;
            SignatureOptions = SignatureOptions.IncludeAddressing | SignatureOptions.IncludeTimestamp | SignatureOptions.IncludeSoapBody;
        }

        public SignatureOptions SignatureOptions { get; set; }

        public SecurityToken SigningToken
        {
            get { return token; }
        }

        /// <summary>
        /// Its references are SignatureReferences, each with the element it covers.
        /// </summary>
        public SignedInfo SignedInfo
        {
            get { return signedInfo; }
        }

        internal XmlElement Sign(SoapEnvelope envelope, XmlElement security)
        {
            List<XmlElement> targets = new List<XmlElement>();
            if ((SignatureOptions & SignatureOptions.IncludeSoapBody) != 0)
                targets.Add(envelope.Body);
            if ((SignatureOptions & SignatureOptions.IncludeTimestamp) != 0 && security["Timestamp", Security.UtilityNamespace] != null)
                targets.Add(security["Timestamp", Security.UtilityNamespace]);
            if ((SignatureOptions & SignatureOptions.IncludeAddressing) != 0)
                foreach (XmlNode node in envelope.Header.ChildNodes)
                    if (node is XmlElement && node.NamespaceURI.StartsWith("http://schemas.xmlsoap.org/ws/2004/", StringComparison.Ordinal) && node.NamespaceURI.EndsWith("/addressing", StringComparison.Ordinal))
                        targets.Add((XmlElement)node);

            WsSignedXml signed = new WsSignedXml(envelope);
            signed.SigningKey = token.PrivateKey;
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            foreach (XmlElement target in targets)
            {
                SignatureReference reference = new SignatureReference("#" + Security.Id(target, target.LocalName));
                reference.TargetElement = target;
                reference.AddTransform(new XmlDsigExcC14NTransform());
                signed.AddReference(reference);
            }
            SecurityTokenReference tokenReference = new SecurityTokenReference();
            tokenReference.Reference = token.Id;
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoNode(tokenReference.GetXml(envelope)));
            signed.ComputeSignature();
            signedInfo = signed.SignedInfo;
            return (XmlElement)envelope.ImportNode(signed.GetXml(), true);
        }

        /// <summary>
        /// Checks a ds:Signature of a message with the token it names (one of the message's tokens
        /// or, by key identifier, a certificate of CurrentUser\My); throws when it doesn't hold.
        /// </summary>
        internal static MessageSignature Verify(SoapEnvelope envelope, XmlElement element, IEnumerable<SecurityToken> tokens)
        {
            WsSignedXml signed = new WsSignedXml(envelope);
            signed.LoadXml(element);
            SecurityTokenReference reference = SecurityTokenReference.FromKeyInfo(signed.KeyInfo);
            X509SecurityToken token = null;
            foreach (SecurityToken candidate in tokens)
                if (candidate is X509SecurityToken && (candidate.Id == reference.Reference
                    || (reference.KeyIdentifier != null && ((X509SecurityToken)candidate).KeyIdentifier.Identifier == reference.KeyIdentifier.Identifier)))
                    token = (X509SecurityToken)candidate;
            if (token == null && reference.KeyIdentifier != null)
                token = X509SecurityToken.FindInStore(reference.KeyIdentifier);
            if (token == null)
                throw new SecurityException("The token that signed the message is not known.");
            if (!signed.CheckSignature(token.Certificate.PublicKey.Key))
                throw new SecurityException("The signature of the message does not hold.");

            MessageSignature signature = new MessageSignature(token);
            signature.signedInfo = signed.SignedInfo;
            ArrayList references = signature.signedInfo.References;
            for (int i = 0; i < references.Count; i++)
            {
                Reference loaded = (Reference)references[i];
                SignatureReference covered = new SignatureReference(loaded.Uri);
                covered.TargetElement = Security.FindById(envelope, loaded.Uri.TrimStart('#'));
                references[i] = covered;
            }
            return signature;
        }
    }

    public class SignatureReference : Reference
    {
        public SignatureReference(string uri)
            : base(uri)
        {
        }

        public XmlElement TargetElement { get; internal set; }
    }

    /// <summary>
    /// SignedXml that finds the elements a reference names by their wsu:Id.
    /// </summary>
    internal class WsSignedXml : SignedXml
    {
        public WsSignedXml(XmlDocument document)
            : base(document)
        {
        }

        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            return Security.FindById(document, idValue) ?? base.GetIdElement(document, idValue);
        }
    }

    /// <summary>
    /// Encrypts the content of the body for the token's certificate, with the session key and key
    /// wrapping that X509SecurityTokenManager names.
    /// </summary>
    public class EncryptedData
    {
        private readonly X509SecurityToken token;

        public EncryptedData(SecurityToken token)
        {
            this.token = (X509SecurityToken)token;
        }

        internal XmlElement Encrypt(SoapEnvelope envelope)
        {
            X509SecurityTokenManager manager = X509SecurityTokenManager.Instance;
            SymmetricAlgorithm session = SessionKeys.Create(manager.DefaultSessionKeyAlgorithm);
            System.Security.Cryptography.Xml.EncryptedData data = new System.Security.Cryptography.Xml.EncryptedData();
            data.Type = EncryptedXml.XmlEncElementContentUrl;
            data.Id = "EncryptedContent-" + Guid.NewGuid();
            data.EncryptionMethod = new EncryptionMethod(SessionKeys.Url(session));
            data.CipherData.CipherValue = new EncryptedXml().EncryptData(envelope.Body, session, true);
            EncryptedXml.ReplaceElement(envelope.Body, data, true);

            bool oaep = manager.DefaultKeyAlgorithm == "RSAOAEP";
            EncryptedKey key = new EncryptedKey();
            key.EncryptionMethod = new EncryptionMethod(oaep ? EncryptedXml.XmlEncRSAOAEPUrl : EncryptedXml.XmlEncRSA15Url);
            key.CipherData.CipherValue = EncryptedXml.EncryptKey(session.Key, (RSA)token.Certificate.PublicKey.Key, oaep);
            SecurityTokenReference reference = new SecurityTokenReference();
            reference.KeyIdentifier = token.KeyIdentifier;
            key.KeyInfo.AddClause(new KeyInfoNode(reference.GetXml(envelope)));
            key.AddReference(new DataReference("#" + data.Id));
            return (XmlElement)envelope.ImportNode(key.GetXml(), true);
        }
    }
}

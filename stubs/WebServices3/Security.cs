// Stand-in for the WSE 3.0 WS-Security filters (Microsoft.Web.Services3.Security), which no
// package registry serves. A send filter collects the tokens and elements (message signatures,
// body encryptions) that its SecureMessage adds and writes them into the wsse:Security header of
// the message (OASIS WS-Security 1.0) with a wsu:Timestamp: each binary security token once, each
// new element before the ones written earlier, so a receiver working down the header undoes the
// last step first. A receive filter works down the header of a response: it checks the
// timestamp, reads the tokens, decrypts what an encrypted key refers to and checks each signature
// against the token it names, then hands what it found to ValidateMessageSecurity. A
// certificate's trust chain is not checked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Security;
using System.Xml;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3.Security
{
    [Flags]
    public enum SignatureOptions
    {
        None = 0,
        IncludeNone = 0,
        IncludeAddressing = 1,
        IncludeTimestamp = 2,
        IncludeSoapBody = 4
    }

    public class SecurityElementCollection : Collection<object>
    {
    }

    /// <summary>
    /// The content of one wsse:Security header: its tokens and its elements.
    /// </summary>
    public class Security
    {
        internal const string SecextNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        internal const string UtilityNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        internal const int TtlInSeconds = 300;

        private readonly Collection<SecurityToken> tokens = new Collection<SecurityToken>();
        private readonly SecurityElementCollection elements = new SecurityElementCollection();

        internal Security(string actor)
        {
            Actor = actor ?? "";
            MustUnderstand = true;
        }

        public string Actor { get; private set; }
        public Collection<SecurityToken> Tokens { get { return tokens; } }
        public SecurityElementCollection Elements { get { return elements; } }
        public bool MustUnderstand { get; set; }

        /// <summary>
        /// The wsu:Id of an element, given one made with the prefix if it has none.
        /// </summary>
        internal static string Id(XmlElement element, string prefix)
        {
            string id = element.GetAttribute("Id", UtilityNamespace);
            if (id.Length == 0)
            {
                id = prefix + "-" + Guid.NewGuid();
                XmlAttribute attribute = element.OwnerDocument.CreateAttribute("wsu", "Id", UtilityNamespace);
                attribute.Value = id;
                element.Attributes.Append(attribute);
            }
            return id;
        }

        internal static XmlElement FindById(XmlDocument document, string id)
        {
            foreach (XmlElement element in document.GetElementsByTagName("*"))
                if (element.GetAttribute("Id", UtilityNamespace) == id || element.GetAttribute("Id") == id)
                    return element;
            return null;
        }

        /// <summary>
        /// The wsse:Security header of the envelope for the actor ("" the ultimate receiver).
        /// </summary>
        internal static XmlElement Find(SoapEnvelope envelope, string actor)
        {
            if (envelope.Header == null)
                return null;
            foreach (XmlNode node in envelope.Header.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.LocalName == "Security" && element.NamespaceURI == SecextNamespace
                    && element.GetAttribute("actor", SoapEnvelope.Namespace) == (actor ?? ""))
                    return element;
            }
            return null;
        }
    }

    public abstract class SendSecurityFilter : SoapFilter
    {
        private readonly string serviceActor;

        protected SendSecurityFilter(string serviceActor, bool isClient, string clientActor)
        {
            this.serviceActor = serviceActor ?? "";
        }

        public abstract void SecureMessage(SoapEnvelope envelope, Security security);

        private static void SoapAttribute(XmlElement element, string name, string value)
        {
            XmlAttribute attribute = element.OwnerDocument.CreateAttribute(element.OwnerDocument.DocumentElement.Prefix, name, SoapEnvelope.Namespace);
            attribute.Value = value;
            element.Attributes.SetNamedItem(attribute);
        }

        public override SoapFilterResult ProcessMessage(SoapEnvelope envelope)
        {
            Security security = new Security(serviceActor);
            SecureMessage(envelope, security);
            if (security.Tokens.Count == 0 && security.Elements.Count == 0)
                return SoapFilterResult.Continue;

            XmlElement header = Security.Find(envelope, serviceActor);
            if (header == null)
            {
                header = envelope.CreateElement("wsse", "Security", Security.SecextNamespace);
                if (serviceActor.Length > 0)
                    SoapAttribute(header, "actor", serviceActor);
                envelope.CreateHeader().AppendChild(header);
                XmlElement timestamp = envelope.CreateElement("wsu", "Timestamp", Security.UtilityNamespace);
                DateTime now = DateTime.UtcNow;
                timestamp.AppendChild(envelope.CreateElement("wsu", "Created", Security.UtilityNamespace)).InnerText = XmlConvert.ToString(now, "yyyy-MM-ddTHH:mm:ssZ");
                timestamp.AppendChild(envelope.CreateElement("wsu", "Expires", Security.UtilityNamespace)).InnerText = XmlConvert.ToString(now.AddSeconds(Security.TtlInSeconds), "yyyy-MM-ddTHH:mm:ssZ");
                header.AppendChild(timestamp);
            }
            SoapAttribute(header, "mustUnderstand", security.MustUnderstand ? "1" : "0");

            // Tokens follow the timestamp and the tokens already there; new elements follow them.
            XmlNode last = header["Timestamp", Security.UtilityNamespace];
            foreach (XmlNode node in header.ChildNodes)
                if (node.LocalName == "BinarySecurityToken")
                    last = node;
            foreach (SecurityToken token in security.Tokens)
            {
                X509SecurityToken x509 = token as X509SecurityToken;
                if (x509 != null && Security.FindById(envelope, x509.Id) == null)
                    last = header.InsertAfter(x509.GetXml(envelope), last);
            }
            foreach (object element in security.Elements)
            {
                if (element is MessageSignature)
                    header.InsertAfter(((MessageSignature)element).Sign(envelope, header), last);
                else if (element is EncryptedData)
                    header.InsertAfter(((EncryptedData)element).Encrypt(envelope), last);
            }
            return SoapFilterResult.Continue;
        }
    }

    public abstract class ReceiveSecurityFilter : SoapFilter
    {
        private readonly string serviceActor;

        protected ReceiveSecurityFilter(string serviceActor, bool isClient)
        {
            this.serviceActor = serviceActor ?? "";
        }

        /// <summary>
        /// Decides whether what the header held is enough; security is null for a message without
        /// a header. Throws to refuse the message.
        /// </summary>
        public abstract void ValidateMessageSecurity(SoapEnvelope envelope, Security security);

        public override SoapFilterResult ProcessMessage(SoapEnvelope envelope)
        {
            XmlElement header = Security.Find(envelope, serviceActor);
            Security security = null;
            if (header != null)
            {
                security = new Security(serviceActor);
                foreach (XmlNode node in new List<XmlNode>(header.ChildNodes.Cast<XmlNode>()))
                {
                    XmlElement element = node as XmlElement;
                    if (element == null)
                        continue;
                    switch (element.LocalName)
                    {
                        case "Timestamp":
                            XmlElement expires = element["Expires", Security.UtilityNamespace];
                            if (expires != null && XmlConvert.ToDateTime(expires.InnerText, XmlDateTimeSerializationMode.Utc) < DateTime.UtcNow)
                                throw new SecurityException("The message expired at " + expires.InnerText + ".");
                            break;
                        case "BinarySecurityToken":
                            security.Tokens.Add(X509SecurityToken.FromXml(element));
                            break;
                        case "EncryptedKey":
                            EncryptedKeyToken key = new EncryptedKeyToken(element);
                            new EncryptedKeyTokenManager().VerifyToken(key);
                            key.DecryptReferences(envelope);
                            security.Tokens.Add(key);
                            break;
                        case "Signature":
                            security.Elements.Add(MessageSignature.Verify(envelope, element, security.Tokens));
                            break;
                    }
                }
            }
            ValidateMessageSecurity(envelope, security);
            return SoapFilterResult.Continue;
        }
    }
}

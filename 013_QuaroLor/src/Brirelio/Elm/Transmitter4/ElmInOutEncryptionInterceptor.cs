/*
 * Applies XML encryption to outgoing SOAP messages and decryption to incoming ones, working on
 * each message as an XmlDocument and then rebuilding the message. CreateProxy adds this
 * interceptor only for EncryptAndSign, after the signing and plain-store interceptors. As a
 * result, OnSend receives a message that already carries the wsse:Security header appended by
 * ElmOutSignatureInterceptor. On receive, the key reference in the reply is rewritten to name the
 * client certificate by issuer and serial number before decryption runs.
 */
using System.ServiceModel.Channels;
using norletra.Util.MessageInterceptor;
using QuaroLor.Brirelio.Elm.Transmitter4.SecurityExtended;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Xml;
using System.Globalization;

namespace QuaroLor.Brirelio.Elm.Transmitter4
{
    /// <summary>
    /// This class implements encryption/ decryption for elm
    /// </summary>
    internal class ElmInOutEncryptionInterceptor : ChannelMessageInterceptor
    {
        /// <summary>
        /// Used only on receive: it supplies the issuer and serial for the key reference and is
        /// passed to EncryptionUtils.Decrypt.
        /// </summary>
        private readonly X509Certificate2 clientCertificate;
        private readonly ProtectionLevel protectionLevel;
        /// <summary>
        /// Used only on send, as the certificate passed to EncryptionUtils.EncryptXml.
        /// </summary>
        private readonly X509Certificate2 serviceCertificate;

        public ElmInOutEncryptionInterceptor(ProtectionLevel protectionLevel, X509Certificate2 clientCertificate, X509Certificate2 serviceCertificate)
        {
            this.protectionLevel = protectionLevel;
            this.clientCertificate = clientCertificate;
            this.serviceCertificate = serviceCertificate;
        }

        public override ChannelMessageInterceptor Clone()
        {
            return new ElmInOutEncryptionInterceptor(protectionLevel, clientCertificate, serviceCertificate);
        }

        public override void OnSend(ref Message message)
        {
            XmlDocument document = SecurityUtils.MessageToXmlDocument(message);
            // For any other level, the message is still converted to a document and back, but its
            // content is left unchanged.
            if (protectionLevel == ProtectionLevel.EncryptAndSign)
            {
                // Takes the first Security element in the WS-Security 1.0 namespace and passes it
                // to EncryptXml along with the document.
                XmlElement wsSecurityHeader =
                    (XmlElement)
                    document.DocumentElement.GetElementsByTagName(
                        "Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd")[0];
                EncryptionUtils.EncryptXml(document, serviceCertificate, wsSecurityHeader);
            }
            message = SecurityUtils.XmlDocumentToMessage(document, message.Version);
        }

        public override void OnReceive(ref Message message)
        {
            // Without a client certificate nothing can be decrypted, so the reply passes through
            // untouched.
            if (clientCertificate == null || protectionLevel.Equals(ProtectionLevel.None))
            {
                return;
            }

            XmlDocument document = SecurityUtils.MessageToXmlDocument(message);

            XmlNamespaceManager nsmgr = ElmUtils.GetXmlNamespaceManager(document);

            // The prefixes soapenv, wsse, e and ds resolve through the namespace manager from
            // ElmUtils.GetXmlNamespaceManager. If this path is missing, the rewrite is skipped but
            // decryption is still attempted.
            XmlNode keyInfo = document.SelectSingleNode("/soapenv:Envelope/soapenv:Header/wsse:Security/e:EncryptedKey/ds:KeyInfo", nsmgr);

            if (keyInfo != null)
            {
                // In our Fall the only necessary switch is the change from Subject to Issuer/Serial!
                XmlNode keyIdentifier = keyInfo.SelectSingleNode("wsse:SecurityTokenReference", nsmgr);
                // This KeyIdentifier node is the one swapped out below for the issuer/serial
                // element.
                XmlNode t = keyIdentifier.SelectSingleNode("wsse:KeyIdentifier", nsmgr);

                XmlElement x509Data = document.CreateElement("ds", "X509Data", "http://www.w3.org/2000/09/xmldsig#");
                XmlElement x509IssuerSerial = document.CreateElement("ds", "X509IssuerSerial", "http://www.w3.org/2000/09/xmldsig#");
                XmlElement x509IssuerName = document.CreateElement("ds", "X509IssuerName", "http://www.w3.org/2000/09/xmldsig#");
                x509IssuerName.InnerText = clientCertificate.Issuer;
                XmlElement x509SerialNumber = document.CreateElement("ds", "X509SerialNumber", "http://www.w3.org/2000/09/xmldsig#");
                // The certificate serial is a hex string, but X509SerialNumber is written in
                // decimal; for example, serial "1A" becomes "26".
                x509SerialNumber.InnerText = long.Parse(clientCertificate.SerialNumber, NumberStyles.HexNumber).ToString();
                x509Data.AppendChild(x509IssuerSerial);
                x509IssuerSerial.AppendChild(x509IssuerName);
                x509IssuerSerial.AppendChild(x509SerialNumber);
                // Replaces only the KeyIdentifier child and keeps the SecurityTokenReference
                // element around it.
                keyIdentifier.ReplaceChild(x509Data, t);
            }

            bool didDecryption = EncryptionUtils.Decrypt(document, protectionLevel, clientCertificate, nsmgr);
            // Receives the decryption result so that fault handling can take into account whether
            // anything was decrypted.
            EncryptionUtils.testSOAPfault(document, protectionLevel, didDecryption, nsmgr);
            message = SecurityUtils.XmlDocumentToMessage(document, message.Version);
        }
    }
}

/*
 * Signs outgoing SOAP messages with the client certificate by building a fresh wsse:Security
 * header and handing it to SignUtils.SignXml. Before signing, RemoveOrigSecurityHeader is run on
 * the document. Replies go through the same removal on receive. CreateProxy adds this interceptor
 * first among the interceptors, so it signs before the message is stored or encrypted.
 */
using System.ServiceModel.Channels;
using norletra.Util.MessageInterceptor;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Xml;
using QuaroLor.Brirelio.Elm.Transmitter4.SecurityExtended;

namespace QuaroLor.Brirelio.Elm.Transmitter4
{
    /// <summary>
    /// This class implements client-side signing according to 
    /// http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-soap-message-security-1.0 Chapter 6
    /// </summary>
    internal class ElmOutSignatureInterceptor : ChannelMessageInterceptor
    {
        private readonly X509Certificate2 clientCertificate;
        private readonly ProtectionLevel protectionLevel;

        public ElmOutSignatureInterceptor(ProtectionLevel protectionLevel, X509Certificate2 clientCertificate)
        {
            this.protectionLevel = protectionLevel;
            this.clientCertificate = clientCertificate;
        }

        public override ChannelMessageInterceptor Clone()
        {
            return new ElmOutSignatureInterceptor(protectionLevel, clientCertificate);
        }

        public override void OnSend(ref Message message)
        {
            XmlDocument documentToSign = SecurityUtils.MessageToXmlDocument(message);

            // Runs at every protection level, including None, so this step applies even when
            // nothing is signed.
            SecurityUtils.RemoveOrigSecurityHeader(documentToSign);

            if (protectionLevel != ProtectionLevel.None)
            {
                // The header is created in the WS-Security 1.0 namespace with the wsse prefix.
                // ElmInOutEncryptionInterceptor.OnSend later looks it up in that same namespace.
                XmlElement wsSecurityHeader  = 
                    documentToSign.CreateElement("wsse", "Security", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");

                // Looks for the SOAP 1.1 envelope namespace, matching the Soap11 text encoding
                // that CreateProxy configures.
                XmlElement header =
                    (XmlElement)
                    documentToSign.DocumentElement.GetElementsByTagName(
                        "Header", "http://schemas.xmlsoap.org/soap/envelope/")[0];

                header.AppendChild(wsSecurityHeader);

                // The header is attached before signing so that SignXml can write its output into
                // it.
                SignUtils.SignXml(documentToSign, clientCertificate, wsSecurityHeader);
            }

            message = SecurityUtils.XmlDocumentToMessage(documentToSign, message.Version);
        }

        public override void OnReceive(ref Message message)
        {
            // Incoming messages are only passed through RemoveOrigSecurityHeader and are otherwise
            // unchanged.
            XmlDocument documentToSign = SecurityUtils.MessageToXmlDocument(message);

            SecurityUtils.RemoveOrigSecurityHeader(documentToSign);

            message = SecurityUtils.XmlDocumentToMessage(documentToSign, message.Version);
        }
    }
}

/*
 * Checks the signature on each incoming message against the service certificate unless the
 * protection level is None; only OnReceive is overridden. CreateProxy adds one for Sign and one
 * for EncryptAndSign, in the latter case above the encryption interceptor, so signatures are
 * checked on the decrypted reply.
 */
using System.ServiceModel.Channels;
using norletra.Util.MessageInterceptor;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.ServiceModel;
using QuaroLor.Brirelio.Elm.Transmitter4.SecurityExtended;

namespace QuaroLor.Brirelio.Elm.Transmitter4
{
    internal class ElmInSignatureInterceptor : ChannelMessageInterceptor
    {
        private readonly ProtectionLevel protectionLevel;
        private readonly X509Certificate2 serviceCertificate;

        public ElmInSignatureInterceptor(ProtectionLevel protectionLevel,
                                         X509Certificate2 serviceCertificate)
        {
            this.protectionLevel = protectionLevel;
            this.serviceCertificate = serviceCertificate;
        }

        public override ChannelMessageInterceptor Clone()
        {
            return new ElmInSignatureInterceptor(protectionLevel, serviceCertificate);
        }

        public override void OnReceive(ref Message message)
        {
            // With None there is no signature to check, and the message is left as it is.
            if (!protectionLevel.Equals(ProtectionLevel.None))
            {
                XmlDocument documentToSign = SecurityUtils.MessageToXmlDocument(message);

                // The outcome is not inspected here, so rejecting a bad signature is left to
                // CheckSignature itself.
                SignatureChecker.CheckSignature(documentToSign, serviceCertificate);

                message = SecurityUtils.XmlDocumentToMessage(documentToSign, message.Version);
            }
        }
    }
}

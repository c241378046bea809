using System;
using System.Xml;

namespace ZalviRia.Ebics {
    /// <summary>
    /// The signing side of VerifyDigestAndSignature: it fills the DigestValue and SignatureValue
    /// of the document's AuthSignature from the same canonical forms that the check reads.
    /// </summary>
    internal partial class XmlSignaturesAndDigests1 {

        /// <summary>
        /// signData gets the ASCII bytes of the canonical SignedInfo and returns the RSA-SHA256
        /// signature. The document must already hold one AuthSignature with empty values, and must
        /// have been read from the text that is sent, so that both sides see the same namespaces.
        /// </summary>
        public void SignDigestAndSignature(Func<byte[], byte[]> signData) {
            var authSignature = (XmlElement)sourceDoc.GetElementsByTagName(@"AuthSignature", defNs)[0];
            if (authSignature == null) {
                throw new Exception(@"Invalid Request (AuthSignature)");
            }

            saveDigestFragment = GetMultipleFrags4Digest(sourceDoc);
            GetFirstNode(authSignature, "DigestValue", SigNs).InnerText = CreateDigestB64(saveDigestFragment);

            saveSignFragment2Verify = GetMultipleFragsNormalized2Sign(sourceDoc);
            byte[] signature = signData(new System.Text.ASCIIEncoding().GetBytes(saveSignFragment2Verify));
            GetFirstNode(authSignature, "SignatureValue", SigNs).InnerText = Convert.ToBase64String(signature);
        }
    }
}

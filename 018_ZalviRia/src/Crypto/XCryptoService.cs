using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using ZalviRia.Ebics;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Crypto
{
    /// <summary>
    /// Signatures for bank logins and EBICS: challenges and order data with the key of a PFX file,
    /// the AuthSignature of an EBICS request and the A005 signature of an upload file. All of them
    /// are RSA SHA-256 with PKCS#1 v1.5 padding.
    /// </summary>
    public class XCryptoService : ICryptoService
    {
        private const string DsNameSpace = "http://www.w3.org/2000/09/xmldsig#";
        private const string C14NAlgorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";

        /// <summary>
        /// A005 user signature document, as NorviVo's ClassSign writes it.
        /// </summary>
        private const string SignatureDataTemplate = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
            + "<UserSignatureData xmlns=\"http://www.ebics.org/S001\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" "
            + "xsi:schemaLocation=\"http://www.ebics.org/S001 http://www.ebics.org/S001/ebics_signature.xsd\">"
            + "<OrderSignatureData><SignatureVersion>{0}</SignatureVersion><SignatureValue>{1}</SignatureValue><PartnerID>{2}</PartnerID><UserID>{3}</UserID></OrderSignatureData></UserSignatureData>";

        /// <summary>
        /// Signs the challenge text (UTF-8) with the private key of the PFX file; the result is Base64.
        /// </summary>
        public async Task<string> SignChallenge(string challengeString, string certFile, string certPwd)
        {
            var certificate = new XX509Certificate(certFile, null);
            certificate.SetPassword(certPwd);
            return await Task.FromResult(Convert.ToBase64String(certificate.Sign(challengeString)));
        }

        public async Task<string> SignChallenge(string challengeString, byte[] data, string certPwd)
        {
            var certificate = new XX509Certificate(string.Empty, Convert.ToBase64String(data));
            certificate.SetPassword(certPwd);
            return await Task.FromResult(Convert.ToBase64String(certificate.Sign(challengeString)));
        }

        /// <summary>
        /// The A005 signature of the order data (UTF-8) with the private key of the PFX file.
        /// </summary>
        public byte[] Sign(string privateKeyFile, string privateKeyFilePwd, string orderData)
        {
            var certificate = new XX509Certificate(privateKeyFile, null);
            certificate.SetPassword(privateKeyFilePwd);
            return certificate.Sign(orderData);
        }

        /// <summary>
        /// Writes the AuthSignature of an EBICS request (in signedInfoXmlNs, right after its header)
        /// and signs it with key: the digest covers every authenticate="true" element, the
        /// signature the canonical SignedInfo. With oldNodeCheck an AuthSignature already in the
        /// request is replaced; without it the request must not hold one yet.
        /// </summary>
        public void SignXmlWithMultipleFragments(bool oldNodeCheck, string signedInfoXmlNs, IRSACryptoServiceProvider key, string sourceString, ref string targetString)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(sourceString);
            XmlElement root = doc.DocumentElement;

            XmlElement authSignature = doc.CreateElement("AuthSignature", signedInfoXmlNs);
            XmlElement signedInfo = AppendDs(authSignature, "SignedInfo", null);
            AppendDs(signedInfo, "CanonicalizationMethod", C14NAlgorithm);
            AppendDs(signedInfo, "SignatureMethod", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
            XmlElement reference = AppendDs(signedInfo, "Reference", null);
            reference.SetAttribute("URI", "#xpointer(//*[@authenticate='true'])");
            AppendDs(AppendDs(reference, "Transforms", null), "Transform", C14NAlgorithm);
            AppendDs(reference, "DigestMethod", "http://www.w3.org/2001/04/xmlenc#sha256");
            AppendDs(reference, "DigestValue", null);
            AppendDs(authSignature, "SignatureValue", null);

            XmlNode oldNode = oldNodeCheck ? doc.GetElementsByTagName("AuthSignature", signedInfoXmlNs)[0] : null;
            if (oldNode != null)
            {
                oldNode.ParentNode.ReplaceChild(authSignature, oldNode);
            }
            else
            {
                root.InsertAfter(authSignature, root["header", signedInfoXmlNs]);
            }

            // Read back from its text, so that the signature is made over what the bank will read.
            var signedDoc = new XmlDocument { PreserveWhitespace = true };
            signedDoc.LoadXml(doc.OuterXml);
            new XmlSignaturesAndDigests1(signedDoc).SignDigestAndSignature(data => key.SignData(data, "SHA256"));
            targetString = signedDoc.OuterXml;
        }

        private static XmlElement AppendDs(XmlElement parent, string localName, string algorithm)
        {
            XmlElement element = parent.OwnerDocument.CreateElement("ds", localName, DsNameSpace);
            if (algorithm != null)
            {
                element.SetAttribute("Algorithm", algorithm);
            }
            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// The A005 signature (SHA-256, PKCS#1 v1.5) of the file's bytes with key, wrapped in a
        /// UserSignatureData document.
        /// </summary>
        public string GetFileSignatureDataDoc(string toSignFilename, string partnerId, string userId, IRSACryptoServiceProvider key)
        {
            byte[] signature;
            using (var stream = File.OpenRead(toSignFilename))
            {
                signature = key.SignData(stream, "SHA256");
            }
            return string.Format(SignatureDataTemplate, "A005", Convert.ToBase64String(signature), partnerId, userId);
        }
    }
}

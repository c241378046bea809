/*
 * Checks a request document against its AuthSignature block by computing two values and comparing
 * them with those stored in it. The digest is SHA-256 over the concatenated canonical XML of every
 * element marked authenticate="true". The signature check runs RSA over the canonical SignedInfo
 * element. Both canonical strings are rebuilt as standalone documents that carry the namespace
 * declarations from their ancestors, so the output matches what they looked like in place. The
 * constructor fixes the protocol namespace from the root's Version. VerifyDigestAndSignature
 * stores both canonical strings, and the two GetSaved methods return them afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

using System.Collections.Generic;

namespace ZalviRia.Ebics {
    internal partial class XmlSignaturesAndDigests1 {

        /// <summary>
        /// This is the namespace of the AuthSignature element. The constructor sets it from the
        /// root Version attribute, and every later lookup depends on it.
        /// </summary>
        readonly private string defNs;
        const string SigNs = "http://www.w3.org/2000/09/xmldsig#";
        const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";

        private XmlDocument sourceDoc;
        /// <summary>
        /// These stay empty until VerifyDigestAndSignature runs. After that they hold the exact
        /// strings that were signed and digested, for the accessors at the end of the class.
        /// </summary>
        private string saveSignFragment2Verify = string.Empty;
        private string saveDigestFragment = string.Empty;

        /// <summary>
        /// Only the values H003 and H004 are accepted. A missing Version attribute or any other
        /// value throws, so an instance never exists without defNs set.
        /// </summary>
        public XmlSignaturesAndDigests1(XmlDocument sourceDoc) {
            this.sourceDoc = sourceDoc;
            var xe = sourceDoc.DocumentElement;
            if (!xe.HasAttributes || !xe.HasAttribute("Version")) {
                throw new Exception(@"Invalid Document: Cannot find Parameter 'Version' in root Element");
            }
            var v = xe.GetAttribute("Version");
            switch (v) {
                case "H003":
                    defNs = @"http://www.ebics.org/H003";
                    break;
                case "H004":
                    defNs = @"urn:org:ebics:H004";
                    break;
                default:
                    throw new Exception(String.Format(@"Invalid Document: Invalid Parameter 'Version' in root Element (Version=""{0}"")", v));
            }

        }

        /// <summary>
        /// Both checks always run, so each out flag reports its own result even when the other one
        /// fails. A missing or duplicated AuthSignature, DigestValue, SignatureValue or SignedInfo
        /// element throws instead of returning false.
        /// </summary>
        public bool VerifyDigestAndSignature(RSAParameters key, out bool digestOk, out bool signatureOk) {
            digestOk = signatureOk = false;

            // Verify Digest
            saveDigestFragment = GetMultipleFrags4Digest(sourceDoc);

            // The digest string is Base64 text, so the comparison below is an exact,
            // case-sensitive string match of the two encodings.
            string calculatedDigestValueB64 = CreateDigestB64(saveDigestFragment);

            string digestB64InRequest = GetOrigAuthSignatureValue(sourceDoc, "DigestValue");

            digestOk = (calculatedDigestValueB64 == digestB64InRequest);

            // Verify Signature

            saveSignFragment2Verify = GetMultipleFragsNormalized2Sign(sourceDoc);
            // ASCIIEncoding turns every character above code 127 into '?' before the bytes are
            // verified.
            byte[] bytes2Verify = new System.Text.ASCIIEncoding().GetBytes(saveSignFragment2Verify);

            // Convert.FromBase64String throws a FormatException if SignatureValue is not valid
            // Base64.
            byte[] signature2Verify = Convert.FromBase64String(GetOrigAuthSignatureValue(sourceDoc, "SignatureValue"));

            signatureOk = VerifySignedHash(bytes2Verify, signature2Verify, key);

            return (digestOk && signatureOk);
        }

        /// <summary>
        /// Throws unless exactly one matching element exists. Zero matches and duplicates are
        /// treated the same way.
        /// </summary>
        XmlNode GetFirstNode(XmlElement sourceFragment, string localName, string namespaceUri) {
            XmlNodeList signatureValueNodes = sourceFragment.GetElementsByTagName(localName, namespaceUri);
            if (signatureValueNodes == null || signatureValueNodes.Count != 1) {
                throw new Exception(String.Format("Invalid Request ({0} ({1}))", localName, namespaceUri));
            }
            return signatureValueNodes[0];
        }

        /// <summary>
        /// Only the single AuthSignature in defNs is searched, so DigestValue or SignatureValue
        /// elements elsewhere in the document are never read.
        /// </summary>
        string GetOrigAuthSignatureValue(XmlDocument sourceDoc, string nodeName/* "SignatureValue" or "DigestValue" */) {
            // AuthSignature contains SignedInfo and SignatureValue
            XmlNodeList authSignatureNodes = sourceDoc.GetElementsByTagName(@"AuthSignature", defNs);
            if (authSignatureNodes == null || authSignatureNodes.Count != 1) {
                throw new Exception(@"Invalid Request (AuthSignature)");
            }
            var authSignature = (XmlElement)authSignatureNodes[0];

            // AND Find all elements SignatureValue with given ns
            return GetFirstNode(authSignature, nodeName, SigNs).InnerText;
        }

        /// <summary>
        /// The string is encoded as UTF-8, hashed with SHA-256, and the 32-byte hash is returned as
        /// Base64 text.
        /// </summary>
        string CreateDigestB64(string transformedXml) {
            var ms = new MemoryStream();

            byte[] sourceBytes = new UTF8Encoding().GetBytes(transformedXml);

            ms.Write(sourceBytes, 0, sourceBytes.Length);
            ms.Seek(0, SeekOrigin.Begin);

            // Now, give 'memory stream into Hash-Caluclating function'
            var s256 = new SHA256Managed();

            return Convert.ToBase64String(s256.ComputeHash(ms));
        }

        /// <summary>
        /// VerifyData hashes originalData with SHA-256 itself and checks the signature against that
        /// hash with the public key. A mismatch returns false instead of throwing.
        /// </summary>
        private static bool VerifySignedHash(byte[] originalData, byte[] signedData, RSAParameters key) {
            var rsaCsp = new RSACryptoServiceProvider();
            rsaCsp.ImportParameters(key);

            return rsaCsp.VerifyData(originalData, "SHA256", signedData);
        }

        /// <summary>
        /// Builds the exact byte string that the RSA signature covers: the canonical form of
        /// SignedInfo from inside AuthSignature.
        /// </summary>
        private string GetMultipleFragsNormalized2Sign(XmlDocument sourceDoc) {
            if (sourceDoc == null)
                throw new ArgumentException("sourceDoc");

            // The SignedInfo inside the single AuthSignature element is used.
            XmlNodeList authSignatureNodes = sourceDoc.GetElementsByTagName(@"AuthSignature", defNs);
            if (authSignatureNodes == null || authSignatureNodes.Count != 1) {
                throw new Exception(@"Invalid Request (AuthSignature)");
            }
            var xnl = ((XmlElement)authSignatureNodes[0]).GetElementsByTagName("SignedInfo", SigNs);
            if (xnl.Count != 1) {
                throw new Exception("Node SignedInfo not found.");
            }

            // Create a new document and import node SignedInfo
            XmlDocument xmlDocument1 = new XmlDocument();
            // PreserveWhitespace keeps whitespace text nodes, which canonicalisation includes in
            // its output.
            xmlDocument1.PreserveWhitespace = true;
            XmlNode node1 = xmlDocument1.ImportNode(xnl[0], true);
            xmlDocument1.AppendChild(node1);

            // Get all namespace definitions which matter from outer source document and put them in the transform...
            IEnumerable<XAttribute> namespaceAttributes = XDocument.Parse(sourceDoc.OuterXml)
                .Descendants(XName.Get("AuthSignature", defNs)).First()
                .Descendants(XName.Get("SignedInfo", SigNs)).First()
                .AncestorsAndSelf().Reverse().Attributes().Where(x => x.IsNamespaceDeclaration);

            // The declarations are ordered from the root down to SignedInfo. A later one with the
            // same name replaces an earlier one, so the declaration nearest to SignedInfo wins, as
            // it does in the source document.
            foreach (var nsAttribute in namespaceAttributes.ToArray()) {
                var paramValue = nsAttribute.Value;
                var paramName = nsAttribute.Name.LocalName;
                var nsName = nsAttribute.Name.Namespace.NamespaceName;

                // A default xmlns declaration has an empty namespace in its XName. It is set by
                // plain name, while prefixed xmlns:p declarations are created in the xmlns
                // namespace.
                if (string.IsNullOrWhiteSpace(nsName)) {
                    ((XmlElement)xmlDocument1.FirstChild).SetAttribute(paramName, paramValue);
                }
                else {
                    var xmlAttr = xmlDocument1.CreateAttribute("xmlns", paramName, nsName);
                    xmlAttr.Value = paramValue;
                    ((XmlElement)xmlDocument1.FirstChild).Attributes.Append(xmlAttr);
                }
            }

            // XmlDsigC14NTransform is inclusive canonicalisation without comments, so it writes
            // out every namespace declaration in scope on the fragment root.
            var xct = new XmlDsigC14NTransform();

            xct.LoadInput(xmlDocument1);

            // The canonical output stream is read as text so it can be saved and then turned into
            // ASCII bytes by the caller.
            Stream s = (Stream)xct.GetOutput(typeof(System.IO.Stream));
            return string.Format("{0}", new StreamReader(s).ReadToEnd());
        }

        /// <summary>
        /// Produces the byte string that the DigestValue covers. Only one reference form is
        /// accepted, and an element with authenticate="true" that sits inside another marked
        /// element is included twice.
        /// </summary>
        private string GetMultipleFrags4Digest(XmlDocument sourceDoc) {
            if (sourceDoc == null)
                throw new ArgumentException("sourceDoc");

            // Only the first Reference in the signature namespace anywhere in the document is
            // checked.
            var xnl = sourceDoc.GetElementsByTagName("Reference", SigNs);
            if (xnl.Count == 0) {
                throw new Exception("Node Reference not found.");
            }
            var x = xnl[0] as XmlElement;
            if (!x.HasAttributes || !x.HasAttribute("URI")) {
                throw new Exception("No Attribute URI in Reference found.");
            }
            // The URI must be exactly this string, and no other selection expression is evaluated.
            if (x.GetAttribute("URI") != @"#xpointer(//*[@authenticate='true'])") {
                throw new Exception(String.Format("Invalid value of attribute URI in Reference found: '{0}'.", x.GetAttribute("URI")));
            }

            // Get all elements with attribute @authenticate = true
            XElement[] candidateElements = XDocument.Parse(sourceDoc.OuterXml, LoadOptions.PreserveWhitespace)
                .Descendants().Where(el => el.Attribute("authenticate") != null && el.Attribute("authenticate").Value == "true").ToArray();

            // Loop all parent/ancestror elements with attribute @xmlns:* = *
            string transformedString = string.Empty;
            // Descendants returns elements in document order, so the fragments are joined in that
            // order. With no marked elements the result is empty, and the digest becomes the hash
            // of an empty input.
            for (int
                i = 0, Count = candidateElements.Length;
                i < Count;
                i++) {
                // These are the namespace declarations from every ancestor of the element. Copying
                // them onto the fragment root lets canonicalisation write the prefixes that were
                // in scope in the full document.
                var tmpNsAttrs1 = candidateElements[i].Ancestors().Attributes().Where(a => a.IsNamespaceDeclaration).ToArray();

                var docNode1 = GetXmlFragmentWithNsParams(ToXmlNode(candidateElements[i]), tmpNsAttrs1);

                // Each element is canonicalised on its own and the results are concatenated. No
                // separator is added between fragments.
                transformedString += ConvertFragment2TransformedString(docNode1);
            }

            return transformedString;
        }

        private string ConvertFragment2TransformedString(XmlDocument fragment) {
            // Create a transformer
            var xct = new XmlDsigC14NTransform();

            // Load...
            xct.LoadInput(fragment);

            Stream s = (Stream)xct.GetOutput(typeof(System.IO.Stream));
            return string.Format("{0}", new StreamReader(s).ReadToEnd());
        }

        /// <summary>
        /// Imports the node into a new document with whitespace kept and adds the given
        /// declarations to its root. The original document is not changed.
        /// </summary>
        private XmlDocument GetXmlFragmentWithNsParams(XmlNode node, XAttribute[] namespaceAttributes) {
            XmlDocument xmlDocument1 = new XmlDocument();
            xmlDocument1.PreserveWhitespace = true;
            XmlNode node1 = xmlDocument1.ImportNode(node, true);
            xmlDocument1.AppendChild(node1);
            foreach (XAttribute xAttribute in namespaceAttributes) {
                var paramValue = xAttribute.Value;
                var paramName = xAttribute.Name.LocalName;
                var nsName = xAttribute.Name.Namespace.NamespaceName;

                if (string.IsNullOrWhiteSpace(nsName)) {
                    ((XmlElement)xmlDocument1.FirstChild).SetAttribute(paramName, paramValue);
                }
                else {
                    var xmlAttr = xmlDocument1.CreateAttribute("xmlns", paramName, nsName);
                    xmlAttr.Value = paramValue;
                    ((XmlElement)xmlDocument1.FirstChild).Attributes.Append(xmlAttr);
                }
            }
            return xmlDocument1;
        }

        /// <summary>
        /// Round-trips an XElement into XmlDocument form so it can be passed to ImportNode. The
        /// reader from a single element yields no XML declaration, so FirstChild is that element.
        /// </summary>
        static XmlNode ToXmlNode(XElement element) {
            using (XmlReader xmlReader = element.CreateReader()) {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.PreserveWhitespace = true;
                xmlDocument.Load(xmlReader);
                return xmlDocument.FirstChild;
            }
        }

        /// <summary>
        /// This returns an empty string until VerifyDigestAndSignature has been called.
        /// </summary>
        internal string GetSavedString2Verify2() {
            return saveSignFragment2Verify;
        }

        internal string GetSavedString2CheckDigest() {
            return saveDigestFragment;
        }

    }
}

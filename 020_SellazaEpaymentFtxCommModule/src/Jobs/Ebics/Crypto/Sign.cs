/*
 * Wraps a signature value with its version, partner id and user id in an S001 UserSignatureData
 * XML document and returns it as text. An XmlWriter writes the document into a StringBuilder.
 */
using System.Text;
using System.Xml;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto
{
    /// <summary>
    /// Holds the user's signature, authentication and encryption keys and writes the EBICS
    /// UserSignatureData document (S001) around a signature value.
    /// </summary>
    public class Sign
    {
        protected KeyHandling euKey;
        protected KeyHandling authKey;
        protected KeyHandling cryptKey;

        public Sign(KeyHandling euKey, KeyHandling authKey, KeyHandling cryptKey)
        {
            this.euKey = euKey;
            this.authKey = authKey;
            this.cryptKey = cryptKey;
        }

        public string CreateSignatureDataDocument(string signatureVersion, string signatureValue, string partnerId, string userId)
        {
            const string xmlns = "http://www.ebics.org/S001";
            var textBuffer = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(textBuffer))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("UserSignatureData", xmlns);
                // Child elements are written without a namespace argument, so they fall in the
                // S001 default namespace declared on the root and need no declaration of their
                // own.
                writer.WriteStartElement("OrderSignatureData");
                writer.WriteElementString("SignatureVersion", signatureVersion);
                writer.WriteElementString("SignatureValue", signatureValue);
                writer.WriteElementString("PartnerID", partnerId);
                writer.WriteElementString("UserID", userId);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            // A writer over a StringBuilder declares utf-16, and this replace makes the
            // declaration say utf-8. Only the declaration text changes; the characters are not
            // re-encoded here.
            return textBuffer.ToString().Replace("\"utf-16\"", "\"utf-8\"");
        }
    }
}

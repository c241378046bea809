using System;
using System.Text;
using System.Xml;
using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto
{
    /// <summary>
    /// One RSA key pair of the subscriber (the INI signature key, the HIA authentication or
    /// encryption key) in a platform RSA provider. A new instance holds a new 2048-bit pair until
    /// LoadKeyFromBlob puts a stored one in its place.
    /// </summary>
    public class KeyHandling
    {
        private const int KeySize = 2048;
        private const string XmlnsDs = "http://www.w3.org/2000/09/xmldsig#";
        private const string XmlnsS001 = "http://www.ebics.org/S001";

        public IRSACryptoServiceProvider RsaKeys { get; private set; }

        public KeyHandling(ICryptoManager cryptoManager)
        {
            RsaKeys = cryptoManager.GetRsaCryptoServiceProvider(KeySize);
        }

        /// <summary>
        /// The key pair with its private part, as the configuration stores it (Base64 of this blob).
        /// </summary>
        public byte[] GetKeyBlob()
        {
            return RsaKeys.ExportCspBlob(true);
        }

        public void LoadKeyFromBlob(string keyBlobB64)
        {
            RsaKeys.ImportCspBlob(Convert.FromBase64String(keyBlobB64));
        }

        public string GetModulusString(bool withBlanks)
        {
            return ClientConfiguration.ToHexString(RsaKeys.ExportParameters(false).Modulus, withBlanks);
        }

        public string GetExponentString(bool withBlanks)
        {
            return ClientConfiguration.ToHexString(RsaKeys.ExportParameters(false).Exponent, withBlanks);
        }

        /// <summary>
        /// INI order data: this key as the A005 signature key of the subscriber.
        /// </summary>
        public void CreateXmlSigVersionA005(string partnerId, string userId, out string orderData)
        {
            orderData = CreateOrderData("SignaturePubKeyOrderData", XmlnsS001, partnerId, userId, writer =>
            {
                WritePubKeyInfo(writer, "SignaturePubKeyInfo", this, "SignatureVersion", "A005");
            });
        }

        /// <summary>
        /// HIA order data: authKeys as the X002 authentication key and this key as the E002
        /// encryption key of the subscriber.
        /// </summary>
        public void CreateXmlKeyVersionXandE002(KeyHandling authKeys, string partnerId, string userId, string ebicsXmlns, out string orderData)
        {
            orderData = CreateOrderData("HIARequestOrderData", ebicsXmlns, partnerId, userId, writer =>
            {
                WritePubKeyInfo(writer, "AuthenticationPubKeyInfo", authKeys, "AuthenticationVersion", "X002");
                WritePubKeyInfo(writer, "EncryptionPubKeyInfo", this, "EncryptionVersion", "E002");
            });
        }

        /// <summary>
        /// The hash EBICS gives a public key: SHA-256 of "exponent modulus", both as lower-case hex
        /// without leading zeros. Requests carry it in Base64 (the digest), the key letter in hex.
        /// </summary>
        internal static byte[] PublicKeyHash(ICryptoManager cryptoManager, byte[] exponent, byte[] modulus)
        {
            string text = string.Format("{0} {1}", ClientConfiguration.ToHexString(exponent, false).TrimStart('0'), ClientConfiguration.ToHexString(modulus, false).TrimStart('0'));
            using (ISHA256 sha = cryptoManager.Sha256())
            {
                return sha.ComputeHash(text);
            }
        }

        private static string CreateOrderData(string rootElementName, string xmlns, string partnerId, string userId, Action<XmlWriter> writeKeys)
        {
            var textBuffer = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(textBuffer))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(rootElementName, xmlns);
                writer.WriteAttributeString("xmlns", "ds", null, XmlnsDs);
                writeKeys(writer);
                writer.WriteElementString("PartnerID", xmlns, partnerId);
                writer.WriteElementString("UserID", xmlns, userId);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            // Writing to a StringBuilder declares utf-16; the order data is sent as utf-8.
            return textBuffer.ToString().Replace("\"utf-16\"", "\"utf-8\"");
        }

        private static void WritePubKeyInfo(XmlWriter writer, string elementName, KeyHandling key, string versionElementName, string version)
        {
            var parameters = key.RsaKeys.ExportParameters(false);
            writer.WriteStartElement(elementName);
            writer.WriteStartElement("PubKeyValue");
            writer.WriteStartElement("ds", "RSAKeyValue", XmlnsDs);
            writer.WriteElementString("ds", "Modulus", XmlnsDs, Convert.ToBase64String(parameters.Modulus));
            writer.WriteElementString("ds", "Exponent", XmlnsDs, Convert.ToBase64String(parameters.Exponent));
            writer.WriteEndElement();
            writer.WriteElementString("TimeStamp", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            writer.WriteEndElement();
            writer.WriteElementString(versionElementName, version);
            writer.WriteEndElement();
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ZalviRia.Crypto;

namespace NorviVo
{
    /// <summary>
    /// One RSA key pair of the subscriber (bank-technical signature A005, authentication X002 or
    /// encryption E002), and the order data of INI and HIA that hand its public key to the bank.
    /// </summary>
    class ClassKeyHandling
    {
        private const int KeySize = 2048;
        private const string XmlnsDs = "http://www.w3.org/2000/09/xmldsig#";
        private const string XmlnsS001 = "http://www.ebics.org/S001";

        public RSACryptoServiceProvider RsaKeys;

        public void CreateRsaKeys()
        {
            this.RsaKeys = new RSACryptoServiceProvider(KeySize);
        }

        /// <summary>
        /// Reads the key pair from a Base64 CSP blob, the form in which the contract keeps it.
        /// </summary>
        public void LoadKeyFromBlob(string keyBlobB64)
        {
            this.RsaKeys = new RSACryptoServiceProvider();
            this.RsaKeys.ImportCspBlob(Convert.FromBase64String(keyBlobB64));
        }

        public string GetKeyBlob()
        {
            return Convert.ToBase64String(this.RsaKeys.ExportCspBlob(true));
        }

        public void GetPubKeyParameter(out byte[] modulus, out byte[] exponent)
        {
            RSAParameters publicKey = this.RsaKeys.ExportParameters(false);
            modulus = publicKey.Modulus;
            exponent = publicKey.Exponent;
        }

        /// <summary>
        /// The modulus as lower-case hex, with a blank after each byte when withBlanks is set.
        /// </summary>
        public string GetModulusString(bool withBlanks)
        {
            return ToHexString(this.RsaKeys.ExportParameters(false).Modulus, withBlanks);
        }

        public string GetExponentString(bool withBlanks)
        {
            return ToHexString(this.RsaKeys.ExportParameters(false).Exponent, withBlanks);
        }

        /// <summary>
        /// The hash by which a key is compared on paper (INI letter, bank letter): SHA-256 of the
        /// lower-case hex exponent and modulus without leading zeros, joined by one blank, shown as
        /// upper-case hex pairs.
        /// </summary>
        public static string GetKeyHash(byte[] exponent, byte[] modulus)
        {
            string hashBase = string.Format("{0} {1}", ToHexString(exponent, false).TrimStart('0'), ToHexString(modulus, false).TrimStart('0'));
            return ToHexString(new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(hashBase)), true).Trim().ToUpper();
        }

        /// <summary>
        /// INI order data: the public signature key, version A005.
        /// </summary>
        public void CreateXmlSigVersionA005(string partnerId, string userId, out string publicKeyXml)
        {
            publicKeyXml = CreateOrderData("SignaturePubKeyOrderData", XmlnsS001, partnerId, userId,
                writer => WritePubKeyInfo(writer, "SignaturePubKeyInfo", XmlnsS001, null, null, this.RsaKeys.ExportParameters(false), "SignatureVersion", "A005"));
        }

        /// <summary>
        /// INI order data for a certificate: the certificate goes along with the public key of the
        /// private key file.
        /// </summary>
        public void CreateXmlSigVersionA005(string partnerId, string userId, ClassCertificate1 certificate, string privateKeyFile, string privateKeyFilePwd, out string publicKeyXml)
        {
            XX509Certificate privateKey = new XX509Certificate(privateKeyFile, null);
            privateKey.SetPassword(privateKeyFilePwd);
            publicKeyXml = CreateOrderData("SignaturePubKeyOrderData", XmlnsS001, partnerId, userId,
                writer => WritePubKeyInfo(writer, "SignaturePubKeyInfo", XmlnsS001, new[] { certificate.GetCertificateBase64() }, null, GetPublicKey(privateKey), "SignatureVersion", "A005"));
        }

        /// <summary>
        /// HIA order data: the public authentication key (X002) of authKeys and this encryption
        /// key (E002).
        /// </summary>
        public void CreateXmlKeyVersionXandE002(ClassKeyHandling authKeys, string partnerId, string userId, string ebicsXmlns, out string publicKeyXml)
        {
            publicKeyXml = CreateOrderData("HIARequestOrderData", ebicsXmlns, partnerId, userId, writer =>
            {
                WritePubKeyInfo(writer, "AuthenticationPubKeyInfo", ebicsXmlns, null, null, authKeys.RsaKeys.ExportParameters(false), "AuthenticationVersion", "X002");
                WritePubKeyInfo(writer, "EncryptionPubKeyInfo", ebicsXmlns, null, null, this.RsaKeys.ExportParameters(false), "EncryptionVersion", "E002");
            });
        }

        /// <summary>
        /// HIA order data from certificate files: each key is the one of its certificate, which
        /// goes along with its chain certificate and revocation list, where they are given.
        /// </summary>
        public void CreateXmlKeyVersionXandE002(string partnerId, string userId, string authCertFile, string authRevocationFile, string authChainFile,
            string cryptCertFile, string cryptRevocationFile, string cryptChainFile, string ebicsXmlns, out string publicKeyXml)
        {
            XX509Certificate authCert = new XX509Certificate(authCertFile, null);
            XX509Certificate cryptCert = new XX509Certificate(cryptCertFile, null);
            publicKeyXml = CreateOrderData("HIARequestOrderData", ebicsXmlns, partnerId, userId, writer =>
            {
                WritePubKeyInfo(writer, "AuthenticationPubKeyInfo", ebicsXmlns, GetCertificates(authCert, authChainFile), authRevocationFile, GetPublicKey(authCert), "AuthenticationVersion", "X002");
                WritePubKeyInfo(writer, "EncryptionPubKeyInfo", ebicsXmlns, GetCertificates(cryptCert, cryptChainFile), cryptRevocationFile, GetPublicKey(cryptCert), "EncryptionVersion", "E002");
            });
        }

        private static string[] GetCertificates(XX509Certificate certificate, string chainFile)
        {
            return string.IsNullOrEmpty(chainFile)
                ? new[] { certificate.GetCertificateBase64() }
                : new[] { certificate.GetCertificateBase64(), new XX509Certificate(chainFile, null).GetCertificateBase64() };
        }

        private static RSAParameters GetPublicKey(XX509Certificate certificate)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportCspBlob(Convert.FromBase64String(certificate.GetBazoogaString()));
            return rsa.ExportParameters(false);
        }

        /// <summary>
        /// The order data document: its root in ns with the ds prefix declared, the keys that
        /// writeKeys writes, then partner and user id; declared as utf-8, the way it is sent.
        /// </summary>
        private static string CreateOrderData(string rootName, string ns, string partnerId, string userId, Action<XmlWriter> writeKeys)
        {
            StringBuilder stringBuilder = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(stringBuilder);
            writer.WriteStartDocument();
            writer.WriteStartElement(rootName, ns);
            writer.WriteAttributeString("xmlns", "ds", null, XmlnsDs);
            writeKeys(writer);
            writer.WriteElementString("PartnerID", ns, partnerId);
            writer.WriteElementString("UserID", ns, userId);
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();
            return stringBuilder.ToString().Replace("\"utf-16\"", "\"utf-8\"");
        }

        private static void WritePubKeyInfo(XmlWriter writer, string elementName, string ns, string[] certificatesB64, string revocationFile,
            RSAParameters publicKey, string versionElementName, string version)
        {
            writer.WriteStartElement(elementName, ns);
            if (certificatesB64 != null)
            {
                writer.WriteStartElement("X509Data", XmlnsDs);
                foreach (string certificateB64 in certificatesB64)
                {
                    writer.WriteElementString("X509Certificate", XmlnsDs, certificateB64);
                }

                if (!string.IsNullOrEmpty(revocationFile))
                {
                    writer.WriteElementString("X509CRL", XmlnsDs, Convert.ToBase64String(System.IO.File.ReadAllBytes(revocationFile)));
                }

                writer.WriteEndElement();   // X509Data
            }

            writer.WriteStartElement("PubKeyValue", ns);
            writer.WriteStartElement("RSAKeyValue", XmlnsDs);
            writer.WriteElementString("Modulus", XmlnsDs, Convert.ToBase64String(publicKey.Modulus));
            writer.WriteElementString("Exponent", XmlnsDs, Convert.ToBase64String(publicKey.Exponent));
            writer.WriteEndElement();   // RSAKeyValue
            writer.WriteEndElement();   // PubKeyValue
            writer.WriteElementString(versionElementName, ns, version);
            writer.WriteEndElement();
        }

        private static string ToHexString(byte[] bytes, bool withBlanks)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 3);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
                if (withBlanks)
                {
                    sb.Append(' ');
                }
            }

            return sb.ToString();
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Crypto
{
    /// <summary>
    /// A certificate read from a file (PFX/P12 with its password, or DER/PEM) or from Base64 raw
    /// data. It is read again after SetPassword, so the private key of a PFX is there once the
    /// password is set. Texts are signed as UTF-8 with RSA SHA-256 PKCS#1 v1.5.
    /// </summary>
    public class XX509Certificate : IX509Certificate
    {
        private const string CrlDistributionPointsOid = "2.5.29.31";

        private readonly string _filename;
        private readonly string _certBase64RawData;
        private string _password;
        private X509Certificate2 _certificate;

        public XX509Certificate(string filename, string certBase64RawData)
        {
            _filename = filename;
            _certBase64RawData = certBase64RawData;
        }

        private X509Certificate2 Certificate
        {
            get
            {
                if (_certificate == null)
                {
                    _certificate = string.IsNullOrEmpty(_certBase64RawData)
                        ? new X509Certificate2(_filename, _password, X509KeyStorageFlags.Exportable)
                        : new X509Certificate2(Convert.FromBase64String(_certBase64RawData), _password, X509KeyStorageFlags.Exportable);
                }
                return _certificate;
            }
        }

        /// <summary>
        /// The private key as a provider of its own, so that it can be exported and used on Mono.
        /// </summary>
        internal RSACryptoServiceProvider GetPrivateKey()
        {
            if (!Certificate.HasPrivateKey)
            {
                throw new CryptographicException(string.Format("The certificate '{0}' holds no private key.", _filename));
            }
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(((RSA)Certificate.PrivateKey).ExportParameters(true));
            return rsa;
        }

        public string GetFilename()
        {
            return _filename;
        }

        public string GetIssuerName()
        {
            return Certificate.Issuer;
        }

        public string GetSerialNumber()
        {
            return Certificate.SerialNumber;
        }

        public string GetSki()
        {
            var ski = Certificate.Extensions["2.5.29.14"] as X509SubjectKeyIdentifierExtension;
            return ski == null ? string.Empty : ski.SubjectKeyIdentifier;
        }

        public string GetSubjectName()
        {
            return Certificate.Subject;
        }

        /// <summary>
        /// The CRL distribution points as text, or empty when the certificate names none.
        /// </summary>
        public string GetClr()
        {
            var crl = Certificate.Extensions[CrlDistributionPointsOid];
            return crl == null ? string.Empty : crl.Format(false);
        }

        public bool VerifySignature(string originalText, byte[] signature)
        {
            var rsa = (RSA)Certificate.PublicKey.Key;
            return rsa.VerifyData(Encoding.UTF8.GetBytes(originalText), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        public byte[] Sign(string originalText)
        {
            using (var rsa = GetPrivateKey())
            {
                return rsa.SignData(Encoding.UTF8.GetBytes(originalText), "SHA256");
            }
        }

        public string GetCertificateBase64()
        {
            return Convert.ToBase64String(Certificate.RawData);
        }

        public void SetPassword(string pwd)
        {
            _password = pwd;
            _certificate = null;
        }

        /// <summary>
        /// The certificate's key as a Base64 CSP blob, private when the certificate holds it: the
        /// same form in which the EBICS configuration keeps its own keys.
        /// </summary>
        public string GetBazoogaString()
        {
            if (Certificate.HasPrivateKey)
            {
                using (var rsa = GetPrivateKey())
                {
                    return Convert.ToBase64String(rsa.ExportCspBlob(true));
                }
            }
            return Convert.ToBase64String(((RSACryptoServiceProvider)Certificate.PublicKey.Key).ExportCspBlob(false));
        }
    }
}

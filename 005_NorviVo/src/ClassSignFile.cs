using System;
using System.IO;
using System.Security.Cryptography;

namespace NorviVo.RenvonorPartnerEbics1
{
    /// <summary>
    /// The subscriber's bank-technical signature (its key from INI) of what is uploaded: a file, a
    /// hash given for VEU (HVE, HVS), or a single blank (SPR), wrapped in a UserSignatureData
    /// document.
    /// </summary>
    class ClassSignFile : ClassSign
    {
        private static readonly byte[] OneBlank = { 32 };

        public ClassSignFile(ClassKeyHandling euKey, ClassKeyHandling authKey, ClassKeyHandling cryptKey)
            : base(euKey, authKey, cryptKey)
        {
        }

        /// <summary>
        /// The bytes of a single blank, Base64: what A005 signs for SPR.
        /// </summary>
        public string GetOneBlankByteArray()
        {
            return Convert.ToBase64String(OneBlank);
        }

        /// <summary>
        /// SHA-256 of a single blank, Base64: what A006 signs for SPR.
        /// </summary>
        public string GetHashOfOneBlank()
        {
            return Convert.ToBase64String(new SHA256Managed().ComputeHash(OneBlank));
        }

        /// <summary>
        /// A005 signature of the file's bytes.
        /// </summary>
        public string GetFileSignatureDataDoc(string filename, string partnerId, string userId, SignVersion signVersion)
        {
            byte[] signature;
            using (Stream fileStream = File.OpenRead(filename))
            {
                signature = HashAndSignBytesA005(fileStream, this.euKey.RsaKeys.ExportParameters(true));
            }

            return this.CreateSignatureDataDocument(signVersion.ToString(), Convert.ToBase64String(signature), partnerId, userId, signVersion);
        }

        /// <summary>
        /// Signature of dataB64: of its bytes where isByteArray is set, else of the SHA-256 hash it
        /// is (A005: PKCS#1 v1.5, A006: PSS padding). The host id is not part of the signature.
        /// </summary>
        public string GetFileSignatureDataDoc(string partnerId, string userId, SignVersion signVersion, string dataB64, string hostId, bool isByteArray)
        {
            byte[] data = Convert.FromBase64String(dataB64);
            byte[] signature;
            if (isByteArray)
            {
                signature = HashAndSignBytes(data, this.euKey.RsaKeys.ExportParameters(true));
            }
            else
            {
                RSA rsa = RSA.Create();
                rsa.ImportParameters(this.euKey.RsaKeys.ExportParameters(true));
                signature = rsa.SignHash(data, HashAlgorithmName.SHA256, signVersion == SignVersion.A006 ? RSASignaturePadding.Pss : RSASignaturePadding.Pkcs1);
            }

            return this.CreateSignatureDataDocument(signVersion.ToString(), Convert.ToBase64String(signature), partnerId, userId, signVersion);
        }
    }
}

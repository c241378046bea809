/*
 * Wraps one RSACryptoServiceProvider in the internal Rsa property, so code in this assembly can
 * reach the provider while callers see only IRSACryptoServiceProvider; every public member passes
 * straight through to it.
 */
using System.IO;
using System.Security.Cryptography;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace ZalviRia.Crypto
{
    /// <summary>
    /// RSA through RSACryptoServiceProvider (RSACng is not there on Mono): PKCS#1 v1.5 or OAEP
    /// encryption, PKCS#1 v1.5 signatures.
    /// </summary>
    public class XRSACryptoServiceProvider : IRSACryptoServiceProvider
    {
        internal RSACryptoServiceProvider Rsa { get; private set; }

        public XRSACryptoServiceProvider(int keySize)
        {
            // keySize is in bits, and the provider's key pair has that size.
            Rsa = new RSACryptoServiceProvider(keySize);
        }

        internal XRSACryptoServiceProvider(RSACryptoServiceProvider rsa)
        {
            // Adopts a provider made elsewhere together with its key; the wrapper shares that
            // object and does not copy it.
            Rsa = rsa;
        }

        public byte[] Encrypt(byte[] rgb, bool fOAEP)
        {
            return Rsa.Encrypt(rgb, fOAEP);
        }

        public byte[] Decrypt(byte[] rgb, bool fOAEP)
        {
            return Rsa.Decrypt(rgb, fOAEP);
        }

        public byte[] ExportCspBlob(bool includePrivateParameters)
        {
            return Rsa.ExportCspBlob(includePrivateParameters);
        }

        public void ImportCspBlob(byte[] keyBlob)
        {
            Rsa.ImportCspBlob(keyBlob);
        }

        public void ImportParameters(RSAParams parameter)
        {
            // The fields are copied one by one; for a public key only Modulus and Exponent are
            // set, and the private fields stay null.
            Rsa.ImportParameters(new RSAParameters
            {
                D = parameter.D,
                DP = parameter.DP,
                DQ = parameter.DQ,
                Exponent = parameter.Exponent,
                InverseQ = parameter.InverseQ,
                Modulus = parameter.Modulus,
                P = parameter.P,
                Q = parameter.Q
            });
        }

        public RSAParams ExportParameters(bool includePrivateParameters)
        {
            // With includePrivateParameters false the framework leaves D, DP, DQ, InverseQ, P and
            // Q null, and they are copied as null.
            var p = Rsa.ExportParameters(includePrivateParameters);
            return new RSAParams
            {
                D = p.D,
                DP = p.DP,
                DQ = p.DQ,
                Exponent = p.Exponent,
                InverseQ = p.InverseQ,
                Modulus = p.Modulus,
                P = p.P,
                Q = p.Q
            };
        }

        public string SignatureAlgorithm
        {
            get { return Rsa.SignatureAlgorithm; }
        }

        /// <summary>
        /// halg names the hash as CryptoConfig knows it ("SHA256"), or is a HashAlgorithm or its Type.
        /// </summary>
        public byte[] SignData(byte[] buffer, object halg)
        {
            // Both SignData overloads hash the whole buffer, or the stream read to its end, with
            // halg and then sign that hash.
            return Rsa.SignData(buffer, halg);
        }

        public byte[] SignData(Stream stream, object halg)
        {
            return Rsa.SignData(stream, halg);
        }

        public void Clear()
        {
            // Releases the provider's key; the wrapper cannot be used afterwards.
            Rsa.Clear();
        }
    }
}

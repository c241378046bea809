/*
 * Exercises XCryptoManager through the ICryptoManager factory: certificate signing from a PFX made
 * by TestCertificate, RSA key export and import, AES and password-based encryption, and hash and
 * key-derivation results. Where possible, signatures are cross-checked with the framework's own
 * RSA, so the wrapper and the standard algorithms must agree. Each test makes its own certificate
 * or keys.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ZalviRia.Crypto;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using Xunit;

namespace ZalviRia.Tests
{
    public class CryptoManagerTests
    {
        private readonly ICryptoManager _crypto = new XCryptoManager();

        /// <summary>
        /// Reads only the public key out of the PFX, so signatures can be checked without going
        /// through XCryptoManager.
        /// </summary>
        private static RSA PublicKey(string pfx)
        {
            return (RSA)new X509Certificate2(pfx, "geheim").PublicKey.Key;
        }

        [Fact]
        public async Task CertificateSignaturesVerifyWithItsPublicKey()
        {
            string pfx = TestCertificate.CreatePfx("geheim");
            IX509Certificate certificate = _crypto.GetX509Certificate(pfx);
            // The password must be set before signing; a wrong one makes Sign throw, as
            // AWrongCertificatePasswordFails shows.
            certificate.SetPassword("geheim");

            byte[] signature = certificate.Sign("challenge 4711");
            Assert.True(certificate.VerifySignature("challenge 4711", signature));
            // A single changed character must fail, so the signature covers the whole text.
            Assert.False(certificate.VerifySignature("challenge 4712", signature));
            Assert.Equal("CN=Muster", certificate.GetSubjectName());

            ICryptoService service = _crypto.GetCryptoService();
            byte[] orderSignature = service.Sign(pfx, "geheim", "<H3KRequestOrderData/>");
            // The order signature must be RSA PKCS#1 v1.5 with SHA-256 over the UTF-8 bytes; any
            // other hash, padding or text encoding fails this check.
            Assert.True(PublicKey(pfx).VerifyData(Encoding.UTF8.GetBytes("<H3KRequestOrderData/>"), orderSignature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            string challengeSignature = await service.SignChallenge("nonce-1", File.ReadAllBytes(pfx), "geheim");
            // SignChallenge takes the PFX as raw bytes and returns Base64, which is decoded and
            // checked against the same certificate.
            Assert.True(certificate.VerifySignature("nonce-1", Convert.FromBase64String(challengeSignature)));

            // The key kept for EBICS is the certificate's private key.
            IRSACryptoServiceProvider key = _crypto.GetRsaCryptoServiceProvider(2048);
            // The blob is imported into a fresh 2048-bit provider, and its SHA256 signature must
            // be accepted by the certificate, which only holds if the blob carries the
            // certificate's private key.
            key.ImportCspBlob(Convert.FromBase64String(certificate.GetBazoogaString()));
            Assert.True(certificate.VerifySignature("abc", key.SignData(Encoding.UTF8.GetBytes("abc"), "SHA256")));
        }

        [Fact]
        public void AWrongCertificatePasswordFails()
        {
            string pfx = TestCertificate.CreatePfx("geheim");
            IX509Certificate certificate = _crypto.GetX509Certificate(pfx);
            certificate.SetPassword("falsch");
            Assert.ThrowsAny<CryptographicException>(() => certificate.Sign("challenge"));
        }

        [Fact]
        public void RsaKeysSurviveTheirBlobAndDecryptWhatTheyEncrypt()
        {
            IRSACryptoServiceProvider key = _crypto.GetRsaCryptoServiceProvider(1024);
            IRSACryptoServiceProvider restored = _crypto.GetRsaCryptoServiceProvider(1024);
            // Exporting with true includes the private part, which the restored copy needs in
            // order to decrypt.
            restored.ImportCspBlob(key.ExportCspBlob(true));
            IRSACryptoServiceProvider publicOnly = _crypto.GetRsaCryptoServiceProvider(1024);
            // Only the modulus and exponent are copied, so publicOnly holds just the public half
            // and serves only to encrypt.
            publicOnly.ImportParameters(new RSAParams { Modulus = key.ExportParameters(false).Modulus, Exponent = key.ExportParameters(false).Exponent });

            byte[] transactionKey = _crypto.GetRandomNumberGenerator().GetBytes(16);
            // Encrypting with the public copy and decrypting with the restored one shows that both
            // halves survived; the 16 random bytes are the size of an AES-128 key.
            Assert.Equal(transactionKey, restored.Decrypt(publicOnly.Encrypt(transactionKey, false), false));
        }

        [Fact]
        public void AesDecryptsWithTheKeyIvAndPaddingItEncryptedWith()
        {
            IAES sender = _crypto.Aes();
            sender.GenerateKey();
            sender.IV = new byte[16];
            // ISO 10126 padding ends in random filler, so the receiver needs the same mode, and
            // the same key and IV, to strip it.
            sender.Padding = XPaddingMode.ISO10126;
            byte[] plain = Encoding.UTF8.GetBytes("Segment 1 of the order data");
            byte[] cipher = sender.Encrypt(plain);

            IAES receiver = _crypto.Aes();
            receiver.Key = sender.Key;
            receiver.IV = sender.IV;
            receiver.Padding = sender.Padding;
            Assert.Equal(plain, receiver.Decrypt(cipher));

            // The password, salt and iteration count together fix the key. A new cryptographer
            // with the same three values decrypts the secret, and one with another password must
            // fail with a cryptographic error.
            ICryptographer cryptographer = _crypto.GetCryptographer("passwort", "salzsalz", 1000);
            string secret = cryptographer.Encrypt("Bankpasswort");
            Assert.NotEqual("Bankpasswort", secret);
            Assert.Equal("Bankpasswort", _crypto.GetCryptographer("passwort", "salzsalz", 1000).Decrypt(secret));
            Assert.ThrowsAny<CryptographicException>(() => _crypto.GetCryptographer("anderes", "salzsalz", 1000).Decrypt(secret));
        }

        [Fact]
        public void HashesMatchTheirStandardValues()
        {
            using (ISHA256 sha = _crypto.Sha256())
            {
                // Known-answer check for the SHA-256 digest of "abc", compared as lowercase hex.
                Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Hex(sha.ComputeHash("abc")));
            }
            using (IMD5 md5 = _crypto.Md5())
            {
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Hex(md5.ComputeHash(new MemoryStream(Encoding.ASCII.GetBytes("abc")))));
            }
            // Known-answer check of the derivation with 4096 iterations and 25 output bytes.
            using (IRfc2898DeriveBytes derive = _crypto.Rfc2898DeriveBytes("passwordPASSWORDpassword", Encoding.ASCII.GetBytes("saltSALTsaltSALTsaltSALTsaltSALTsalt"), 4096))
            {
                Assert.Equal("3d2eec4fe41c849b80c8d83662c0e44a8b291a964cf2f07038", Hex(derive.GetBytes(25)));
            }
        }

        private static string Hex(byte[] bytes)
        {
            // Two lowercase hex digits per byte; for example 0x0A gives "0a", matching the
            // expected strings.
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}

/*
 * Drives XEbicsManager's response parsing with bank responses assembled in the test. A fresh bank
 * authentication key signs each response, and a fresh client encryption key receives the
 * RSA-encrypted transaction key. EncryptionInfo wraps the key, EncryptOrderData the payload and
 * Segment the signed envelope. Parse feeds one segment at a time into the same manager, so state
 * kept between segments is tested too. Also covered are refusing tampered or foreign-signed
 * responses and reading the bank keys out of an HPB response.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ZalviRia.Crypto;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;
using Xunit;

namespace ZalviRia.Tests
{
    /// <summary>
    /// Bank responses built here as an EBICS bank would: order data compressed, AES-encrypted with
    /// a transaction key that is RSA-encrypted for the client's encryption key, and the response
    /// signed with the bank's authentication key.
    /// </summary>
    public class EbicsManagerTests
    {
        /// <summary>
        /// The same namespace goes into the built responses and into every parse call, so the two
        /// must match.
        /// </summary>
        private const string Ns = "urn:org:ebics:H004";
        private readonly ICryptoManager _crypto = new XCryptoManager();
        private readonly IRSACryptoServiceProvider _bankAuth;
        private readonly IRSACryptoServiceProvider _clientCrypt;
        /// <summary>
        /// One transaction key per test instance, shared by EncryptionInfo and EncryptOrderData so
        /// the manager can decrypt what they build.
        /// </summary>
        private readonly byte[] _transactionKey;

        public EbicsManagerTests()
        {
            _bankAuth = _crypto.GetRsaCryptoServiceProvider(2048);
            _clientCrypt = _crypto.GetRsaCryptoServiceProvider(2048);
            _transactionKey = _crypto.GetRandomNumberGenerator().GetBytes(16);
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Hex of the client's public modulus with leading zero pairs kept; only the digest input
        /// trims them.
        /// </summary>
        private string ClientModulusHex { get { return Hex(_clientCrypt.ExportParameters(false).Modulus); } }
        private string ClientExponentHex { get { return Hex(_clientCrypt.ExportParameters(false).Exponent); } }

        private string EncryptionInfo()
        {
            string keyDigest;
            using (var sha = SHA256.Create())
            {
                // The key digest is the hex exponent, a space and the hex modulus, each without
                // leading zeros, hashed with SHA-256 and then Base64-encoded. For exponent bytes
                // 01 00 01 the text starts with "10001 ".
                keyDigest = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(ClientExponentHex.TrimStart('0') + " " + ClientModulusHex.TrimStart('0'))));
            }
            var publicKey = _crypto.GetRsaCryptoServiceProvider(2048);
            // A copy holding only the public half encrypts the transaction key, as the bank would
            // without the client's private key.
            publicKey.ImportParameters(_clientCrypt.ExportParameters(false));
            return "<DataEncryptionInfo authenticate=\"true\"><EncryptionPubKeyDigest Version=\"E002\" Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha256\">"
                + keyDigest + "</EncryptionPubKeyDigest><TransactionKey>" + Convert.ToBase64String(publicKey.Encrypt(_transactionKey, false)) + "</TransactionKey></DataEncryptionInfo>";
        }

        /// <summary>
        /// zlib (header 78 9C, then deflate), then AES-CBC with a zero IV and ANSI X9.23 padding.
        /// </summary>
        private string EncryptOrderData(byte[] orderData)
        {
            // Only the two zlib header bytes are written before the raw deflate data, and nothing
            // is written after the deflate stream.
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            // leaveOpen true keeps zlib usable after the deflate stream is disposed. Disposing
            // flushes the final block, so ToArray must come after this using block.
            using (var deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
            {
                deflate.Write(orderData, 0, orderData.Length);
            }
            IAES aes = _crypto.Aes();
            aes.Key = _transactionKey;
            aes.IV = new byte[16];
            // X9.23 padding fills with zero bytes and a final count byte, which the manager has to
            // strip after decrypting.
            aes.Padding = XPaddingMode.ANSIX923;
            return Convert.ToBase64String(aes.Encrypt(zlib.ToArray()));
        }

        private string Segment(int number, bool last, string phase, string bodyContent)
        {
            // TransactionID and NumSegments are fixed; only the phase, segment number and
            // lastSegment flag change between calls.
            string response = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ebicsResponse xmlns=\"" + Ns + "\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Version=\"H004\" Revision=\"1\">"
                + "<header authenticate=\"true\"><static><TransactionID>7D8E9F</TransactionID><NumSegments>2</NumSegments></static>"
                + "<mutable><TransactionPhase>" + phase + "</TransactionPhase><SegmentNumber lastSegment=\"" + (last ? "true" : "false") + "\">" + number + "</SegmentNumber>"
                + "<ReturnCode>000000</ReturnCode><ReportText>[EBICS_OK] OK</ReportText></mutable></header>"
                + "<body><DataTransfer>" + bodyContent + "</DataTransfer><ReturnCode authenticate=\"true\">000000</ReturnCode></body></ebicsResponse>";
            // The response string is passed both as input and by ref as output, so after the call
            // it holds the document signed with the bank's private authentication key.
            _crypto.GetCryptoService().SignXmlWithMultipleFragments(false, Ns, _bankAuth, response, ref response);
            return response;
        }

        /// <summary>
        /// Wraps ParseDownloadEbicsResponse with a fixed host ID and encoding, the public exponent
        /// and modulus taken from bankAuth, and the client key pair for decryption. Passing a
        /// bankAuth other than the signer makes verification fail. signProof is by ref so its value
        /// can be inspected after each call, and the returned int is the parse result.
        /// </summary>
        private int Parse(IXEbicsManager ebics, string response, IRSACryptoServiceProvider bankAuth, out string orderData, out bool last, ref string signProof)
        {
            string headerCode = null, reportText = null, bodyCode = null, transactionId = null, phase = null;
            int numSegments = 0, segment = 0;
            last = false;
            orderData = null;
            RSAParams bank = bankAuth.ExportParameters(false);
            return ebics.ParseDownloadEbicsResponse(response, Ns, "ISO-8859-1", "EBIXHOST", bank.Exponent, bank.Modulus, ClientModulusHex, ClientExponentHex, _clientCrypt,
                ref headerCode, ref reportText, ref bodyCode, ref transactionId, ref phase, ref numSegments, ref segment, ref last, ref orderData, ref signProof);
        }

        [Fact]
        public void ASegmentedDownloadIsVerifiedDecryptedAndInflated()
        {
            string statement = "<?xml version=\"1.0\"?><Document>Umsatz Zürich</Document>";
            // The statement holds a non-ASCII letter and is encoded as ISO-8859-1, the encoding
            // handed to the parser, so a wrong decoding would change the text.
            string cipher = EncryptOrderData(Encoding.GetEncoding("ISO-8859-1").GetBytes(statement));
            // The Base64 text is split in the middle, for example 90 characters into 45 and 45, so
            // the halves need not be valid Base64 on their own.
            int half = cipher.Length / 2;
            string first = Segment(1, false, "Initialisation", EncryptionInfo() + "<OrderData>" + cipher.Substring(0, half) + "</OrderData>");
            // A namespace declared outside the signature's ancestors is not part of its SignedInfo.
            string second = Segment(2, true, "Transfer", "<OrderData>" + cipher.Substring(half) + "</OrderData>")
                .Replace("<DataTransfer>", "<DataTransfer xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
            var ebics = new XEbicsManager();
            string signProof = null;

            // The first segment carries DataEncryptionInfo. The call must return 0 while the order
            // data stays empty until the last segment.
            Assert.Equal(0, Parse(ebics, first, _bankAuth, out string orderData, out bool last, ref signProof));
            Assert.False(last);
            Assert.Equal(string.Empty, orderData);
            // The same manager instance is used again, and this segment has no DataEncryptionInfo,
            // so decryption depends on what the first call kept.
            Parse(ebics, second, _bankAuth, out orderData, out last, ref signProof);
            Assert.True(last);
            Assert.Equal(statement, orderData);
            // signProof was null before the calls and is empty after both verified, with no
            // failure text.
            Assert.Equal(string.Empty, signProof);
        }

        [Fact]
        public void AChangedResponseOrOneSignedByAnotherKeyIsRefused()
        {
            // A single segment with one byte of order data; this test is only about the signature.
            string response = Segment(1, true, "Initialisation", EncryptionInfo() + "<OrderData>" + EncryptOrderData(new byte[] { 65 }) + "</OrderData>");
            string signProof = string.Empty;

            // A signed header value changed after signing must be reported as a digest mismatch.
            string changed = response.Replace("<NumSegments>2<", "<NumSegments>3<");
            var error = Assert.Throws<Exception>(() => Parse(new XEbicsManager(), changed, _bankAuth, out string data, out bool last, ref signProof));
            Assert.Equal("Wrong DigestValue", error.Message);

            // The untouched response is checked against a fresh key that did not sign it. The
            // failure is then on the signature value, and signProof receives the SignedInfo text.
            error = Assert.Throws<Exception>(() => Parse(new XEbicsManager(), response, _crypto.GetRsaCryptoServiceProvider(2048), out string data, out bool last, ref signProof));
            Assert.Equal("Wrong SignatureValue", error.Message);
            Assert.Contains("SignedInfo", signProof);
        }

        [Fact]
        public void TheBankKeysComeOutOfAnHpbResponse()
        {
            // The order data of an HPB response: the bank's authentication and encryption keys
            // with their versions, and the host ID. The Base64 key values must come out exactly as
            // written.
            string keys = "<HPBResponseOrderData xmlns=\"" + Ns + "\" xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\">"
                + "<AuthenticationPubKeyInfo><PubKeyValue><ds:RSAKeyValue><ds:Modulus>QXV0aA==</ds:Modulus><ds:Exponent>AQAB</ds:Exponent></ds:RSAKeyValue></PubKeyValue><AuthenticationVersion>X002</AuthenticationVersion></AuthenticationPubKeyInfo>"
                + "<EncryptionPubKeyInfo><PubKeyValue><ds:RSAKeyValue><ds:Modulus>Q3J5cHQ=</ds:Modulus><ds:Exponent>AQAB</ds:Exponent></ds:RSAKeyValue></PubKeyValue><EncryptionVersion>E002</EncryptionVersion></EncryptionPubKeyInfo>"
                + "<HostID>EBIXHOST</HostID></HPBResponseOrderData>";
            // This key management response carries no signature, so only the client key is needed
            // to decrypt it.
            string response = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ebicsKeyManagementResponse xmlns=\"" + Ns + "\" Version=\"H004\" Revision=\"1\">"
                + "<header authenticate=\"true\"><static/><mutable><ReturnCode>000000</ReturnCode><ReportText>[EBICS_OK] OK</ReportText></mutable></header>"
                + "<body><DataTransfer>" + EncryptionInfo() + "<OrderData>" + EncryptOrderData(Encoding.UTF8.GetBytes(keys)) + "</OrderData></DataTransfer>"
                + "<ReturnCode authenticate=\"true\">000000</ReturnCode></body></ebicsKeyManagementResponse>";

            // fragment receives the decrypted and inflated order data, and the other outputs are
            // read out of it.
            new XEbicsManager().ParseEbicsKeyManagementResponse(response, Ns, ClientModulusHex, ClientExponentHex, _clientCrypt,
                out string fragment, out string hostId, out string modulusAuth, out string exponentAuth, out string versionAuth,
                out string modulusCrypt, out string exponentCrypt, out string versionCrypt, out bool accepted, out DateTime received, out DateTime? acceptedAt);

            Assert.Equal(keys, fragment);
            Assert.Equal("EBIXHOST", hostId);
            Assert.Equal(new[] { "QXV0aA==", "AQAB", "X002", "Q3J5cHQ=", "AQAB", "E002" }, new[] { modulusAuth, exponentAuth, versionAuth, modulusCrypt, exponentCrypt, versionCrypt });
            // Nothing in this response marks the keys as accepted, so accepted is false and
            // acceptedAt is null.
            Assert.False(accepted);
            Assert.Null(acceptedAt);
        }
    }
}

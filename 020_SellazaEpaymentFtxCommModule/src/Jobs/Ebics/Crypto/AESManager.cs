using System;
using System.Linq;
using Ionic.Zlib;
using Sellaza.Epayment.Ftx.CommModule.Contracts.Common.Crypto;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.Ebics.Crypto
{
    /// <summary>
    /// E002 encryption of order data: one AES-128 transaction key per order (IV all zero,
    /// ISO 10126 padding), which goes to the bank RSA-encrypted (PKCS#1 v1.5) for its encryption
    /// key. The signature data and every segment of the order data use the same transaction key.
    /// </summary>
    public class AESManager
    {
        private readonly ICryptoManager _cryptoManager;

        public IAES TransactionKey { get; private set; }

        public AESManager(ICryptoManager cryptoManager)
        {
            _cryptoManager = cryptoManager;
            TransactionKey = cryptoManager.Aes();
            TransactionKey.Key = cryptoManager.GetRandomNumberGenerator().GetBytes(16);
            TransactionKey.IV = new byte[16];
            TransactionKey.Padding = XPaddingMode.ISO10126;
        }

        /// <summary>
        /// Compresses and encrypts the text with the transaction key, and encrypts that key for the
        /// bank's public encryption key (exponent and modulus in Base64).
        /// </summary>
        public AESResponse Encrypt(string plainText, string bankExponentB64, string bankModulusB64)
        {
            byte[] exponent = Convert.FromBase64String(bankExponentB64);
            byte[] modulus = Convert.FromBase64String(bankModulusB64);
            // A leading zero sign byte (257 or 129 bytes) is not part of a 2048- or 1024-bit modulus.
            if (modulus[0] == 0 && (modulus.Length == 257 || modulus.Length == 129))
                modulus = modulus.Skip(1).ToArray();

            IRSACryptoServiceProvider bankKey = _cryptoManager.GetRsaCryptoServiceProvider(modulus.Length * 8);
            bankKey.ImportParameters(new RSAParams { Exponent = exponent, Modulus = modulus });

            return new AESResponse
            {
                Key = TransactionKey.Key,
                IV = TransactionKey.IV,
                CipherB64 = Convert.ToBase64String(TransactionKey.Encrypt(ZlibStream.CompressString(plainText))),
                EncryptionDigestB64 = Convert.ToBase64String(KeyHandling.PublicKeyHash(_cryptoManager, exponent, modulus)),
                TransactionKeyB64 = Convert.ToBase64String(bankKey.Encrypt(TransactionKey.Key, false))
            };
        }
    }
}

/*
 * Keeps one platform Aes object for the instance's whole life. Key, IV and Padding read and write
 * it directly, and each Encrypt or Decrypt makes a new transform from the values set at that
 * moment, so a change applies from the next call on.
 */
using System;
using System.Security.Cryptography;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace ZalviRia.Crypto
{
    /// <summary>
    /// AES in CBC mode; a new instance has a random key and IV and PKCS7 padding. XPaddingMode maps
    /// to PaddingMode by name.
    /// </summary>
    public class XAES : IAES
    {
        private readonly Aes _aes = System.Security.Cryptography.Aes.Create();

        public byte[] IV
        {
            get { return _aes.IV; }
            set { _aes.IV = value; }
        }

        public byte[] Key
        {
            get { return _aes.Key; }
            set { _aes.Key = value; }
        }

        public XPaddingMode Padding
        {
            // The mapping works by member name in both directions; a name that the other enum
            // lacks makes Enum.Parse throw.
            get { return (XPaddingMode)Enum.Parse(typeof(XPaddingMode), _aes.Padding.ToString()); }
            set { _aes.Padding = (PaddingMode)Enum.Parse(typeof(PaddingMode), value.ToString()); }
        }

        public void GenerateKey()
        {
            // Only the key is replaced; the IV stays as it was.
            _aes.GenerateKey();
        }

        public byte[] Encrypt(byte[] plainText)
        {
            using (var encryptor = _aes.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(plainText, 0, plainText.Length);
            }
        }

        public byte[] Decrypt(byte[] dataToDecrypt)
        {
            using (var decryptor = _aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(dataToDecrypt, 0, dataToDecrypt.Length);
            }
        }
    }
}

using System;
using System.Security.Cryptography;
using System.Text;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Crypto
{
    /// <summary>
    /// AES in CBC mode. With a password the key and IV come from PBKDF2 over password and salt, so
    /// any cryptographer made with the same three values decrypts; without one a random key and IV
    /// live only as long as this instance. Strings travel as UTF-8 inside Base64.
    /// </summary>
    public class XCryptographer : ICryptographer
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public XCryptographer()
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            {
                _key = aes.Key;
                _iv = aes.IV;
            }
        }

        public XCryptographer(string password, string salt, int iterationCount)
        {
            using (var derive = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt), iterationCount))
            {
                _key = derive.GetBytes(32);
                _iv = derive.GetBytes(16);
            }
        }

        public byte[] Encrypt(byte[] dataToEncrypt)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var encryptor = aes.CreateEncryptor(_key, _iv))
            {
                return encryptor.TransformFinalBlock(dataToEncrypt, 0, dataToEncrypt.Length);
            }
        }

        public string Encrypt(string dataToEncrypt)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(dataToEncrypt)));
        }

        public byte[] Decrypt(byte[] dataToDecrypt)
        {
            using (var aes = System.Security.Cryptography.Aes.Create())
            using (var decryptor = aes.CreateDecryptor(_key, _iv))
            {
                return decryptor.TransformFinalBlock(dataToDecrypt, 0, dataToDecrypt.Length);
            }
        }

        public string Decrypt(string dataToDecrypt)
        {
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(dataToDecrypt)));
        }
    }
}

using System.Security.Cryptography;
using System.Text;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Crypto
{
    /// <summary>
    /// SHA-256 over the string's ASCII bytes, the form in which EBICS hashes its key strings.
    /// </summary>
    public class XSHA256 : ISHA256
    {
        private readonly SHA256 _sha = SHA256.Create();

        public byte[] ComputeHash(string string2Hash)
        {
            return _sha.ComputeHash(Encoding.ASCII.GetBytes(string2Hash));
        }

        public void Dispose()
        {
            _sha.Dispose();
        }
    }
}

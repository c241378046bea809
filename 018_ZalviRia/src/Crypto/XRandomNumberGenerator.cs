using System.Security.Cryptography;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Crypto
{
    /// <summary>
    /// Cryptographically strong random bytes.
    /// </summary>
    public class XRandomNumberGenerator : IRandomNumberGenerator
    {
        public byte[] GetBytes(int arrLenght)
        {
            var bytes = new byte[arrLenght];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}

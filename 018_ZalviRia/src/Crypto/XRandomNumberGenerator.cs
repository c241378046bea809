/*
 * Each GetBytes call makes and disposes its own generator and fills a new array of arrLength
 * bytes; zero gives an empty array and a negative length throws.
 */
using System.Security.Cryptography;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Crypto
{
    /// <summary>
    /// Cryptographically strong random bytes.
    /// </summary>
    public class XRandomNumberGenerator : IRandomNumberGenerator
    {
        public byte[] GetBytes(int arrLength)
        {
            var bytes = new byte[arrLength];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}

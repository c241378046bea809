/*
 * Holds one MD5 instance that hashes a stream read to its end; after Dispose the instance cannot
 * hash again.
 */
using System.IO;
using System.Security.Cryptography;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Crypto
{
    public class XMD5 : IMD5
    {
        private readonly MD5 _md5 = MD5.Create();

        public byte[] ComputeHash(Stream inputStream)
        {
            return _md5.ComputeHash(inputStream);
        }

        public void Dispose()
        {
            _md5.Dispose();
        }
    }
}

/*
 * Adapts a framework Rfc2898DeriveBytes that the crypto manager builds, which is why the
 * constructor is internal. GetBytes continues the key stream from where the previous call stopped;
 * Reset starts it over, and so does setting Salt or IterationCount.
 */
using System.Security.Cryptography;
using ZalviRia.ServiceContracts;

namespace ZalviRia.Crypto
{
    /// <summary>
    /// PBKDF2 (HMAC-SHA1) over the framework's Rfc2898DeriveBytes.
    /// </summary>
    public class XRfc2898DeriveBytes : IRfc2898DeriveBytes
    {
        private readonly Rfc2898DeriveBytes _derive;

        internal XRfc2898DeriveBytes(Rfc2898DeriveBytes derive)
        {
            _derive = derive;
        }

        public int IterationCount
        {
            get { return _derive.IterationCount; }
            set { _derive.IterationCount = value; }
        }

        public byte[] Salt
        {
            get { return _derive.Salt; }
            set { _derive.Salt = value; }
        }

        public byte[] GetBytes(int cb)
        {
            return _derive.GetBytes(cb);
        }

        public void Reset()
        {
            _derive.Reset();
        }

        public void Dispose()
        {
            _derive.Dispose();
        }
    }
}

using ZalviRia.Crypto;

namespace NorviVo
{
    /// <summary>
    /// A certificate file the user picked (the public key, e.g. a .cer file); 018's
    /// XX509Certificate reads it.
    /// </summary>
    class ClassCertificate1 : XX509Certificate
    {
        public ClassCertificate1(string filename) : base(filename, null)
        {
        }
    }
}

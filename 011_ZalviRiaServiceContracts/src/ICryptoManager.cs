/*
 * Acts as a factory for crypto helpers: each method hands back one interface instance, such as a
 * hasher, AES, RSA, a PBKDF2 deriver, a random generator, a certificate or the signing service.
 */
namespace ZalviRia.ServiceContracts
{
    public interface ICryptoManager
    {
        ICryptographer GetCryptographer();
        /// <summary>
        /// Builds a cryptographer keyed from a password, a salt and an iteration count instead of
        /// the parameterless default.
        /// </summary>
        ICryptographer GetCryptographer(string password, string salt, int iterationCount);
        IRSACryptoServiceProvider GetRsaCryptoServiceProvider(int keySize);
        IRandomNumberGenerator GetRandomNumberGenerator();
        ISHA256 Sha256();
        IMD5 Md5();
        IAES Aes();
        /// <summary>
        /// The overloads differ in whether salt bytes or only a salt size are given, and in whether
        /// an iteration count is set.
        /// </summary>
        IRfc2898DeriveBytes Rfc2898DeriveBytes(byte[] password, byte[] salt, int iterations);
        IRfc2898DeriveBytes Rfc2898DeriveBytes(string password, byte[] salt);
        IRfc2898DeriveBytes Rfc2898DeriveBytes(string password, byte[] salt, int iterations);
        IRfc2898DeriveBytes Rfc2898DeriveBytes(string password, int saltSize);
        IRfc2898DeriveBytes Rfc2898DeriveBytes(string password, int saltSize, int iterations);
        ICryptoService GetCryptoService();
        IX509Certificate GetX509Certificate(string filename);
        IX509Certificate GetX509Certificate(string filename, string certBase64RawData);
    }
}

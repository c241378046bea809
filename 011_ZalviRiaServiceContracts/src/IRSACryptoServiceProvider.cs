/*
 * Wraps an RSA key that can be imported or exported as a CSP blob or as RSAParams. The key is then
 * used to encrypt, decrypt or sign a buffer or stream.
 */
namespace ZalviRia.ServiceContracts
{
    using ZalviRia.ServiceContracts.Data;

    public interface IRSACryptoServiceProvider
    {
        byte[] Encrypt(byte[] rgb, bool fOAEP);
        byte[] Decrypt(byte[] rgb, bool fOAEP);
        byte[] ExportCspBlob(bool includePrivateParameters);
        void ImportCspBlob(byte[] keyBlob);
        void ImportParameters(RSAParams parameter);
        RSAParams ExportParameters(bool includePrivateParameters);
        string SignatureAlgorithm { get; }
        byte[] SignData(byte[] buffer, object halg);
        byte[] SignData(System.IO.Stream stream, object halg);
        void Clear();
    }
}

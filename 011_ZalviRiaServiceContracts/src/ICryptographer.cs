/*
 * Pairs Encrypt and Decrypt, each with a byte-array and a string overload.
 */
namespace ZalviRia.ServiceContracts
{
    public interface ICryptographer
    {
        byte[] Encrypt(byte[] dataToEncrypt);

        string Encrypt(string dataToEncrypt);

        byte[] Decrypt(byte[] dataToDecrypt);

        string Decrypt(string dataToDecrypt);
    }
}

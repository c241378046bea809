/*
 * Declares an AES cipher whose Key, IV and Padding properties drive Encrypt and Decrypt.
 * GenerateKey supplies a key.
 */
namespace ZalviRia.ServiceContracts
{
    using ZalviRia.ServiceContracts.Data;

    public interface IAES
    {
        byte[] IV { get; set; }
        byte[] Key { get; set; }
        XPaddingMode Padding { get; set; }

        void GenerateKey();
        byte[] Encrypt(byte[] plainText);
        byte[] Decrypt(byte[] dataToDecrypt);
    }
}

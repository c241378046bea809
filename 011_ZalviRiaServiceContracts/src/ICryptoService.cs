/*
 * Signs data with a private key. A challenge string is signed with a certificate taken from a file
 * or from bytes, order data with a key file, and XML fragments or file signature documents with an
 * RSA provider.
 */
namespace ZalviRia.ServiceContracts
{
    using System.Threading.Tasks;
    using ZalviRia.ServiceContracts.Data;

    public interface ICryptoService
    {
        Task<string> SignChallenge(string challengeString, string certFile, string certPwd);

        Task<string> SignChallenge(string challengeString, byte[] data, string certPwd);

        byte[] Sign(
            string privateKeyFile,
            string privateKeyFilePwd,
            string orderData);

        /// <summary>
        /// Because targetString is passed by ref, the result is written back into the caller's
        /// variable.
        /// </summary>
        void SignXmlWithMultipleFragments(
            bool oldNodeCheck,
            string signedInfoXmlNs,
            IRSACryptoServiceProvider key,
            string sourceString,
            ref string targetString);

        string GetFileSignatureDataDoc(string toSignFilename, string partnerId, string userId, IRSACryptoServiceProvider key);
    }
}

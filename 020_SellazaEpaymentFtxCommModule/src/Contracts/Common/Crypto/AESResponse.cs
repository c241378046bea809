namespace Sellaza.Epayment.Ftx.CommModule.Contracts.Common.Crypto
{
    /// <summary>
    /// AES output: the raw key and IV bytes plus the cipher, encryption digest and transaction key
    /// as B64-named strings.
    /// </summary>
    public class AESResponse
    {
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
        public string CipherB64 { get; set; }
        public string EncryptionDigestB64 { get; set; }
        public string TransactionKeyB64 { get; set; }
    }
}

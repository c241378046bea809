namespace Sellaza.Epayment.Ftx.CommModule.Contracts.Common.Crypto
{
    /// <summary>
    /// Key and IV byte arrays for one AES transaction key.
    /// </summary>
    public class TransactionKeyAES
    {
        public byte[] Key { get; set; }
        public byte[] IV { get; set; }
    }
}

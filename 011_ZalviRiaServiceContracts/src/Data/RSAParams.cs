/*
 * Carries RSA key parts as byte arrays; IRSACryptoServiceProvider takes them in through
 * ImportParameters and gives them out through ExportParameters.
 */
namespace ZalviRia.ServiceContracts.Data
{
    public class RSAParams
    {
        public byte[] D { get; set; }
        public byte[] DP { get; set; }
        public byte[] DQ { get; set; }
        public byte[] Exponent { get; set; }
        public byte[] InverseQ { get; set; }
        public byte[] Modulus { get; set; }
        public byte[] P { get; set; }
        public byte[] Q { get; set; }
    }
}

/*
 * Plain holder of certificate-login inputs: contract ID, passwords, language, a P12File value with
 * its password, CodeA, CodeB and the user agent, all without checks or masking.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking.Login.Cert
{
    public class LoginCertRequest
    {
        public string ContractId { get; set; }

        public string Password { get; set; }

        public string InitialPassword { get; set; }

        public string LanguageCode { get; set; }

        public string P12File { get; set; }

        public string P12Password { get; set; }

        public string CodeA { get; set; }

        public string CodeB { get; set; }

        public string UserAgent { get; set; }

    }
}

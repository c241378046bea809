/*
 * Adds an OTP position, a list id and a security token to the base login result.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis
{
    public class CyberIbisLoginResult : BaseLoginResult
    {
        public int OtpPosition { get; set; }
        public int ListId { get; set; }
        public string SecurityToken { get; set; }
    }
}

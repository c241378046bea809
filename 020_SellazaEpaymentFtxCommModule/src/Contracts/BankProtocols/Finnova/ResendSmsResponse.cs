/*
 * Answer to an SMS resend: a Result plus status and error message.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    public class ResendSmsResponse
    {
        public Result Result { get; set; }
        public string Status { get; set; }
        public string ErrMsg { get; set; }
    }
}

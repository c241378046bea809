/*
 * Finnova password-change answer: a Result plus the status, error message and info message
 * strings.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    public class ChangePasswordResponse
    {
        public Result Result { get; set; }
        public string Status { get; set; }
        public string ErrMsg { get; set; }
        public string InfoMsg { get; set; }
    }
}

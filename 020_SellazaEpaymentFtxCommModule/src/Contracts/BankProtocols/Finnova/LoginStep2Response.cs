/*
 * Answer to the second Finnova login step: a Result plus status and error message strings.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    public class LoginStep2Response
    {
        public Result Result { get; set; }
        public string Status { get; set; }
        public string ErrMsg { get; set; }
    }
}

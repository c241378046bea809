/*
 * Finnova download answer: a Result plus the status and error message strings.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    public class FinnovaDownloadResponse
    {
        public Result Result { get; set; }
        public string Status { get; set; }
        public string ErrMsg { get; set; }
    }
}

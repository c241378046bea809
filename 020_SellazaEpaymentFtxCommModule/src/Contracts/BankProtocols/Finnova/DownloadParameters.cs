/*
 * Finnova download settings: the Initial940LoadDays count and a contract number.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Finnova
{
    public class DownloadParameters
    {
        public int Initial940LoadDays { get; set; }
        public string ContractNumber { get; set; }
    }
}

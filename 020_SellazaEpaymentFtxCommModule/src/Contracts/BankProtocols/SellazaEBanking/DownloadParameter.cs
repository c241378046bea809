/*
 * Plain holder of download settings: a type value, start and end dates as unchecked text, and a
 * flag for using those dates.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.SellazaEBanking
{
    public class DownloadParameter
    {
        public bool UseStartEndDate { get; set; }

        public string TypeValue { get; set; }

        public string StartDate { get; set; }

        public string EndDate { get; set; }
    }
}

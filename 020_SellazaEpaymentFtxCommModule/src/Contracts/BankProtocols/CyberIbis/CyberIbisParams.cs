/*
 * CyberIbis connection settings: bank id, name, short name, URL and CyberIbisId, added to the
 * inherited proxy and user-agent fields.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis
{
    public class CyberIbisParams : SellazaParams
    {
        public int BankId { get; set; }
        public string BankName { get; set; }
        public string ShortName { get; set; }
        public string Url { get; set; }
        public int CyberIbisId { get; set; }
    }
}

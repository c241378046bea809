/*
 * Holds three challenge strings as plain properties with no serialization attributes.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Login.OfflineReader
{
    public class Challenge
    {
        public string Challenge1 { get; set; }
        public string Challenge2 { get; set; }
        public string Challenge3 { get; set; }
    }
}

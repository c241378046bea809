/*
 * One BESR file list entry: amount, date range, name and order count as raw strings, plus the
 * UBS_BESRID identifying it.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.Besr
{
    public class UBS_BESRINFO
    {
        public string TRNAMT { get; set; }
        public string DTSTART { get; set; }
        public string DTEND { get; set; }
        public string UBS_BESRNAME { get; set; }
        public string UBS_NUMBEROFORDERS { get; set; }
        public UBS_BESRID UBS_BESRID { get; set; }
    }
}

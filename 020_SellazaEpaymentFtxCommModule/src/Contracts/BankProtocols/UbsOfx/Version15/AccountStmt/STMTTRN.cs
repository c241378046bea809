/*
 * Plain data holders for one OFX 1.5 statement transaction and its detail items. Every amount and
 * date is kept as the raw string from the message.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt
{
    public class STMTTRN
    {
        public string TRNTYPE { get; set; }
        public string DTPOSTED { get; set; }
        public string DTUSER { get; set; }
        public string TRNAMT { get; set; }
        public string BALAMT { get; set; }
        public string FITID { get; set; }
        public string NAME { get; set; }
        public string MEMO { get; set; }
        public string MEMO2 { get; set; }
        /// <summary>
        /// This list is null until it is set, because the class never creates it.
        /// </summary>
        public List<UBS_DETAILITEM> UBS_DETAILITEMLIST { get; set; }
    }
    public class UBS_DETAILITEM
    {
        public string BOOKINGTEXT { get; set; }
        public string FINALAMT { get; set; }
        public string UBS_CURDEF { get; set; }
        public string TRNTYPE { get; set; }
    }
}

/*
 * Groups the BESR file entries for one account with that account's AccountId and BankId.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.Besr
{
    public class BesrFileList
    {

        public string AccountId { get; set; }
        public string BankId { get; set; }
        public List<UBS_BESRINFO> BesrInfoList { get; set; }
    }
}

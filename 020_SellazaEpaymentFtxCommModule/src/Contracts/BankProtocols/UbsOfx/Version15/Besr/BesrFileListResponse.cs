/*
 * Result of a BESR file list request: the outcome in Result and the UBS_BESRINFO entries returned.
 */
using System.Collections.Generic;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.AccountStmt;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.Besr
{
    public class BesrFileListResponse
    {
        public Result Result { get; set; }
        public List<UBS_BESRINFO> BesrInfoList { get; set; }
    }
}

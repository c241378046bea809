/*
 * Extends SessionSharedData with the UbsOfxParams, a SignOnRequest and the AcctInfo account list
 * kept for one session.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class UbsOfxSessionSharedData : SessionSharedData
    {
        public UbsOfxParams UbsOfxParams { get; set; }
        
        public SignOnRequest SignOnRequest { get; set; }
        public List<AcctInfo> AccountList { get; set; }


    }
}

/*
 * Extends SessionSharedData with a list of AccountInfo entries, so session-wide state can carry
 * account details.
 */
using System.Collections.Generic;
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211
{
    public class UbsOfxSessionSharedData : SessionSharedData
    {
        public List<AccountInfo> Accounts { get; set; }
    }
}

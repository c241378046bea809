/*
 * Pairs an outcome Result with a list of AccountInfo entries.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.Accounts.Comm
{
    public class AccountInfoResult
    {
        public Result Result { get; set; }
        public List<AccountInfo> Accounts { get; set; }
    }
}

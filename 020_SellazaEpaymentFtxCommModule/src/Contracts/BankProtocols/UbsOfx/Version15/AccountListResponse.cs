/*
 * Models the parsed account-list reply as plain nested holders. It has a status and a list of
 * accounts, each with a description, four identifier strings and a block with a name and two
 * balances, all kept as text.
 */
using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15
{
    public class AccountListResponse
    {
        public STATUS Status { get; set; }

        public List<AcctInfo> AcctInfoList { get; set; }
    }

    /// <summary>
    /// Pairs a general Result with the reply. The two are set independently of each other.
    /// </summary>
    public class AccountListResult
    {
        public Result Result { get; set; }

        public AccountListResponse Response { get; set; }
    }

    public class AcctInfo
    {
        public string Desc { get; set; }
        public BankAcctInfo BankAcctInfo { get; set; }
    }

    public class BankAcctInfo
    {
        public BankAcctFrom BankAcctFrom { get; set; }
        public UbsBankAccount UbsBankAccount { get; set; }
    }

    public class BankAcctFrom
    {
        public string UbsCurDef { get; set; }
        public string BankId { get; set; }
        public string AcctId { get; set; }
        public string AcctType2 { get; set; }
    }

    public class UbsBankAccount
    {
        public string Name { get; set; }

        public string UbsCurrentBalance { get; set; }

        public string UbsBalOnValueDate { get; set; }
    }


}

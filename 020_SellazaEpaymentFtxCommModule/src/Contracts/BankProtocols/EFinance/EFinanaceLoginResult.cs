using System.Collections.Generic;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EFinance
{
    /// <summary>
    /// Adds the EFinance e-bill accounts to the base login result; NumberOfEbillAccounts is set
    /// separately, not taken from the list's count.
    /// </summary>
    public class EFinanaceLoginResult : BaseLoginResult
    {
        public List<EFinanceEBillAccountData> EBillAccounts { get; set; }
        public int NumberOfEbillAccounts { get; set; }
    }
}

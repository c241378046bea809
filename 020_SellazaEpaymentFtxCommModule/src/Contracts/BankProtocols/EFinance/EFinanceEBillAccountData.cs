namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EFinance
{
    /// <summary>
    /// Id and name of one EFinance e-bill account.
    /// </summary>
    public class EFinanceEBillAccountData
    {
        public string AccountId { get; set; }
        public string AccountName { get; set; }
    }
}

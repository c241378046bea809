namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EFinance
{
    /// <summary>
    /// Result codes of the e-bill download; 0 is success.
    /// </summary>
    public enum ResultCodes
    {
        Ok = 0
    }
}

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco
{
    /// <summary>
    /// Result codes the ESR download checks against; 0 is success.
    /// </summary>
    public enum Errors
    {
        Ok = 0
    }
}

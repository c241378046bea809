namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco
{
    /// <summary>
    /// The credentials dialog of the corporate login. Its value goes where the dialog takes the
    /// login attempt number: 0, a first attempt, which shows the plain prompt for the contract data.
    /// </summary>
    public static class HelpSection
    {
        public const int CorporateLogin = 0;
    }
}

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.UI
{
    /// <summary>
    /// User id, password, contract number and code from a credential dialog, with a cancel flag.
    /// </summary>
    public class UserCredentialResponse
    {
        public bool IsCanceled { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string ContractNumber { get; set; }
        public string Code { get; set; }
    }
}

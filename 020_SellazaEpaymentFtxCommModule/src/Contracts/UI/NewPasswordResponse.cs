namespace Sellaza.Epayment.Ftx.CommModule.Contracts.UI
{
    /// <summary>
    /// Answer to a request for a new password; when IsCanceled is set NewPassword carries no
    /// entered value.
    /// </summary>
    public class NewPasswordResponse
    {
        public bool IsCanceled { get; set; }
        public string NewPassword { get; set; }
    }
}

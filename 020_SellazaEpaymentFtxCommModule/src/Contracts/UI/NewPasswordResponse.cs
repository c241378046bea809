namespace Sellaza.Epayment.Ftx.CommModule.Contracts.UI
{
    /// <summary>
    /// Answer to a request for a new password; when IsCanceled is set Code and NewPassword carry no
    /// entered value. Code is the code entered beside the new password, when the dialog asks for one.
    /// </summary>
    public class NewPasswordResponse
    {
        public bool IsCanceled { get; set; }
        public string Code { get; set; }
        public string NewPassword { get; set; }
    }
}

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.UI
{
    /// <summary>
    /// An entered code string with an IsCanceled flag.
    /// </summary>
    public class CodeResponse
    {
        public bool IsCanceled { get; set; }
        public string Code { get; set; }
    }
}

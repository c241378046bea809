namespace Sellaza.Epayment.Ftx.CommModule.Contracts.UI
{
    /// <summary>
    /// Up to three dialog answers, each with its own semantic string, plus a cancel flag.
    /// </summary>
    public class DialogResponse
    {
        public bool IsCanceled { get; set; }
        public string Response1 { get; set; }
        public string Response2 { get; set; }
        public string Response3 { get; set; }
        public string Response1Semantic { get; set; }
        public string Response2Semantic { get; set; }
        public string Response3Semantic { get; set; }
    }
}

namespace Sellaza.Epayment.Ftx.CommModule.Jobs.UbsOfx.Version211
{
    public static class UbsOfxConstants
    {
        /// <summary>
        /// Readonly, not const, so dependents read the current value at runtime.
        /// </summary>
        public static readonly string URL = "https://ofxch.ubs.com/ofx/2_1_1/";
    }
}

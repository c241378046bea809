namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.PayNet
{
    /// <summary>
    /// IsPayNet is set to true on construction so these values can be told apart from other
    /// SellazaParams.
    /// </summary>
    public class PayNetParams : SellazaParams
    {
        public PayNetParams()
        {
            IsPayNet = true;
        }
        public string Url { get; set; }
        public bool IsPayNet { get; set; }
        public string Password { get; set; }
    }
}

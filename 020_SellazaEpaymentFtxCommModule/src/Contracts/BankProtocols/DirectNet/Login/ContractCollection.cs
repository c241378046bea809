namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login
{
    /// <summary>
    /// One selectable contract; Index is its position.
    /// </summary>
    public class ContractCollection
    {
        public int Index { get; set;}
        public string Alias { get; set;}
        public string Value { get; set;}
    }
}

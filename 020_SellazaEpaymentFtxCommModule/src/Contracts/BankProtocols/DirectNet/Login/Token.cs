/*
 * Holds one token's index, type, value, description and challenge text as plain fields. Index is
 * an int, while the token-selection request sends its index as a string.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login
{
    public class Token
    {
        public int Index { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
        public string TokenChallenge { get; set; }
    }
}

/*
 * Pairs a numeric result code with a TAN string.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Login
{
    public class TanResponse
    {
        public int ResultCode { get; set; }
        public string Tan { get; set; }
    }
}

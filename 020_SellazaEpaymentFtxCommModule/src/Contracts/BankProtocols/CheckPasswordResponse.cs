/*
 * Password-check answer: an array of EvvizaNet LinkResponse items and a challenge string.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    public class CheckPasswordResponse
    {
        public LinkResponse[] link { get; set; }
        public string challenge { get; set; }
    }
}

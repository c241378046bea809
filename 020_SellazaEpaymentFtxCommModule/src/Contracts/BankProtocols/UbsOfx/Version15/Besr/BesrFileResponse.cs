/*
 * Outcome of a BESR file request, plus the UBS_BESRFILE value as a string.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version15.Besr
{
    public class BesrFileResponse
    {
        public Result Result { get; set; }
        public string UBS_BESRFILE { get; set; }

    }
}

/*
 * A numeric result code with a description, used across the protocol responses; ToString quotes
 * both, printing "" for a null description.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols
{
    public class Result
    {
        public int ResultCode { get; set; }
        public string ResultDescription { get; set; }

        public override string ToString()
        {
            return string.Format("ResultCode = \"{0}\" ResultDescription = \"{1}\"", ResultCode, ResultDescription);
        }

    }
}

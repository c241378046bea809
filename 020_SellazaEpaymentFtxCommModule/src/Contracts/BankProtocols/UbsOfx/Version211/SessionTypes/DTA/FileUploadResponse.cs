/*
 * Pairs a Result with the raw XML reply text. The Result is created in the constructor, so it
 * starts non-null.
 */
using Sellaza.Epayment.Ftx.CommModule.Contracts;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.UbsOfx.Version211.SessionTypes.DTA
{
    public class FileUploadResponse
    {
        public FileUploadResponse()
        {
            this.Result = new Result();
        }

        public Result Result { get; set; }
        public string XmlResponse { get; set; }
    }
}

/*
 * Sobaco BESR file download answer; Result is created on construction, while FileContent starts
 * null.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.Sobaco
{
    public class DownloadBesrFileResponse
    {
        public DownloadBesrFileResponse()
        {
            Result = new Result();
        }
        public Result Result { get; set; }
        public string FileContent { get; set; }
    }
}

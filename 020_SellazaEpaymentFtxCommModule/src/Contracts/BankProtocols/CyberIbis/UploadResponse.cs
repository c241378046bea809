/*
 * CyberIbis upload outcome: the request and XML response strings, a Result with code and
 * description, and the upload data string.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.CyberIbis
{
    public class UploadResponse 
    {
        public string Request { get; set; }
        public string XmlResponse { get; set; }
        public Result Result { get; set; }
        public string UploadData { get; set; }
    }
}

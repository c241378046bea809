/*
 * Plain pair of a file name and its content, both held as strings.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files
{
    public class DxFile
    {
        public string Filename { get; set; }
        public string FileContent { get; set; }
    }
}

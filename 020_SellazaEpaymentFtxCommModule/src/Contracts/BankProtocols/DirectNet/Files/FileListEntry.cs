/*
 * Describes one listed file. Every field, including Date and Size, is text, so callers must parse
 * them before comparing.
 */
namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.DirectNet.Files
{
    public class FileListEntry
    {
        public string AccountNumber { get; set; }
        public string Filename { get; set; }
        public string FileStatus { get; set; }
        public string Date { get; set; }
        public string Size { get; set; }
        public string FileId { get; set; }
    }
}

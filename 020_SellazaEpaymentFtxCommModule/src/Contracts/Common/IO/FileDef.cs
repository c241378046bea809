namespace Sellaza.Epayment.Ftx.CommModule.Contracts.Common.IO
{
    /// <summary>
    /// Filename and file extension of file
    /// </summary>
    public class FileDef
    {
        public string FileExtension { get; set; }
        public string FileName { get; set; }
    }
}

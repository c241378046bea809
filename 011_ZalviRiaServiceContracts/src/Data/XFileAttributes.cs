/*
 * Holds one file's name, full name, size, extension and hidden or system flags, as returned by
 * IFileManager.GetDetails.
 */
namespace ZalviRia.ServiceContracts.Data
{
    public class XFileAttributes
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public long Size { get; set; }
        public string Extension { get; set; }
        public bool IsHidden { get; set; }
        public bool IsSystem { get; set; }
    }
}

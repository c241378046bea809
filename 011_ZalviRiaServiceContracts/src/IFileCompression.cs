/*
 * Compresses or uncompresses a source file into a destination path and returns success.
 */
namespace ZalviRia.ServiceContracts
{
    public interface IFileCompression
    {
        bool CompressFile(string sourceFilePath, string dstFilePath);

        bool UncompressFile(string sourceFilePath, string dstFilePath);
    }
}

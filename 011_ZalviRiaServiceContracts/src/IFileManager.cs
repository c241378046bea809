namespace ZalviRia.ServiceContracts
{
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.IO;
    using ZalviRia.ServiceContracts.Data;

    public interface IFileManager
    {
        /// <summary>
        /// With openIfExists false, an existing file is not reused.
        /// </summary>
        Task<Stream> CreateFile(
            string fileName,
            bool openIfExists);

        /// <summary>
        /// Please Return false, if file already exists!!!
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="isTemporaryLocation"></param>
        Task<bool> CreateFileTask(
            string fileName,
            bool isTemporaryLocation);

        Task<bool> Exists(string fileName);
        /// <summary>
        /// isTemporaryLocation picks the temporary storage area instead of the normal one.
        /// </summary>
        Task<bool> Exists(string fileName, bool isTemporaryLocation);
        Task<Stream> OpenFile(string fileName);
        Task<Stream> OpenFileFromUrlString(string url);

        /// <summary>
        /// Please Return false, if file doesnt exist!!!
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="text"></param>
        Task<bool> WriteLine(string fileName, string text);

        /// <summary>
        /// Please Return false, if file doesnt exist!!!
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="text"></param>
        Task<bool> Write(string fileName, string text);

        /// <summary>
        /// Please Return false, if file doesnt exist!!!
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="bytes"></param>
        Task<bool> WriteBytes(string fileName, byte[] bytes);

        /// <summary>
        /// Reads all lines into collection
        /// </summary>
        /// <param name="fileName"></param>
        Task<List<string>> ReadAllLinesFromResources(string fileName);

        Task<string> ReadAllTextTask(string fileName, bool isTemporaryLocation);
        Task<byte[]> ReadAllBytes(string fileName);

        /// <summary>
        /// Please Return false, if file doesnt exist!!!
        /// </summary>
        /// <param name="fileName"></param>
        Task<bool> DeleteFile(string fileName);

        /// <summary>
        /// Please Return false, if file doesnt exist!!!
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="isTemporaryLocation"></param>
        Task<bool> DeleteFileTask(string fileName, bool isTemporaryLocation);

        Task<XFileAttributes> GetDetails(string fileName);
        Task CopyFile(string sourceFileName, string destFileName, bool overWrite);
        Task MoveFile(string sourceFileName, string destFileName);
        Task<bool> CopyStreamToLocalStorage(Stream sourceStream, string newFileName);
        Task<bool> AppendLineTask(string fileName, bool isTemporaryLocation, string text);

        Task<bool> AppendAllTextTask(
            string fileName,
            bool isTemporaryLocation,
            string text);

        /// <summary>
        /// Reads one block of segmentSize bytes; with size 1000, segment 2 starts at byte 2000 if
        /// numbering starts at 0.
        /// </summary>
        Task<byte[]> ReadFile(string sourceFile, int segmentNumber, int segmentSize);
        /// <summary>
        /// Block count for segmentSize; a 2500-byte file with size 1000 needs 3 segments, the last
        /// one shorter.
        /// </summary>
        Task<int> GetNumSegments(string sourceFile, int segmentSize);
        /// <summary>
        /// A null pattern is passed when no filter is given.
        /// </summary>
        Task EmptyTempFolder(string pattern = null);
    }
}

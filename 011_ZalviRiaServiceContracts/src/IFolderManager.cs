/*
 * Checks, creates and lists folders and gives the temp path. All calls are asynchronous, and
 * CreateFolder returns the new folder's attributes.
 */
namespace ZalviRia.ServiceContracts
{
    using System.Threading.Tasks;
    using ZalviRia.ServiceContracts.Data;

    public interface IFolderManager
    {
        Task<bool> Exists(string fileName);
        Task<XFolderAttribute> CreateFolder(string folderName);
        Task<string[]> GetFiles(string folderPath);
        Task<string> GetTempPath();
        Task<bool> AnyFolderExists(string folderPath);
        Task CreateFreeFolder(string folderPath);
    }
}

/*
 * Gives the rest of the library folder operations rooted at one application folder. The
 * constructor fixes that folder and creates it if it is missing, falling back to the process's
 * current directory when the root is null or empty. Exists, CreateFolder and GetFiles resolve
 * names with Path.Combine against that root, while AnyFolderExists and CreateFreeFolder take paths
 * as given. Every public method awaits ZalviRiaController.FinaliseAsync, which keeps the async
 * shape of IFolderManager while the file-system work itself runs synchronously.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using ZalviRia.ServiceContracts;
using ZalviRia.ServiceContracts.Data;

namespace ZalviRia
{
    public class XFolderManager : IFolderManager
    {
        private readonly string _applicationFolder;

        /// <summary>
        /// Constructing the manager has a side effect: afterwards the root folder exists on disk,
        /// or Directory.CreateDirectory has thrown.
        /// </summary>
        public XFolderManager(string rootFolder)
        {
            _applicationFolder = rootFolder;
            if (string.IsNullOrEmpty(rootFolder))
            {
                _applicationFolder = Environment.CurrentDirectory;
            }
            if (!Directory.Exists(_applicationFolder))
            {
                Directory.CreateDirectory(_applicationFolder);
            }
        }

        public async Task<bool> Exists(string folderName)
        {
            var exist = false;

            if (Directory.Exists(Path.Combine(_applicationFolder, folderName))) exist = true;

            await ZalviRiaController.FinaliseAsync();

            return exist;
        }

        public async Task<XFolderAttribute> CreateFolder(string folderName)
        {
            XFolderAttribute result = null;

            // Path.Combine returns its second argument unchanged when that argument is rooted, so
            // an absolute name leaves the root behind. For example, root "/data" with "/tmp/x"
            // gives "/tmp/x".
            var directoryName = Path.Combine(_applicationFolder, folderName);

            // Any failure, such as an invalid name or a missing permission, is swallowed and the
            // caller gets null. A folder that already exists is not a failure, since
            // CreateDirectory then returns its info.
            try
            {
                var directoryInfo = Directory.CreateDirectory(directoryName);
                result = new XFolderAttribute
                {
                    Attributes = (int) directoryInfo.Attributes,
                    CreationTime = directoryInfo.CreationTime
                };
            }
            catch (Exception)
            {
                // ignored
            }

            await ZalviRiaController.FinaliseAsync();

            return result;
        }

        public async Task<string[]> GetFiles(string folderPath)
        {
            var fullFolderPath = Path.Combine(_applicationFolder, folderPath);

            await ZalviRiaController.FinaliseAsync();

            // Lists only the files directly in that folder, not in its subfolders, as full paths.
            // A missing folder throws DirectoryNotFoundException from the returned task.
            return Directory.GetFiles(fullFolderPath);
        }

        /// <summary>
        /// Turns the process name into a token that is valid in file names by replacing spaces and
        /// every invalid file-name or path character with an underscore, e.g. "My App" becomes
        /// "My_App".
        /// </summary>
        private string GetAppFriendlyName()
        {
            var processDirectoryName = Process.GetCurrentProcess().ProcessName;
            processDirectoryName = processDirectoryName.Replace(" ", "_");
            var invalidPatternSequences = new string(Path.GetInvalidFileNameChars()) +
                                          new string(Path.GetInvalidPathChars());
            for (var i = 0; i < invalidPatternSequences.Length; i++)
            {
                var c = invalidPatternSequences[i];
                processDirectoryName = processDirectoryName.Replace(c.ToString(), "_");
            }
            return processDirectoryName;
        }

        public async Task<string> GetTempPath()
        {
            await ZalviRiaController.FinaliseAsync();

            return Path.GetTempPath();
        }

        /// <summary>
        /// Unlike Exists, this path is not combined with the root, so a relative path resolves
        /// against the process's current directory.
        /// </summary>
        public async Task<bool> AnyFolderExists(string folderPath)
        {
            await ZalviRiaController.FinaliseAsync();

            return Directory.Exists(folderPath);
        }

        public async Task CreateFreeFolder(string folderPath)
        {
            await ZalviRiaController.FinaliseAsync();

            Directory.CreateDirectory(folderPath);
        }
    }
}

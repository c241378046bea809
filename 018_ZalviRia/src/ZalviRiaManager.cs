/*
 * Gathers the library's service objects behind IHelperManager. The constructor creates one
 * instance of each, and the properties hand out those same instances for the manager's lifetime.
 * State such as the HTTP cookie jar is therefore shared by everyone using the same manager. The
 * file and folder managers receive the root folder, while the rest are built without arguments.
 * Only GetXEbicsTestManager builds a fresh object on each call.
 */
using ZalviRia.Avaloq;
using ZalviRia.Crypto;
using ZalviRia.Mbsip;
using ZalviRia.ServiceContracts;

namespace ZalviRia
{
    public class ZalviRiaManager : IHelperManager
    {
        /// <summary>
        /// Each field is assigned once in the constructor and never replaced, which is what lets
        /// every property hand back a stable instance.
        /// </summary>
        private readonly IConfigManager _configManager;
        private readonly ICryptoManager _cryptoManager;
        private readonly IFileManager _fileManager;
        private readonly IFolderManager _folderManager;
        private readonly INotificationManager _notificationManager;
        private readonly IFileSharing _fileSharing;
        private readonly IHttpWebRequest _httpWebRequest;
        private readonly ILogManager _logManager;
        private readonly IUbsUsbManager _ubsUsbManager;
        private readonly IXEbicsManager _ebicsManager;
        private readonly IAvaloqManager _avaloqManager;
        private readonly IMbsipManager _mbsipManager;
        private readonly IEvvizaExtensions _evvizaExtensions;
        private readonly IDirectNetWebExtensions _directNetWebExtensions;
        private readonly IFileCompression _fileCompression;

        /// <summary>
        /// With the default empty root, XFolderManager uses the process's current directory. It
        /// also creates the root folder if it is missing, so constructing this manager touches the
        /// file system.
        /// </summary>
        public ZalviRiaManager(string rootFolder = "")
        {
            _configManager = new XConfigManager();
            _cryptoManager = new XCryptoManager();
            // The file and folder managers both receive the same rootFolder argument.
            _fileManager = new XFileManager(rootFolder);
            _folderManager = new XFolderManager(rootFolder);
            _notificationManager = new XNotificationManager();
            _fileSharing = new XFileSharing();
            // One XHttpWebRequest serves every caller of the HttpWebRequest property, so its
            // cookie container, including any jar that RePost swaps in, is shared across those
            // callers.
            _httpWebRequest = new XHttpWebRequest();
            _logManager = new XLogManager();
            _ubsUsbManager = new XUbsUsbManager();
            _ebicsManager = new XEbicsManager();
            _avaloqManager = new AvaloqProtocol();
            _mbsipManager = new MbsipManager();
            _evvizaExtensions = new XEvvizaExtensions();
            _directNetWebExtensions = new XDirectNetWebExtensions();
            _fileCompression = new XFileCompression();
        }

        /// <summary>
        /// Handles Shared Settings
        /// Example
        /// private string setting = ZalviriaManager.ConfigManager["KEY"];
        /// </summary>
        public IConfigManager ConfigManager => _configManager;

        /// <summary>
        /// Handles the protection of plain text
        /// </summary>
        public ICryptoManager CryptoManager => _cryptoManager;

        /// <summary>
        /// Handle files
        /// </summary>
        public IFileManager FileManager => _fileManager;

        /// <summary>
        /// Handle folders
        /// </summary>
        public IFolderManager FolderManager => _folderManager;

        /// <summary>
        /// Sent notifications as sms, sysmob, email
        /// </summary>
        public INotificationManager NotificationManager => _notificationManager;

        /// <summary>
        /// Dotnetzip comports
        /// </summary>
        public IFileSharing FileSharing => _fileSharing;

        /// <summary>
        /// Launches http request or https request
        /// </summary>
        public IHttpWebRequest HttpWebRequest => _httpWebRequest;

        /// <summary>
        /// Handle log files
        /// </summary>
        public ILogManager LogManager => _logManager;

        /// <summary>
        /// Handles ubs usb keys
        /// </summary>
        public IUbsUsbManager UbsUsbManager => _ubsUsbManager;

        /// <summary>
        /// Handles the EBICS A006 protocol
        /// </summary>
        public IXEbicsManager EbicsManager => _ebicsManager;

        /// <summary>
        /// Handles the Avaloq A006 protocol
        /// </summary>
        public IAvaloqManager AvaloqManager => _avaloqManager;

        /// <summary>
        /// Handles the MBSIP A006 protocol
        /// </summary>
        public IMbsipManager MbsipManager => _mbsipManager;

        /// <summary>
        /// Handles the Evviza Software Operations
        /// </summary>
        public IEvvizaExtensions EvvizaExtensions => _evvizaExtensions;

        /// <summary>
        /// Handles the DirectNetWeb Software Operations
        /// </summary>
        public IDirectNetWebExtensions DirectNetWebExtensions => _directNetWebExtensions;

        /// <summary>
        /// Handles the Test of Ebics Protocol A006
        /// </summary>
        /// <param name="ebicsMessage"></param>
        /// <returns></returns>
        public IXEbicsTestManager GetXEbicsTestManager(string ebicsMessage)
        {
            // Each call returns a new test manager bound to the given message, unlike the
            // properties, which return shared instances.
            return new XEbicsTestManager(ebicsMessage);
        }

        /// <summary>
        /// Handles the Evviza Software Operations. It will be replace by the property EvvizaExtensions
        /// </summary>
        /// <returns></returns>
        public IEvvizaExtensions GetEvvizaExtensions()
        {
            // Returns the same object as the EvvizaExtensions property, so both routes share one
            // instance and its state.
            return _evvizaExtensions;
        }

        /// <summary>
        /// Compress and decompreses files
        /// </summary>
        public IFileCompression FileCompression => _fileCompression;
    }
}

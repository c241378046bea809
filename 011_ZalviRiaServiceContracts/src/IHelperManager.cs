namespace ZalviRia.ServiceContracts
{
    /// <summary>
    /// Central manager for all things native code
    /// If you add a manager to an API, its being added here
    /// </summary>
    public interface IHelperManager
    {
        /// <summary>
        /// ### IConfigManager ###
        /// </summary>
        IConfigManager ConfigManager { get; }

        /// <summary>
        /// ### IFileManager ###
        /// </summary>
        IFileManager FileManager { get; }

        /// <summary>
        /// ### IFolderManager ###
        /// </summary>
        IFolderManager FolderManager { get; }

        /// <summary>
        /// ### INotificationManager ###
        /// </summary>
        INotificationManager NotificationManager { get; }

        /// <summary>
        /// ### IFileSharing ###
        /// </summary>
        IFileSharing FileSharing { get; }

        /// <summary>
        /// ### IHttpWebRequest ###
        /// </summary>
        IHttpWebRequest HttpWebRequest { get; }

        /// <summary>
        /// ### ILogManager ###
        /// </summary>
        ILogManager LogManager { get; }

        /// <summary>
        /// ### ICryptoManager ###
        /// </summary>
        ICryptoManager CryptoManager { get; }

        /// <summary>
        /// ### IUbsUsbManager ###
        /// </summary>
        IUbsUsbManager UbsUsbManager { get; }

        /// <summary>
        /// ### IXEbicsManager ###
        /// </summary>
        IXEbicsManager EbicsManager { get; }

        /// <summary>
        /// ### IAvaloqManager ###
        /// </summary>
        IAvaloqManager AvaloqManager { get; }

        /// <summary>
        /// ### IMbsipManager ###
        /// </summary>
        IMbsipManager MbsipManager { get; }

        /// <summary>
        /// ### IXEbicsTestManager ###
        /// </summary>
        /// <param name="ebicsMessage"></param>
        IXEbicsTestManager GetXEbicsTestManager(string ebicsMessage);

        /// <summary>
        /// ### IEvvizaExtensions ###
        /// </summary>
        IEvvizaExtensions EvvizaExtensions { get; }

        /// <summary>
        /// ### IDirectNetWebExtensions ###
        /// </summary>
        IDirectNetWebExtensions DirectNetWebExtensions { get; }

        /// <summary>
        /// ### IFileCompression ###
        /// </summary>
        IFileCompression FileCompression { get; }
    }
}

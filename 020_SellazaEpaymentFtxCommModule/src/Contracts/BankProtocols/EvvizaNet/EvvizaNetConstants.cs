using ZalviRia.ServiceContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Contracts.BankProtocols.EvvizaNet
{
    /// <summary>
    /// Values of the EvvizaNet exchange. The message mode and the media types are fixed. The bank's
    /// basic-auth user and password and the paths of the file upload and download operations are
    /// not known here: Load reads them, under their own names, from the EvvizaNet section of
    /// isclnt.config.txt, the file EvvizaNetJob reads its settings from; a missing key gives an
    /// empty value.
    /// </summary>
    public static class EvvizaNetConstants
    {
        public const string MESSAGE_MODE_JSON = "JSON";
        public const string CONTENT_TYPE_JSON = "application/json";
        public const string CONTENT_TYPE_XML = "application/xml";
        public const string ACCEPT_JSON = "application/json";
        public const string ACCEPT_XML = "application/xml";

        private const string ConfigSection = "EvvizaNet";
        private const string ConfigFile = ".\\isclnt.config.txt";

        public static string EVVIZA_BASE_AUTH_USER { get; private set; }
        public static string EVVIZA_BASE_AUTH_PWD { get; private set; }
        public static string FILE_UPLOAD_URL_OPERATION { get; private set; }
        public static string FILE_DOWNLOAD_URL_OPERATION { get; private set; }

        public static void Load(IConfigManager configManager)
        {
            EVVIZA_BASE_AUTH_USER = configManager.GetProfileValue(ConfigSection, nameof(EVVIZA_BASE_AUTH_USER), string.Empty, ConfigFile);
            EVVIZA_BASE_AUTH_PWD = configManager.GetProfileValue(ConfigSection, nameof(EVVIZA_BASE_AUTH_PWD), string.Empty, ConfigFile);
            FILE_UPLOAD_URL_OPERATION = configManager.GetProfileValue(ConfigSection, nameof(FILE_UPLOAD_URL_OPERATION), string.Empty, ConfigFile);
            FILE_DOWNLOAD_URL_OPERATION = configManager.GetProfileValue(ConfigSection, nameof(FILE_DOWNLOAD_URL_OPERATION), string.Empty, ConfigFile);
        }
    }
}

namespace talnonix.Order
{
    using talnonix.PostWebstamp;
    using talnonix.Util;
    using System;
    using System.IO;

    /// <summary>
    /// Base for order requests. Unlike Option, the identification here also carries the user id and
    /// password.
    /// </summary>
    public abstract class Order
    {
        public wsws_soap_api_v3Port Proxy { get; set; }

        /// <summary>
        /// URL du WebService de WebStamp
        /// Utiliser la classe selriro_url pour accèder aux valeurs des URL
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// La clé de l'application (fournie par WebStamp)
        /// </summary>
        public string AppKey { get; set; }

        /// <summary>
        /// Veuillez respecter l'ordre des paramètres mis dans la facture PDF et lors de l'appel du WS get_stamped_pdf_item_01.
        /// </summary>
        public string UserId { get; set; }

        public string Password { get; set; }

        public bool DoLog { get; set; }
        public bool DoLogInFile { get; set; }

        private ProcessLog _log = new ProcessLog();
        public string LogPathFileName
        {
            get
            {
                return _logPathFileName;
            }

            set
            {
                _logPathFileName = value;
            }
        }
        /// <summary>
        /// The name holds only the date, fixed when the instance is created, so instances created
        /// on the same day log to the same file.
        /// </summary>
        private string _logPathFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tordenex", "webstamp", "log_") + System.DateTime.Today.ToString("yyyyMMdd") + ".txt";

        /// <summary>
        /// Retourner les logs via une chaine de caractère
        /// </summary>
        public string LogString
        {
            get
            {
                return _log.LogString;
            }
        }
        /// <summary>
        /// Langue des données retournée par le serveur
        /// </summary>
        public wsws_identification_language Language { get; set; }
        public double LanguageNumber
        {
            get
            {
                return (Double)Language;
            }

            set
            {
                Language = (wsws_identification_language)value;
            }
        }

        /// <summary>
        /// Chemin du fichier où la sommation de contrôle sera enregistrée
        /// </summary>
        public String XmlResponseWritePathFilename
        {
            get
            {
                return _xmlResponseWritePathFilename;
            }
            set
            {
                _xmlResponseWritePathFilename = value;
            }
        }
        /// <summary>
        /// Chemin du fichier où la requête SOAP est écrite (utilisé par le proxy uniquement)
        /// </summary>
        public String XmlRequestWritePathFilename
        {
            get
            {
                return _xmlRequestWritePathFilename;
            }
            set
            {
                _xmlRequestWritePathFilename = value;
            }
        }

        /// <summary>
        /// Activer l'écriture des 2 fichiers XML
        /// </summary>
        public bool WriteXmlFile
        {
            get
            {
                return _writeXmlFile;
            }
            set
            {
                _writeXmlFile = value;
            }
        }
        private bool _writeXmlFile = false;
        /// <summary>
        /// The timestamp is fixed at construction, so every call on this instance passes the same
        /// file names.
        /// </summary>
        private string _xmlResponseWritePathFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tordenex", "webstamp", "soap_response_") + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";
        private string _xmlRequestWritePathFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tordenex", "webstamp", "soap_request_") + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";

        protected ProxyFactory pf = new ProxyFactory();
        protected wsws_identification identification = new wsws_identification();

        public Order()
        {
            // Only this constructor sets the log path up front. Log sets the path again on each
            // call when file logging is on, so the other constructors still log to
            // LogPathFileName.
            _log.Path = LogPathFileName;
        }
        /// <summary>
        /// The double-to-enum cast truncates, so 2.9 gives the member with value 2.
        /// </summary>
        public Order(string url, string appKey, double language, string userid, string password)
            : this(url, appKey, (wsws_identification_language)language, userid, password)
        {
        }
        public Order(string url, string appKey, wsws_identification_language language, string userid, string password)
        {
            Url = url;
            pf = new ProxyFactory(Url);
            AppKey = appKey;
            Language = language;
            UserId = userid;
            Password = password;
        }

        protected void LoadProxy()
        {
            pf.Url = Url;

            pf.WriteXmlFile = WriteXmlFile;
            if (WriteXmlFile)
            {
                pf.XmlResponseWritePathFilename = XmlResponseWritePathFilename;
                pf.XmlRequestWritePathFilename = XmlRequestWritePathFilename;
            }

            // A new proxy is fetched on every load, so URL and XML file settings changed since the
            // last call take effect.
            Proxy = pf.GetProxy();
        }

        protected virtual void LoadIdentification()
        {
            identification.application = AppKey;
            identification.language = Language;
            identification.userid = UserId;
            identification.password = Password;
        }

        abstract public wsws_order Get();

        /// <summary>
        /// Nothing is recorded unless DoLog is true. LogInFile and the path are reapplied on every
        /// call, so changes made after construction take effect.
        /// </summary>
        protected virtual void Log(string whatWeDo, bool state, string result = "", string message = "")
        {
            if (DoLog)
            {
                _log.LogInFile = DoLogInFile;
                if (DoLogInFile)
                {
                    _log.Path = LogPathFileName;
                }
                _log.Log(whatWeDo, state, result, message);
            }
        }
    }
}

namespace talnonix.Option
{
    using talnonix.PostWebstamp;
    using talnonix.Util;
    using System;
    using System.IO;

    /// <summary>
    /// Base for option queries. Derived GetOptions calls rebuild the proxy and identification from
    /// the current property values, so changes made between calls take effect.
    /// </summary>
    public abstract class Option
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
        /// Langue des données retournée par le serveur
        /// </summary>
        public wsws_identification_language Language { get; set; }
        /// <summary>
        /// The double-to-enum cast truncates, so 1.7 gives the member with value 1. Numbers with no
        /// matching member still produce an enum value.
        /// </summary>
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
        /// The timestamp is taken once, when the instance is created, so every call on this
        /// instance passes the same file names. Two instances created in the same second get
        /// identical names.
        /// </summary>
        private string _xmlResponseWritePathFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tordenex", "webstamp", "soap_response_") + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";
        private string _xmlRequestWritePathFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tordenex", "webstamp", "soap_request_") + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml";

        /// <summary>
        /// The parameterless constructor keeps this default factory. LoadProxy assigns the Url
        /// before each use, so the URL can be set later through the property.
        /// </summary>
        protected ProxyFactory pf = new ProxyFactory();
        protected wsws_identification identification = new wsws_identification();

        public Option() { }
        public Option(string url, string appKey, int language) : this(url, appKey, (wsws_identification_language)language)
        {
        }

        public Option(string url, string appKey, wsws_identification_language language)
        {
            Url = url;
            pf = new ProxyFactory(Url);
            AppKey = appKey;
            Language = language;
        }

        abstract public object[] GetOptions();

        protected void LoadProxy()
        {
            pf.Url = Url;

            pf.WriteXmlFile = WriteXmlFile;
            // Paths are pushed only when writing is on. Otherwise the factory keeps whatever paths
            // it already had.
            if (WriteXmlFile)
            {
                pf.XmlResponseWritePathFilename = XmlResponseWritePathFilename;
                pf.XmlRequestWritePathFilename = XmlRequestWritePathFilename;
            }

            Proxy = pf.GetProxy();
        }

        protected virtual void LoadIdentification()
        {
            identification.application = AppKey;
            identification.language = Language;
        }
    }
}

/*
 * Sends salary declarations and contract synchronisations read from an XML file through an
 * ElmProxy, then polls their status and results; it also offers ping and interoperability checks.
 * Each service call goes through GetElmProxy, which builds a fresh proxy, makes sure the client,
 * service and authority certificates are in the CurrentUser stores (installing them from files
 * when needed), and sets the endpoint and the output file paths. DeclareSalary and
 * SynchronizeContract keep the returned job key in Jobkey and the serialized request context in
 * Context. The status and result calls read both back, so they must follow a successful send or
 * have those properties set by the caller. Most failures are caught and returned as SendStatus,
 * StatusResults or TransmissionResult values, with optional log entries.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using QuaroLor.Brirelio.Elm.Transmitter4;
using Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer;

namespace QuaroLor
{
    public class Transmitter
    {
        /// <summary>
        /// Store location for every certificate lookup, install and removal. It is readonly and set
        /// to CurrentUser, so the LocalMachine branch in the parameterless InstallCertificates is
        /// not reached with this value.
        /// </summary>
        private readonly StoreLocation _defaultStoreLocation = StoreLocation.CurrentUser;
        /// <summary>
        /// Collects schema validation messages from every proxy that GetElmProxy creates. It is
        /// only appended to, never cleared, so XSDValidationMessage holds the messages of all calls
        /// made on this instance.
        /// </summary>
        private readonly StringBuilder xsdValidationMessage = new StringBuilder();
        /// <summary>
        /// Backing value for XMLWritePath. It is stored trimmed, and the getter replaces it with
        /// the current directory when it is null.
        /// </summary>
        private string _xmlWritePath;
        /// <summary>
        /// Proxy for the current operation. GetElmProxy replaces it on every call, so Online or
        /// ProtectionLevel changes made by one operation do not carry over to the next.
        /// </summary>
        private ElmProxy _proxy;
        /// <summary>
        /// Created lazily by WriteLog on the first entry written while LogEnabled is true, then
        /// reused for the life of the instance.
        /// </summary>
        private ProcessLog logger;
        /// <summary>
        /// Default text sent as UmlautString in the CheckInteroperability request.
        /// </summary>
        public string UmlautString { get; set; } = "ÄËÖÜÁÉÓÚÀÈÒÙÂÊÔÛ";
        /// <summary>
        /// Default first operand of the CheckInteroperability request, passed through unchanged.
        /// </summary>
        public decimal FirstOperand { get; set; } = 999000000000.00M;
        /// <summary>
        /// Backing value shared by SecondOperand and SecondOperandString; it is 10.50 until one of
        /// them changes it.
        /// </summary>
        private decimal _secondOperand = 10.50M;

        #region Constructor

        /// <summary>
        /// Starts with message file writing on and logging off. Jobkey and Context start empty, so
        /// the status calls refuse to run until a send succeeds or the caller sets both.
        /// </summary>
        public Transmitter()
        {
            WriteXmlEnabled = true;
            LogEnabled = false;
            CertificatesInstalled = false;
            Jobkey = string.Empty;
            Context = string.Empty;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Used to find the client certificate in the My store. The parameterless
        /// InstallCertificates overwrites it with the thumbprint of the certificate it installs
        /// from ClientCertificatePathFilename.
        /// </summary>
        public string ClientCertThumbprint { get; set; }

        /// <summary>
        /// Used to find the service certificate in TrustedPeople; it is overwritten when that
        /// certificate is installed from ServiceCertificatePathFilename.
        /// </summary>
        public string ServiceCertThumbprint { get; set; }

        /// <summary>
        /// Used to find the authority certificate in AuthRoot; it is overwritten when that
        /// certificate is installed from CertAuthCertificatePathFilename.
        /// </summary>
        public string AuthCertThumbprint { get; set; }

        /// <summary>
        /// Client certificate file, opened with ClientCertificatePassword when the client
        /// certificate has to be installed.
        /// </summary>
        public string ClientCertificatePathFilename { get; set; }

        public string ServiceCertificatePathFilename { get; set; }

        public string CertAuthCertificatePathFilename { get; set; }

        /// <summary>
        /// Password for the client certificate file only; the service and authority files are
        /// installed without one.
        /// </summary>
        public string ClientCertificatePassword { get; set; }

        /// <summary>
        /// Set to true only after all three certificates were installed from their files by this
        /// instance; nothing here sets it back to false.
        /// </summary>
        public bool CertificatesInstalled { get; private set; }

        /// <summary>
        /// Required: GetElmProxy fails without it. The value goes through UriBuilder before it is
        /// set on the proxy.
        /// </summary>
        public string EndpointURL { get; set; }

        /// <summary>
        /// Required by DeclareSalary and CheckInteroperability through ValidateSettings. It is
        /// written into the request context of each declaration or synchronisation that is sent.
        /// </summary>
        public string MonitoringID { get; set; }

        /// <summary>
        /// Copied to the proxy by GetElmProxy; the status and result calls override it with true.
        /// When it is false, a null response from DeclareSalary or SynchronizeContract counts as
        /// success.
        /// </summary>
        public bool Online { get; set; }

        /// <summary>
        /// XML file that DeclareSalary and SynchronizeContract load through
        /// ElmUtils.DeclareSalaryRequestFromFile.
        /// </summary>
        public string RequestXmlFile { get; set; }

        /// <summary>
        /// Every schema validation message reported by this instance's proxies, one per line.
        /// </summary>
        public string XSDValidationMessage => xsdValidationMessage.ToString();

        /// <summary>
        /// Job key returned by the last successful DeclareSalary or SynchronizeContract. Both
        /// status calls stop with "Jobkey or Context empty" while it is empty.
        /// </summary>
        public string Jobkey { get; set; }

        /// <summary>
        /// XML text of the RequestContextType sent with the last successful send; status and result
        /// calls deserialize it so they repeat the same context. When it is empty, the status calls
        /// stop early and the result calls send a null context.
        /// </summary>
        public string Context { get; set; }

        #endregion

        #region Properties to call from SDC Proxy

        /// <summary>
        /// Reading this property makes sure the directory exists. A null path makes CreateDirectory
        /// throw ArgumentNullException; that switches the stored path to the working directory and
        /// logs the change. Other exceptions from Directory are not caught here.
        /// </summary>
        public string XMLWritePath
        {
            get
            {
                try
                {
                    if (!Directory.Exists(_xmlWritePath))
                        Directory.CreateDirectory(_xmlWritePath);
                }
                catch (ArgumentNullException e)
                {
                    _xmlWritePath = Directory.GetCurrentDirectory();
                    WriteLog("XMLWritePath", false, "Directory Error", e.Message);
                }
                return _xmlWritePath;
            }

            // Surrounding whitespace is removed, so " out " is stored as "out".
            set { _xmlWritePath = value.Trim(); }
        }

        /// <summary>
        /// File name joined to XMLWritePath to form the proxy's RequestFilename.
        /// </summary>
        public string RequestOutFileName { get; set; }

        /// <summary>
        /// File name joined to XMLWritePath to form the proxy's ResponseFilename.
        /// </summary>
        public string ResponseOutFileName { get; set; }

        /// <summary>
        /// Sent as the second operand of the CheckInteroperability request.
        /// </summary>
        public decimal SecondOperand
        {
            get { return _secondOperand; }
            // decimal.Round without a mode uses banker's rounding: 10.505 becomes 10.50 and 10.515
            // becomes 10.52.
            set
            {
                // Make sure the value has only 2 decimal values
                _secondOperand = decimal.Round(value, 2);
            }
        }

        /// <summary>
        /// Write-only text input for the same value as SecondOperand.
        /// </summary>
        public string SecondOperandString
        {
            set
            {
                decimal parsedValue;
                // Parsing uses the current culture and allows only a decimal point, so a sign,
                // group separators or surrounding spaces make it fail, and then the old value
                // stays. The parsed value is assigned directly rather than through SecondOperand,
                // so with a "." culture "10.555" keeps three decimals.
                _secondOperand = decimal.TryParse(value, NumberStyles.AllowDecimalPoint, null, out parsedValue) ? parsedValue : _secondOperand;
            }
        }

        /// <summary>
        /// Handed to the proxy as LogMessages each time GetElmProxy runs.
        /// </summary>
        public bool WriteXmlEnabled { get; set; }

        /// <summary>
        /// Gate for WriteLog: while it is false nothing is written and no ProcessLog is created.
        /// </summary>
        public bool LogEnabled { get; set; }

        private string _logDirPath => string.IsNullOrEmpty(LogPathFilename) ? string.Empty : LogPathFilename.Substring(0, LogPathFilename.LastIndexOf("\\"));

        /// <summary>
        /// Path given to ProcessLog when the logger is first created. Changing it afterwards does
        /// not affect a logger that already exists.
        /// </summary>
        public string LogPathFilename { get; set; }

        /// <summary>
        /// Decides whether to remove and reinstall the three certificates. With all thumbprints
        /// set, it installs when any certificate is absent (or the client one lacks a private key)
        /// or when forced, and it removes first only when forced and at least one exists. With any
        /// thumbprint empty it always installs, and it removes first when forced. Example: all
        /// thumbprints set, client present, service absent, forceInstall false: install runs and
        /// removal does not. Returns false only when the install fails.
        /// </summary>
        public bool InstallCertificates(bool forceInstall)
        {
            var mustInstallCertificate = forceInstall;
            var doUninstallCertificate = forceInstall;
            var clientCertificateExist = false;
            var serviceCertificatExist = false;
            var authCertificatExist = false;

            if (!string.IsNullOrEmpty(ClientCertThumbprint) && !string.IsNullOrEmpty(ServiceCertThumbprint) && !string.IsNullOrEmpty(AuthCertThumbprint))
            {
                // Each check logs its own reason when its certificate is missing.
                clientCertificateExist = ClientCertificateExist();
                serviceCertificatExist = ServiceCertificatExist();
                authCertificatExist = AuthCertificatExist();
                mustInstallCertificate = (!clientCertificateExist || !serviceCertificatExist || !authCertificatExist) || forceInstall;
                doUninstallCertificate = forceInstall && (clientCertificateExist || serviceCertificatExist || authCertificatExist);
            }
            else
                mustInstallCertificate = true;

            // Removal must run before installing: in the other order it would delete the
            // certificates that were just installed, because they are found again by thumbprint.
            if (doUninstallCertificate)
                uninstallCertificates();

            if (mustInstallCertificate)
                if (!InstallCertificates())
                {
                    WriteLog("InstallCertificates", false, "Can't Install the Certificates", $"ForceInstall : {forceInstall}");
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Removes whichever of the three certificates are found by thumbprint from My,
        /// TrustedPeople and AuthRoot; absent ones are skipped. Lookups go through FindCertificate,
        /// which opens its own read-only store, while removals go through the stores opened here
        /// for writing. All three stores are closed in the finally block. An exception raised
        /// inside the try is logged and gives false.
        /// </summary>
        private bool uninstallCertificates()
        {
            var mystore = new X509Store(StoreName.My, _defaultStoreLocation);
            var trustPeopleStore = new X509Store(StoreName.TrustedPeople, _defaultStoreLocation);
            var authRootStore = new X509Store(StoreName.AuthRoot, _defaultStoreLocation);

            mystore.Open(OpenFlags.ReadWrite);
            trustPeopleStore.Open(OpenFlags.ReadWrite);
            authRootStore.Open(OpenFlags.ReadWrite);

            try
            {
                var cert = FindCertificate(StoreName.My, _defaultStoreLocation, X509FindType.FindByThumbprint, ClientCertThumbprint);
                if (cert != null)
                    mystore.Remove(cert);

                var scert = FindCertificate(StoreName.TrustedPeople, _defaultStoreLocation, X509FindType.FindByThumbprint, ServiceCertThumbprint);
                if (scert != null)
                    trustPeopleStore.Remove(scert);

                var acert = FindCertificate(StoreName.AuthRoot, _defaultStoreLocation, X509FindType.FindByThumbprint, AuthCertThumbprint);
                if (acert != null)
                    authRootStore.Remove(acert);
                WriteLog("UninstallCertificates", true, "Operation successfully executed", "");
                return true;
            }
            catch (Exception e)
            {
                WriteLog("UninstallCertificates", false, "Error occurs", e.Message);
            }
            finally
            {
                mystore.Close();
                trustPeopleStore.Close();
                authRootStore.Close();
            }
            return false;
        }

        /// <summary>
        /// The client certificate counts as present only when it is found and has an associated
        /// private key. One without a private key is logged and reported missing, which makes
        /// InstallCertificates(bool) reinstall it from the file.
        /// </summary>
        private bool ClientCertificateExist()
        {
            if (string.IsNullOrEmpty(ClientCertThumbprint))
                return false;

            var myStore = new X509Store(StoreName.My, _defaultStoreLocation);
            myStore.Open(OpenFlags.ReadOnly);
            var certificat = FindCertificate(StoreName.My, _defaultStoreLocation, X509FindType.FindByThumbprint, ClientCertThumbprint);
            myStore.Close();
            if (certificat == null)
                return false;
            if (certificat.HasPrivateKey)
                return true;
            WriteLog("clientCertificateExist", false, "Client certificate has no private key associated", "");
            return false;
        }

        /// <summary>
        /// True when a certificate with ServiceCertThumbprint is in TrustedPeople; no private key
        /// is required.
        /// </summary>
        private bool ServiceCertificatExist()
        {
            if (string.IsNullOrEmpty(ServiceCertThumbprint))
                return false;

            var trustStore = new X509Store(StoreName.TrustedPeople, _defaultStoreLocation);
            trustStore.Open(OpenFlags.ReadOnly);
            var certificat = FindCertificate(StoreName.TrustedPeople, _defaultStoreLocation, X509FindType.FindByThumbprint, ServiceCertThumbprint);
            trustStore.Close();

            if (certificat != null)
                return true;
            WriteLog("serviceCertificatExist", false, "Service certificate doesn't exist", "");
            return false;
        }

        /// <summary>
        /// True when a certificate with AuthThumbprint is in AuthRoot; an empty thumbprint gives
        /// false without a lookup.
        /// </summary>
        private bool AuthCertificatExist()
        {
            if (string.IsNullOrEmpty(AuthCertThumbprint))
                return false;

            var trustStore = new X509Store(StoreName.AuthRoot, _defaultStoreLocation);
            trustStore.Open(OpenFlags.ReadOnly);
            var certificat = FindCertificate(StoreName.AuthRoot, _defaultStoreLocation, X509FindType.FindByThumbprint, AuthCertThumbprint);
            trustStore.Close();

            if (certificat != null)
                return true;
            WriteLog("authCertificatExist", false, "Authority certificate doesn't exist", "");
            return false;
        }

        /// <summary>
        /// Installs the client, service and authority certificates from their files, in that order.
        /// It replaces the three thumbprint properties with those of the installed certificates, so
        /// later lookups and GetElmProxy use them. If an install throws, the method logs it and
        /// returns false. Thumbprints assigned before the failure keep their new values, and
        /// CertificatesInstalled stays as it was.
        /// </summary>
        private bool InstallCertificates()
        {
            try
            {
                // The machine-store branch keeps the private key in the machine key set and grants
                // access to "Domain Users". The user-store branch keeps it in the user's key set.
                // PersistKeySet in both makes the key outlive the certificate object.
                if (_defaultStoreLocation.Equals(StoreLocation.LocalMachine))
                {
                    var clientCertificat = ElmUtils.InstallCertificate(StoreName.My, _defaultStoreLocation, ClientCertificatePathFilename, ClientCertificatePassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                    ClientCertThumbprint = clientCertificat.Thumbprint;
                    ElmUtils.AddAccessToCertificate(clientCertificat, @"Domain Users");
                }
                else
                {
                    ClientCertThumbprint = ElmUtils.InstallCertificate(StoreName.My, _defaultStoreLocation, ClientCertificatePathFilename, ClientCertificatePassword, X509KeyStorageFlags.UserKeySet | X509KeyStorageFlags.PersistKeySet).Thumbprint;
                }

                // The service and authority certificates carry no private key, so no password or
                // key flags are passed.
                ServiceCertThumbprint = ElmUtils.InstallCertificate(StoreName.TrustedPeople, _defaultStoreLocation, ServiceCertificatePathFilename).Thumbprint;
                AuthCertThumbprint = ElmUtils.InstallCertificate(StoreName.AuthRoot, _defaultStoreLocation, CertAuthCertificatePathFilename).Thumbprint;
                WriteLog("installCertificates", true, "Installed");
                CertificatesInstalled = true;

                return true;
            }
            catch (Exception e)
            {
                WriteLog("installCertificates", false, "Not installed", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Opens its own read-only store and searches with validOnly false, so expired or unchained
        /// certificates still match. Returns the first match, or null when nothing matches. Lookup
        /// errors are logged and also give null, so callers cannot tell a failed search from an
        /// absent certificate.
        /// </summary>
        private X509Certificate2 FindCertificate(StoreName name, StoreLocation location, X509FindType findType, string findValue)
        {
            var store = new X509Store(name, location);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                var certificates = store.Certificates.Find(findType, findValue, false);
                if (certificates.Count == 0)
                    return null;
                WriteLog("findCertificate", true, "Certificate found", $"Thumbprint : {findValue}");
                return certificates[0];
            }
            catch (Exception e)
            {
                WriteLog("findCertificate", false, "Certificate found", e.Message);
                return null;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Only MonitoringID is checked here; the endpoint and certificates are checked later by
        /// GetElmProxy.
        /// </summary>
        private bool ValidateSettings()
        {
            if (!string.IsNullOrEmpty(MonitoringID))
                return true;

            WriteLog("ValidateSettings", false, "Missing MonitoringID");
            return false;
        }

        /// <summary>
        /// Every log call in this class passes through here. Nothing is written unless LogEnabled
        /// is true, and the ProcessLog is created on the first enabled call.
        /// </summary>
        private void WriteLog(string whatWeDo, bool state, string result = "", string message = "")
        {
            if (LogEnabled)
            {
                if (logger == null)
                    logger = new ProcessLog(LogPathFilename);
                logger.Write(whatWeDo, state, result, message);
            }
        }

        /// <summary>
        /// Serializes o with an XmlSerializer for its runtime type into memory, then decodes the
        /// bytes as UTF-8, the encoding the serializer uses for a stream by default. o must not be
        /// null because its type selects the serializer. The text feeds Context and the status
        /// results.
        /// </summary>
        private string SerializeObject2XmlString(Object o)
        {
            var mem = new MemoryStream();

            var serializer = new XmlSerializer(o.GetType());

            var encoding = new UTF8Encoding();

            serializer.Serialize(mem, o);

            var buffer = mem.ToArray();
            mem.Close();

            return encoding.GetString(buffer);
        }

        /// <summary>
        /// Reverses SerializeObject2XmlString for type t. Null or empty text gives null without
        /// creating a serializer; this is how an empty Context turns into a null request context.
        /// </summary>
        private object DeserializeXmlString2Object(string s, Type t)
        {
            object result = null;
            if (!string.IsNullOrEmpty(s))
            {
                var serializer = new XmlSerializer(t);
                var encoding = new UTF8Encoding();
                var mem = new MemoryStream(encoding.GetBytes(s));
                result = serializer.Deserialize(mem);
                mem.Close();
            }
            return result;
        }

        /// <summary>
        /// Finds the first element anywhere in xmlDoc whose name and namespace match T's
        /// XmlRootAttribute and deserializes only that element. No match gives default(T), which is
        /// null for a class. A type without exactly one XmlRootAttribute throws ArgumentException.
        /// Used to pull DomainIdentificationType out of a result request file.
        /// </summary>
        private T GetType<T>(XmlDocument xmlDoc)
        {
            var xmlRootAttributes = typeof(T).GetCustomAttributes(typeof(XmlRootAttribute), true);
            if (xmlRootAttributes.Length == 1)
            {
                var xmlRoot = (XmlRootAttribute) xmlRootAttributes[0];
                var nodes = xmlDoc.GetElementsByTagName(xmlRoot.ElementName, xmlRoot.Namespace);
                if (nodes.Count == 0)
                    return default(T);
                // OuterXml includes the element itself, so the serializer sees the root it
                // expects.
                var stringReader = new StringReader(nodes[0].OuterXml);
                var xmlSerializer = new XmlSerializer(typeof(T));
                return (T) xmlSerializer.Deserialize(stringReader);
            }
            throw new ArgumentException("You need to specify the attribute System.Xml.Serialization.XmlRootAttribute on the type " + typeof(T).Name);
        }

        /// <summary>
        /// Formats one notification as a single line: type, " Notification: ", then level,
        /// description and code separated by commas. Example: type "Error", level L, description
        /// "Missing", code 12 gives "Error Notification: L,Missing,12" followed by a newline.
        /// </summary>
        private string GetNotifications(NotificationType notification, string type)
        {
            var notificationBuilder = new StringBuilder();

            notificationBuilder.Append(type);
            notificationBuilder.Append(" Notification: ");
            notificationBuilder.Append(notification.QualityLevel);
            notificationBuilder.Append(",");
            notificationBuilder.Append(notification.Description);
            notificationBuilder.Append(",");
            notificationBuilder.AppendLine(notification.DescriptionCode.ToString());

            return notificationBuilder.ToString();
        }

        /// <summary>
        /// Writes the same line format for every entry of a notification collection; an empty
        /// collection gives an empty string.
        /// </summary>
        private string GetNotifications(NotificationsType notifications, string type)
        {
            var notificationBuilder = new StringBuilder();

            foreach (var notification in notifications)
            {
                notificationBuilder.Append(type);
                notificationBuilder.Append(" Notification: ");
                notificationBuilder.Append(notification.QualityLevel);
                notificationBuilder.Append(",");
                notificationBuilder.Append(notification.Description);
                notificationBuilder.Append(",");
                notificationBuilder.AppendLine(notification.DescriptionCode.ToString());
            }

            return notificationBuilder.ToString();
        }

        /// <summary>
        /// Overload for the fault detail whose notification codes are already strings, so the code
        /// is appended without ToString.
        /// </summary>
        private string GetNotifications(NotificationType1[] notifications, string type)
        {
            var notificationBuilder = new StringBuilder();

            foreach (var notification in notifications)
            {
                notificationBuilder.Append(type);
                notificationBuilder.Append(" Notification: ");
                notificationBuilder.Append(notification.QualityLevel);
                notificationBuilder.Append(",");
                notificationBuilder.Append(notification.Description);
                notificationBuilder.Append(",");
                notificationBuilder.AppendLine(notification.DescriptionCode);
            }

            return notificationBuilder.ToString();
        }

        /// <summary>
        /// Builds a fresh proxy for each operation and sets it up: encryption and signing, schema
        /// message capture, message file writing, the Online flag, certificates, endpoint, and
        /// request and response file paths. With useCertificate false, as Ping uses it, no
        /// certificates are attached, but the install check still runs. Returns false when the
        /// endpoint is empty, when setup throws, or when the response path cannot be set. _proxy
        /// then stays in whatever state it had reached.
        /// </summary>
        private bool GetElmProxy(bool useCertificate = true)
        {
            try
            {
                _proxy = new ElmProxy();

                // ServicePointManager settings are process-wide, so this applies to every HTTP
                // request the process makes, not only this proxy.
                ServicePointManager.Expect100Continue = true;

                _proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;

                // Each schema validation event from the proxy is appended to xsdValidationMessage
                // and logged, so it can be read later through XSDValidationMessage.
                _proxy.ValidationHandler = delegate (object sender, ValidationEventArgs args)
                {
                    xsdValidationMessage.AppendLine(args.Message);
                    WriteLog("GetElmProxy", false, "ValidationHandler Errors", args.Message);
                };
                _proxy.LogMessages = WriteXmlEnabled;
                _proxy.Online = Online;

                // Must run before the certificates are attached, because installing can overwrite
                // the thumbprint properties read just below. It installs from files when a
                // thumbprint is empty or a certificate is missing.
                InstallCertificates(false);

                if (useCertificate)
                {
                    _proxy.SetClientCertificate(_defaultStoreLocation, StoreName.My, X509FindType.FindByThumbprint, ClientCertThumbprint);
                    _proxy.SetServiceCertificate(_defaultStoreLocation, StoreName.TrustedPeople, X509FindType.FindByThumbprint, ServiceCertThumbprint);
                }

                if (!string.IsNullOrEmpty(EndpointURL))
                    _proxy.Uri = new UriBuilder(EndpointURL).Uri;
                else
                {
                    WriteLog("GetElmProxy", false, "No endpoint defined");
                    return false;
                }
            }
            catch (Exception e)
            {
                WriteLog("GetElmProxy", false, "Error Occurs", e.Message);
                return false;
            }

            // File names are joined onto XMLWritePath, which may create the directory as a side
            // effect.
            _proxy.RequestFilename = Path.Combine(XMLWritePath, RequestOutFileName);
            try
            {
                // A failure here returns false and logs the path that was attempted.
                _proxy.ResponseFilename = Path.Combine(XMLWritePath, ResponseOutFileName);
                WriteLog("GetElmProxy", true, $"ResponseFilename: {_proxy.ResponseFilename}");
            }
            catch (Exception e)
            {
                WriteLog("GetElmProxy", false, $"Could not set the Response Filename as {XMLWritePath}\\{ResponseOutFileName}", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Combines the configured text and operands with the current local time and MonitoringID.
        /// </summary>
        private CheckInteroperabilityRequest GetCheckInteroperabilityRequest()
        {
            return new CheckInteroperabilityRequest()
            {
                UmlautString = UmlautString,
                FirstOperand = FirstOperand,
                SecondOperand = SecondOperand,
                SystemDateTime = DateTime.Now,
                MonitoringID = MonitoringID
            };
        }
        #endregion

        #region SDC Proxy Methods

        /// <summary>
        /// Checks that the endpoint answers and that its clock agrees with the local one. The proxy
        /// is built without certificates and protection is switched off, so no client certificate
        /// is needed. Returns true only when a response arrives within the time limit; a null
        /// response or any caught exception gives false.
        /// </summary>
        public bool Ping()
        {
            if (!GetElmProxy(false))
                return false;

            if (_proxy == null)
                return false;

            // Overrides the EncryptAndSign level that GetElmProxy set, for this call only.
            _proxy.ProtectionLevel = ProtectionLevel.None;
            var pingRequest = new PingRequest
            {
                SystemDateTime = DateTime.Now
            };
            try
            {
                var pingResponse = _proxy.Ping(pingRequest);
                if (pingResponse != null)
                {
                    // Rejects a difference of more than five minutes in either direction. Example:
                    // server 10:07 and local 10:00 give 7 minutes and false; server 10:04 gives 4
                    // minutes and true.
                    if (Math.Abs(pingResponse.SystemDateTime.Subtract(DateTime.Now).TotalMinutes) > 5)
                    {
                        WriteLog("Ping", false, "SystemDate difference", "");
                        return false;
                    }

                    WriteLog("Ping", true, "Ping operation successfully executed", "");
                    return true;
                }
            }
            catch (FaultException e)
            {
                WriteLog("Ping", false, "SOAPFault", e.Message);
            }
            catch (XmlSchemaValidationException e)
            {
                WriteLog("Ping", false, "Validation Exception", e.Message);
            }
            catch (Exception e)
            {
                WriteLog("Ping", false, "Error occurs", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Sends the interoperability request with encryption and signing and returns the service
        /// response. Null means one of four things: no MonitoringID, proxy setup failed, the
        /// response was null, or an exception was caught. The log says which.
        /// </summary>
        public CheckInteroperabilityResponse CheckInteroperability()
        {
            CheckInteroperabilityResponse checkInteroperabilityResponse = null;
            if (!ValidateSettings())
            {
                WriteLog("CheckInteroperability", false, "Settings not valid!", "");
                return null;
            }

            if (!GetElmProxy())
            {
                WriteLog("CheckInteroperability", false, "Proxy Error", "");
                return null;
            }
            // Restates the protection level the proxy was built with, so the request is encrypted
            // and signed.
            _proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;

            var checkInteroperabilityRequest = GetCheckInteroperabilityRequest();
            try
            {
                // The catch blocks below go from specific to general; a null result from any of
                // them is returned as is.
                checkInteroperabilityResponse = _proxy.CheckInteroperability(checkInteroperabilityRequest);
                if (checkInteroperabilityResponse != null)
                    WriteLog("CheckInteroperability", true, "CheckInteroperability operation successfully executed");
                else
                    WriteLog("CheckInteroperability", false, "CheckInteroperability encountred an error");
            }
            catch (FaultException e)
            {
                WriteLog("CheckInteroperability", false, "SOAPFault occurs", e.Message);
            }
            catch (XmlSchemaValidationException e)
            {
                WriteLog("CheckInteroperability", false, "XmlSchemaValidationException occurs", e.Message);
            }
            catch (MessageSecurityException e)
            {
                WriteLog("CheckInteroperability", false, "Security Error", e.Message);
            }
            catch (Exception e)
            {
                WriteLog("CheckInteroperability", false, "Error occurs", e.Message);
            }
            return checkInteroperabilityResponse;
        }

        /// <summary>
        /// Sends the declaration read from RequestXmlFile, with MonitoringID placed into its
        /// request context. On success it stores Jobkey and Context for GetStatusFromDeclareSalary
        /// and the result calls. ErrorMessage is "Validation" without MonitoringID, "Communication"
        /// when the proxy cannot be built, "Request" for a null online response, and otherwise the
        /// exception or fault text.
        /// </summary>
        public SendStatus DeclareSalary()
        {
            var result = new SendStatus();
            if (!ValidateSettings())
            {
                result.IsSuccessful = false;
                result.ErrorMessage = "Validation";
                return result;
            }

            // IsSuccessful first reflects the proxy build; the send outcome overwrites it later.
            result.IsSuccessful = GetElmProxy();
            if (!result.IsSuccessful)
            {
                result.ErrorMessage = "Communication";
                return result;
            }

            _proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
            try
            {
                // A missing or invalid file throws here and lands in the general catch with the
                // exception message.
                var declareSalaryRequest = ElmUtils.DeclareSalaryRequestFromFile(RequestXmlFile);

                // The configured MonitoringID replaces any value in the file.
                declareSalaryRequest.RequestContext.MonitoringID = MonitoringID;

                var declareSalaryResponse = _proxy.DeclareSalary(declareSalaryRequest);
                if (declareSalaryResponse != null)
                {
                    Jobkey = declareSalaryResponse.JobKey;
                    // The request context is stored, not the response, because the status and
                    // result calls send it again together with the job key.
                    Context = SerializeObject2XmlString(declareSalaryRequest.RequestContext);
                    WriteLog("DeclareSalary", true, "DeclareSalary operation successfully executed");
                    result.IsSuccessful = true;
                    return result;
                }

                // Offline, a null response counts as success; the log gives RequestFilename as the
                // place the request was written.
                if (!Online)
                {
                    WriteLog("DeclareSalary", true, "Request successfully written");
                    WriteLog("DeclareSalary", true, $"RequestFilename {_proxy.RequestFilename}");
                    result.IsSuccessful = true;
                    return result;
                }

                // Online, a null response is a failure reported as "Request".
                WriteLog("DeclareSalary", false, "Request error");
                result.IsSuccessful = false;
                result.ErrorMessage = "Request";
                return result;
            }
            catch (MessageSecurityException e)
            {
                WriteLog("DeclareSalary", false, "Security Error", e.Message);
                result.IsSuccessful = false;
                result.ErrorMessage = e.Message;
            }
            catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer.SalaryDeclarationFaultType> e)
            {
                // Fault details are flattened into Error, Warning and Info lines. Each group is
                // followed by a blank line from AppendLine, so one error and one warning give two
                // notification lines, each followed by an empty line. The same text goes to the
                // log and to ErrorMessage.
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                WriteLog("DeclareSalary", false, "SalaryDeclarationFaultType occurs", outs.ToString());
                result.IsSuccessful = false;
                result.ErrorMessage = outs.ToString();
            }
            catch (FaultException<SalaryDeclarationFaultType> e)
            {
                // This catch takes the fault detail type that the unqualified name resolves to,
                // which is a different type from the fully qualified one above. C# requires both
                // typed catches to come before catch (FaultException).
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                WriteLog("DeclareSalary", false, "SalaryDeclarationFaultType occurs", outs.ToString());
                result.IsSuccessful = false;
                result.ErrorMessage = outs.ToString();
            }
            catch (FaultException e)
            {
                // Any other SOAP fault keeps only its message.
                WriteLog("DeclareSalary", false, "SOAPFault occurs", e.Message);
                result.IsSuccessful = false;
                result.ErrorMessage = e.Message;
            }
            catch (XmlSchemaValidationException e)
            {
                // Schema failures from the proxy arrive as XmlSchemaValidationException and are
                // reported with their message.
                WriteLog("DeclareSalary", false, "Schema Error", e.Message);
                result.IsSuccessful = false;
                result.ErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                WriteLog("DeclareSalary", false, "Error occurs", e.Message);
                result.IsSuccessful = false;
                result.ErrorMessage = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Asks for the processing status of the job stored by DeclareSalary, always online and
        /// with encryption and signing. The proxy is built before Jobkey and Context are checked,
        /// so a missing endpoint is reported as "Proxy error" even when no job exists. On success
        /// it fills ResponseID (trimmed), the response context and plausibility state as XML text,
        /// and JobFinished. On failure only Error is set, plus SdFault for SOAP faults.
        /// </summary>
        public StatusResults GetStatusFromDeclareSalary()
        {
            var statusResults = new StatusResults();

            if (!GetElmProxy())
            {
                statusResults.Error = "Proxy error";
                WriteLog("GetStatusFromDeclareSalary", false, statusResults.Error);
                return statusResults;
            }
            // Overrides the Online value that GetElmProxy copied, so an offline configuration
            // still queries the service.
            _proxy.Online = true;
            _proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;

            GetStatusFromDeclareSalaryRequest statusFromDeclareSalaryRequest = null;

            if (string.IsNullOrEmpty(Context) || string.IsNullOrEmpty(Jobkey))
            {
                statusResults.Error = "Jobkey or Context empty";
                WriteLog("GetStatusFromDeclareSalary", false, statusResults.Error);
                return statusResults;
            }
            // Context is turned back into the request context sent with the declaration and paired
            // with the job key.
            statusFromDeclareSalaryRequest = new GetStatusFromDeclareSalaryRequest((RequestContextType)DeserializeXmlString2Object(Context, typeof(RequestContextType)), Jobkey);
            try
            {
                var statusFromDeclareSalaryResponse =
                    _proxy.GetStatusFromDeclareSalary(statusFromDeclareSalaryRequest);

                statusResults.ResponseID = statusFromDeclareSalaryResponse.ResponseContext.ResponseID.Trim();
                statusResults.Result = SerializeObject2XmlString(statusFromDeclareSalaryResponse.ResponseContext);
                // The plausibility state is returned as XML text for the caller to inspect.
                statusResults.Plausibility = SerializeObject2XmlString(statusFromDeclareSalaryResponse.PlausibilityState);
                statusResults.Finished = statusFromDeclareSalaryResponse.JobFinished;

                WriteLog("GetStatusFromDeclareSalary", true, "Operation successfully executed");
            }
            catch (MessageSecurityException e)
            {
                statusResults.Error = e.Message;
                WriteLog("GetStatusFromDeclareSalary", false, "Security Error", statusResults.Error);
            }
            catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer.SalaryDeclarationFaultType> e)
            {
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                // Error and SdFault receive the same flattened notification text.
                statusResults.Error = statusResults.SdFault = outs.ToString();
                WriteLog("GetStatusFromDeclareSalary", false, "SalaryDeclarationFaultType occurs", statusResults.Error);
            }
            catch (FaultException<SalaryDeclarationFaultType> e)
            {
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                statusResults.Error = statusResults.SdFault = outs.ToString();
                WriteLog("GetStatusFromDeclareSalary", false, "SOAPFault occurs", statusResults.Error);
            }
            catch (XmlSchemaValidationException e)
            {
                statusResults.Error = e.Message;
                WriteLog("GetStatusFromDeclareSalary", false, "Schema error", statusResults.Error);
            }
            catch (FaultException e)
            {
                // Other SOAP faults store their message in both Error and SdFault.
                statusResults.Error = e.Message;
                statusResults.SdFault = e.Message;
                WriteLog("GetStatusFromDeclareSalary", false, "SalaryDeclarationFaultType occurs", statusResults.Error);
            }
            catch (Exception e)
            {
                statusResults.Error = e.Message;
                WriteLog("GetStatusFromDeclareSalary", false, "Error occurs", statusResults.Error);
            }
            return statusResults;
        }

        private TransmissionResult CheckResult2(GetResultResponse getResultFromSynchronizeContractResponse)
        {
            var transmissionResult = new TransmissionResult();

            if (getResultFromSynchronizeContractResponse != null)
            {
                if (getResultFromSynchronizeContractResponse.SalaryResult != null)
                {
                    var S = getResultFromSynchronizeContractResponse.SalaryResult;
                    WriteLog("coucou!", false, S.Item.GetType().ToString());
                    if (S.Item.GetType() == typeof(SuccessResponseType))
                    {
                        transmissionResult.IsSuccessful = true;
                        transmissionResult.ResultState = TransmissionResultState.Success;
                        WriteLog("GetContributionsFromDeclareSalary", true, "");

                    }
                    else if (S.Item.GetType() == typeof(BVGLPPReducedSalaryResultType))
                    {
                        BVGLPPSalaryResultType SSY = (BVGLPPReducedSalaryResultType)S.Item;
                        transmissionResult.IsSuccessful = false;
                        transmissionResult.ResultState = TransmissionResultState.Processing;
                        WriteLog("GetContributionsFromDeclareSalary", false, "Processing", $"Available the {(transmissionResult.ExpectedAvailabilitySpecified ? transmissionResult.ExpectedAvailability.ToShortDateString() : "[Unknown]")}");
                    }
                    else if (S.Item.GetType() == typeof(CompletionAndResultType))
                    {
                        transmissionResult.IsSuccessful = false;
                        transmissionResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                        WriteLog("GetContributionsFromDeclareSalary", false, "CompletionReleaseIsMissing");
                    }
                    else if (S.Item.GetType() == typeof(ErrorResponseType))
                    {
                        var C = (ErrorResponseType)S.Item;
                        transmissionResult.IsSuccessful = false;
                        transmissionResult.ResultState = TransmissionResultState.Error;
                        transmissionResult.Error = C.EndUserInformation;
                        WriteLog("GetContributionsFromDeclareSalary", false, C.DetailInformation, transmissionResult.Error);
                    }
                }
            }
            return transmissionResult;
        }
        /// <summary>
        /// Maps a result response onto a TransmissionResult. A null response or null SalaryResult
        /// returns IsSuccessful false with ResultState left at its default. Otherwise the state
        /// starts as NotSupported. The outer switch picks the domain from the result type and the
        /// inner switch reads its item: success sets Success and IsSuccessful, processing sets
        /// Processing and copies the expected availability, a minimal state sets
        /// CompletionReleaseMissing or NotSupported, and an error response sets Error with its
        /// text.
        /// </summary>
        private TransmissionResult CheckResult(GetResultResponse resultResponse)
        {
            var transmissionResult = new TransmissionResult {IsSuccessful = false};

            if (resultResponse == null)
                return transmissionResult;
            if (resultResponse.SalaryResult == null)
                return transmissionResult;

            var item = resultResponse.SalaryResult.Item;

            // Kept for any result type or item that no case below matches.
            transmissionResult.ResultState = TransmissionResultState.NotSupported;

            switch (item)
            {
                // Example: an AHVAVSSalaryResultType whose Item is an AHVAVSProcessingType gives
                // Processing, IsSuccessful false, and the processing item's expected availability.
                case AHVAVSSalaryResultType resultItemAhvAvs:
                    switch (resultItemAhvAvs.Item)
                    {
                        case AHVAVSSuccessType resultItemSuccess:
                            transmissionResult.ResultState = TransmissionResultState.Success;
                            transmissionResult.IsSuccessful = true;
                            break;
                        case AHVAVSProcessingType resultItemProcessing:
                            transmissionResult.ResultState = TransmissionResultState.Processing;
                            transmissionResult.ExpectedAvailabilitySpecified = resultItemProcessing.ExpectedAvailabilitySpecified;
                            transmissionResult.ExpectedAvailability = resultItemProcessing.ExpectedAvailability;
                            break;
                        case AHVAVSMinimalResultStateType resultItemMinimalResultState:
                            // The minimal state object carries no kind of its own; the element
                            // name chosen for it tells CompletionReleaseMissing apart from
                            // NotSupported, and any other name keeps NotSupported.
                            if (resultItemAhvAvs.ItemElementName.Equals(ItemChoiceType4.CompletionReleaseMissing))
                                transmissionResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                            else if (resultItemAhvAvs.ItemElementName.Equals(ItemChoiceType4.NotSupported))
                                transmissionResult.ResultState = TransmissionResultState.NotSupported;
                            break;
                        case ErrorResponseType resultItemError:
                            transmissionResult.ResultState = TransmissionResultState.Error;
                            transmissionResult.Error = GetErrorsText(resultItemError);
                            break;
                    }
                    break;
                case FAKCAFSalaryResultType resultItemFakCaf:
                    switch (resultItemFakCaf.Item)
                    {
                        case FAKCAFSuccessType resultItemSuccess:
                            transmissionResult.ResultState = TransmissionResultState.Success;
                            transmissionResult.IsSuccessful = true;
                            break;
                        case FAKCAFProcessingType resultItemProcessing:
                            transmissionResult.ResultState = TransmissionResultState.Processing;
                            transmissionResult.ExpectedAvailabilitySpecified = resultItemProcessing.ExpectedAvailabilitySpecified;
                            transmissionResult.ExpectedAvailability = resultItemProcessing.ExpectedAvailability;
                            break;
                        case FAKCAFMinimalResultStateType resultItemMinimalResultState:
                            // Same element-name test as above, using this domain's own choice
                            // enum.
                            if (resultItemFakCaf.ItemElementName.Equals(ItemChoiceType8.CompletionReleaseMissing))
                                transmissionResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                            else if (resultItemFakCaf.ItemElementName.Equals(ItemChoiceType8.NotSupported))
                                transmissionResult.ResultState = TransmissionResultState.NotSupported;
                            break;
                        case ErrorResponseType resultItemError:
                            transmissionResult.ResultState = TransmissionResultState.Error;
                            transmissionResult.Error = GetErrorsText(resultItemError);
                            break;
                    }
                    break;
                case KTGAMCSalaryResultType resultItemKtgAmc:
                    switch (resultItemKtgAmc.Item)
                    {
                        case KTGAMCSuccessType resultItemSuccess:
                            transmissionResult.ResultState = TransmissionResultState.Success;
                            transmissionResult.IsSuccessful = true;
                            break;
                        case KTGAMCProcessingType resultItemProcessing:
                            transmissionResult.ResultState = TransmissionResultState.Processing;
                            transmissionResult.ExpectedAvailabilitySpecified = resultItemProcessing.ExpectedAvailabilitySpecified;
                            transmissionResult.ExpectedAvailability = resultItemProcessing.ExpectedAvailability;
                            break;
                        case KTGAMCMinimalResultStateType resultItemMinimalResultState:
                            if (resultItemKtgAmc.ItemElementName.Equals(ItemChoiceType7.CompletionReleaseMissing))
                                transmissionResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                            else if (resultItemKtgAmc.ItemElementName.Equals(ItemChoiceType7.NotSupported))
                                transmissionResult.ResultState = TransmissionResultState.NotSupported;
                            break;
                        case ErrorResponseType resultItemError:
                            transmissionResult.ResultState = TransmissionResultState.Error;
                            transmissionResult.Error = GetErrorsText(resultItemError);
                            break;
                    }
                    break;

                case UVGLAASalaryResultType resultItemUvlAa:
                    switch (resultItemUvlAa.Item)
                    {
                        case UVGLAASuccessType resultItemSuccess:
                            transmissionResult.ResultState = TransmissionResultState.Success;
                            transmissionResult.IsSuccessful = true;
                            break;
                        case UVGLAAProcessingType resultItemProcessing:
                            transmissionResult.ResultState = TransmissionResultState.Processing;
                            transmissionResult.ExpectedAvailabilitySpecified = resultItemProcessing.ExpectedAvailabilitySpecified;
                            transmissionResult.ExpectedAvailability = resultItemProcessing.ExpectedAvailability;
                            break;
                        case UVGLAAMinimalResultStateType resultItemMinimalResultState:
                            if (resultItemUvlAa.ItemElementName.Equals(ItemChoiceType5.CompletionReleaseMissing))
                                transmissionResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                            else if (resultItemUvlAa.ItemElementName.Equals(ItemChoiceType5.NotSupported))
                                transmissionResult.ResultState = TransmissionResultState.NotSupported;
                            break;
                        case ErrorResponseType resultItemError:
                            transmissionResult.ResultState = TransmissionResultState.Error;
                            transmissionResult.Error = GetErrorsText(resultItemError);
                            break;
                    }
                    break;

                case UVGZLAACSalaryResultType resultItemUvgZlaac:
                    switch (resultItemUvgZlaac.Item)
                    {
                        case UVGZLAACSuccessType resultItemSuccess:
                            transmissionResult.ResultState = TransmissionResultState.Success;
                            transmissionResult.IsSuccessful = true;
                            break;
                        case UVGZLAACProcessingType resultItemProcessing:
                            transmissionResult.ResultState = TransmissionResultState.Processing;
                            transmissionResult.ExpectedAvailabilitySpecified = resultItemProcessing.ExpectedAvailabilitySpecified;
                            transmissionResult.ExpectedAvailability = resultItemProcessing.ExpectedAvailability;
                            break;
                        case UVGZLAACMinimalResultStateType resultItemMinimalResultState:
                            if (resultItemUvgZlaac.ItemElementName.Equals(ItemChoiceType6.CompletionReleaseMissing))
                                transmissionResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                            else if (resultItemUvgZlaac.ItemElementName.Equals(ItemChoiceType6.NotSupported))
                                transmissionResult.ResultState = TransmissionResultState.NotSupported;
                            break;
                        case ErrorResponseType resultItemError:
                            transmissionResult.ResultState = TransmissionResultState.Error;
                            transmissionResult.Error = GetErrorsText(resultItemError);
                            break;
                    }
                    break;
                case BVGLPPSalaryResultType resultItemBvgLpp:
                    switch (resultItemBvgLpp.Item)
                    {
                        case BVGLPPSuccessType resultItemSuccess:
                            transmissionResult.ResultState = TransmissionResultState.Success;
                            transmissionResult.IsSuccessful = true;
                            break;
                        case BVGLPPProcessingType resultItemProcessing:
                            transmissionResult.ResultState = TransmissionResultState.Processing;
                            transmissionResult.ExpectedAvailabilitySpecified = resultItemProcessing.ExpectedAvailabilitySpecified;
                            transmissionResult.ExpectedAvailability = resultItemProcessing.ExpectedAvailability;
                            break;
                        // For this domain every minimal state becomes CompletionReleaseMissing,
                        // without checking an element name.
                        case BVGLPPMinimalResultStateType resultItemMinimalResultState:
                            transmissionResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                            break;
                        case ErrorResponseType resultItemError:
                            transmissionResult.ResultState = TransmissionResultState.Error;
                            transmissionResult.Error = GetErrorsText(resultItemError);
                            break;
                    }

                    break;
                case TaxAtSourceSalaryResultType resultItemTaxAtSource:
                    switch (resultItemTaxAtSource.Item)
                    {
                        case TaxAtSourceResultSuccessType resultItemSuccess:
                            transmissionResult.ResultState = TransmissionResultState.Success;
                            transmissionResult.IsSuccessful = true;
                            break;
                        case TaxAtSourceProcessingType resultItemProcessing:
                            transmissionResult.ResultState = TransmissionResultState.Processing;
                            transmissionResult.ExpectedAvailabilitySpecified = resultItemProcessing.ExpectedAvailabilitySpecified;
                            transmissionResult.ExpectedAvailability = resultItemProcessing.ExpectedAvailability;
                            break;
                        // Here too any minimal state becomes CompletionReleaseMissing.
                        case TaxAtSourceMinimalResultStateType resultItemMinimalResultState:
                            transmissionResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                            break;
                        case ErrorResponseType resultItemError:
                            transmissionResult.ResultState = TransmissionResultState.Error;
                            transmissionResult.Error = GetErrorsText(resultItemError);
                            break;
                    }
                    break;
                case StatisticSalaryResultType resultItemStatistic:
                    switch (resultItemStatistic.Item)
                    {
                        case StatisticSuccessType resultItemSuccess:
                            transmissionResult.ResultState = TransmissionResultState.Success;
                            transmissionResult.IsSuccessful = true;
                            break;
                        case StatisticProcessingType resultItemProcessing:
                            transmissionResult.ResultState = TransmissionResultState.Processing;
                            transmissionResult.ExpectedAvailabilitySpecified = resultItemProcessing.ExpectedAvailabilitySpecified;
                            transmissionResult.ExpectedAvailability = resultItemProcessing.ExpectedAvailability;
                            break;
                        // Switch patterns are tried in order, so this case matches any
                        // ResultStateBaseType that the two cases before it did not.
                        case ResultStateBaseType resultItemMinimalResultState:
                            transmissionResult.ResultState = TransmissionResultState.CompletionReleaseMissing;
                            break;
                        case ErrorResponseType resultItemError:
                            transmissionResult.ResultState = TransmissionResultState.Error;
                            transmissionResult.Error = GetErrorsText(resultItemError);
                            break;
                    }
                    break;
            }
            return transmissionResult;
        }

        /// <summary>
        /// Returns two lines: end-user information, then detail information; a null part gives an
        /// empty line.
        /// </summary>
        private static string GetErrorsText(ErrorResponseType resultItemError)
        {
            var outs = new StringBuilder();
            outs.AppendLine(resultItemError.EndUserInformation);
            outs.AppendLine(resultItemError.DetailInformation);
            return outs.ToString();
        }

        /// <summary>
        /// Fetches the result for one domain, chosen by identificationType, for the declaration
        /// whose request context is in Context; Jobkey is not used. Runs online with encryption and
        /// signing and maps the response through CheckResult. A proxy failure returns an empty
        /// result with no Error. Security, schema and unexpected errors set ResultState to Error.
        /// SOAP faults fill Error and SdFault but leave ResultState unchanged.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalary(RequestIdentificationBaseType identificationType)
        {
            var result = new TransmissionResult();

            if (!GetElmProxy())
                return result;

            _proxy.Online = true;
            _proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;

            // The runtime type of the identification in Item tells the service which domain's
            // result to return.
            var domain = new DomainIdentificationType
            {
                Item = identificationType
            };
            // An empty Context passes a null request context here, because
            // DeserializeXmlString2Object returns null for empty text.
            var getResultFromDeclareSalaryRequest = new GetResultFromDeclareSalaryRequest(
                (RequestContextType)DeserializeXmlString2Object(Context, typeof(RequestContextType)), domain);
            try
            {
                var getResultFromDeclareSalaryResponse = _proxy.GetResultFromDeclareSalary(getResultFromDeclareSalaryRequest);
                // The domain-specific response is rewrapped as a GetResultResponse so that
                // CheckResult handles both declaration and contract results.
                result = CheckResult(new GetResultResponse(getResultFromDeclareSalaryResponse.ResponseContext, getResultFromDeclareSalaryResponse.SalaryResult));

                WriteLog("GetStatusFromDeclareSalary", true, "Operation successfully executed", "");
            }
            catch (MessageSecurityException e)
            {
                result.Error = e.Message;
                result.ResultState = TransmissionResultState.Error;
                WriteLog("GetResultFromDeclareSalary", false, "Security Error", result.Error);
            }
            catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer.SalaryDeclarationFaultType> e)
            {
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                // Error and SdFault receive the same flattened notification text.
                result.Error = outs.ToString();
                result.SdFault = outs.ToString();
                WriteLog("GetResultFromDeclareSalary", false, "SalaryDeclarationFaultType occurs", result.Error);
            }
            catch (FaultException<SalaryDeclarationFaultType> e)
            {
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                result.Error = outs.ToString();
                result.SdFault = outs.ToString();
                WriteLog("GetResultFromDeclareSalary", false, "SOAPFault occurs", result.Error);
            }
            catch (XmlSchemaValidationException e)
            {
                result.Error = e.Message;
                result.ResultState = TransmissionResultState.Error;
                WriteLog("GetResultFromDeclareSalary", false, "Schema error", result.Error);
            }
            catch (FaultException e)
            {
                // Other SOAP faults store their message in Error and SdFault; ResultState is left
                // as it was.
                result.Error = e.Message;
                result.SdFault = e.Message;
                WriteLog("GetResultFromDeclareSalary", false, "SalaryDeclarationFaultType occurs", result.Error);
            }
            catch (Exception e)
            {
                result.Error = e.Message;
                result.ResultState = TransmissionResultState.Error;
                WriteLog("GetResultFromDeclareSalary", false, "Error occurs", result.Error);
            }
            return result;
        }

        /// <summary>
        /// Identifies the institution by branch and customer number, adds the access key and
        /// password, and delegates to GetResultFromDeclareSalary.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalaryAHVAVS(string key, string password, string branchNumber, string customerNumber)
        {
            var ident = new AHVAVSIdentificationType
            {
                Institution = new AHVAVSCustomerIdentificationConsumerType
                {
                    AKCCBranchNumber = branchNumber,
                    AKCCCustomerNumber = customerNumber
                },
                Key = key,
                Password = password
            };
            return GetResultFromDeclareSalary(ident);
        }

        /// <summary>
        /// Same as the previous method, with an optional sub number.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalaryFAKCAF(string key, string password, string branchNumber, string subNumber, string customerNumber)
        {
            var ident = new FAKCAFIdentificationType
            {
                Institution = new FAKCAFCustomerIdentificationConsumerType
                {
                    FAKCAFBranchNumber = branchNumber,
                    FAKCAFCustomerNumber = customerNumber
                },
                Key = key,
                Password = password
            };
            // An empty or null sub number leaves FAKCAFSubNumber unset.
            if (!string.IsNullOrEmpty(subNumber))
                ident.Institution.FAKCAFSubNumber = subNumber;
            return GetResultFromDeclareSalary(ident);
        }

        /// <summary>
        /// Uses the shared multi-consumer institution type filled from the four insurance
        /// arguments.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalaryUVGLAA(string key, string password,
            string insuranceId, string insuranceCompanyName, string contractIdentity, string customerIdentity)
        {
            var ident = new UVGLAAIdentificationType
            {
                Institution = new BaseCustomerIdentificationMultiConsumerType
                {
                    InsuranceID = insuranceId,
                    InsuranceCompanyName = insuranceCompanyName,
                    ContractIdentity = contractIdentity,
                    CustomerIdentity = customerIdentity,
                },
                Key = key,
                Password = password
            };
            return GetResultFromDeclareSalary(ident);
        }

        /// <summary>
        /// Same institution shape as the previous method; only the identification type, and so the
        /// requested domain, differs.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalaryUVGZLAAC(string key, string password,
            string insuranceId, string insuranceCompanyName, string contractIdentity, string customerIdentity)
        {
            var ident = new UVGZLAACIdentificationType
            {
                Institution = new BaseCustomerIdentificationMultiConsumerType
                {
                    InsuranceID = insuranceId,
                    InsuranceCompanyName = insuranceCompanyName,
                    ContractIdentity = contractIdentity,
                    CustomerIdentity = customerIdentity,
                },
                Key = key,
                Password = password
            };
            return GetResultFromDeclareSalary(ident);
        }

        /// <summary>
        /// Same institution shape again, wrapped in this domain's identification type.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalaryKTGAMC(string key, string password,
            string insuranceId, string insuranceCompanyName, string contractIdentity, string customerIdentity)
        {
            var ident = new KTGAMCIdentificationType
            {
                Institution = new BaseCustomerIdentificationMultiConsumerType
                {
                    InsuranceID = insuranceId,
                    InsuranceCompanyName = insuranceCompanyName,
                    ContractIdentity = contractIdentity,
                    CustomerIdentity = customerIdentity,
                },
                Key = key,
                Password = password
            };
            return GetResultFromDeclareSalary(ident);
        }

        /// <summary>
        /// generalValidAsOf is parsed with Convert.ToDateTime in the current culture before any
        /// service call. A null string gives DateTime.MinValue, and an unparsable one throws
        /// FormatException out of this method, since nothing here catches it.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalaryBVGLPP(string key, string password,
            string insuranceId, string insuranceCompanyName, string contractIdentity, string customerIdentity,
            string generalValidAsOf)
        {
            var ident = new BVGLPPIdentificationType
            {
                Institution = new BVGLPPCustomerIdentificationMultiConsumerType
                {
                    CustomerIdentity = customerIdentity,
                    InsuranceCompanyName = insuranceCompanyName,
                    GeneralValidAsOf = Convert.ToDateTime(generalValidAsOf),
                    ContractIdentity = contractIdentity,
                    InsuranceID = insuranceId
                },
                Key = key,
                Password = password
            };
            return GetResultFromDeclareSalary(ident);
        }

        /// <summary>
        /// Only the canton identifies the institution; the institution object is created empty and
        /// filled below.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalaryTax(string key, string password, string canton)
        {
            var ident = new TaxIdentificationType
            {
                Institution = new TaxCustomerIdentificationConsumerType(),
                Key = key,
                Password = password
            };
            CantonAddressType due;
            // Enum.TryParse is case-sensitive here and also accepts numeric text, so "3" gives the
            // value 3 even if no member has it. An unparsable canton leaves CantonID at its
            // default.
            if (Enum.TryParse(canton, out due))
                ident.Institution.CantonID = due;
            return GetResultFromDeclareSalary(ident);
        }

        /// <summary>
        /// PayrollUnit is set to null explicitly; customerIdentity and the canton identify the
        /// institution.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalaryTaxAtSource(string key, string password, string canton, string customerIdentity)
        {
            var ident = new TaxAtSourceIdentificationType
            {
                Institution = new TaxAtSourceCustomerIdentificationConsumerType
                {
                    PayrollUnit = null,
                    CustomerIdentity = customerIdentity
                },
                Key = key,
                Password = password
            };
            CantonAddressType due;
            // Same canton parsing as GetResultFromDeclareSalaryTax.
            if (Enum.TryParse(canton, out due))
                ident.Institution.CantonID = due;
            return GetResultFromDeclareSalary(ident);
        }

        /// <summary>
        /// Uses the base identification type with only key and password and no institution.
        /// </summary>
        public TransmissionResult GetResultFromDeclareSalaryStatistic(string key, string password)
        {
            var ident = new RequestIdentificationBaseType
            {
                Key = key,
                Password = password
            };
            return GetResultFromDeclareSalary(ident);
        }

        /// <summary>
        /// Sends the declaration file's job, context, declaration and substitution as a contract
        /// synchronisation; a proxy failure returns ErrorMessage "Communication".
        /// </summary>
        public SendStatus SynchronizeContract()
        {
            var sendStatus = new SendStatus();

            if (!GetElmProxy())
            {
                sendStatus.IsSuccessful = false;
                sendStatus.ErrorMessage = "Communication";
                return sendStatus;
            }

            try
            {
                // Set inside the try so that a failure is reported through the catches below.
                _proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;

                var declareSalaryRequest = ElmUtils.DeclareSalaryRequestFromFile(RequestXmlFile);

                // The declaration file supplies all four parts. RequestContext is the same object,
                // so setting MonitoringID below also changes declareSalaryRequest's context.
                var synchronizeContractRequest = new SynchronizeContractRequest
                {
                    Job = declareSalaryRequest.Job,
                    RequestContext = declareSalaryRequest.RequestContext,
                    SalaryDeclaration = declareSalaryRequest.SalaryDeclaration,
                    Substitution = declareSalaryRequest.Substitution
                };

                // MonitoringID is not validated here, so an empty value is sent as is.
                synchronizeContractRequest.RequestContext.MonitoringID = MonitoringID;

                // The inner try catches only MessageSecurityException from the send. Every other
                // exception, including faults and errors from reading the file, reaches the outer
                // catches.
                try
                {
                    var synchronizeContractResponse = _proxy.SynchronizeContract(synchronizeContractRequest);
                    // Offline, a null response is success; online it is failure, with ErrorMessage
                    // left unset.
                    if (synchronizeContractResponse == null)
                    {
                        if (!Online)
                        {
                            WriteLog("SynchronizeContract", true, "Request successfully written");
                            sendStatus.IsSuccessful = true;
                            return sendStatus;
                        }

                        WriteLog("SynchronizeContract", false, "Request error");
                        sendStatus.IsSuccessful = false;
                        return sendStatus;
                    }
                    WriteLog("SynchronizeContract", true, "SynchronizeContract operation successfully executed");
                    sendStatus.IsSuccessful = true;
                    Jobkey = synchronizeContractResponse.JobKey;
                    // As with DeclareSalary, the job key and the sent context are kept for
                    // GetStatusFromSynchronizeContract and the result calls.
                    Context = SerializeObject2XmlString(synchronizeContractRequest.RequestContext);
                    return sendStatus;
                }
                catch (MessageSecurityException e)
                {
                    sendStatus.IsSuccessful = false;
                    sendStatus.ErrorMessage = e.Message;
                    WriteLog("SynchronizeContract", false, "Security Error", sendStatus.ErrorMessage);
                }
            }
            catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer.SalaryDeclarationFaultType> e)
            {
                // Fault details are flattened into Error, Warning and Info lines for both
                // ErrorMessage and the log.
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                sendStatus.IsSuccessful = false;
                sendStatus.ErrorMessage = outs.ToString();
                WriteLog("SynchronizeContract", false, "SalaryDeclarationFaultType occurs", sendStatus.ErrorMessage);
            }
            catch (FaultException<SalaryDeclarationFaultType> e)
            {
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                sendStatus.IsSuccessful = false;
                sendStatus.ErrorMessage = outs.ToString();
                WriteLog("SynchronizeContract", false, "SalaryDeclarationFaultType occurs", sendStatus.ErrorMessage);
            }
            catch (FaultException e)
            {
                sendStatus.IsSuccessful = false;
                sendStatus.ErrorMessage = e.Message;
                WriteLog("SynchronizeContract", false, "SOAPFault occurs", sendStatus.ErrorMessage);
            }
            catch (MessageSecurityException e)
            {
                sendStatus.IsSuccessful = false;
                sendStatus.ErrorMessage = e.Message;
                WriteLog("SynchronizeContract", false, "Security Error", sendStatus.ErrorMessage);
            }
            catch (XmlSchemaValidationException e)
            {
                sendStatus.IsSuccessful = false;
                sendStatus.ErrorMessage = e.Message;
                WriteLog("SynchronizeContract", false, "Schema error", sendStatus.ErrorMessage);
            }
            catch (Exception e)
            {
                sendStatus.IsSuccessful = false;
                sendStatus.ErrorMessage = e.Message;
                WriteLog("SynchronizeContract", false, "Error occurs", sendStatus.ErrorMessage);
            }
            return sendStatus;
        }

        /// <summary>
        /// Same flow as GetStatusFromDeclareSalary but for a synchronised contract, except that
        /// Online and the protection level are set only after Jobkey and Context pass their check.
        /// </summary>
        public StatusResults GetStatusFromSynchronizeContract()
        {
            var statusResults = new StatusResults();

            if (!GetElmProxy())
            {
                statusResults.Error = "Proxy error";
                WriteLog("GetStatusFromSynchronizeContract", false, statusResults.Error);
                return statusResults;
            }

            // Both values come from SynchronizeContract, or from the caller; without them the
            // request cannot name the job.
            if (string.IsNullOrEmpty(Context) || string.IsNullOrEmpty(Jobkey))
            {
                statusResults.Error = "Jobkey or Context empty";
                WriteLog("GetStatusFromSynchronizeContract", false, statusResults.Error);
                return statusResults;
            }

            _proxy.Online = true;
            _proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
            var statusFromSynchronizeContractRequest = new GetStatusFromSynchronizeContractRequest
                (
                    (RequestContextType)DeserializeXmlString2Object(Context, typeof(RequestContextType)),
                    Jobkey
                );
            try
            {
                var statusFromSynchronizeContractResponse = _proxy.GetStatusFromSynchronizeContract(statusFromSynchronizeContractRequest);

                // ResponseID is trimmed; the response context and plausibility state are returned
                // as XML text.
                statusResults.ResponseID = statusFromSynchronizeContractResponse.ResponseContext.ResponseID.Trim();
                statusResults.Result = SerializeObject2XmlString(statusFromSynchronizeContractResponse.ResponseContext);
                statusResults.Plausibility = SerializeObject2XmlString(statusFromSynchronizeContractResponse.PlausibilityState);
                statusResults.Finished = statusFromSynchronizeContractResponse.JobFinished;
                WriteLog("GetStatusFromSynchronizeContract", true, "Operation successfully executed");
            }
            catch (MessageSecurityException e)
            {
                statusResults.Error = e.Message;
                WriteLog("GetStatusFromSynchronizeContract", false, "Security Error", statusResults.Error);
            }
            catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer.SalaryDeclarationFaultType> e)
            {
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                statusResults.Error = statusResults.SdFault = outs.ToString();
                WriteLog("GetStatusFromSynchronizeContract", false, "SalaryDeclarationFaultType occurs", statusResults.Error);
            }
            catch (FaultException<SalaryDeclarationFaultType> e)
            {
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                statusResults.Error = statusResults.SdFault = outs.ToString();
                WriteLog("GetStatusFromSynchronizeContract", false, "SalaryDeclarationFaultType occurs", statusResults.Error);
            }
            catch (FaultException e)
            {
                // Other SOAP faults store their message in both Error and SdFault.
                statusResults.Error = e.Message;
                statusResults.SdFault = e.Message;
                WriteLog("GetStatusFromSynchronizeContract", false, "SoapFault error", statusResults.Error);
            }
            catch (XmlSchemaValidationException e)
            {
                statusResults.Error = e.Message;
                WriteLog("GetStatusFromSynchronizeContract", false, "Schema error", statusResults.Error);
            }
            catch (Exception e)
            {
                statusResults.Error = e.Message;
                WriteLog("GetStatusFromSynchronizeContract", false, "Error occurs", statusResults.Error);
            }
            return statusResults;
        }

        /// <summary>
        /// Loads xmlFile, validates it with ElmValidator.Validate, then pairs the stored Context
        /// with the first DomainIdentificationType element found anywhere in the file. A file
        /// without that element gives a request with a null domain. Nothing is caught here, so load
        /// errors reach the caller.
        /// </summary>
        public GetResultFromSynchronizeContractRequest GetResultFromSynchronizeContractRequestFromFile(string xmlFile)
        {
            var doc = new XmlDocument();
            // With a null XmlResolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;

            doc.Load(xmlFile);

            ElmValidator.Validate(doc);

            // An empty Context gives a null request context, as in the other result calls.
            var context = (RequestContextType)DeserializeXmlString2Object(Context, typeof(RequestContextType));
            var domain = GetType<DomainIdentificationType>(doc);
            return new GetResultFromSynchronizeContractRequest(context, domain);
        }

        /// <summary>
        /// Requests a synchronised contract's result for the BVGLPP domain only, using Context and
        /// an identification built from the arguments. The request is built before the proxy and
        /// outside the try, so an unparsable generalValidAsOf throws FormatException before any
        /// network work. A proxy failure returns an empty result. Faults fill Error, and typed
        /// faults also fill SdFault; ResultState is set only by CheckResult.
        /// </summary>
        public TransmissionResult GetResultFromSynchronizeContract( string customerIdentity,
            string insuranceCompanyName,
             string generalValidAsOf,
             string contractIdentity,
             string insuranceID,
             string key,
             string password)
        {

            var transmissionResult = new TransmissionResult();
            var getResultFromSynchronizeContractRequest = new GetResultFromSynchronizeContractRequest();
            getResultFromSynchronizeContractRequest.RequestContext = (RequestContextType)DeserializeXmlString2Object(Context, typeof(RequestContextType));
            getResultFromSynchronizeContractRequest.Domain = new DomainIdentificationType
            {
                Item = new BVGLPPIdentificationType
                {
                    Institution = new BVGLPPCustomerIdentificationMultiConsumerType
                    {
                        CustomerIdentity = customerIdentity,
                        InsuranceCompanyName = insuranceCompanyName,
                        GeneralValidAsOf = Convert.ToDateTime(generalValidAsOf),
                        PayrollUnit = null,
                        ContractIdentity = contractIdentity,
                        InsuranceID = insuranceID
                    },
                    Key = key,
                    Password = password
                }
            };

            // Reached only after the request is fully built, so argument errors surface first.
            if (!GetElmProxy())
                return transmissionResult;

            // Result calls always go online regardless of the Online setting.
            _proxy.Online = true;
            _proxy.ProtectionLevel = ProtectionLevel.EncryptAndSign;
            try
            {
                var getResultFromSynchronizeContractResponse = _proxy.GetResultFromSynchronizeContract(getResultFromSynchronizeContractRequest);
                // The response is rewrapped as a GetResultResponse so that CheckResult can read
                // its SalaryResult.
                transmissionResult = CheckResult(new GetResultResponse(
                    getResultFromSynchronizeContractResponse.ResponseContext,
                    getResultFromSynchronizeContractResponse.SalaryResult));

            }
            catch (MessageSecurityException e)
            {
                transmissionResult.Error = e.Message;
                WriteLog("GetResultsFromSynchronizeContract", false, "Security Error", transmissionResult.Error);
            }
            catch (FaultException<global::Brirelio.Elm.Transmitter.Proxy.Sd20130514.SalaryDeclarationContainer.SalaryDeclarationFaultType> e)
            {
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                // SdFault and Error receive the same flattened notification text.
                transmissionResult.SdFault = transmissionResult.Error = outs.ToString();
                WriteLog("GetResultsFromSynchronizeContract", false, "SalaryDeclarationFaultType occurs", transmissionResult.Error);
            }
            catch (FaultException<SalaryDeclarationFaultType> e)
            {
                var sd = e.Detail;
                var outs = new StringBuilder();
                if (sd.FaultState.Error != null) outs.AppendLine(GetNotifications(sd.FaultState.Error, "Error"));
                if (sd.FaultState.Warning != null) outs.AppendLine(GetNotifications(sd.FaultState.Warning, "Warning"));
                if (sd.FaultState.Info != null) outs.AppendLine(GetNotifications(sd.FaultState.Info, "Info"));
                transmissionResult.SdFault = transmissionResult.Error = outs.ToString();
                WriteLog("GetResultsFromSynchronizeContract", false, "SalaryDeclarationFaultType occurs", transmissionResult.Error);
            }
            catch (FaultException e)
            {
                // Unlike the typed faults, a plain SOAP fault sets only Error here.
                transmissionResult.Error = e.Message;
                WriteLog("GetResultsFromSynchronizeContract", false, "SOAP Fault", transmissionResult.Error);
            }
            catch (XmlSchemaValidationException e)
            {
                transmissionResult.Error = e.Message;
                WriteLog("GetResultsFromSynchronizeContract", false, "Schema Error", transmissionResult.Error);
            }
            catch (Exception e)
            {
                transmissionResult.Error = e.Message;
                WriteLog("GetResultsFromSynchronizeContract", false, "Exception occurs", transmissionResult.Error);
            }
            return transmissionResult;
        }


        #endregion
    }
}

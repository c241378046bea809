using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Text;
using System.Xml.Schema;
using norletra.Util.MessageInterceptor;

namespace QuaroLor.Brirelio.Elm.Transmitter4
{
    /// <summary>
    /// Diese Klasse wird genutzt um einen Elm-Server auf Basis WCF anzusprechen.
    /// </summary>
    public class ElmProxy
    {
        /// <summary>
        /// Static, so one proxy setting applies to every ElmProxy instance in the process.
        /// </summary>
        private static WebProxy _transportProxy;

        /// <summary>
        /// Zeitlimit für das Schliessen der Verbindung
        /// </summary>
        public TimeSpan CloseTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Sollen die Nachrichten in Dateien gespeichert werden
        /// </summary>
        public bool LogMessages = true;

        /// <summary>
        /// Soll LiveVerkehr stattfinden (true), oder sollen nur die Nachrichten in Dateien geschrieben werden (für Simulation; false)
        /// </summary>
        public bool Online = true;

        /// <summary>
        /// Zeitlimit für den Aufbau der Verbindung
        /// </summary>
        public TimeSpan OpenTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Sicherheits-Level
        /// </summary>
        public ProtectionLevel ProtectionLevel = ProtectionLevel.None;

        /// <summary>
        /// Dateiname (vollständig) in welchem der Request gespeichert wird, falls LogMessages == true
        /// </summary>
        public string RequestFilename;

        /// <summary>
        /// Not read in the code shown.
        /// </summary>
        public string RequestFilenameOut;

        /// <summary>
        /// Zeitlimit für das Empfangen einer Nachricht vom Dienst
        /// </summary>
        public TimeSpan ReceiveTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Dateiname (vollständig) in welchem die Response gespeichert wird, falls LogMessages == true
        /// </summary>
        public string ResponseFilename;

        public string ResponseFilenameOut;

        /// <summary>
        /// Zeitlimit für das Senden, bis diese Nachricht gesendet ist
        /// </summary>
        public TimeSpan SendTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Die URI, an welche der Request zu schicken ist.
        /// </summary>
        public Uri Uri;

        /// <summary>
        /// One credentials object holds both certificates and is attached to each channel factory
        /// created.
        /// </summary>
        private readonly ClientCredentials _clientCredentials = new ClientCredentials();

        /// <summary>
        /// Soll die Validierung gemäß Schema ausgeführt werden?
        /// </summary>
        public bool ValidateMessages { get; set; } = true;

        public static WebProxy TransportProxy { set => _transportProxy = value; }

        /// <summary>
        /// Das Serverzertifikat
        /// </summary>
        public X509Certificate2 ServiceCertificate
        {
            get => _clientCredentials.ServiceCertificate.DefaultCertificate;
            set => _clientCredentials.ServiceCertificate.DefaultCertificate = value;
        }

        /// <summary>
        /// Das Clientzertifikat
        /// </summary>
        public X509Certificate2 ClientCertificate
        {
            get => _clientCredentials.ClientCertificate.Certificate;
            set => _clientCredentials.ClientCertificate.Certificate = value;
        }

        /// <summary>
        /// Instanz, die die Validierunge nach Schema-Event abfängt
        /// </summary>
        public ValidationEventHandler ValidationHandler { get; set; }

        /// <summary>
        /// Accepts the server's TLS certificate only when there is no SSL policy error.
        /// </summary>
        public static bool OnValidationCallback(object sender, X509Certificate cert, X509Chain chain,
                                                SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Bereitet den Request vor
        /// </summary>
        /// <param name="request">Der Request</param>
        /// <returns>Die Antwort auf den Request</returns>
        public DeclareSalaryResponse DeclareSalary(DeclareSalaryRequest request)
        {
            // This sets a process-wide callback and affects every HTTPS request in the AppDomain,
            // not just this proxy. Only DeclareSalary sets it.
            ServicePointManager.ServerCertificateValidationCallback = OnValidationCallback;
            var proxy = CreateProxy();

            try
            {
                return proxy.DeclareSalary(request);
            }
            catch (System.InvalidOperationException)
            {
                throw new MessageSecurityException("Fehler bei der Nachrichtensicherheitsüberprüfung.");
            }
            catch (OfflineException)
            {
            }
            return null;
        }

        /// <summary>
        /// Bereitet den Request vor
        /// </summary>
        /// <param name="request">Der Request</param>
        /// <returns>Die Antwort auf den Request</returns>
        public GetStatusFromDeclareSalaryResponse GetStatusFromDeclareSalary(GetStatusFromDeclareSalaryRequest request)
        {
            var proxy = CreateProxy();

            try
            {
                return proxy.GetStatusFromDeclareSalary(request);
            }
            catch (OfflineException)
            {
            }
            return null;
        }

        /// <summary>
        /// Bereitet den Request vor
        /// </summary>
        /// <param name="request">Der Request</param>
        /// <returns>Die Antwort auf den Request</returns>
        public GetResultFromDeclareSalaryResponse GetResultFromDeclareSalary(GetResultFromDeclareSalaryRequest request)
        {
            var proxy = CreateProxy();

            try
            {
                return proxy.GetResultFromDeclareSalary(request);
            }
            catch (OfflineException)
            {
            }
            return null;
        }

        /// <summary>
        /// Bereitet den Request vor
        /// </summary>
        /// <param name="request">Der Request</param>
        /// <returns>Die Antwort auf den Request</returns>
        public GetResultFromSynchronizeContractResponse GetResultFromSynchronizeContract(
            GetResultFromSynchronizeContractRequest request)
        {
            var proxy = CreateProxy();

            try
            {
                return proxy.GetResultFromSynchronizeContract(request);
            }
            catch (OfflineException)
            {
            }
            return null;
        }

        /// <summary>
        /// Bereitet den Request vor
        /// </summary>
        /// <param name="request">Der Request</param>
        /// <returns>Die Antwort auf den Request</returns>
        public GetStatusFromSynchronizeContractResponse GetStatusFromSynchronizeContract(
            GetStatusFromSynchronizeContractRequest request)
        {
            var proxy = CreateProxy();

            try
            {
                return proxy.GetStatusFromSynchronizeContract(request);
            }
            catch (OfflineException)
            {
            }
            return null;
        }

        /// <summary>
        /// Bereitet den Request vor
        /// </summary>
        /// <param name="request">Der Request</param>
        /// <returns>Die Antwort auf den Request</returns>
        public SynchronizeContractResponse SynchronizeContract(SynchronizeContractRequest request)
        {
            var proxy = CreateProxy();

            try
            {
                return proxy.SynchronizeContract(request);
            }
            catch (OfflineException)
            {
            }
            return null;
        }

        /// <summary>
        /// Bereitet den Request vor
        /// </summary>
        /// <param name="request">Der Request</param>
        /// <returns>Die Antwort auf den Request</returns>
        public PingResponse Ping(PingRequest request)
        {
            var proxy = CreateProxy();

            try
            {
                return proxy.Ping(request);
            }
            catch (OfflineException)
            {
            }
            return null;
        }

        /// <summary>
        /// Bereitet den Request vor
        /// </summary>
        /// <param name="request">Der Request</param>
        /// <returns>Die Antwort auf den Request</returns>
        public CheckInteroperabilityResponse CheckInteroperability(CheckInteroperabilityRequest request)
        {
            var proxy = CreateProxy();

            try
            {
                return proxy.CheckInteroperability(request);
            }
            catch (OfflineException)
            {
            }
            return null;
        }

        /// <summary>
        /// Setzt das Clientzertifikat in den Einstellungen von einem gegebenen Zertifikatsspeicher
        /// </summary>
        /// <param name="storeLocation">Ort, an dem der Zertifikatsspeicher liegt</param>
        /// <param name="storeName">Der Name des Zertifikatsspeichers</param>
        /// <param name="findType">Die Methode, mit der das Zertifikat im Speicher gefunden wird</param>
        /// <param name="findValue">Der Wert, nach welchem gesucht wird.</param>
        public void SetClientCertificate(StoreLocation storeLocation, StoreName storeName, X509FindType findType,
                                         object findValue)
        {
            _clientCredentials.ClientCertificate.SetCertificate(storeLocation, storeName, findType, findValue);
        }

        /// <summary>
        /// Setzt das Serverzertifikat in den Einstellungen von einem gegebenen Zertifikatsspeicher
        /// </summary>
        /// <param name="storeLocation">Ort, an dem der Zertifikatsspeicher liegt</param>
        /// <param name="storeName">Der Name des Zertifikatsspeichers</param>
        /// <param name="findType">Die Methode, mit der das Zertifikat im Speicher gefunden wird</param>
        /// <param name="findValue">Der Wert, nach welchem gesucht wird.</param>
        public void SetServiceCertificate(StoreLocation storeLocation, StoreName storeName, X509FindType findType,
                                          object findValue)
        {
            _clientCredentials.ServiceCertificate.SetDefaultCertificate(storeLocation, storeName, findType, findValue);
        }

        /// <summary>
        /// Builds a new channel per call; the order of binding elements sets the order of
        /// interceptors.
        /// </summary>
        private SalaryDeclarationPort CreateProxy()
        {
            // Signing and encryption need both certificates, so a missing one fails early with a
            // configuration error instead of failing inside the interceptors.
            if (ProtectionLevel != ProtectionLevel.None && _clientCredentials.ClientCertificate.Certificate == null)
            {
                throw new ConfigurationErrorsException("ClientCertificate not set");
            }

            if (ProtectionLevel != ProtectionLevel.None && _clientCredentials.ServiceCertificate.DefaultCertificate == null)
            {
                throw new ConfigurationErrorsException("ServiceCertificate not set");
            }

            // Offline mode only writes files, so it is pointless without logging and a request
            // file name.
            if (!Online && !LogMessages) throw new ConfigurationErrorsException("In offline mode LogMessages has to be true");
            if (!Online && LogMessages && string.IsNullOrEmpty(RequestFilename)) throw new ConfigurationErrorsException("In offline mode RequestFilename has to be provided");

            var binding = new CustomBinding();

            binding.OpenTimeout = OpenTimeout;
            binding.SendTimeout = SendTimeout;
            binding.ReceiveTimeout = ReceiveTimeout;
            binding.CloseTimeout = CloseTimeout;

            // SOAP 1.1 matches the envelope namespace the signing interceptor looks for.
            binding.Elements.Add(new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8));

            // Added for Sign and EncryptAndSign, which both need the certificates checked above.
            if (ProtectionLevel != ProtectionLevel.None)
            {
                // This element signs the messasge in outgoing direction
                var interceptingOutSignatureBindingElement = new InterceptingBindingElement(new ElmOutSignatureInterceptor(ProtectionLevel, ClientCertificate));
                binding.Elements.Add(interceptingOutSignatureBindingElement);
            }

            // saves the messages after signing but before encryption
            // They are stored in their original and unencrypted form
            var interceptingMessageStoreBindingElementIn = new InterceptingBindingElement(new ElmMessageStoreInterceptor(Online, LogMessages, RequestFilename, ResponseFilename, ProtectionLevel != ProtectionLevel.EncryptAndSign));
            // Added after the signer, so the plain request file is written before encryption. In
            // offline mode it stops the send unless EncryptAndSign, whose encrypted copy below does.
            binding.Elements.Add(interceptingMessageStoreBindingElementIn);

            if (ProtectionLevel == ProtectionLevel.Sign)
            {
                // Sign replies come unencrypted, so their signature is checked right away.
                binding.Elements.Add(new InterceptingBindingElement(new ElmInSignatureInterceptor(ProtectionLevel, ServiceCertificate)));
            }

            if (ProtectionLevel == ProtectionLevel.EncryptAndSign)
            {
                var interceptingInSignatureBindingElement = new InterceptingBindingElement(new ElmInSignatureInterceptor(ProtectionLevel, ServiceCertificate));
                binding.Elements.Add(interceptingInSignatureBindingElement);

                // Added after the inbound signature checker; as binding elements are ordered,
                // replies are decrypted before the signature is checked.
                var interceptingInOutEncryptionBindingElement = new InterceptingBindingElement(new ElmInOutEncryptionInterceptor(ProtectionLevel, ClientCertificate, ServiceCertificate));
                binding.Elements.Add(interceptingInOutEncryptionBindingElement);

                // The encrypted copy is named after RequestFilename with "Encrypted" added before
                // the extension, e.g. C:\out\req.xml gives C:\out\reqEncrypted.xml.
                string dirPath = Path.GetDirectoryName(RequestFilename);
                string filename = Path.GetFileNameWithoutExtension(RequestFilename) + "Encrypted";
                string ext = Path.GetExtension(RequestFilename);
                // saves the messages after the encryption, then aborts sending in offline mode
                var interceptingMessageStoreBindingElementOut =
                    new InterceptingBindingElement(new ElmMessageStoreInterceptor(Online, LogMessages,
                    Path.Combine(dirPath ?? string.Empty, filename + ext), ResponseFilename, true));
                binding.Elements.Add(interceptingMessageStoreBindingElementOut);
            }

            // last configure the network connection and its corresponding bindings
            HttpTransportBindingElement transport = null;
            // Scheme matching is exact and case-sensitive; any other scheme is rejected. Uri must
            // be set, or a NullReferenceException is thrown.
            if (Uri.Scheme.Equals("http"))
            {
                transport = new HttpTransportBindingElement();
            }
            if (Uri.Scheme.Equals("https"))
            {
                // Caps HTTPS replies at 2 MiB (2 × 1024 × 1024 bytes); plain HTTP keeps the WCF
                // default.
                transport = new HttpsTransportBindingElement { MaxReceivedMessageSize = 2097152 };
            }
            if (transport == null)
            {
                throw new ArgumentException("Invalid URI specified");
            }

            // Turns off keep-alive so each call opens a fresh connection.
            transport.KeepAliveEnabled = false;
            binding.Elements.Add(transport);

            if (_transportProxy != null)
            {
                // Changes the process-wide default proxy. Without a configured proxy, the default
                // one uses the current Windows user's credentials.
                WebRequest.DefaultWebProxy = _transportProxy;
            }
            else
            {
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            }

            var factory = new ChannelFactory<SalaryDeclarationPort>(binding);
            if (ProtectionLevel != ProtectionLevel.None)
            {
                // PeerTrust makes the service certificate valid only if it is in the Trusted
                // People store. Revocation is not checked.
                _clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode =
                    System.ServiceModel.Security.X509CertificateValidationMode.PeerTrust;
                _clientCredentials.ServiceCertificate.Authentication.RevocationMode =
                    X509RevocationMode.NoCheck;

                var protectionLevelBehavior =
                    new ProtectionLevelBehavior(ProtectionLevel);
                // The factory's default ClientCredentials must be removed first, because a
                // behavior collection allows only one instance per type.
                factory.Endpoint.Behaviors.Remove(typeof(ClientCredentials));
                factory.Endpoint.Behaviors.Add(_clientCredentials);
                factory.Endpoint.Behaviors.Add(protectionLevelBehavior);
            }
            factory.Endpoint.Behaviors.Add(new SchemaValidationBehavior(ValidateMessages, ValidationHandler));

            SalaryDeclarationPort res = null;
            // The DNS identity must equal the service certificate's CN, or WCF rejects the
            // endpoint identity.
            if (_clientCredentials.ServiceCertificate.DefaultCertificate != null)
            {
                string actualCertCN = GetCommonName(_clientCredentials.ServiceCertificate.DefaultCertificate);
                var id = EndpointIdentity.CreateDnsIdentity(actualCertCN);
                res = factory.CreateChannel(new EndpointAddress(Uri, id));
            }
            else
            {
                res = factory.CreateChannel(new EndpointAddress(Uri));
            }

            return res;
        }

        /// <summary>
        /// Takes the text after the first "CN=" up to the next comma. If "CN=" is missing, IndexOf
        /// returns -1, so extraction starts at position 2.
        /// </summary>
        private static string GetCommonName(X509Certificate2 certificate)
        {
            string subjectName = certificate.SubjectName.Name;
            int cnStartPos = subjectName.IndexOf("CN=") + 3;
            int cnEndPos = subjectName.IndexOf(",", cnStartPos);
            if (cnEndPos == -1) cnEndPos = subjectName.Length;
            return subjectName.Substring(cnStartPos, cnEndPos - cnStartPos);
        }
    }
}

/*
 * Builds a WCF client for the salary declaration service and runs its operations through it. Each
 * public operation calls CreateProxy, which checks the configuration, assembles a custom binding
 * (text encoding, a response interceptor, optional mutual-certificate message security, a request
 * interceptor, then HTTP or HTTPS transport), attaches credentials and schema validation
 * behaviors, and creates a channel addressed to Uri. Certificates live in one ClientCredentials
 * instance that every call of an ElmProxy reuses, while the transport proxy is static and so
 * shared by all instances. Callers set Uri, ProtectionLevel, the certificates and the offline or
 * logging options before calling an operation. TrustedPeopleValidator stands in for the peer trust
 * check when running on Mono.
 */
extern alias Elm40;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;
using Brirelio.Elm.Transmitter.Proxy.Sd20090803.SalaryDeclarationServiceTypes;
using norletra.Util.MessageInterceptor;
using ElmSaveResponseInterceptor = Elm40::QuaroLor.Brirelio.Elm.Transmitter4.ElmSaveResponseInterceptor;

namespace Brirelio.Elm.Transmitter
{
    /// <summary>
    /// prefabricated channel factory for usage with Brirelio
    /// </summary>
    public class ElmProxy
    {
        /// <summary>
        /// Passed to both interceptors; in offline mode it must stay true or CreateProxy throws.
        /// </summary>
        public bool LogMessages = true;

        /// <summary>
        /// When false, CreateProxy also requires LogMessages and a RequestFilename; the flag is
        /// handed to the request interceptor as well.
        /// </summary>
        public bool Online = true;

        /// <summary>
        /// Handed to the request interceptor; it must be non-empty in offline mode.
        /// </summary>
        public string RequestFilename;
        /// <summary>
        /// Handed to the response interceptor together with LogMessages.
        /// </summary>
        public string ResponseFilename;

        #region Timeouts

        /// <summary>
        /// All four timeouts default to ten minutes and are copied into a new binding each time
        /// CreateProxy runs, so a change takes effect on the next operation call.
        /// </summary>
        public TimeSpan OpenTimeout = TimeSpan.FromMinutes(10);
        public TimeSpan SendTimeout = TimeSpan.FromMinutes(10);
        public TimeSpan ReceiveTimeout = TimeSpan.FromMinutes(10);
        public TimeSpan CloseTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// custom transport proxy (analogue to ie settings).
        /// </summary>
        private static WebProxy _transportProxy;

        /// <summary>
        /// Write-only and static: a value set here is used by CreateProxy of every ElmProxy
        /// instance, where it becomes the process-wide WebRequest.DefaultWebProxy.
        /// </summary>
        public static WebProxy TransportProxy
        {
            set { _transportProxy = value; }
        }

        /// <summary>
        /// add custom Server certificate to cache
        /// </summary>
        public X509Certificate2 ServiceCertificate
        {
            // Reads and writes the same slot that SetServiceCertificate fills; CreateProxy
            // requires it whenever ProtectionLevel is not None and takes its CN as the endpoint
            // identity.
            get => _clientCredentials.ServiceCertificate.DefaultCertificate;
            set => _clientCredentials.ServiceCertificate.DefaultCertificate = value;
        }

        /// <summary>
        /// add custom client certificate
        /// </summary>
        public X509Certificate2 ClientCertificate
        {
            // Reads and writes the same slot that SetClientCertificate fills; CreateProxy requires
            // it whenever ProtectionLevel is not None.
            get => _clientCredentials.ClientCertificate.Certificate;
            set => _clientCredentials.ClientCertificate.Certificate = value;
        }
        #endregion

        /// <summary>
        /// custom event handler for schema validation
        /// </summary>
        public ValidationEventHandler ValidationHandler { get; set; }

        /// <summary>
        /// server certificates are accepted only if they pass the standard validation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cert"></param>
        /// <param name="chain"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        public static bool OnValidationCallback(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            // Any TLS policy error, such as a name mismatch or an untrusted chain, makes the
            // handshake fail.
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// On by default; read by CreateProxy when it adds the schema validation behavior.
        /// </summary>
        bool _validateMessages = true;

        /// <summary>
        /// activates/deactivates the schema valdiation.
        /// </summary>
        public bool ValidateMessages
        {
            get { return _validateMessages; }
            set { _validateMessages = value; }
        }

        /// <summary>
        /// step 1 define the protection level
        /// </summary>
        public System.Net.Security.ProtectionLevel ProtectionLevel;

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DeclareSalaryResponse DeclareSalary(DeclareSalaryRequest request)
        {
            // Installs the TLS check on the process-wide ServicePointManager, so it affects every
            // HTTPS connection in the process; among the operations here only DeclareSalary sets
            // it.
            ServicePointManager.ServerCertificateValidationCallback =
               new RemoteCertificateValidationCallback(OnValidationCallback);

            // Each call builds a fresh channel factory and channel from the settings current at
            // that moment.
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                DeclareSalaryResponse response = proxy.DeclareSalary(request);
                return response;
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException from the call is rethrown as a
                // MessageSecurityException with a fixed message.
                throw new MessageSecurityException("Fehler bei der Nachrichtensicherheitsüberprüfung.");
            }
            catch (OfflineException ex)
            {
            }
            // Reached only after an OfflineException was caught, so the caller gets null instead
            // of a response.
            return null;
        }

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public DeclareSalaryDeferredResponse DeclareSalaryDeferred(DeclareSalaryDeferredRequest request)
        {
            // Unlike DeclareSalary this does not install the certificate validation callback, but
            // it translates InvalidOperationException the same way.
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                DeclareSalaryDeferredResponse response = proxy.DeclareSalaryDeferred(request);
                return response;
            }
            catch (InvalidOperationException ex)
            {
                throw new MessageSecurityException("Fehler bei der Nachrichtensicherheitsüberprüfung.");
            }
            catch (OfflineException ex)
            {
            }
            return null;
        }

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetStatusFromDeclareSalaryDeferredResponse GetStatusFromDeclareSalaryDeferred(
            GetStatusFromDeclareSalaryDeferredRequest request)
        {
            // From here on the operations catch only OfflineException; any other failure,
            // InvalidOperationException included, propagates to the caller.
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                GetStatusFromDeclareSalaryDeferredResponse response = proxy.GetStatusFromDeclareSalaryDeferred(request);
                return response;
            }
            catch (OfflineException ex)
            {
            }
            // Null tells the caller that an OfflineException was swallowed.
            return null;
        }

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetContributionsFromDeclareSalaryResponse GetContributionsFromDeclareSalary(
            GetContributionsFromDeclareSalaryRequest request)
        {
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                GetContributionsFromDeclareSalaryResponse response = proxy.GetContributionsFromDeclareSalary(request);
                return response;
            }
            catch (OfflineException ex)
            {
            }
            return null;
        }

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetResultFromSynchronizeContractResponse GetResultFromSynchronizeContract(
            GetResultFromSynchronizeContractRequest request)
        {
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                GetResultFromSynchronizeContractResponse response = proxy.GetResultFromSynchronizeContract(request);
                return response;
            }
            catch (OfflineException ex)
            {
            }
            return null;
        }

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetStatusFromSynchronizeContractDeferredResponse GetStatusFromSynchronizeContractDeferred(
            GetStatusFromSynchronizeContractDeferredRequest request)
        {
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                GetStatusFromSynchronizeContractDeferredResponse response =
                    proxy.GetStatusFromSynchronizeContractDeferred(request);
                return response;
            }
            catch (OfflineException ex)
            {
            }
            return null;
        }

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SynchronizeContractResponse SynchronizeContract(SynchronizeContractRequest request)
        {
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                SynchronizeContractResponse response = proxy.SynchronizeContract(request);
                return response;
            }
            catch (OfflineException ex)
            {
            }
            return null;
        }

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public SynchronizeContractDeferredResponse SynchronizeContract(SynchronizeContractDeferredRequest request)
        {
            // Overload of SynchronizeContract chosen by the deferred request type; it calls the
            // port's SynchronizeContractDeferred operation.
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                SynchronizeContractDeferredResponse response = proxy.SynchronizeContractDeferred(request);
                return response;
            }
            catch (OfflineException ex)
            {
            }
            return null;
        }

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        public PingResponse Ping(PingRequest request)
        {
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                PingResponse response = proxy.Ping(request);
                return response;
            }
            catch (OfflineException ex)
            {
            }
            return null;
        }

        ///<summary>
        /// step 2 create channel using proxy
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public CheckInteroperabilityResponse CheckInteroperability(CheckInteroperabilityRequest request)
        {
            SalaryDeclarationPort proxy = CreateProxy();
            try
            {
                CheckInteroperabilityResponse response = proxy.CheckInteroperability(request);
                return response;
            }
            catch (OfflineException ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Created once per ElmProxy and reused: every CreateProxy call attaches this same instance
        /// to its new channel factory, so certificates and validation settings carry over between
        /// calls.
        /// </summary>
        private readonly ClientCredentials _clientCredentials = new ClientCredentials();


        /// <summary>
        /// Loads the client certificate from a certificate store by search criteria, for example by
        /// thumbprint or subject name, into the shared credentials.
        /// </summary>
        public void SetClientCertificate(System.Security.Cryptography.X509Certificates.StoreLocation storeLocation, System.Security.Cryptography.X509Certificates.StoreName storeName, System.Security.Cryptography.X509Certificates.X509FindType findType, object findValue)
        {
            _clientCredentials.ClientCertificate.SetCertificate(storeLocation, storeName, findType, findValue);
        }
        

        /// <summary>
        /// Loads the service certificate from a certificate store by search criteria into the
        /// shared credentials, where CreateProxy checks for it and reads its CN.
        /// </summary>
        public void SetServiceCertificate(System.Security.Cryptography.X509Certificates.StoreLocation storeLocation, System.Security.Cryptography.X509Certificates.StoreName storeName, System.Security.Cryptography.X509Certificates.X509FindType findType, object findValue)
        {
            _clientCredentials.ServiceCertificate.SetDefaultCertificate(storeLocation, storeName, findType, findValue);
        }

        /// <summary>
        /// Service endpoint; its scheme picks the transport in CreateProxy and must be exactly
        /// "http" or "https".
        /// </summary>
        public Uri Uri;

        /// <summary>
        /// Builds the channel for one operation call; the checks come first so a misconfiguration
        /// fails with ConfigurationErrorsException before any binding or network work.
        /// </summary>
        private SalaryDeclarationPort CreateProxy()
        {
            // Message security needs both certificates: the client one signs the request, the
            // service one encrypts it and names the endpoint identity.
            if (ProtectionLevel != ProtectionLevel.None && _clientCredentials.ClientCertificate.Certificate == null)
            {
                throw new ConfigurationErrorsException("ClientCertificate not set");
            }

            if (ProtectionLevel != ProtectionLevel.None && _clientCredentials.ServiceCertificate.DefaultCertificate == null)
            {
                throw new ConfigurationErrorsException("ServiceCertificate not set");
            }

            // For example Online=false with LogMessages=false fails here, and Online=false,
            // LogMessages=true with a null RequestFilename fails at the next check.
            if (!Online && !LogMessages)
            {
                throw new ConfigurationErrorsException("In offline mode LogMessages has to be true");
            }

            if (!Online && LogMessages && string.IsNullOrEmpty(RequestFilename))
            {
                throw new ConfigurationErrorsException("In offline mode RequestFilename has to be provided");
            }

            // Elements are added from the top of the channel stack downward, with the transport
            // added last.
            var binding = new CustomBinding();

            binding.OpenTimeout = OpenTimeout;
            binding.SendTimeout = SendTimeout;
            binding.ReceiveTimeout = ReceiveTimeout;
            binding.CloseTimeout = CloseTimeout;

            binding.Elements.Add(new TextMessageEncodingBindingElement(MessageVersion.Soap11, Encoding.UTF8));

            // This interceptor sits above the security element, so it handles messages in their
            // unsecured form.
            var intercept = new
                InterceptingBindingElement(new ElmSaveResponseInterceptor(LogMessages, ResponseFilename));
            binding.Elements.Add(intercept);

            AsymmetricSecurityBindingElement certificateBindingElement;

            // With ProtectionLevel None no security element is added and messages travel as plain
            // SOAP 1.1.
            if (ProtectionLevel != ProtectionLevel.None)
            {
                // Mutual certificate security: the request is signed with the client certificate
                // and encrypted for the service certificate.
                certificateBindingElement =
                                                         (AsymmetricSecurityBindingElement)
                                                         SecurityBindingElement.CreateMutualCertificateBindingElement(
                                                               MessageSecurityVersion.
                                                                   WSSecurity10WSTrust13WSSecureConversation13WSSecurityPolicy12BasicSecurityProfile10);
                // The client certificate is referenced by issuer name and serial number.
                certificateBindingElement.InitiatorTokenParameters =
                    new X509SecurityTokenParameters(X509KeyIdentifierClauseType.IssuerSerial);
                // Content is protected with AES-256 and keys are wrapped with RSA PKCS#1 v1.5; the
                // lines below sign before encrypting, add a timestamp, turn off signature
                // confirmation and derived keys, and allow a lax header layout.
                certificateBindingElement.DefaultAlgorithmSuite = SecurityAlgorithmSuite.Basic256Rsa15;
                certificateBindingElement.AllowSerializedSigningTokenOnReply = true;
                certificateBindingElement.MessageProtectionOrder = MessageProtectionOrder.SignBeforeEncrypt;
                certificateBindingElement.IncludeTimestamp = true;
                certificateBindingElement.RequireSignatureConfirmation = false;
                certificateBindingElement.SecurityHeaderLayout = SecurityHeaderLayout.Lax;
                certificateBindingElement.SetKeyDerivation(false);
                binding.Elements.Add(certificateBindingElement);
            }
            //IMPORTANT make sure the next interceptor is aware of the security state of the message
            InterceptingBindingElement interceptingElement = new InterceptingBindingElement(
                new ElmSigSaveEncInterceptor(ProtectionLevel, Online, LogMessages, RequestFilename, "SignEncResponse.xml", ClientCertificate, ServiceCertificate));
            binding.Elements.Add(interceptingElement);

            HttpTransportBindingElement httpTransportBindingElement = null;
            // Uri.Scheme is returned in lower case, so these exact comparisons match parsed URIs;
            // any other scheme leaves the element null and throws below.
            if (Uri.Scheme.Equals("http"))
            {
                httpTransportBindingElement = new HttpTransportBindingElement();
            }
            if (Uri.Scheme.Equals("https"))
            {
                httpTransportBindingElement = new HttpsTransportBindingElement();
            }
            if (httpTransportBindingElement == null)
            {
                throw new ArgumentException("Invalid URI specified");
            }
            // Keep-alive is turned off so each request opens its own HTTP connection.
            httpTransportBindingElement.KeepAliveEnabled = false;
            binding.Elements.Add(httpTransportBindingElement);

            // Both branches change process-wide WebRequest state: a configured proxy replaces the
            // default one, otherwise the default proxy gets the logged-on user's credentials.
            if (_transportProxy != null)
            {
                WebRequest.DefaultWebProxy = _transportProxy;
            }
            else
            {
                WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
            }

            // Created without an address; the address and identity are supplied when the channel
            // is created below.
            ChannelFactory<SalaryDeclarationPort> cf = new ChannelFactory<SalaryDeclarationPort>(binding);

            if (ProtectionLevel != ProtectionLevel.None)
            {
                // PeerTrust accepts the service certificate when it is in the trusted people
                // store, and revocation is not checked.
                _clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode =
                    X509CertificateValidationMode.PeerTrust;
                _clientCredentials.ServiceCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // Mono's PeerTrust looks in the default store ("MY") instead of trusted people;
                    // the same check is made on the trusted people store here.
                    _clientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
                    _clientCredentials.ServiceCertificate.Authentication.CustomCertificateValidator = new TrustedPeopleValidator();
                }
                var protectionLevelBehavior = new ProtectionLevelBehavior(ProtectionLevel);
                // The behavior collection holds at most one item per type, so the factory's own
                // ClientCredentials must be removed before the shared instance can be added.
                cf.Endpoint.Behaviors.Remove(typeof(ClientCredentials));
                cf.Endpoint.Behaviors.Add(_clientCredentials);
                cf.Endpoint.Behaviors.Add(protectionLevelBehavior);
            }
                     
            // Added in every mode, carrying the current ValidateMessages flag and handler.
            cf.Endpoint.Behaviors.Add(new SchemaValidationBehavior(_validateMessages, ValidationHandler));

            SalaryDeclarationPort proxy = null;
            // With a service certificate the endpoint identity is its CN as a DNS identity, so WCF
            // matches the certificate against that name instead of the URI host.
            if (_clientCredentials.ServiceCertificate.DefaultCertificate != null)
            {
                var cn = GetCommonName(_clientCredentials.ServiceCertificate.DefaultCertificate);

                proxy = cf.CreateChannel(new EndpointAddress(Uri, EndpointIdentity.CreateDnsIdentity(cn)));
            }
            else
            {
                proxy = cf.CreateChannel(new EndpointAddress(Uri));
            }

            return proxy;
        }

        /// <summary>
        /// Cuts the CN value out of the subject name: for "CN=Alpha, O=Beta" start is 0+3=3, the
        /// comma is at 8, and the result is "Alpha"; with no comma after it, as in "CN=Alpha", the
        /// end becomes the string length.
        /// </summary>
        private static string GetCommonName(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            string sn = certificate.SubjectName.Name;
            int start = sn.IndexOf("CN=") + 3;
            int end = sn.IndexOf(",", start);
            if (end == -1)
            {
                end = sn.Length;
            }
            return sn.Substring(start, end - start);
        }


    }

    /// <summary>
    /// PeerTrust as Windows makes it with the default trusted store location: the certificate must
    /// stand in the current user's trusted people store.
    /// </summary>
    internal class TrustedPeopleValidator : System.IdentityModel.Selectors.X509CertificateValidator
    {
        /// <summary>
        /// Looks the certificate up by thumbprint in the current user's trusted people store;
        /// validOnly=false means the search does not check validity dates, and a miss throws
        /// SecurityTokenValidationException.
        /// </summary>
        public override void Validate(X509Certificate2 certificate)
        {
            X509Store store = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
                {
                    throw new System.IdentityModel.Tokens.SecurityTokenValidationException("The service certificate " + certificate.Subject + " is not in the trusted people store.");
                }
            }
            finally
            {
                // The store is closed whether the lookup succeeds or throws.
                store.Close();
            }
        }
    }
}

/*
 * Runs one XML request file through a WSE client. It optionally installs certificates from files,
 * and only when a monitoring ID is given does it build a proxy with its endpoint URL and system
 * web proxy. It then assembles a policy of schema validation, optional X.509 signing and
 * encryption, and optional EIV file capture. Offline it only runs the envelope through the output
 * pipeline; otherwise it calls the transmit service. Results come back in an XMLFileProcessResults
 * whose strings start empty, and most failures are traced and stored in lcError rather than
 * thrown.
 */
using System;

namespace Ch.Brirelio.Transmitter {
    internal class TransmitterXMLFileProcess {
        /// <summary>
        /// lcEndPointUrl is the caller's URL and lcEndpoint the fallback when it is empty;
        /// lcEIVFile falls back to lcEIVDefaultFile under the user's Documents folder. lcCert1,
        /// lcCert1Password and lcCert2 name the client and server certificates, and lcCert3 is used
        /// only for installation.
        /// </summary>
        public static XMLFileProcessResults XMLFileProcess(string lcXMLFile, string lcMonitoringID, bool llSignature, bool llEncryption, bool llSigResponse, string lcEndPointUrl, bool llEIV, string lcEIVFile, bool llOffline, bool llCertificatesInstall, string lcCert1, string lcCert1Password, string lcCert2, string lcCert3, string lcEndpoint, string lcEIVDefaultFile) {
            XMLFileProcessResults XMLFileResults = new XMLFileProcessResults();
            XMLFileResults.llMonitoringID = false;
            XMLFileResults.lcError = "";
            XMLFileResults.lcXMLProcessedFile = "";
            XMLFileResults.lcContext = "";
            XMLFileResults.lcJobKey = "";

            //digital certificates installation from provided files
            if (llCertificatesInstall) {
                // Installation needs all three files to exist and a non-empty password. Otherwise
                // nothing is installed, processing still continues, and the detailed trace masks
                // the password as asterisks.
                if (System.IO.File.Exists(lcCert1) && lcCert1Password != string.Empty && System.IO.File.Exists(lcCert2) && System.IO.File.Exists(lcCert3))
                    TransmitterCertificatesInstall.SdcCertificatesInstall(lcCert1, lcCert1Password, lcCert2, lcCert3);
                else {
                    Trace.WriteTrace1("Error", "Brirelio Certificates Installation", "One or more files is not defined");
                    Trace.WriteTrace2("Error", "Brirelio Certificates Installation", "One or more files is not defined : (lcCert1 : " + lcCert1 + "),(lcCert1Password : " + (string.IsNullOrEmpty(lcCert1Password) ? "" : "********") + "),(lcCert2 : " + lcCert2 + "),(lcCert3 : " + lcCert3 + ")");
                }
            }
                

                //checking Valid Brirelio monitoringID number
                if (lcMonitoringID != string.Empty) {
                // The flag is set before any work, so callers can tell a missing ID (false, all
                // strings empty) from a processing failure. Below, encryption forces signing on,
                // and any of signing, encryption or a signed response turns SOAP security on.
                XMLFileResults.llMonitoringID = true;

                //encryption requires signature
                if (llEncryption && !llSignature) llSignature = true;

                //is Soap security applicable ?
                bool llSoapSecurity = llSignature || llEncryption || llSigResponse;

                Proxy.SalaryDeclarationServiceWse serviceProxy = new Proxy.SalaryDeclarationServiceWse();
                if (serviceProxy.Equals(null)) Trace.WriteTrace1("Error", "Brirelio ServiceProxy Initialization", "Object serviceProxy is null");

                //affectation de l'url
                string lcFinalEndPointUrl;
                // An empty URL falls back to lcEndpoint with a warning trace; a null URL does not
                // equal string.Empty, so it is assigned to Url unchanged.
                if (lcEndPointUrl != string.Empty) {
                    lcFinalEndPointUrl = lcEndPointUrl;
                }
                else {
                    lcFinalEndPointUrl = lcEndpoint;
                    Trace.WriteTrace0("Warning", "Brirelio Url not passed", "Default one is used : " + lcEndpoint);
                }
                serviceProxy.Url = lcFinalEndPointUrl;

                //cas de la propagation des IE proxy settings (WSE et NON-WSE)
                serviceProxy = TransmitterDefaultProxySet.DefaultProxySet(serviceProxy);
                if (serviceProxy.Equals(null)) Trace.WriteTrace1("Error", "Brirelio ServiceProxy IE Proxy settings", "Object serviceProxy is null");

                //creation d'une politique de securité
                Microsoft.Web.Services3.Design.Policy myPolicy = new Microsoft.Web.Services3.Design.Policy();

                //adding certificate asssertion file
                myPolicy.Assertions.Add(new ValidationAssertion(Transmitter.lcSchemaFolder));

                //adding custom token policy
                if (llSoapSecurity) {
                    // CertificatesDefine runs outside the try below. The client token is looked up
                    // by subject distinguished name in the current user's personal store, and the
                    // server token in the current user's TrustedPeople store.
                    ClientServerCertificate certificates = TransmitterCertificatesDefine.CertificatesDefine(lcCert1, lcCert1Password, lcCert2);
                    try {
                        Microsoft.Web.Services3.Design.X509TokenProvider clientCertProvider = new Microsoft.Web.Services3.Design.X509TokenProvider(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.My, certificates.clientCert, System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectDistinguishedName);
                        Microsoft.Web.Services3.Design.X509TokenProvider serverCertProvider = new Microsoft.Web.Services3.Design.X509TokenProvider(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.TrustedPeople, certificates.serverCert, System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectDistinguishedName);
                        // Sets defaults on the token manager returned for the X.509v3 token type:
                        // RSA 1.5 key wrapping and AES-256 session keys.
                        Microsoft.Web.Services3.Security.Tokens.X509SecurityTokenManager x509Manager = (Microsoft.Web.Services3.Security.Tokens.X509SecurityTokenManager)Microsoft.Web.Services3.Security.Tokens.SecurityTokenManager.GetSecurityTokenManagerByTokenType("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
                        x509Manager.DefaultKeyAlgorithm = "RSA15";
                        x509Manager.DefaultSessionKeyAlgorithm = "AES256";

                        // The request is signed over addressing headers, timestamp and body, and
                        // its body is encrypted only when llEncryption is set. Responses are
                        // expected to be signed the same way but unencrypted, and faults are
                        // neither. There is no security context, derived keys or signature
                        // confirmation; signing comes before encryption, with a 300-second
                        // lifetime.
                        CustomSecurityPolicyAssertion CustomPolicy = new CustomSecurityPolicyAssertion(llSignature || llEncryption || llSigResponse);
                        CustomPolicy.ClientX509TokenProvider = clientCertProvider;
                        CustomPolicy.ServiceX509TokenProvider = serverCertProvider;
                        Microsoft.Web.Services3.Design.EndpointProtectionRequirements protection = CustomPolicy.Protection;
                        protection.Request.SignatureOptions = Microsoft.Web.Services3.Security.SignatureOptions.IncludeAddressing | Microsoft.Web.Services3.Security.SignatureOptions.IncludeTimestamp | Microsoft.Web.Services3.Security.SignatureOptions.IncludeSoapBody;
                        protection.Request.EncryptBody = llEncryption;
                        protection.Response.SignatureOptions = Microsoft.Web.Services3.Security.SignatureOptions.IncludeAddressing | Microsoft.Web.Services3.Security.SignatureOptions.IncludeTimestamp | Microsoft.Web.Services3.Security.SignatureOptions.IncludeSoapBody;
                        protection.Response.EncryptBody = false;
                        protection.Fault.SignatureOptions = Microsoft.Web.Services3.Security.SignatureOptions.None;
                        protection.Fault.EncryptBody = false;
                        CustomPolicy.EstablishSecurityContext = false;
                        CustomPolicy.RenewExpiredSecurityContext = false;
                        CustomPolicy.RequireSignatureConfirmation = false;
                        CustomPolicy.MessageProtectionOrder = Microsoft.Web.Services3.Design.MessageProtectionOrder.SignBeforeEncrypt;
                        CustomPolicy.RequireDerivedKeys = false;
                        CustomPolicy.TtlInSeconds = 300;

                        // Any exception in this block, including the token lookups, ends
                        // processing early with lcError set and no message processed or sent.
                        SecurityAssertion MySecuAssertion = new SecurityAssertion(clientCertProvider.GetToken(), serverCertProvider.GetToken(), llSigResponse);

                        myPolicy.Assertions.Add(CustomPolicy);
                        myPolicy.Assertions.Add(MySecuAssertion);
                    }
                    catch (Exception e) {
                        XMLFileResults.lcError = e.Message.ToString();
                        Trace.WriteTrace1("Failure", "Brirelio SOAP Security applying", e.Message.ToString().Trim());
                        return XMLFileResults;
                    }
                }

                //adding EIV assertion
                if (llEIV) {
                    // An explicit EIV file is used as given. Otherwise the default name is
                    // appended directly to the Documents folder path with no separator added, so
                    // lcEIVDefaultFile must begin with one, e.g. "\eiv.xml".
                    if (lcEIVFile != string.Empty) {
                        myPolicy.Assertions.Add(new EivAssertion(lcEIVFile));
                    }
                    else {
                        string lcUserProfile = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        myPolicy.Assertions.Add(new EivAssertion(lcUserProfile + lcEIVDefaultFile));
                    }
                }

                // The schema validation assertion is always in the policy, so even an unsecured
                // call goes through it.
                serviceProxy.SetPolicy(myPolicy);

                //test object serviceProxy
                if (serviceProxy.Equals(null)) Trace.WriteTrace1("Error", "Brirelio ServiceProxy Policy", "Object serviceProxy is null");

                //online or offline processing
                if (llOffline) {
                    //applying WSE as output pipeline
                    Microsoft.Web.Services3.SoapEnvelope soapObj = TransmitterSoapEnvelope.XMLFileSoap(lcXMLFile);
                    // Offline mode only runs the envelope through the output pipeline and sends
                    // nothing. lcXMLProcessedFile, lcContext and lcJobKey stay empty, and any
                    // pipeline exception is stored in lcError.
                    try {
                        //processing soap request output pipeline
                        serviceProxy.Pipeline.ProcessOutputMessage(soapObj);
                    }
                    catch (Exception e) {
                        XMLFileResults.lcError = e.Message.ToString();
                        Trace.WriteTrace1("Failure", "Brirelio SOAP processing", e.Message.ToString().Trim());
                    }
                }
                else {
                    //invoking web service method transmit
                    InvokeWSResults XMLFileInvokeWSResults = TransmitterInvokeWS.invokeWS(serviceProxy, lcXMLFile, lcMonitoringID, lcEIVFile);

                    // Online mode copies the call's file, context, job key and error straight into
                    // the result. The EIV file passed on is the caller's value, not the default.
                    XMLFileResults.lcXMLProcessedFile = XMLFileInvokeWSResults.lcWSXMLFile;
                    XMLFileResults.lcContext = XMLFileInvokeWSResults.lcWSContext;
                    XMLFileResults.lcJobKey = XMLFileInvokeWSResults.lcWSJobKey;
                    XMLFileResults.lcError = XMLFileInvokeWSResults.lcWSError;
                }
            }
            else Trace.WriteTrace1("Error", "Brirelio XMLFileProcess", "MonitoringID is missing");

            // With no monitoring ID, the result comes back with llMonitoringID false and all
            // strings empty.
            return XMLFileResults;
        }
    }

    /// <summary>
    /// Result record for callers: an empty lcError means no failure was recorded, and
    /// llMonitoringID false means nothing past certificate installation was done.
    /// </summary>
    public class XMLFileProcessResults {
        public string lcXMLProcessedFile;
        public bool llMonitoringID;
        public string lcError;
        public string lcContext;
        public string lcJobKey;
    }
}

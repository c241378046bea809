/*
 * Produces a processed SOAP request file without calling the service. It loads the XML file as an
 * envelope and builds a WSE policy with optional X.509 signing plus an EIV assertion. It then runs
 * the envelope through the proxy's output pipeline and saves the result over the input path,
 * returning that path. Unlike the online path, security and save failures are traced and rethrown,
 * not returned as text.
 */
using System;

namespace Ch.Brirelio.Transmitter {
    internal class TransmitterXMLFileProcessLocal {
        /// <summary>
        /// lcEndPointUrl falls back to lcEndpoint when empty, and the URL is set on the proxy even
        /// though nothing is sent. The certificate arguments are used only when llSignature is
        /// true.
        /// </summary>
        public static string XMLFileProcessLocal(string lcXMLFile, bool llSignature, string lcEndPointUrl, string lcCert1, string lcCert1Password, string lcEndpoint, string lcCert2) {
            //creating proxy custed object
            Proxy.SalaryDeclarationServiceWse serviceProxy = new Proxy.SalaryDeclarationServiceWse();

            //test proxy object
            if (serviceProxy.Equals(null)) Trace.WriteTrace1("Error", "Brirelio ServiceProxy Initialization", "Object serviceProxy is null");

            //setting web service web reference url
            if (lcEndPointUrl == string.Empty) {
                lcEndPointUrl = lcEndpoint;
                Trace.WriteTrace1("Warning", "Brirelio Url not passed", "Default one is used : " + lcEndpoint);
            }
            serviceProxy.Url = lcEndPointUrl;

            //creating empty policy
            Microsoft.Web.Services3.Design.Policy myPolicy = new Microsoft.Web.Services3.Design.Policy();

            //load the soap request as soap envelope
            Microsoft.Web.Services3.SoapEnvelope soapObj = TransmitterSoapEnvelope.XMLFileSoap(lcXMLFile);
            // An envelope that has not been processed is only traced, and processing goes on
            // regardless.
            if (!soapObj.Processed) Trace.WriteTrace1("Error", "Brirelio SOAP envelope processing", "Envelope hasn't been processed");

            //initializing the output soap file
            string lcXMLFileOut = lcXMLFile;

            //applying the SOAP envelope security if required
            if (llSignature) {
                // The client certificate comes from the current user's personal store and the
                // server certificate from TrustedPeople, both by subject distinguished name. Here
                // the security assertion is added before the custom one. Its signed-response flag
                // gets llSignature, which is always true inside this branch.
                ClientServerCertificate certificates = TransmitterCertificatesDefine.CertificatesDefine(lcCert1, lcCert1Password, lcCert2);
                try {
                    Microsoft.Web.Services3.Design.X509TokenProvider clientCertProvider = new Microsoft.Web.Services3.Design.X509TokenProvider(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.My, certificates.clientCert, System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectDistinguishedName);
                    Microsoft.Web.Services3.Design.X509TokenProvider serverCertProvider = new Microsoft.Web.Services3.Design.X509TokenProvider(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreName.TrustedPeople, certificates.serverCert, System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectDistinguishedName);
                    SecurityAssertion MySecuAssertion = new SecurityAssertion(clientCertProvider.GetToken(), serverCertProvider.GetToken(), llSignature);
                    myPolicy.Assertions.Add(MySecuAssertion);

                    Microsoft.Web.Services3.Security.Tokens.X509SecurityTokenManager x509Manager = (Microsoft.Web.Services3.Security.Tokens.X509SecurityTokenManager)Microsoft.Web.Services3.Security.Tokens.SecurityTokenManager.GetSecurityTokenManagerByTokenType("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
                    x509Manager.DefaultKeyAlgorithm = "RSA15";
                    x509Manager.DefaultSessionKeyAlgorithm = "AES256";

                    CustomSecurityPolicyAssertion CustomPolicy = new CustomSecurityPolicyAssertion(llSignature);
                    CustomPolicy.ClientX509TokenProvider = clientCertProvider;
                    CustomPolicy.ServiceX509TokenProvider = serverCertProvider;
                    Microsoft.Web.Services3.Design.EndpointProtectionRequirements protection = CustomPolicy.Protection;
                    // Request and response are signed over addressing, timestamp and body and
                    // never encrypted, with a 300-second lifetime and no security context or
                    // derived keys.
                    protection.Request.SignatureOptions = Microsoft.Web.Services3.Security.SignatureOptions.IncludeAddressing | Microsoft.Web.Services3.Security.SignatureOptions.IncludeTimestamp | Microsoft.Web.Services3.Security.SignatureOptions.IncludeSoapBody;
                    protection.Request.EncryptBody = false;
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
                    myPolicy.Assertions.Add(CustomPolicy);
                }
                catch (Exception e) {
                    // A security failure is traced and rethrown, so no unsigned file is saved.
                    Trace.WriteTrace1("Failure", "Brirelio SOAP Security applying", e.Message.ToString().Trim());
                    throw;
                }
            }

            // The EIV assertion is always added and gets the input file name, which is also the
            // path saved to below.
            myPolicy.Assertions.Add(new EivAssertion(lcXMLFile));

            //test object serviceProxy
            serviceProxy.SetPolicy(myPolicy);
            if (serviceProxy.Equals(null)) Trace.WriteTrace1("Error", "Brirelio ServiceProxy Policy", "Object serviceProxy is null");

            //load the soap request into the output filter
            serviceProxy.Pipeline.ProcessOutputMessage(soapObj);

            //save the soap request before Microsoft Web Service call
            try {
                // Since the output path equals the input path, this overwrites the input file with
                // the processed envelope.
                soapObj.Save(lcXMLFileOut);
            }
            catch (Exception e) {
                Trace.WriteTrace1("Failure", "Brirelio soaped file saving process", "Unable to save the soaped file : " + e.Message.ToString().Trim());
                throw;
            }
            return lcXMLFileOut;
        }
    }
}

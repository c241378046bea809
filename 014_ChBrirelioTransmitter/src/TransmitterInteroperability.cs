/*
 * Runs one signed CheckInteroperability call against the salary declaration service and packs the
 * echoed and computed values into an InteroperabilityResults. The certificates are checked and
 * installed first. The proxy then gets its URL and proxy settings, and a policy of schema
 * validation plus X.509 signing is built and set on it before the call. Every failure ends up as
 * text in lcError rather than as an exception: missing certificate files return early, and SOAP
 * faults, response processing errors and any other exception are caught and traced.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using Ch.Brirelio.Transmitter.Proxy;
using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;

namespace Ch.Brirelio.Transmitter {
    /// <summary>
    /// Brirelio interoperability check, secured as the status check is: the service echoes the
    /// umlaut string and the date time, and computes the sum and difference of the operands.
    /// </summary>
    internal class TransmitterInteroperability {
        /// <summary>
        /// lcCert1 with its password and lcCert2 give the client and server certificates, and
        /// lcCert3 only has to exist and is passed to the install step.
        /// </summary>
        public static InteroperabilityResults SdcInteroperability(string lcMonitoringID, string lcUpperString, double lnFirstOperand, double lnSecondOperand, DateTime ldDateTime,
            string lcUrl, string lcEndpoint, string lcCert1, string lcCert1Password, string lcCert2, string lcCert3) {
            // Defaults are set before anything can fail, so an early return or a caught exception
            // still yields ldDateTime as passed, zero results and false for the operand check.
            InteroperabilityResults lcResults = new InteroperabilityResults();
            lcResults.lcUmlautString = "";
            lcResults.ldDateTime = ldDateTime;
            lcResults.llFirstOperandIsCorrect = false;
            lcResults.lnAdditionResult = 0;
            lcResults.lnSubtractionResult = 0;
            lcResults.lcError = "";

            // Certificates Install, as in the status check
            if (!(System.IO.File.Exists(lcCert1) && (lcCert1Password != string.Empty) && System.IO.File.Exists(lcCert2) && System.IO.File.Exists(lcCert3))) {
                // All four conditions must hold, and an empty password counts as missing; in that
                // case nothing is installed and no request is sent.
                lcResults.lcError = "Impossible d'installer les certificats";
                Trace.WriteTrace1("Error", "Brirelio Certificates Installation", "One or more files is not defined");
                return lcResults;
            }
            // Installation comes before the token providers below, which look the certificates up
            // by subject name in the CurrentUser My and TrustedPeople stores.
            TransmitterCertificatesInstall.SdcCertificatesInstall(lcCert1, lcCert1Password, lcCert2, lcCert3);

            SalaryDeclarationServiceWse serviceProxy = new SalaryDeclarationServiceWse();
            // Timeout is in milliseconds, so a call waits at most 5 seconds.
            serviceProxy.Timeout = 5000;
            if (lcUrl == string.Empty) {
                // An empty lcUrl falls back to lcEndpoint, and a warning is traced.
                lcUrl = lcEndpoint;
                Trace.WriteTrace1("Warning", "Brirelio Url not passed", "Default one is used : " + lcEndpoint);
            }
            serviceProxy.Url = lcUrl;
            // DefaultProxySet returns the proxy to use, and its result replaces serviceProxy
            // before the policy is set.
            serviceProxy = TransmitterDefaultProxySet.DefaultProxySet(serviceProxy);

            Policy policy = new Policy();
            // Validation against the schemas in Transmitter.lcSchemaFolder is the first assertion,
            // ahead of the security ones.
            policy.Assertions.Add(new ValidationAssertion(Transmitter.lcSchemaFolder));

            try {
                ClientServerCertificate lcElements = TransmitterCertificatesDefine.CertificatesDefine(lcCert1, lcCert1Password, lcCert2);
                X509TokenProvider clientTokenProvider = new X509TokenProvider(StoreLocation.CurrentUser, StoreName.My, lcElements.clientCert, X509FindType.FindBySubjectDistinguishedName);
                X509TokenProvider serverTokenProvider = new X509TokenProvider(StoreLocation.CurrentUser, StoreName.TrustedPeople, lcElements.serverCert, X509FindType.FindBySubjectDistinguishedName);
                // Both tokens are fetched inside the try, so a certificate missing from its store
                // ends in the general catch with its message in lcError.
                policy.Assertions.Add(new SecurityAssertion(clientTokenProvider.GetToken(), serverTokenProvider.GetToken(), true));

                // The X.509 v3 token manager is looked up by its WS-Security token type and given
                // RSA15 for key transport and AES256 for session keys.
                X509SecurityTokenManager x509tm = (X509SecurityTokenManager)SecurityTokenManager.GetSecurityTokenManagerByTokenType("http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3");
                x509tm.DefaultKeyAlgorithm = "RSA15";
                x509tm.DefaultSessionKeyAlgorithm = "AES256";

                CustomSecurityPolicyAssertion assertion = new CustomSecurityPolicyAssertion(true);
                assertion.ClientX509TokenProvider = clientTokenProvider;
                assertion.ServiceX509TokenProvider = serverTokenProvider;
                EndpointProtectionRequirements requirements = assertion.Protection;
                // Requests and responses are signed over addressing, timestamp and body but never
                // encrypted, and faults carry no protection requirement.
                requirements.Request.SignatureOptions = SignatureOptions.IncludeAddressing | SignatureOptions.IncludeTimestamp | SignatureOptions.IncludeSoapBody;
                requirements.Request.EncryptBody = false;
                requirements.Response.SignatureOptions = SignatureOptions.IncludeAddressing | SignatureOptions.IncludeTimestamp | SignatureOptions.IncludeSoapBody;
                requirements.Response.EncryptBody = false;
                requirements.Fault.SignatureOptions = SignatureOptions.IncludeNone;
                requirements.Fault.EncryptBody = false;
                assertion.EstablishSecurityContext = false;
                assertion.RenewExpiredSecurityContext = false;
                assertion.RequireSignatureConfirmation = false;
                assertion.MessageProtectionOrder = MessageProtectionOrder.SignBeforeEncrypt;
                assertion.RequireDerivedKeys = false;
                // Messages are only accepted within a 300-second (5-minute) time to live.
                assertion.TtlInSeconds = 300;
                policy.Assertions.Add(assertion);
                // The policy goes onto the proxy only once all three assertions are in it.
                serviceProxy.SetPolicy(policy);

                // Webservices method invocation
                string lcUmlautString = lcUpperString;
                // The umlaut string and the date time go by ref, so the service's echo is written
                // back into these locals, which then replace the defaults.
                DateTime ldSystemDateTime = ldDateTime;
                bool llFirstOperandIsCorrect;
                decimal lnAdditionResult, lnSubtractionResult;
                // The operands and results pass as decimal; casting a NaN, infinite or
                // out-of-range double throws OverflowException, which the general catch turns into
                // lcError.
                bool llUmlautStringIsCorrect = serviceProxy.CheckInteroperability(ref lcUmlautString, (decimal)lnFirstOperand, (decimal)lnSecondOperand, ref ldSystemDateTime, lcMonitoringID,
                    out llFirstOperandIsCorrect, out lnAdditionResult, out lnSubtractionResult);

                lcResults.lcUmlautString = lcUmlautString;
                lcResults.ldDateTime = ldSystemDateTime;
                lcResults.llFirstOperandIsCorrect = llFirstOperandIsCorrect;
                lcResults.lnAdditionResult = (double)lnAdditionResult;
                lcResults.lnSubtractionResult = (double)lnSubtractionResult;
                // The results have no field of their own for the umlaut check, so a failed one is told in lcError.
                if (!llUmlautStringIsCorrect) {
                    lcResults.lcError = "UmlautString is not correct";
                    Trace.WriteTrace1("Error", "Brirelio Interoperability", lcResults.lcError);
                }
            }
            catch (SoapException exp) {
                // Catch the special SalaryDeclarationFault error
                if ((exp.Detail != null) && (exp.Detail.ChildNodes != null)) {
                    foreach (XmlNode lcError in exp.Detail.ChildNodes) {
                        // Every SalaryDeclarationFault element in the detail is deserialized, and
                        // each one appends "code : first error description" to lcError, with no
                        // separator between entries.
                        if ((lcError.LocalName.Equals("SalaryDeclarationFault")) &&
                          (lcError.NamespaceURI.Equals("http://www.brirelio.ch/schema/sd/20051002/SalaryDeclarationServiceTypes"))) {
                            XmlSerializer mySerializer = new XmlSerializer(typeof(SalaryDeclarationFaultType));
                            SalaryDeclarationFaultType derror = (SalaryDeclarationFaultType)mySerializer.Deserialize(new XmlNodeReader(lcError));
                            lcResults.lcError += derror.FaultState.Code.ToString() + " : " + derror.FaultState.Error[0].Description;
                            Trace.WriteTrace1("Error", "Brirelio Interoperability fault", lcResults.lcError.Trim());
                        }
                    }
                }
                // If no recognised fault element was found, the plain SOAP message is used.
                if (lcResults.lcError == string.Empty) lcResults.lcError = exp.Message;
            }
            catch (ResponseProcessingException exp) {
                // Only the inner exception's message is kept.
                lcResults.lcError = exp.InnerException.Message;
                Trace.WriteTrace1("Error", "Brirelio Interoperability Response processing error", exp.InnerException.Message);
            }
            catch (Exception exx) {
                // Anything else, including certificate lookup failures and conversion overflows,
                // lands here with its message trimmed.
                lcResults.lcError = exx.Message.Trim();
                Trace.WriteTrace1("Error", "Brirelio Interoperability", exx.Message.Trim());
            }
            // An empty lcError means the call went through and the umlaut check passed.
            return lcResults;
        }
    }
}

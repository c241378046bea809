using Microsoft.Web.Services3;
using Microsoft.Web.Services3.Design;
using Microsoft.Web.Services3.Security.Tokens;

namespace Ch.Brirelio.Transmitter {
    /// <summary>
    /// Client-side certificate assertion: requests are signed with the client token; responses go
    /// through ClientInputFilter, which reads a response key encrypted for the client certificate
    /// and, when forceResponseSignature is set, requires a signed body and timestamp.
    /// </summary>
    internal class SecurityAssertion : PolicyAssertion {
        private readonly X509SecurityToken clientToken;
        private readonly X509SecurityToken serverToken;
        private readonly bool forceResponseSignature;

        public SecurityAssertion(X509SecurityToken clientToken, X509SecurityToken serverToken, bool forceResponseSignature) {
            this.clientToken = clientToken;
            this.serverToken = serverToken;
            this.forceResponseSignature = forceResponseSignature;
        }

        /// <summary>
        /// The actors the security headers are written for; empty is the ultimate receiver.
        /// </summary>
        public string ServiceActor {
            get {
                return "";
            }
        }

        public string ClientActor {
            get {
                return "";
            }
        }

        public override SoapFilter CreateClientOutputFilter(FilterCreationContext context) {
            return new ClientOutputFilter(this, context, this.clientToken, null);
        }

        public override SoapFilter CreateClientInputFilter(FilterCreationContext context) {
            return new ClientInputFilter(this.ServiceActor, true, this.clientToken, this.serverToken, this.forceResponseSignature);
        }

        /// <summary>
        /// Nothing is done on the service side.
        /// </summary>
        public override SoapFilter CreateServiceInputFilter(FilterCreationContext context) {
            return null;
        }
        public override SoapFilter CreateServiceOutputFilter(FilterCreationContext context) {
            return null;
        }
    }
}

/*
 * Adds WSE X.509 security to an outgoing SOAP message's security header. It adds a signature built
 * from the signing token and encrypted data built from the encryption token, and each step runs
 * only when its token is non-null. The owning assertion and the creation context are kept and
 * exposed read-only, while whoever creates the filter supplies the tokens.
 */
using Microsoft.Web.Services3.Security;

namespace Ch.Brirelio.Transmitter {
    internal class ClientOutputFilter : SendSecurityFilter {
        private readonly SecurityAssertion parentAssertion;
        private readonly Microsoft.Web.Services3.Design.FilterCreationContext filterContext;
        private readonly Microsoft.Web.Services3.Security.Tokens.X509SecurityToken sigToken;
        private readonly Microsoft.Web.Services3.Security.Tokens.X509SecurityToken encToken;
        /// <summary>
        /// The base filter takes the assertion's service actor and client actor, so the assertion
        /// must not be null here. Either token may be null to skip its step.
        /// </summary>
        public ClientOutputFilter(SecurityAssertion parentAssertion, Microsoft.Web.Services3.Design.FilterCreationContext filterContext, Microsoft.Web.Services3.Security.Tokens.X509SecurityToken sigToken, Microsoft.Web.Services3.Security.Tokens.X509SecurityToken encToken)
            : base(parentAssertion.ServiceActor, false, parentAssertion.ClientActor) {
            this.parentAssertion = parentAssertion;
            this.filterContext = filterContext;
            this.sigToken = sigToken;
            this.encToken = encToken;
        }

        public SecurityAssertion ParentAssertion {
            get {
                return this.parentAssertion;
            }
        }

        public Microsoft.Web.Services3.Design.FilterCreationContext FilterContext {
            get {
                return this.filterContext;
            }
        }

        public override void SecureMessage(Microsoft.Web.Services3.SoapEnvelope envelope, Security security) {
            if (this.sigToken != null) {
                security.Tokens.Add(this.sigToken);
                MessageSignature MsgSig = new MessageSignature(this.sigToken);
                security.Elements.Add(MsgSig);
                security.MustUnderstand = false;
            }

            // This step runs after signing. When both tokens are set, the header lists the
            // signature before the encrypted data and MustUnderstand ends up true; with only a
            // signing token it stays false.
            if (this.encToken != null) {
                security.Tokens.Add(this.encToken);
                EncryptedData ed = new EncryptedData(this.encToken);
                security.Elements.Add(ed);
                security.MustUnderstand = true;
            }
        }
    }
}

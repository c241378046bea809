// Stand-in for the WSE 3.0 policy classes (Microsoft.Web.Services3.Design), which no package
// registry serves: a policy is a list of assertions, each of which makes the filters of one
// step of the client's output and input pipelines (WebServicesClientProtocol runs them).
using System.Collections.ObjectModel;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Web.Services3.Security;
using Microsoft.Web.Services3.Security.Tokens;

namespace Microsoft.Web.Services3.Design
{
    public class Policy
    {
        private readonly Collection<PolicyAssertion> assertions = new Collection<PolicyAssertion>();

        public Collection<PolicyAssertion> Assertions
        {
            get { return assertions; }
        }
    }

    /// <summary>
    /// What a pipeline hands an assertion when it asks for its filters.
    /// </summary>
    public class FilterCreationContext
    {
        internal FilterCreationContext()
        {
        }
    }

    /// <summary>
    /// One step of a policy; a filter it doesn't need is null.
    /// </summary>
    public abstract class PolicyAssertion
    {
        public abstract SoapFilter CreateClientOutputFilter(FilterCreationContext context);
        public abstract SoapFilter CreateClientInputFilter(FilterCreationContext context);
        public abstract SoapFilter CreateServiceInputFilter(FilterCreationContext context);
        public abstract SoapFilter CreateServiceOutputFilter(FilterCreationContext context);
    }

    /// <summary>
    /// Finds an X.509 certificate in a certificate store and gives it as a token.
    /// </summary>
    public class X509TokenProvider
    {
        private readonly StoreLocation location;
        private readonly StoreName name;
        private readonly string findValue;
        private readonly X509FindType findType;

        public X509TokenProvider(StoreLocation location, StoreName name, string findValue, X509FindType findType)
        {
            this.location = location;
            this.name = name;
            this.findValue = findValue;
            this.findType = findType;
        }

        /// <summary>
        /// The first certificate that matches; a SecurityException when none does.
        /// </summary>
        public X509SecurityToken GetToken()
        {
            X509Store store = new X509Store(name, location);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                X509Certificate2Collection found = store.Certificates.Find(findType, findValue, false);
                if (found.Count == 0)
                    throw new SecurityException("No X.509 certificate found in " + location + "\\" + name + " by " + findType + " '" + findValue + "'.");
                return new X509SecurityToken(found[0]);
            }
            finally
            {
                store.Close();
            }
        }
    }

    public enum MessageProtectionOrder
    {
        SignBeforeEncrypt,
        SignBeforeEncryptAndEncryptSignature,
        EncryptBeforeSign
    }

    public class MessageProtectionRequirements
    {
        public SignatureOptions SignatureOptions { get; set; }
        public bool EncryptBody { get; set; }
    }

    public class EndpointProtectionRequirements
    {
        private readonly MessageProtectionRequirements request = new MessageProtectionRequirements();
        private readonly MessageProtectionRequirements response = new MessageProtectionRequirements();
        private readonly MessageProtectionRequirements fault = new MessageProtectionRequirements();

        public MessageProtectionRequirements Request { get { return request; } }
        public MessageProtectionRequirements Response { get { return response; } }
        public MessageProtectionRequirements Fault { get { return fault; } }
    }

    /// <summary>
    /// The mutual certificate assertion, on the client side only. Its output filter encrypts the
    /// request body for the service certificate when Protection.Request.EncryptBody is set, and
    /// does nothing else: signing requests and checking response signatures is done by 014's own
    /// filters (SecurityAssertion), so the rest of this assertion's settings are only kept, and
    /// its input filter is a plain pass-through. The body is encrypted at this assertion's place
    /// in the policy, whatever MessageProtectionOrder says.
    /// </summary>
    public class MutualCertificate10Assertion : PolicyAssertion
    {
        private readonly EndpointProtectionRequirements protection = new EndpointProtectionRequirements();

        public X509TokenProvider ClientX509TokenProvider { get; set; }
        public X509TokenProvider ServiceX509TokenProvider { get; set; }
        public EndpointProtectionRequirements Protection { get { return protection; } }
        public bool EstablishSecurityContext { get; set; }
        public bool RenewExpiredSecurityContext { get; set; }
        public bool RequireSignatureConfirmation { get; set; }
        public MessageProtectionOrder MessageProtectionOrder { get; set; }
        public bool RequireDerivedKeys { get; set; }
        public int TtlInSeconds { get; set; }

        public override SoapFilter CreateClientOutputFilter(FilterCreationContext context)
        {
            return new BodyEncryptionFilter(this);
        }

        public override SoapFilter CreateClientInputFilter(FilterCreationContext context)
        {
            return new PassThroughFilter();
        }

        public override SoapFilter CreateServiceInputFilter(FilterCreationContext context)
        {
            return null;
        }

        public override SoapFilter CreateServiceOutputFilter(FilterCreationContext context)
        {
            return null;
        }

        private class BodyEncryptionFilter : SendSecurityFilter
        {
            private readonly MutualCertificate10Assertion assertion;

            public BodyEncryptionFilter(MutualCertificate10Assertion assertion)
                : base("", true, "")
            {
                this.assertion = assertion;
            }

            public override void SecureMessage(SoapEnvelope envelope, Security.Security security)
            {
                if (!assertion.Protection.Request.EncryptBody)
                    return;
                X509SecurityToken serviceToken = assertion.ServiceX509TokenProvider.GetToken();
                security.Tokens.Add(serviceToken);
                security.Elements.Add(new EncryptedData(serviceToken));
            }
        }

        private class PassThroughFilter : SoapFilter
        {
            public override SoapFilterResult ProcessMessage(SoapEnvelope envelope)
            {
                return SoapFilterResult.Continue;
            }
        }
    }
}

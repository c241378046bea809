using System.Configuration;
using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;

namespace Brirelio.Elm.Transmitter
{
    /// <summary>
    /// A custom BehaviorExtensionElement (configuration element) to add our SD custom protection level
    /// binding parameter, such that a webservice can be created for ProtectionLevel.None. The default
    /// protection level is EncryptAndSign, which does not work  with the ELM service.
    /// </summary>
    public class ProtectionLevelBehaviorElement : BehaviorExtensionElement
    {
        /// <summary>
        /// Built on first access and then cached. The configuration system reads it to learn which
        /// attributes this element accepts.
        /// </summary>
        private ConfigurationPropertyCollection properties;

        public override System.Type BehaviorType
        {
            get { return typeof(ProtectionLevelBehavior); }
        }

        /// <summary>
        /// The protection level for outgoing and incoming messages.
        /// </summary>
        [ConfigurationProperty("level")]
        public ProtectionLevel Level
        {
            get { return (ProtectionLevel)base["level"]; }
            set { base["level"] = value; }
        }

        /// <summary>
        /// Get the configuration properties.
        /// </summary>
        protected override ConfigurationPropertyCollection Properties
        {
            get
            {
                if (properties == null)
                {
                    ConfigurationPropertyCollection config = new ConfigurationPropertyCollection();
                    // The level attribute is required, so a behavior element without it is
                    // rejected when the configuration is read.
                    config.Add(new ConfigurationProperty("level", typeof(ProtectionLevel), null, ConfigurationPropertyOptions.IsRequired));
                    properties = config;
                }
                return properties;
            }
        }

        /// <summary>
        /// Create the behavior extension based on the configuration settings.
        /// </summary>
        /// <returns>The behavior extension.</returns>
        protected override object CreateBehavior()
        {
            // Level is read when the behavior is created, so later changes to the element do not
            // reach behaviors already built.
            return new ProtectionLevelBehavior(Level);
        }
    }

    /// <summary>
    /// A custom IEndpointBehavior that adds a custom ProtectionLevel binding parameter. The custom
    /// protection level only affects a channels being developed in the same AppDomain (e.g. by
    /// channel factories). It does not affect services.
    /// </summary>
    public class ProtectionLevelBehavior : IEndpointBehavior
    {
        private readonly ProtectionLevel level;

        /// <summary>
        /// Initializes a new instance of the ProtectionLevelBehavior class with the required protection level.
        /// </summary>
        /// <param name="level">The required protection level for the contract.</param>
        internal ProtectionLevelBehavior(ProtectionLevel level)
        {
            this.level = level;
        }

        #region IEndpointBehavior Members

        /// <summary>
        /// Configures any binding elements to support the internal protection level behavior.
        /// </summary>
        /// <param name="endpoint">The endpoint to modify.</param>
        /// <param name="bindingParameters">The objects that binding elements require to support the behavior.</param>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            // Any protection requirements already in the parameters are removed, so only the set
            // built below reaches the channel.
            ChannelProtectionRequirements localChannelProtections = bindingParameters.Remove<ChannelProtectionRequirements>();
            localChannelProtections = new ChannelProtectionRequirements();

            // An empty specification names no parts. The true argument makes bodyParts cover the
            // message body.
            MessagePartSpecification noParts = new MessagePartSpecification();
            MessagePartSpecification bodyParts = new MessagePartSpecification(true);

            // A level not listed here adds no parts, and the requirements stay empty.
            switch (level)
            {
                case ProtectionLevel.None:
                    // The action "*" applies each specification to every action of the contract.
                    localChannelProtections.OutgoingSignatureParts.AddParts(noParts, "*");
                    localChannelProtections.IncomingSignatureParts.AddParts(noParts, "*");
                    localChannelProtections.OutgoingEncryptionParts.AddParts(noParts, "*");
                    localChannelProtections.IncomingEncryptionParts.AddParts(noParts, "*");
                    break;

                case ProtectionLevel.Sign:
                    // Only the outgoing body is signed. Incoming messages are not checked, and
                    // nothing is encrypted.
                    localChannelProtections.OutgoingSignatureParts.AddParts(bodyParts, "*");
                    localChannelProtections.IncomingSignatureParts.AddParts(noParts, "*");
                    localChannelProtections.OutgoingEncryptionParts.AddParts(noParts, "*");
                    localChannelProtections.IncomingEncryptionParts.AddParts(noParts, "*");
                    break;

                case ProtectionLevel.EncryptAndSign:
                    localChannelProtections.OutgoingSignatureParts.AddParts(bodyParts, "*");
                    localChannelProtections.IncomingSignatureParts.AddParts(noParts, "*");
                    localChannelProtections.OutgoingEncryptionParts.AddParts(noParts, "*");
                    localChannelProtections.IncomingEncryptionParts.AddParts(noParts, "*");
                    break;
            }
            // Add the local channel requirements to the binding parameters
            bindingParameters.Add(localChannelProtections);
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // do nothing
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // do nothing
        }

        public void Validate(ServiceEndpoint endpoint)
        {
            // do nothing
        }

        #endregion
    }
}

namespace norletra.Util.MessageInterceptor
{
    using System;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

    /// <summary>
    /// Binding element that puts a <see cref="ChannelMessageInterceptor"/> between the element
    /// above it and the one below: every message sent passes OnSend, every message received
    /// passes OnReceive. Client side it serves request and output channels, service side input
    /// channels.
    /// </summary>
    public class InterceptingBindingElement : BindingElement, IPolicyExportExtension
    {
        private readonly ChannelMessageInterceptor interceptor;

        public InterceptingBindingElement(ChannelMessageInterceptor interceptor)
        {
            this.interceptor = interceptor;
        }

        /// <summary>
        /// Each copy of the element gets its own interceptor with the same settings.
        /// </summary>
        protected InterceptingBindingElement(InterceptingBindingElement other)
            : base(other)
        {
            this.interceptor = other.interceptor.Clone();
        }

        public override BindingElement Clone()
        {
            return new InterceptingBindingElement(this);
        }

        public override T GetProperty<T>(BindingContext context)
        {
            return context.GetInnerProperty<T>();
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return (typeof(TChannel) == typeof(IRequestChannel) || typeof(TChannel) == typeof(IOutputChannel))
                && context.CanBuildInnerChannelFactory<TChannel>();
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            return typeof(TChannel) == typeof(IInputChannel) && context.CanBuildInnerChannelListener<TChannel>();
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (!CanBuildChannelFactory<TChannel>(context))
            {
                throw new ArgumentException("Unsupported channel type: " + typeof(TChannel).Name, "TChannel");
            }
            return new InterceptingChannelFactory<TChannel>(interceptor.Clone(), context);
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            if (!CanBuildChannelListener<TChannel>(context))
            {
                throw new ArgumentException("Unsupported channel type: " + typeof(TChannel).Name, "TChannel");
            }
            return new InterceptingChannelListener<TChannel>(interceptor.Clone(), context);
        }

        void IPolicyExportExtension.ExportPolicy(MetadataExporter exporter, PolicyConversionContext context)
        {
            interceptor.OnExportPolicy(exporter, context);
        }
    }
}

namespace norletra.Util.MessageInterceptor
{
    using System;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;

    /// <summary>
    /// Implementation of BindingElementExtensionElements
    /// for the webservice channel interceptor.
    /// </summary>
    public abstract class InterceptingElement : BindingElementExtensionElement
    {
        /// <summary>
        /// Each binding element built from configuration receives its own interceptor from this
        /// call.
        /// </summary>
        protected abstract ChannelMessageInterceptor CreateMessageInterceptor();
       
        /// <summary>
        /// Determines the type of binding element to use.
        /// It is an overriden property of
        /// <see cref="T:System.ServiceModel.Configuration.ServiceModelExtensionElement"/>.
        /// </summary>
        public override Type BindingElementType
        {
            // This must name the type that CreateBindingElement returns, since the configuration
            // system relies on it.
            get { return typeof(InterceptingBindingElement); }
        }

        /// <summary>
        /// Creates the binding element.
        /// </summary>
        /// <returns></returns>
        protected override BindingElement CreateBindingElement()
        {
            return new InterceptingBindingElement(CreateMessageInterceptor());
        }
    }
}

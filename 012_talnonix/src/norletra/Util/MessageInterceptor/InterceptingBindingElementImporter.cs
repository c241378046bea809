/*
 * Policy import extension that hands each import to a message interceptor supplied by the
 * subclass.
 */
namespace norletra.Util.MessageInterceptor
{
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

    public abstract class InterceptingBindingElementImporter
        : IPolicyImportExtension
    {
        protected abstract ChannelMessageInterceptor CreateMessageInterceptor();

        void IPolicyImportExtension.ImportPolicy(MetadataImporter importer, PolicyConversionContext context)
        {
            // A new interceptor is made on every import call rather than kept.
            var interceptor = CreateMessageInterceptor();            
            interceptor.OnImportPolicy(importer, context);
        }
    }
}

/*
 * Base class for a message interceptor: subclasses must supply Clone and may override the send,
 * receive, policy-export and policy-import hooks, whose default bodies do nothing.
 */
namespace norletra.Util.MessageInterceptor
{
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;

    /// <summary>
    /// Implement this to simply implement a
    /// Message-inspecting interceptor.
    /// </summary>
    public abstract class ChannelMessageInterceptor
    {
        public abstract ChannelMessageInterceptor Clone();
        /// <summary>
        /// The message is passed by ref so an override can replace it.
        /// </summary>
        public virtual void OnSend(ref Message message) { }
        public virtual void OnReceive(ref Message message) { }
        public virtual void OnExportPolicy(MetadataExporter exporter, PolicyConversionContext context) { }
        public virtual void OnImportPolicy(MetadataImporter importer, PolicyConversionContext context) { }
    }
}

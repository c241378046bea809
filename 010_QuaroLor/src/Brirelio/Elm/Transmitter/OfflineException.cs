using System;

namespace Brirelio.Elm.Transmitter
{
    /// <summary>
    /// Exception zur Übergabe, dass der Brirelio Webservice nicht erreichbar ist.
    /// </summary>
    // Serializable because Mono's WCF client proxy hands exceptions from the channel back to the
    // caller in serialized form.
    [Serializable]
    internal class OfflineException : Exception
    {

        /// <summary>
        /// Carries the message text unchanged to the base Exception.
        /// </summary>
        public OfflineException(String s) : base(s)
        {
        }

        protected OfflineException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}

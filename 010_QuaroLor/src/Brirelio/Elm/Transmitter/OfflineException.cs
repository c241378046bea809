using System;

namespace Brirelio.Elm.Transmitter
{
    /// <summary>
    /// Exception zur Übergabe, dass der Brirelio Webservice nicht erreichbar ist.
    /// </summary>
    internal class OfflineException : Exception
    {

        /// <summary>
        /// Carries the message text unchanged to the base Exception.
        /// </summary>
        public OfflineException(String s) : base(s)
        {
        }
    }
}

/*
 * Writes outgoing and incoming messages to files when logging is on, and in offline mode stops the
 * send by throwing OfflineException. The ElmProxy methods catch that exception and return null.
 * CreateProxy uses one instance for the plain message and, under EncryptAndSign, a second one
 * placed after encryption that writes to a file whose name has "Encrypted" appended.
 */
using System.ServiceModel.Channels;
using norletra.Util.MessageInterceptor;
using QuaroLor.Brirelio.Elm.Transmitter4.SecurityExtended;

namespace QuaroLor.Brirelio.Elm.Transmitter4
{
    internal class ElmMessageStoreInterceptor : ChannelMessageInterceptor
    {
        private readonly bool logMessages;
        private readonly bool online;
        private readonly string requestFilename;
        private readonly string responseFilename;
        /// <summary>
        /// When true, the send is aborted in offline mode. CreateProxy sets it false for the
        /// plain-store instance under EncryptAndSign, so the later encrypted-store instance is the
        /// one that stops the send.
        /// </summary>
        private readonly bool abortSending;

        public ElmMessageStoreInterceptor(bool Online, bool LogMessages, string RequestFilename, string ResponseFilename,
                                          bool AbortSending)
        {
            online = Online;
            logMessages = LogMessages;
            requestFilename = RequestFilename;
            responseFilename = ResponseFilename;
            abortSending = AbortSending;
        }

        public override ChannelMessageInterceptor Clone()
        {
            return new ElmMessageStoreInterceptor(online, logMessages, requestFilename, responseFilename, abortSending);
        }

        public override void OnSend(ref Message message)
        {
            // An empty or null file name turns off saving in that direction, even when logMessages
            // is true.
            if (logMessages && !string.IsNullOrEmpty(requestFilename))
            {
                SecurityUtils.SaveMessage(ref message, requestFilename);
            }
            // The throw comes after saving, so offline mode still produces the request file before
            // sending stops.
            if (!online && abortSending) throw new OfflineException("Offline mode. Abort sending.");
        }

        public override void OnReceive(ref Message message)
        {
            if (logMessages && !string.IsNullOrEmpty(responseFilename))
            {
                SecurityUtils.SaveMessage(ref message, responseFilename);
            }
        }
    }
}

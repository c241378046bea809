/*
 * Wraps a WCF duplex channel so outgoing messages pass through an interceptor before they reach
 * the inner channel. Synchronous and asynchronous sends both call OnSend first, then forward to
 * the inner channel with the same timeout; EndSend and the address properties pass straight
 * through. Receiving comes from the InterceptingInputChannel base, and the session variant adds
 * only the inner channel's session.
 */
using System;
using System.ServiceModel.Channels;

namespace Brirelio.Elm.Transmitter.MessageInterceptor
{
    class InterceptingDuplexChannel :
      InterceptingInputChannel<IDuplexChannel>,
      IDuplexChannel
    {
        public InterceptingDuplexChannel(ChannelManagerBase manager,
          ChannelMessageInterceptor interceptor, IDuplexChannel innerChannel) :
            base(manager, interceptor, innerChannel) { }

        public System.ServiceModel.EndpointAddress RemoteAddress
        {
            get { return InnerChannel.RemoteAddress; }
        }

        public Uri Via
        {
            get { return InnerChannel.Via; }
        }

        /// <summary>
        /// Falls back to the channel's default send timeout.
        /// </summary>
        public void Send(Message message)
        {
            Send(message, DefaultSendTimeout);
        }

        public void Send(Message message, TimeSpan timeout)
        {
            // OnSend takes the message by reference, so the interceptor may replace it, and the
            // replacement is what gets sent.
            OnSend(ref message);
            ((IOutputChannel)InnerChannel).Send(message, timeout);
        }

        public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
        {
            return BeginSend(message, DefaultSendTimeout, callback, state);
        }

        public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback,
          object state)
        {
            OnSend(ref message);
            return ((IOutputChannel)InnerChannel).BeginSend(message,
              timeout, callback, state);
        }

        public void EndSend(IAsyncResult result)
        {
            InnerChannel.EndSend(result);
        }
    }

    class InterceptingDuplexSessionChannel : InterceptingDuplexChannel,
      IDuplexSessionChannel
    {
        public InterceptingDuplexSessionChannel(ChannelManagerBase manager,
          ChannelMessageInterceptor interceptor, IDuplexSessionChannel innerChannel) :
            base(manager, interceptor, innerChannel)
        {
            // Kept separately because the base class holds the inner channel only as
            // IDuplexChannel, which has no Session.
            innerSessionChannel = innerChannel;
        }

        public System.ServiceModel.Channels.IDuplexSession Session
        {
            get { return innerSessionChannel.Session; }
        }

        IDuplexSessionChannel innerSessionChannel;
    }
}

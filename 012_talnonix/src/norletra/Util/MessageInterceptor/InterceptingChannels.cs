/*
 * Wraps the channels of a WCF stack so that a shared ChannelMessageInterceptor sees messages
 * passing through. Outgoing messages go to its OnSend before the channel below sends them, and
 * incoming ones go to its OnReceive before the caller gets them. InterceptingChannelBase holds the
 * inner channel and forwards open, close and abort to it; the input, output and request channels
 * add the message calls for their shape. Both hooks take the message by ref, so whatever message
 * the interceptor leaves is what goes on. On Begin/End pairs, sends are intercepted at Begin and
 * receives at End, where the message exists.
 */
namespace norletra.Util.MessageInterceptor
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Common part of the intercepting channels: it holds the channel below, forwards opening and
    /// closing to it, and hands messages to the interceptor.
    /// </summary>
    internal abstract class InterceptingChannelBase<TChannel> : ChannelBase
        where TChannel : class, IChannel
    {
        /// <summary>
        /// The same instance may be shared by several channels, such as all those one listener
        /// accepts.
        /// </summary>
        private readonly ChannelMessageInterceptor interceptor;
        /// <summary>
        /// Every call is forwarded to this channel, and open, close and abort are passed down to
        /// it.
        /// </summary>
        private readonly TChannel innerChannel;

        /// <summary>
        /// The manager given to the base supplies DefaultSendTimeout and DefaultReceiveTimeout,
        /// which the overloads without a timeout use.
        /// </summary>
        protected InterceptingChannelBase(ChannelManagerBase manager, ChannelMessageInterceptor interceptor, TChannel innerChannel)
            : base(manager)
        {
            this.interceptor = interceptor;
            this.innerChannel = innerChannel;
        }

        protected TChannel InnerChannel
        {
            get { return innerChannel; }
        }

        /// <summary>
        /// Own properties come first, then the inner channel's, so a property set lower in the
        /// stack stays reachable through the wrapper.
        /// </summary>
        public override T GetProperty<T>()
        {
            return base.GetProperty<T>() ?? innerChannel.GetProperty<T>();
        }

        /// <summary>
        /// The message is taken by ref, so one replaced by the interceptor lands in the caller's
        /// variable and is what gets sent on.
        /// </summary>
        protected void OnSend(ref Message message)
        {
            interceptor.OnSend(ref message);
        }

        /// <summary>
        /// A channel without a message to give (closed session, empty reply) passes null on as it is.
        /// </summary>
        protected void OnReceive(ref Message message)
        {
            // A TryReceive that returned false and an empty reply both leave null here, and the
            // interceptor is not called.
            if (message != null)
            {
                interceptor.OnReceive(ref message);
            }
        }

        /// <summary>
        /// The base's state machine calls this when the wrapper opens, so the inner channel opens
        /// in step with it.
        /// </summary>
        protected override void OnOpen(TimeSpan timeout)
        {
            innerChannel.Open(timeout);
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return innerChannel.BeginOpen(timeout, callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            innerChannel.EndOpen(result);
        }

        protected override void OnClose(TimeSpan timeout)
        {
            innerChannel.Close(timeout);
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return innerChannel.BeginClose(timeout, callback, state);
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            innerChannel.EndClose(result);
        }

        protected override void OnAbort()
        {
            innerChannel.Abort();
        }
    }

    /// <summary>
    /// Hands every message the channel below receives to the interceptor before the caller gets it.
    /// </summary>
    internal class InterceptingInputChannel<TChannel> : InterceptingChannelBase<TChannel>, IInputChannel
        where TChannel : class, IInputChannel
    {
        public InterceptingInputChannel(ChannelManagerBase manager, ChannelMessageInterceptor interceptor, TChannel innerChannel)
            : base(manager, interceptor, innerChannel) { }

        public EndpointAddress LocalAddress
        {
            get { return InnerChannel.LocalAddress; }
        }

        public Message Receive()
        {
            // DefaultReceiveTimeout comes from the manager given at construction; for accepted
            // channels that is the intercepting listener.
            return Receive(DefaultReceiveTimeout);
        }

        public Message Receive(TimeSpan timeout)
        {
            // The message is intercepted after the inner receive returns, so callers only see what
            // the interceptor left. If the interceptor throws, the received message is not handed
            // out.
            Message message = InnerChannel.Receive(timeout);
            OnReceive(ref message);
            return message;
        }

        public IAsyncResult BeginReceive(AsyncCallback callback, object state)
        {
            return BeginReceive(DefaultReceiveTimeout, callback, state);
        }

        public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // Nothing exists to intercept yet; the message goes through the interceptor in
            // EndReceive.
            return InnerChannel.BeginReceive(timeout, callback, state);
        }

        public Message EndReceive(IAsyncResult result)
        {
            Message message = InnerChannel.EndReceive(result);
            OnReceive(ref message);
            return message;
        }

        public bool TryReceive(TimeSpan timeout, out Message message)
        {
            // On timeout, received is false and message is null, so OnReceive skips it; the bool
            // is returned as the inner channel gave it.
            bool received = InnerChannel.TryReceive(timeout, out message);
            OnReceive(ref message);
            return received;
        }

        public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return InnerChannel.BeginTryReceive(timeout, callback, state);
        }

        public bool EndTryReceive(IAsyncResult result, out Message message)
        {
            bool received = InnerChannel.EndTryReceive(result, out message);
            OnReceive(ref message);
            return received;
        }

        /// <summary>
        /// This only waits for a message without taking it, so the interceptor is not involved; it
        /// sees the message at the later receive.
        /// </summary>
        public bool WaitForMessage(TimeSpan timeout)
        {
            return InnerChannel.WaitForMessage(timeout);
        }

        public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return InnerChannel.BeginWaitForMessage(timeout, callback, state);
        }

        public bool EndWaitForMessage(IAsyncResult result)
        {
            return InnerChannel.EndWaitForMessage(result);
        }
    }

    /// <summary>
    /// Hands every outgoing message to the interceptor; the channel below sends what it leaves.
    /// </summary>
    internal class InterceptingOutputChannel : InterceptingChannelBase<IOutputChannel>, IOutputChannel
    {
        public InterceptingOutputChannel(ChannelManagerBase manager, ChannelMessageInterceptor interceptor, IOutputChannel innerChannel)
            : base(manager, interceptor, innerChannel) { }

        public EndpointAddress RemoteAddress
        {
            get { return InnerChannel.RemoteAddress; }
        }

        public Uri Via
        {
            get { return InnerChannel.Via; }
        }

        public void Send(Message message)
        {
            Send(message, DefaultSendTimeout);
        }

        public void Send(Message message, TimeSpan timeout)
        {
            // Interception comes first, so the inner channel sends only what the interceptor left.
            // If OnSend throws, nothing is sent.
            OnSend(ref message);
            InnerChannel.Send(message, timeout);
        }

        public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
        {
            return BeginSend(message, DefaultSendTimeout, callback, state);
        }

        public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            // The interceptor runs on the calling thread before the asynchronous send starts, so
            // EndSend has nothing left to intercept.
            OnSend(ref message);
            return InnerChannel.BeginSend(message, timeout, callback, state);
        }

        public void EndSend(IAsyncResult result)
        {
            InnerChannel.EndSend(result);
        }
    }

    /// <summary>
    /// Hands the request to the interceptor's OnSend before it goes out, and the reply to its
    /// OnReceive before the caller gets it.
    /// </summary>
    internal class InterceptingRequestChannel : InterceptingChannelBase<IRequestChannel>, IRequestChannel
    {
        public InterceptingRequestChannel(ChannelManagerBase manager, ChannelMessageInterceptor interceptor, IRequestChannel innerChannel)
            : base(manager, interceptor, innerChannel) { }

        public EndpointAddress RemoteAddress
        {
            get { return InnerChannel.RemoteAddress; }
        }

        public Uri Via
        {
            get { return InnerChannel.Via; }
        }

        public Message Request(Message message)
        {
            return Request(message, DefaultSendTimeout);
        }

        public Message Request(Message message, TimeSpan timeout)
        {
            // The request is intercepted before it goes out and the reply after it comes back; a
            // null reply is passed on without calling the interceptor.
            OnSend(ref message);
            Message reply = InnerChannel.Request(message, timeout);
            OnReceive(ref reply);
            return reply;
        }

        public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state)
        {
            return BeginRequest(message, DefaultSendTimeout, callback, state);
        }

        public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            // Only the request is handled here; the reply is intercepted in EndRequest once it
            // exists.
            OnSend(ref message);
            return InnerChannel.BeginRequest(message, timeout, callback, state);
        }

        public Message EndRequest(IAsyncResult result)
        {
            Message reply = InnerChannel.EndRequest(result);
            OnReceive(ref reply);
            return reply;
        }
    }
}

/*
 * Puts a message interceptor under the service side of a channel stack: each channel accepted by
 * the listener below comes back wrapped as an intercepting input channel, so received messages
 * pass through the interceptor first. Opening, closing, aborting and waiting are handed to the
 * inner listener unchanged. The synchronous and the Begin/End accept paths both end in
 * WrapChannel.
 */
namespace norletra.Util.MessageInterceptor
{
    using System;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Service side of the interceptor: wraps each input channel accepted by the listener below
    /// it, so every message received passes the interceptor's OnReceive.
    /// </summary>
    internal class InterceptingChannelListener<TChannel> : ChannelListenerBase<TChannel>
        where TChannel : class, IChannel
    {
        /// <summary>
        /// Handed to every wrapped channel, so one interceptor sees the messages of all channels
        /// this listener accepts.
        /// </summary>
        private readonly ChannelMessageInterceptor interceptor;
        private readonly IChannelListener<TChannel> innerChannelListener;

        /// <summary>
        /// The base takes the binding for its default timeouts. BuildInnerChannelListener builds
        /// the listener of the next binding element in the context.
        /// </summary>
        public InterceptingChannelListener(ChannelMessageInterceptor interceptor, BindingContext context)
            : base(context.Binding)
        {
            this.interceptor = interceptor;
            this.innerChannelListener = context.BuildInnerChannelListener<TChannel>();
        }

        public override Uri Uri
        {
            get { return innerChannelListener.Uri; }
        }

        /// <summary>
        /// Properties this listener knows come first; anything else is asked of the inner listener,
        /// so transport properties stay reachable.
        /// </summary>
        public override T GetProperty<T>()
        {
            return base.GetProperty<T>() ?? innerChannelListener.GetProperty<T>();
        }

        /// <summary>
        /// The listener below hands back null once it is closed; that passes on unwrapped.
        /// </summary>
        private TChannel WrapChannel(TChannel innerChannel)
        {
            if (innerChannel == null)
            {
                return null;
            }
            // Passing this as the manager gives the wrapped channel its default timeouts from this
            // listener. The cast goes through object because C# won't convert a class straight to
            // a type parameter. The accepted channel is taken as an IInputChannel.
            return (TChannel)(object)new InterceptingInputChannel<IInputChannel>(this, interceptor, (IInputChannel)innerChannel);
        }

        protected override TChannel OnAcceptChannel(TimeSpan timeout)
        {
            return WrapChannel(innerChannelListener.AcceptChannel(timeout));
        }

        protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state)
        {
            // Wrapping waits until OnEndAcceptChannel, so what the callback is handed here is
            // still the inner result.
            return innerChannelListener.BeginAcceptChannel(timeout, callback, state);
        }

        protected override TChannel OnEndAcceptChannel(IAsyncResult result)
        {
            return WrapChannel(innerChannelListener.EndAcceptChannel(result));
        }

        protected override bool OnWaitForChannel(TimeSpan timeout)
        {
            // No channel is handed out here, so there is nothing to wrap.
            return innerChannelListener.WaitForChannel(timeout);
        }

        protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return innerChannelListener.BeginWaitForChannel(timeout, callback, state);
        }

        protected override bool OnEndWaitForChannel(IAsyncResult result)
        {
            return innerChannelListener.EndWaitForChannel(result);
        }

        protected override void OnOpen(TimeSpan timeout)
        {
            innerChannelListener.Open(timeout);
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return innerChannelListener.BeginOpen(timeout, callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            innerChannelListener.EndOpen(result);
        }

        protected override void OnClose(TimeSpan timeout)
        {
            innerChannelListener.Close(timeout);
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return innerChannelListener.BeginClose(timeout, callback, state);
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            innerChannelListener.EndClose(result);
        }

        protected override void OnAbort()
        {
            innerChannelListener.Abort();
        }
    }
}

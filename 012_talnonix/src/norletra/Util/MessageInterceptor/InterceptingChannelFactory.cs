namespace norletra.Util.MessageInterceptor
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Client side of the interceptor: wraps each channel of the factory below it in an
    /// intercepting request or output channel.
    /// </summary>
    internal class InterceptingChannelFactory<TChannel> : ChannelFactoryBase<TChannel>
    {
        private readonly ChannelMessageInterceptor interceptor;
        private readonly IChannelFactory<TChannel> innerChannelFactory;

        public InterceptingChannelFactory(ChannelMessageInterceptor interceptor, BindingContext context)
            : base(context.Binding)
        {
            this.interceptor = interceptor;
            this.innerChannelFactory = context.BuildInnerChannelFactory<TChannel>();
        }

        public override T GetProperty<T>()
        {
            return base.GetProperty<T>() ?? innerChannelFactory.GetProperty<T>();
        }

        protected override TChannel OnCreateChannel(EndpointAddress address, Uri via)
        {
            TChannel innerChannel = innerChannelFactory.CreateChannel(address, via);
            if (typeof(TChannel) == typeof(IRequestChannel))
            {
                return (TChannel)(object)new InterceptingRequestChannel(this, interceptor, (IRequestChannel)innerChannel);
            }
            return (TChannel)(object)new InterceptingOutputChannel(this, interceptor, (IOutputChannel)innerChannel);
        }

        protected override void OnOpen(TimeSpan timeout)
        {
            innerChannelFactory.Open(timeout);
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return innerChannelFactory.BeginOpen(timeout, callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            innerChannelFactory.EndOpen(result);
        }

        /// <summary>
        /// The base closes the channels made here; the factory below is closed after them.
        /// </summary>
        protected override void OnClose(TimeSpan timeout)
        {
            base.OnClose(timeout);
            innerChannelFactory.Close(timeout);
        }

        /// <summary>
        /// Closing is done at once, so the result handed back is already complete.
        /// </summary>
        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            OnClose(timeout);
            return new CompletedAsyncResult(callback, state);
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            CompletedAsyncResult.End(result);
        }

        protected override void OnAbort()
        {
            base.OnAbort();
            innerChannelFactory.Abort();
        }
    }
}

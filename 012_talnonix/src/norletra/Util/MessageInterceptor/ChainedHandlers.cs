/*
 * Delegate shapes for a Begin/End pair whose Begin takes a timeout.
 */
namespace norletra.Util.MessageInterceptor {
    using System;

    internal delegate IAsyncResult ChainedBeginHandler(TimeSpan timeout, AsyncCallback asyncCallback, object state);
    internal delegate void ChainedEndHandler(IAsyncResult result);
}

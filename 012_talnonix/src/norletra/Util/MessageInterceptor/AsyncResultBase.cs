namespace norletra.Util.MessageInterceptor {
    using System;
    using System.Threading;

    /// <summary>
    /// Base of the async results of the interceptor library: it keeps the callback and state,
    /// completes once, and hands an exception stored at completion to the caller of End.
    /// </summary>
    internal abstract class AsyncResult : IAsyncResult
    {
        AsyncCallback callback;
        object state;
        bool completedSynchronously;
        bool endCalled;
        Exception exception;
        bool isCompleted;
        ManualResetEvent manualResetEvent;
        object thisLock = new object();

        protected AsyncResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            this.state = state;
        }

        public object AsyncState
        {
            get { return state; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get
            {
                // The event is made only when someone waits, and set at once if already complete.
                lock (thisLock)
                {
                    if (manualResetEvent == null)
                    {
                        manualResetEvent = new ManualResetEvent(isCompleted);
                    }
                }
                return manualResetEvent;
            }
        }

        public bool CompletedSynchronously
        {
            get { return completedSynchronously; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        protected void Complete(bool completedSynchronously)
        {
            Complete(completedSynchronously, null);
        }

        protected void Complete(bool completedSynchronously, Exception exception)
        {
            lock (thisLock)
            {
                if (isCompleted)
                {
                    throw new InvalidOperationException("Cannot call Complete twice.");
                }
                this.completedSynchronously = completedSynchronously;
                this.exception = exception;
                isCompleted = true;
                if (manualResetEvent != null)
                {
                    manualResetEvent.Set();
                }
            }
            if (callback != null)
            {
                callback(this);
            }
        }

        /// <summary>
        /// Waits for completion, then rethrows the stored exception, if any. Each result may be
        /// ended once, and only as the type it was created as (or a base of it).
        /// </summary>
        protected static TAsyncResult End<TAsyncResult>(IAsyncResult result)
            where TAsyncResult : AsyncResult
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }
            TAsyncResult asyncResult = result as TAsyncResult;
            if (asyncResult == null)
            {
                throw new ArgumentException("Invalid async result.", "result");
            }
            if (asyncResult.endCalled)
            {
                throw new InvalidOperationException("Async object already ended.");
            }
            asyncResult.endCalled = true;
            if (!asyncResult.isCompleted)
            {
                asyncResult.AsyncWaitHandle.WaitOne();
            }
            if (asyncResult.manualResetEvent != null)
            {
                asyncResult.manualResetEvent.Close();
            }
            if (asyncResult.exception != null)
            {
                throw asyncResult.exception;
            }
            return asyncResult;
        }
    }
}

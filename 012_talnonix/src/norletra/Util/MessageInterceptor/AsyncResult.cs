/*
 * Supplies IAsyncResult types built on AsyncResult. CompletedAsyncResult and
 * TypedCompletedAsyncResult mark themselves complete synchronously in their constructors.
 * TypedAsyncResult carries a result value that its End returns to the caller.
 */
namespace norletra.Util.MessageInterceptor {
    using System;

    internal class CompletedAsyncResult : AsyncResult
    {
       public CompletedAsyncResult(AsyncCallback callback, object state)
            : base(callback, state)
       {
          // Marks itself complete at once, flagged as synchronous; no work is left pending.
          this.Complete(true);
       }

       public static void End(IAsyncResult result)
       {
          AsyncResult.End<CompletedAsyncResult>(result);
       }
    }

    internal abstract class TypedAsyncResult<T>: AsyncResult
{

    T data;

    protected TypedAsyncResult(AsyncCallback callback, object state) :
        base(callback, state) { }

    public T Data { get { return this.data; } }

    /// <summary>
    /// Data is assigned before Complete, so the value is already in place when completion is
    /// signalled.
    /// </summary>
    protected void Complete(T data, bool completedSynchronously)
    {
        this.data = data;
        this.Complete(completedSynchronously);
    }

    public static new T End(IAsyncResult result)
    {
        TypedAsyncResult<T> self = AsyncResult.End<TypedAsyncResult<T>>(result);
        return self.Data;
    }
}

internal class TypedCompletedAsyncResult<T>: TypedAsyncResult<T>
{

    public TypedCompletedAsyncResult(T data, AsyncCallback callback, object state)
        : base(callback, state)
    {
        this.Complete(data, true);
    }

    public static new T End(IAsyncResult result)
    {
        // A null or differently typed result fails the cast and is rejected with ArgumentException
        // before the base End runs.
        TypedCompletedAsyncResult<T> completedResult = result as TypedCompletedAsyncResult<T>;
        if (completedResult == null)
        {
            throw new ArgumentException("Invalid async result.", "result");
        }
        return TypedAsyncResult<T>.End(completedResult);
    }
}
}

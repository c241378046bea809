namespace Sellaza.Epayment.DotNetExtensions
{
    using System.Threading.Tasks;

    /// <summary>
    /// Waits for asynchronous work from synchronous code.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Blocks until the task has finished and returns its result; a failure is thrown as the
        /// task's own exception, not wrapped in an AggregateException. The continuation does not
        /// come back to the caller's context, so a caller on a UI or request thread does not wait
        /// for itself.
        /// </summary>
        public static T AsyncWait<T>(this Task<T> task)
        {
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}

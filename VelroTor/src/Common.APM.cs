/*
 * Adapts a Task<TResult> to the Begin/End asynchronous pattern: ToApm returns a new task whose
 * AsyncState is the caller's state object, copies the source task's outcome into it, and only then
 * invokes the callback with that new task.
 */
namespace VelroTor
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    public static class APM
    {
        public static Task<TResult> ToApm<TResult>(this Task<TResult> task, AsyncCallback callback, object state)
        {
            var tcs = new TaskCompletionSource<TResult>(state);
            // The continuation runs on the default scheduler after the source task ends. The
            // outcome is set before the callback runs, so an End method called from the callback
            // finds the task already complete. Faults pass the inner exceptions, so they are not
            // wrapped in a second AggregateException.
            task.ContinueWith(antecedent =>
            {
                if (task.IsFaulted)
                {
                    tcs.TrySetException(task.Exception.InnerExceptions);
                }
                else if (task.IsCanceled)
                {
                    tcs.TrySetCanceled();
                }
                else
                {
                    tcs.TrySetResult(task.Result);
                }

                if (callback != null)
                {
                    callback(tcs.Task);
                }

            }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            return tcs.Task;
        }
    }
}

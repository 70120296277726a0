using System;
using System.Threading;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Common.Extensions
{
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// A task that completes once the handle is signalled.
        /// </summary>
        public static Task AsTask(this WaitHandle handle) => AsTask(handle, Timeout.InfiniteTimeSpan);

        /// <summary>
        /// A task that completes once the handle is signalled, or faults with a
        /// <see cref="TimeoutException"/> when the timeout passes first.
        /// </summary>
        public static Task AsTask(this WaitHandle handle, TimeSpan timeout)
        {
            var completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            RegisteredWaitHandle registration = null;
            registration = ThreadPool.RegisterWaitForSingleObject(handle, (_, timedOut) =>
            {
                if (timedOut)
                {
                    completionSource.TrySetException(new TimeoutException($"The wait handle was not signalled within {timeout}."));
                }
                else
                {
                    completionSource.TrySetResult(true);
                }

                registration?.Unregister(null);
            }, null, timeout, true);

            return completionSource.Task;
        }
    }
}

/*
 * Runs queued asynchronous functions one after another: under a lock, Enqueue chains each function
 * after the task from the previous call and returns the chained task.
 */
using System;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Common
{
    #region class AsyncSerialQueue

    public class AsyncSerialQueue
    {
        #region fields

        private readonly object _syncRoot = new object();

        private WeakReference<Task> _lastTask;
        #endregion

        #region methods

        public Task Enqueue(Func<Task> asyncFunction)
        {
            lock (_syncRoot)
            {
                Task task;

                if (_lastTask != null && _lastTask.TryGetTarget(out var previousTask))
                {
                    // Runs even if the previous task faulted or was canceled; Unwrap makes the
                    // result complete only when the function's own task does.
                    task = previousTask.ContinueWith(_ => asyncFunction()).Unwrap();
                }
                else
                {
                    task = asyncFunction();
                }

                _lastTask = new WeakReference<Task>(task);
                return task;
            }
        }
        #endregion
    }
    #endregion
}

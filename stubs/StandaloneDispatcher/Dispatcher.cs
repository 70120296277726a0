// Stand-in for StandaloneDispatcher's dispatcher (the package is not served): one thread of its
// own runs the queued calls in the order they were given; each call's task completes with its
// result or exception.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using StandaloneDispatcher.Interfaces;

namespace StandaloneDispatcher
{
    public class Dispatcher : IDispatcher, IDisposable
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public Dispatcher(string threadName = "StandaloneDispatcher")
        {
            _thread = new Thread(Run) { IsBackground = true, Name = threadName };
            _thread.Start();
        }

        public Task InvokeAsync(Action action)
        {
            return InvokeAsync<object>(() =>
            {
                action();
                return null;
            });
        }

        public Task<T> InvokeAsync<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (Thread.CurrentThread == _thread)
            {
                // A call made from the dispatcher's own thread runs at once instead of waiting
                // behind the call that made it.
                Execute(func, tcs);
                return tcs.Task;
            }

            try
            {
                _queue.Add(() => Execute(func, tcs));
            }
            catch (InvalidOperationException)
            {
                tcs.SetException(new ObjectDisposedException(nameof(Dispatcher)));
            }

            return tcs.Task;
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
            }
        }

        private static void Execute<T>(Func<T> func, TaskCompletionSource<T> tcs)
        {
            try
            {
                tcs.SetResult(func());
            }
            catch (Exception e)
            {
                tcs.SetException(e);
            }
        }

        private void Run()
        {
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                action();
            }
        }
    }
}

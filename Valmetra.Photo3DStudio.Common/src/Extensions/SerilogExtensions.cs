/*
 * Nested suppressions share one counter, guarded by one lock. The first suppression saves the
 * global logger and swaps in a silent one. The saved logger comes back only when the last
 * outstanding suppression is disposed.
 */
using System;
using Serilog;
using Serilog.Core;

namespace Valmetra.Photo3DStudio.Common.Extensions
{
    public static class SerilogExtensions
    {
        private static readonly object SyncRoot = new object();
        private static int _suppressionsCount;
        private static ILogger _suppressedLogger;

        /// <summary>
        /// Mutes the global Serilog logger until the returned object is disposed.
        /// </summary>
        public static IDisposable SuppressLogging()
        {
            lock (SyncRoot)
            {
                // Example: two calls raise the count to 2; disposing one handle leaves logging
                // off, and disposing the other restores it.
                if (_suppressionsCount++ == 0)
                {
                    _suppressedLogger = Log.Logger;
                    Log.Logger = Logger.None;
                }
            }

            return new Suppression();
        }

        private sealed class Suppression : IDisposable
        {
            private bool _isDisposed;

            public void Dispose()
            {
                lock (SyncRoot)
                {
                    // A handle counts down only once, however often it is disposed.
                    if (_isDisposed)
                    {
                        return;
                    }

                    _isDisposed = true;
                    if (--_suppressionsCount == 0)
                    {
                        Log.Logger = _suppressedLogger;
                    }
                }
            }
        }
    }
}

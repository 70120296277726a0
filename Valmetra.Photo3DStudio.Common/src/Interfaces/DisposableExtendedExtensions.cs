/*
 * Helpers for disposable objects: a check that throws when the object is disposed,
 * information-level log lines around disposal, and a disposal that logs its exceptions.
 */
using System;
using Serilog;

namespace Valmetra.Photo3DStudio.Common.Interfaces
{
    public static class DisposableExtendedExtensions
    {
        public static void ThrowIfDisposed(this IDisposableExtended disposable)
        {
            if (disposable.IsDisposed)
            {
                // The exception is named by the object's ToString().
                throw new ObjectDisposedException(disposable.ToString());
            }
        }

        public static void LogStartDisposing(this IDisposable disposable)
        {
            Log.Information("Disposing {Object}", disposable);
        }

        public static void LogFinishedDisposing(this IDisposable disposable)
        {
            Log.Information("Disposed {Object}", disposable);
        }

        /// <summary>
        /// Disposes the object and logs an exception from its disposal instead of throwing it.
        /// </summary>
        public static void DisposeLogErrors(this IDisposable disposable)
        {
            try
            {
                disposable.Dispose();
            }
            catch (Exception ex)
            {
                // Catches every exception type, so a caller disposing many objects in a row
                // reaches all of them.
                Log.Error(ex, "Error while disposing {Object}", disposable);
            }
        }
    }
}

/*
 * Caches watermark images by path, loading each file lazily on first use and logging disk reads. A
 * long-running loop wakes every CleanupPeriod and evicts entries whose access stopwatch exceeds
 * LastAccessPeriod. Dispose stops the loop and then evicts everything.
 */
using Valmetra.Photo3DStudio.Services.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace Valmetra.Photo3DStudio.Services
{
    public class WatermarkCacheService : IWatermarkCacheService, IDisposable
    {
        private readonly ConcurrentDictionary<string, WatermarkImageCacheEntry> _entries;
        private readonly CancellationTokenSource _cancellationTokenSource;
        public TimeSpan CleanupPeriod { get; set; } = TimeSpan.FromSeconds(60);
        public TimeSpan LastAccessPeriod { get; set; } = TimeSpan.FromSeconds(300);

        public WatermarkCacheService()
        {
            _entries = new ConcurrentDictionary<string, WatermarkImageCacheEntry>();
            _cancellationTokenSource = new CancellationTokenSource();

            RunCleanupTask();
        }

        public WatermarkImageCacheEntry GetWatermark(string path)
        {
            // GetOrAdd may run the factory more than once under contention, but only one entry is
            // stored; the file itself is read later, when the Lazy value is first requested.
            return _entries.GetOrAdd(path, k =>
            {
                return CreateValue(path);
            });
        }

        private WatermarkImageCacheEntry CreateValue(string path)
        {
            return new WatermarkImageCacheEntry(
                new Lazy<OpenCvSharp.Mat>(() => LoadMat(path), LazyThreadSafetyMode.PublicationOnly));
        }

        private OpenCvSharp.Mat LoadMat(string path)
        {
            var mat = new OpenCvSharp.Mat(path, OpenCvSharp.ImreadModes.Unchanged);
            // An unreadable or missing file yields an empty Mat with zero dimensions rather than
            // an exception.
            if (mat.Dims == 0)
            {
                throw new InvalidOperationException("Can't read watermark file");
            }

            Log.Information("Watermark file {Watermark} loaded from disk", path);

            return mat;
        }

        public void Dispose()
        {
            _cancellationTokenSource.Cancel();

            Cleanup(true);
        }

        private void RunCleanupTask()
        {
            _ = Task.Factory.StartNew(async () =>
            {
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    // The delay takes no token, so cancellation is noticed only after the current
                    // wait ends.
                    await Task.Delay(CleanupPeriod).ConfigureAwait(false);
                    
                    Cleanup(false);
                }
            }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void Cleanup(bool forced)
        {
            // ToArray takes a snapshot before entries are removed. With the defaults, an idle
            // entry is checked every 60 s and can survive up to about 360 s.
            var toRemove = _entries
                .Where(e => forced || e.Value.LastAccessStopwatch.Elapsed > LastAccessPeriod)
                .ToArray();

            foreach (var entry in toRemove)
            {
                entry.Value.Dispose();

                _entries.TryRemove(entry.Key, out var removedValue);

                // Logged only when this call actually removed the entry.
                if (removedValue != null)
                {
                    Log.Information("Watermark cache entry {Watermark} removed", entry.Key);
                }
            }
        }
    }
}

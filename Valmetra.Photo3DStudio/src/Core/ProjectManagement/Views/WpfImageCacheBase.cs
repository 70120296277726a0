/*
 * Thread-safe cache of per-image loading entries, keyed by project location, image id and a
 * postfix from the subclass. Subclasses create the entries and choose the file names. GetValue
 * returns the cached entry, or creates one, and marks it loaded; LoadBitmap reads the image file
 * into a frozen bitmap. A timer started in the constructor periodically removes entries not marked
 * loaded once they have gone unread too long or the cache is full. Removing an entry raises its
 * Invalidated event.
 */
using System.Collections.Concurrent;
using System.Windows.Media.Imaging;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using Valmetra.Photo3DStudio.Common;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

    using Serilog;

    public abstract class WpfImageCacheBase<TContent> : IDisposable
    {
        public int MaxCachedEntriesCount { get; set; } = 250;
        public TimeSpan CleanupPeriod { get; set; } = TimeSpan.FromSeconds(2);
        public TimeSpan ImageMaxUnloadedTime { get; set; } = TimeSpan.FromSeconds(30);

        protected abstract string KeyPostfix { get; }

        readonly IProjectsLocationProviderService _projectsLocationProviderService;
        readonly ConcurrentDictionary<string, WpfImageCacheEntryBase<TContent>> _entries;
        readonly Timer _cleanupTimer;

        protected WpfImageCacheBase(IProjectsLocationProviderService projectsLocationProviderService)
        {
            _projectsLocationProviderService = projectsLocationProviderService;
            _entries = new ConcurrentDictionary<string, WpfImageCacheEntryBase<TContent>>();
            // The timer uses the CleanupPeriod value from construction, 2 seconds by default;
            // setting the property later does not change the timer, and Cleanup runs on a
            // thread-pool thread.
            _cleanupTimer = new Timer(_ => Cleanup(), null, CleanupPeriod, CleanupPeriod);
        }

        protected abstract WpfImageCacheEntryBase<TContent> CreateValue(PhotoSetImage image);
        protected abstract string GetFileNameForImage(PhotoSetImage image);

        static BitmapSource LoadBitmap(Stream stream)
        {
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = stream;
            // OnLoad decodes the whole stream during EndInit, so the caller may dispose the stream
            // afterwards; Freeze makes the bitmap usable from other threads.
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.EndInit();
            bi.Freeze();

            return bi;
        }

        public WpfImageCacheEntryBase<TContent> GetValue(PhotoSetImage image)
        {
            // Under concurrent calls for the same key, GetOrAdd may run CreateValue more than
            // once, but only one entry is stored and returned.
            var entry = _entries.GetOrAdd(GetKey(image), k =>
            {
                return CreateValue(image);
            });

            // Set on every read, including reads that find an existing entry.
            entry.IsLoaded = true;

            return entry;
        }

        public void InvalidateEntry(PhotoSetImage image)
        {
            InvalidateEntry(GetKey(image));
        }

        public void InvalidateEntry(string key)
        {
            // Removing an absent key leaves entry null, so no event is raised.
            _entries.TryRemove(key, out var entry);
            entry?.OnInvalidated();
        }

        public void Dispose()
        {
            _cleanupTimer?.Dispose();
        }

        protected string GetKey(PhotoSetImage image)
        {
            // For example, image Id 7 in a project at location L with postfix P gives the key
            // "L_7_P".
            return $"{image.PhotoSet.Project.Location}_{image.Id}_{KeyPostfix}";
        }

        protected BitmapSource LoadBitmap(PhotoSetImage image)
        {
            Log.Debug("Loading image with key {Key} into cache", GetKey(image));

            var path = GetFileNameForImage(image);
            var file = _projectsLocationProviderService.GetProjectFile(image.PhotoSet.Project.Location, path);

            var fullName = file.FullName;
            // If the file is missing, the path is retried with its "_current" substring replaced
            // by "_original"; if that file is also missing, OpenRead throws.
            if (!File.Exists(fullName))
            {
                fullName = fullName.Replace("_current", "_original");
            }

            using var stream = File.OpenRead(fullName);
            return LoadBitmap(stream);
        }

        void Cleanup()
        {
            foreach (var x in _entries)
            {
                // Count is read again for each entry, so removals during the pass lower it. With
                // 251 entries and five recent unloaded ones, two are removed, the count drops to
                // 249, and the other three stay unless they are older than ImageMaxUnloadedTime.
                if (x.Value.IsLoaded==false && (
                    x.Value.LastAccessStopwatch.Elapsed > ImageMaxUnloadedTime || _entries.Count >= MaxCachedEntriesCount))
                {
                    InvalidateEntry(x.Key);
                }
            }
        }
    }

    /// <summary>
    /// Cached item holding the loading task for one image, together with the access time and loaded
    /// state that the cache's cleanup reads.
    /// </summary>
    public class WpfImageCacheEntryBase<TContent>
    {
        public readonly PhotoSetImage PhotoSetImage;
        public event TypedEventHandler<WpfImageCacheEntryBase<TContent>> Invalidated;

        public Stopwatch LastAccessStopwatch { get; }
        public bool IsLoaded { get; set; }

        public Task<TContent> ImageLoadingTask
        {
            get
            {
                // Reading the task counts as an access and resets the idle time that cleanup
                // compares with ImageMaxUnloadedTime.
                LastAccessStopwatch.Restart();
                return _imageLoadingTask;
            }
        }

        protected readonly string CacheKey;
        readonly Task<TContent> _imageLoadingTask;

        protected WpfImageCacheEntryBase(Task<TContent> imageLoadingTask, string cacheKey, PhotoSetImage photoSetImage)
        {
            LastAccessStopwatch = new Stopwatch();
            LastAccessStopwatch.Start();
            _imageLoadingTask = imageLoadingTask;
            CacheKey = cacheKey;
            PhotoSetImage = photoSetImage;
            // New entries start as loaded, so cleanup leaves them alone until IsLoaded is cleared.
            IsLoaded = true;
        }

        internal void OnInvalidated()
        {
            Log.Debug("Image cache entry with {Key} is invalidated", CacheKey);
            // Raised by the cache after the entry has been removed from it.
            Invalidated?.Invoke(this);
        }
    }
}

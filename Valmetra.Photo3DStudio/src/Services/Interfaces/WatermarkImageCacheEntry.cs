using System;
using System.Diagnostics;
using OpenCvSharp;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    /// <summary>
    /// A watermark image loaded on first use; each access restarts the idle time the cache cleans up by.
    /// </summary>
    public sealed class WatermarkImageCacheEntry : IDisposable
    {
        private readonly Lazy<Mat> _image;

        public WatermarkImageCacheEntry(Lazy<Mat> image)
        {
            _image = image;
        }

        public Stopwatch LastAccessStopwatch { get; } = Stopwatch.StartNew();

        public Mat Image
        {
            get
            {
                LastAccessStopwatch.Restart();
                return _image.Value;
            }
        }

        public void Dispose()
        {
            if (_image.IsValueCreated)
            {
                _image.Value.Dispose();
            }
        }
    }
}

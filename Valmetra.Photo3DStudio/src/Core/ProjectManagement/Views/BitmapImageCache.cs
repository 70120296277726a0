/*
 * Caches preview bitmaps of photo set images, loaded from each image's current preview file on a
 * worker task, and lets one image at a time have its preview replaced by an in-memory OpenCV
 * matrix. OverridePreviewForImage stores the override and invalidates the affected entries. When
 * the base cache creates an entry through CreateValue, the override is served as an already
 * completed task. ClearPreviewOverride drops the override and invalidates that image so its entry
 * goes back to the file.
 */
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Views
{
    public class BitmapImageCache : WpfImageCacheBase<BitmapSource>
    {
        public BitmapImageCache(IProjectsLocationProviderService projectsLocationProviderService) : base(projectsLocationProviderService)
        {
        }

        protected override string KeyPostfix => "preview";

        /// <summary>
        /// At most one image is overridden at a time; this holds the reference it is compared
        /// against, and the next field holds its bitmap.
        /// </summary>
        private PhotoSetImage _overriddenPreviewImage;
        private BitmapSource _overriddenPreviewImageValue;

        public void OverridePreviewForImage(PhotoSetImage image, Mat preview)
        {
            var old = _overriddenPreviewImage;
            _overriddenPreviewImage = image;
            var bitmap = preview.ToBitmapSource();
            // Freezing makes the bitmap usable from threads other than the one that created it, as
            // loaded entries are.
            bitmap.Freeze();
            _overriddenPreviewImageValue = bitmap;
            // The old image is invalidated only when it differs from the new one, since the new
            // image is invalidated just below anyway.
            if (old != null && old != image)
            {
                InvalidateEntry(old);
            }
            InvalidateEntry(image);
        }

        public void ClearPreviewOverride()
        {
            // With no override there is nothing to invalidate.
            if (_overriddenPreviewImage == null)
            {
                return;
            }

            // The fields are cleared before invalidating, so any entry recreated for this image
            // loads from file instead of the stale override.
            var old = _overriddenPreviewImage;
            _overriddenPreviewImage = null;
            _overriddenPreviewImageValue = null;
            InvalidateEntry(old);
        }

        protected override WpfImageCacheEntryBase<BitmapSource> CreateValue(PhotoSetImage image)
        {
            // Reference comparison: only the exact PhotoSetImage instance passed to
            // OverridePreviewForImage gets the override.
            if (image == _overriddenPreviewImage)
            {
                return new BitmapImageCacheEntry(Task.FromResult(_overriddenPreviewImageValue), GetKey(image), image);
            }

            return new BitmapImageCacheEntry(Task.Run(() => LoadBitmap(image)), GetKey(image), image);

        }

        protected override string GetFileNameForImage(PhotoSetImage image)
        {
            return image.CurrentPreviewFileName;
        }

        private class BitmapImageCacheEntry : WpfImageCacheEntryBase<BitmapSource>
        {
            public BitmapImageCacheEntry(Task<BitmapSource> imageLoadingTask, string cacheKey, PhotoSetImage photoSetImage) : base(imageLoadingTask, cacheKey, photoSetImage)
            {
            }
        }
    }
}

using System.Windows.Controls;
using System.Windows.Media.Imaging;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Views;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

namespace Valmetra.Photo3DStudio.Services
{
    /// <summary>
    /// Previews and thumbnails of photo set images, cached. An entry is dropped when the project
    /// files watcher reports its file changed or deleted ("&lt;id&gt;_preview_current.png" drops the
    /// preview of image &lt;id&gt;), so views reload it after the previews were made again.
    /// </summary>
    internal class PhotoSetPreviewManagerService : IPhotoSetPreviewManagerService
    {
        private readonly BitmapImageCache _previewCache;
        private readonly WpfImageCache _thumbnailCache;

        public PhotoSetPreviewManagerService(IProjectsLocationProviderService projectsLocationProviderService,
            IProjectFilesWatcherService projectFilesWatcherService)
        {
            _previewCache = new BitmapImageCache(projectsLocationProviderService);
            _thumbnailCache = new WpfImageCache(projectsLocationProviderService);

            projectFilesWatcherService.ProjectFileChanged += OnProjectFileChanged;
            projectFilesWatcherService.ProjectFileDeleted += OnProjectFileChanged;
        }

        public WpfImageCacheEntryBase<BitmapSource> GetPreview(PhotoSetImage image) => _previewCache.GetValue(image);

        public WpfImageCacheEntryBase<Image> GetThumbnail(PhotoSetImage image) => _thumbnailCache.GetValue(image);

        public void OverridePreviewForImage(PhotoSetImage image, Mat preview) => _previewCache.OverridePreviewForImage(image, preview);

        public void ClearPreviewOverride() => _previewCache.ClearPreviewOverride();

        private void OnProjectFileChanged(IProjectFilesWatcherService sender, ProjectFileChangedEventArgs args)
        {
            // The cache keys are "<project location>_<image id>_preview" and "..._thumbnail".
            var parts = args.FileName.Split('_');
            if (parts.Length != 3)
            {
                return;
            }

            var key = $"{args.ProjectLocation}_{parts[0]}_{parts[1]}";
            if (parts[1] == "preview")
            {
                _previewCache.InvalidateEntry(key);
            }
            else if (parts[1] == "thumbnail")
            {
                _thumbnailCache.InvalidateEntry(key);
            }
        }
    }
}

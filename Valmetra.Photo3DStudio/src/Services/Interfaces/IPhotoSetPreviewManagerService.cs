/*
 * Contract for cached WPF previews and thumbnails of photo set images, returned as cache entries,
 * plus a Mat that can override an image's preview until the override is cleared.
 */
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Views;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IPhotoSetPreviewManagerService
    {
        WpfImageCacheEntryBase<BitmapSource> GetPreview(PhotoSetImage image);

        WpfImageCacheEntryBase<Image> GetThumbnail(PhotoSetImage image);

        void OverridePreviewForImage(PhotoSetImage image, Mat preview);

        void ClearPreviewOverride();
    }
}

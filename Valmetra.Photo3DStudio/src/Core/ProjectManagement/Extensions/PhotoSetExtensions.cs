using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using OpenCvSharp;
using System;
using System.Linq;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Extensions
{
    public static class PhotoSetExtensions
    {
        /// <summary>
        /// Gets the processed image size. Assumptions: Single Image Filter Size/Value/Ratio, first PhotoSetRow is sufficient (no per-row processing)
        /// </summary>
        /// <param name="photoSet"></param>
        /// <returns></returns>
        public static Size GetProcessedImageSize(this PhotoSet photoSet)
        {
            // Both Rows and the first row's Images may be null or empty; any of these cases yields
            // a null image and therefore a zero size.
            var firstPhotoSetImageInFirstPhotoSetRow =
                photoSet.Rows?.Count > 0 ? photoSet.Rows?[0].Images?.FirstOrDefault() : default;
            if (firstPhotoSetImageInFirstPhotoSetRow is null)
                return new Size(0, 0);

            //ASSUMPTION: Only one crop filter considered for determining size
            CropFilter cropFilter = firstPhotoSetImageInFirstPhotoSetRow.PhotoSet.Project.ImageFilters
                .OfType<CropFilter>()
                .LastOrDefault();

            // The last CropFilter in the list wins. Without one, the size captured at creation is
            // used, for example 6000x4000.
            var expectedSize = cropFilter != null
                ? cropFilter.CropRectAbsolute.Size
                : new Size(firstPhotoSetImageInFirstPhotoSetRow.ResolutionX,
                    firstPhotoSetImageInFirstPhotoSetRow.ResolutionY);

            //Respect possible rotation for image size calculation
            if (firstPhotoSetImageInFirstPhotoSetRow.Rotation == PhotoSetImageRotation.Rotate90 ||
                firstPhotoSetImageInFirstPhotoSetRow.Rotation == PhotoSetImageRotation.Rotate270)
            {
                // A copy is taken before the swap because Size is a struct whose Width is
                // overwritten first. Rotating 6000x4000 by 90 or 270 degrees gives 4000x6000; 0 or
                // 180 leaves it unchanged.
                var exSize = expectedSize;
                expectedSize.Width = exSize.Height;
                expectedSize.Height = exSize.Width;
            }

            return expectedSize;
        }
    }
}

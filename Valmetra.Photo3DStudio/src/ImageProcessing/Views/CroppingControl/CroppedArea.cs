/*
 * Holds a crop rectangle in pixel coordinates together with the size of the image it was taken
 * from, and the same rectangle as fractions of that size.
 */
using OpenCvSharp;

namespace Valmetra.Photo3DStudio.ImageProcessing.Views.CroppingControl
{
    public class CroppedArea
    {
        public readonly OpenCvSharp.Size OriginalSize;
        public readonly OpenCvSharp.Rect CropRectAbsolute;
        public readonly Rect2d CropRectRelative;

        public CroppedArea(OpenCvSharp.Size originalSize, OpenCvSharp.Rect cropRectAbsolute)
        {
            this.OriginalSize = originalSize;
            this.CropRectAbsolute = cropRectAbsolute;
            // Each coordinate is divided by the matching image dimension, so a 2000x1000 image
            // cropped at X=500, Y=250, W=1000, H=500 yields (0.25, 0.25, 0.5, 0.5).
            this.CropRectRelative = new Rect2d(
                new Point2d((double) cropRectAbsolute.X / originalSize.Width, (double) cropRectAbsolute.Y / originalSize.Height),
                new OpenCvSharp.Size2d((double) cropRectAbsolute.Width / originalSize.Width, (double) cropRectAbsolute.Height / originalSize.Height));
        }
    }
}

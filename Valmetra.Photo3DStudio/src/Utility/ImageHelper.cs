using System;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

namespace Valmetra.Photo3DStudio.Utility
{
    public static class ImageHelper
    {
        /// <summary>
        /// Rotates the image clockwise by the given step, then flips it upside down if asked, in place.
        /// </summary>
        public static void RotateFlip(this Mat mat, PhotoSetImageRotation rotation, bool flipVertically)
        {
            switch (rotation)
            {
                case PhotoSetImageRotation.Rotate90:
                    Cv2.Rotate(mat, mat, RotateFlags.Rotate90Clockwise);
                    break;
                case PhotoSetImageRotation.Rotate180:
                    Cv2.Rotate(mat, mat, RotateFlags.Rotate180);
                    break;
                case PhotoSetImageRotation.Rotate270:
                    Cv2.Rotate(mat, mat, RotateFlags.Rotate90Counterclockwise);
                    break;
            }

            if (flipVertically)
            {
                Cv2.Flip(mat, mat, FlipMode.X);
            }
        }

        /// <summary>
        /// A copy scaled down, keeping its aspect ratio, to fit within the given size; a smaller image is copied as it is.
        /// </summary>
        public static Mat GetResizedImageFitMaxSize(Mat mat, int maxWidth, int maxHeight, InterpolationFlags interpolation = InterpolationFlags.Area)
        {
            var scale = Math.Min(1d, Math.Min((double)maxWidth / mat.Width, (double)maxHeight / mat.Height));
            if (scale >= 1d)
            {
                return mat.Clone();
            }

            var size = new Size(Math.Max(1, (int)Math.Round(mat.Width * scale)), Math.Max(1, (int)Math.Round(mat.Height * scale)));
            return mat.Resize(size, 0, 0, interpolation);
        }

        /// <summary>
        /// An image of exactly the given size holding the source scaled to fit, keeping its aspect
        /// ratio, centred on black.
        /// </summary>
        public static Mat GetResizedImageKeepAspectRatio(this Mat mat, int width, int height, InterpolationFlags interpolation = InterpolationFlags.Area)
        {
            var scale = Math.Min((double)width / mat.Width, (double)height / mat.Height);
            var scaledWidth = Math.Clamp((int)Math.Round(mat.Width * scale), 1, width);
            var scaledHeight = Math.Clamp((int)Math.Round(mat.Height * scale), 1, height);

            var result = new Mat(height, width, mat.Type(), Scalar.All(0));
            using var scaled = mat.Resize(new Size(scaledWidth, scaledHeight), 0, 0, interpolation);
            using var target = result[new Rect((width - scaledWidth) / 2, (height - scaledHeight) / 2, scaledWidth, scaledHeight)];
            scaled.CopyTo(target);
            return result;
        }

        /// <summary>
        /// The channel histograms of a BGR image.
        /// </summary>
        public static Histograms GetHistograms(Mat mat)
        {
            float[] GetHistogram(int channel)
            {
                using var histogram = new Mat();
                Cv2.CalcHist(new[] { mat }, new[] { channel }, null, histogram, 1, new[] { 256 }, new[] { new Rangef(0, 256) });
                histogram.GetArray(out float[] values);
                return values;
            }

            return new Histograms(GetHistogram(2), GetHistogram(1), GetHistogram(0));
        }
    }
}

/*
 * Blends a watermark image into 8-bit three-channel images. The size comes from Scale, shrunk if
 * needed so it fits inside the image, and the top-left corner comes from Position, or from Left
 * and Top. Each covered pixel is then mixed with the watermark using a per-pixel alpha. The
 * watermark bitmap is fetched by WatermarkPath from a cache service that the constructor resolves.
 * Called through FilterBase.ApplyInPlace, src and dst are the same Mat.
 */
using System;
using System.Collections.Generic;

using Catel.Data;
using Catel.IoC;

using OpenCvSharp;

using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models
{
    /// <summary>
    /// Draws the watermark image over each image: Scale is its width as a fraction of the image
    /// width, Opacity its strength (times its own alpha channel, if it has one), and Left and Top
    /// the fractions of the image size where its top-left corner goes when Position is Custom.
    /// </summary>
    public class WatermarkFilter : FilterBase
    {
        /// <summary>
        /// Resolved in the parameterless constructor, so the filter needs no arguments to be
        /// created.
        /// </summary>
        private readonly IWatermarkCacheService _watermarkCacheService;

        public WatermarkFilter()
        {
            _watermarkCacheService = this.GetDependencyResolver().Resolve<IWatermarkCacheService>();
        }

        public override bool HasSettings => true;

        public override bool AffectsImages => true;

        public string WatermarkPath
        {
            get { return GetValue<string>(WatermarkPathProperty); }
            set { SetValue(WatermarkPathProperty, value); }
        }

        public static readonly PropertyData WatermarkPathProperty = RegisterProperty(nameof(WatermarkPath), typeof(string));

        public WatermarkPosition Position
        {
            get { return GetValue<WatermarkPosition>(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// The default is BottomRight. Left and Top (default 0) are used only by Custom.
        /// </summary>
        public static readonly PropertyData PositionProperty = RegisterProperty(nameof(Position), typeof(WatermarkPosition), WatermarkPosition.BottomRight);

        public double Left
        {
            get { return GetValue<double>(LeftProperty); }
            set { SetValue(LeftProperty, value); }
        }

        public static readonly PropertyData LeftProperty = RegisterProperty(nameof(Left), typeof(double), 0d);

        public double Top
        {
            get { return GetValue<double>(TopProperty); }
            set { SetValue(TopProperty, value); }
        }

        public static readonly PropertyData TopProperty = RegisterProperty(nameof(Top), typeof(double), 0d);

        public double Scale
        {
            get { return GetValue<double>(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public static readonly PropertyData ScaleProperty = RegisterProperty(nameof(Scale), typeof(double), 0.2);

        public double Opacity
        {
            get { return GetValue<double>(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public static readonly PropertyData OpacityProperty = RegisterProperty(nameof(Opacity), typeof(double), 0.5);

        /// <summary>
        /// Any other type, such as grayscale or BGRA, makes ApplyInPlace throw
        /// NotSupportedException.
        /// </summary>
        public override IEnumerable<MatType> SupportedMatTypes { get; } = new[] { MatType.CV_8UC3 };

        /// <summary>
        /// A watermark file must be chosen.
        /// </summary>
        public override bool ValidateSettings()
        {
            return !string.IsNullOrEmpty(WatermarkPath);
        }

        protected override void ProcessFilter(Mat src, Mat dst)
        {
            // When the Mats differ, the image is copied first so the blend below works on dst.
            if (src != dst)
            {
                src.CopyTo(dst);
            }

            var watermark = _watermarkCacheService.GetWatermark(WatermarkPath).Image;

            // The watermark keeps its aspect ratio and never gets larger than the image.
            var width = Math.Min(dst.Width, Math.Max(1, (int)Math.Round(dst.Width * Scale)));
            // The height follows the watermark's aspect ratio. On a 1000x800 image with Scale 0.2,
            // a 400x100 watermark becomes 200x50. A 100x800 watermark would be 1600 high, so it is
            // shrunk to 100x800.
            var height = Math.Max(1, (int)Math.Round((double)watermark.Height * width / watermark.Width));
            if (height > dst.Height)
            {
                width = Math.Max(1, (int)Math.Round((double)width * dst.Height / height));
                height = dst.Height;
            }

            // Custom, and any other value, turns Left and Top into pixels: Left 0.5 on a
            // 1000-pixel-wide image gives x = 500.
            var (x, y) = Position switch
            {
                WatermarkPosition.TopLeft => (0, 0),
                WatermarkPosition.TopRight => (dst.Width - width, 0),
                WatermarkPosition.Center => ((dst.Width - width) / 2, (dst.Height - height) / 2),
                WatermarkPosition.BottomLeft => (0, dst.Height - height),
                WatermarkPosition.BottomRight => (dst.Width - width, dst.Height - height),
                _ => ((int)Math.Round(dst.Width * Left), (int)Math.Round(dst.Height * Top)),
            };
            // Keeps the rectangle inside the image: x = 900 with a width of 200 on a 1000-pixel
            // image becomes 800. The upper bound is never negative because the size has already
            // been limited.
            x = Math.Clamp(x, 0, dst.Width - width);
            y = Math.Clamp(y, 0, dst.Height - height);

            using var resized = watermark.Resize(new Size(width, height), 0, 0, InterpolationFlags.Area);
            using var color = new Mat();
            using var alpha = new Mat();
            // A 4-channel watermark gives its alpha times Opacity/255, so a pixel with alpha 255
            // and Opacity 0.5 gets 0.5. A grayscale watermark is expanded to BGR. Any other
            // watermark is copied as it is.
            switch (resized.Channels())
            {
                case 4:
                    Cv2.CvtColor(resized, color, ColorConversionCodes.BGRA2BGR);
                    using (var alphaChannel = resized.ExtractChannel(3))
                    {
                        alphaChannel.ConvertTo(alpha, MatType.CV_32F, Opacity / 255.0);
                    }
                    break;
                case 1:
                    Cv2.CvtColor(resized, color, ColorConversionCodes.GRAY2BGR);
                    break;
                default:
                    resized.CopyTo(color);
                    break;
            }

            // Without an alpha channel, every pixel uses Opacity.
            if (alpha.Empty())
            {
                using var uniformAlpha = new Mat(height, width, MatType.CV_32F, Scalar.All(Opacity));
                uniformAlpha.CopyTo(alpha);
            }

            // Each covered pixel becomes pixel + (watermark - pixel) × alpha.
            using var area = dst[new Rect(x, y, width, height)];
            using var areaF = new Mat();
            using var colorF = new Mat();
            using var alpha3 = new Mat();
            // Float keeps negative differences: a pixel of 200, a watermark value of 100 and alpha
            // 0.5 give 200 + (−100 × 0.5) = 150. In 8-bit arithmetic, the difference would
            // saturate to 0.
            area.ConvertTo(areaF, MatType.CV_32FC3);
            color.ConvertTo(colorF, MatType.CV_32FC3);
            // Alpha is repeated per channel, so Multiply scales B, G and R element by element.
            Cv2.Merge(new[] { alpha, alpha, alpha }, alpha3);
            Cv2.Subtract(colorF, areaF, colorF);
            Cv2.Multiply(colorF, alpha3, colorF);
            Cv2.Add(areaF, colorF, areaF);
            // area is a region of dst that shares its pixels, so converting back to 8-bit
            // (saturating) writes the result into the image.
            areaF.ConvertTo(area, MatType.CV_8UC3);
        }
    }
}

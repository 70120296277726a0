/*
 * Crops 8-bit three-channel images to a rectangle and copies that region into dst. When the source
 * has exactly OriginalImageSize, the stored absolute rectangle is used. For any other size, the
 * relative rectangle, given as fractions of width and height, is scaled to the source, so the same
 * crop applies to resized copies.
 */
using System;
using System.Collections.Generic;

using Catel.Data;

using OpenCvSharp;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models
{
    public class CropFilter : FilterBase
    {
        public override bool HasSettings => true;

        public override bool AffectsImages => true;

        public Size OriginalImageSize
        {
            get { return GetValue<Size>(OriginalImageSizeProperty); }
            set { SetValue(OriginalImageSizeProperty, value); }
        }

        public static readonly PropertyData OriginalImageSizeProperty = RegisterProperty(nameof(OriginalImageSize), typeof(Size));

        public Rect CropRectAbsolute
        {
            get { return GetValue<Rect>(CropRectAbsoluteProperty); }
            set { SetValue(CropRectAbsoluteProperty, value); }
        }

        public static readonly PropertyData CropRectAbsoluteProperty = RegisterProperty(nameof(CropRectAbsolute), typeof(Rect));

        public Rect2d CropRectRelative
        {
            get { return GetValue<Rect2d>(CropRectRelativeProperty); }
            set { SetValue(CropRectRelativeProperty, value); }
        }

        public static readonly PropertyData CropRectRelativeProperty = RegisterProperty(nameof(CropRectRelative), typeof(Rect2d));

        protected override void ProcessFilter(Mat src, Mat dst)
        {
            // Example: relative (0.1, 0.2, 0.5, 0.5) on an 800×600 source gives Rect(80, 120, 400,
            // 300). Each coordinate is rounded on its own, so the edges may shift by a pixel.
            var rect = src.Size() == OriginalImageSize ? CropRectAbsolute : new Rect(new Point(Math.Round(CropRectRelative.TopLeft.X * src.Width), Math.Round(CropRectRelative.TopLeft.Y * src.Height)), new Size(Math.Round(CropRectRelative.Width * src.Width), Math.Round(CropRectRelative.Height * src.Height)));
            // SubMat is a view on the source pixels. CopyTo gives dst its own data before the view
            // is disposed.
            using (var croppedMat = src.SubMat(rect))
            {
                croppedMat.CopyTo(dst);
            }
        }

        /// <summary>
        /// Only the absolute rectangle is checked: both sides must be at least 10 pixels.
        /// </summary>
        public override bool ValidateSettings()
        {
            return CropRectAbsolute.Height >= 10 && CropRectAbsolute.Width >= 10;
        }

        public override IEnumerable<MatType> SupportedMatTypes { get; } = new[] { MatType.CV_8UC3 };
    }
}

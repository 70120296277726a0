/*
 * Adjusts brightness and contrast of 8-bit three-channel images linearly: each channel value is
 * multiplied by ContrastChange, then BrightnessChange is added, and the result goes into dst. Both
 * settings are Catel-registered properties. The constructor sets contrast to 1.0, so a new filter
 * with brightness 0 leaves pixels unchanged.
 */
using System.Collections.Generic;

using Catel.Data;

using OpenCvSharp;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models
{
    public class BrightnessContrastFilter : FilterBase
    {
        public override bool HasSettings => true;

        public override bool AffectsImages => true;

        public int BrightnessChange
        {
            get { return GetValue<int>(BrightnessChangeProperty); }
            set { SetValue(BrightnessChangeProperty, value); }
        }

        public static readonly PropertyData BrightnessChangeProperty = RegisterProperty(nameof(BrightnessChange), typeof(int));

        public double ContrastChange
        {
            get { return GetValue<double>(ContrastChangeProperty); }
            set { SetValue(ContrastChangeProperty, value); }
        }

        public static readonly PropertyData ContrastChangeProperty = RegisterProperty(nameof(ContrastChange), typeof(double));

        protected override void ProcessFilter(Mat src, Mat dst)
        {
            // OpenCV saturates 8-bit results, so 200 × 1.5 = 300 is stored as 255. The brightness
            // addition then works on the already clamped values.
            Cv2.Multiply(src, InputArray.Create(new Scalar(ContrastChange, ContrastChange, ContrastChange)), dst);
            // Adding to dst in place is fine because dst already holds the multiplied image. A
            // negative BrightnessChange darkens, and results below 0 clamp to 0.
            Cv2.Add(dst, InputArray.Create(new Scalar(BrightnessChange, BrightnessChange, BrightnessChange)), dst);
        }

        public override IEnumerable<MatType> SupportedMatTypes { get; } = new[] { MatType.CV_8UC3 };

        public BrightnessContrastFilter()
        {
            ContrastChange = 1.0;
        }
    }
}

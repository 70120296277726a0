/*
 * Sharpens an image by subtracting a scaled Laplacian edge map from it, with the strength taken
 * from the adjustable SharpeningChange setting. The arithmetic runs in 32-bit float, so negative
 * and large values survive until the final conversion.
 */
using Catel.Data;

using OpenCvSharp;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;

public class SharpeningFilter : FilterBase
{
    #region Properties
    public double SharpeningChange
    {
        get => GetValue<double>(SharpeningChangeProperty);
        set => SetValue(SharpeningChangeProperty, value);
    }

    public static readonly PropertyData SharpeningChangeProperty = RegisterProperty(nameof(SharpeningChange), typeof(double), null);
    #endregion

    public override bool HasSettings => true;

    public override bool AffectsImages => true;

    protected override void ProcessFilter(Mat src, Mat dst)
    {
        using var convertedMat = new Mat();
        using var convertedHighPass = new Mat();
        src.ConvertTo(convertedMat, MatType.CV_32F);
        Cv2.Laplacian(src, convertedHighPass, MatType.CV_32F);
        // The factor is SharpeningChange times 2: a setting of 0.5 gives plain src minus
        // Laplacian, and 0 leaves the image unchanged.
        using var subtracted = (Mat)(convertedMat - convertedHighPass * SharpeningChange * 2);
        // Conversion to 8-bit clamps each value to 0..255 and keeps the channel count.
        subtracted.ConvertTo(dst, MatType.CV_8U);
    }

    public override IEnumerable<MatType> SupportedMatTypes { get; } = new[]
    {
        MatType.CV_8UC3,
    };
}

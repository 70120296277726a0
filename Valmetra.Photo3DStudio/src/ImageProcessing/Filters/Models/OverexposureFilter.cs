/*
 * Paints every pixel whose three channels all reach a fixed brightness with a single replacement
 * colour. Both values are set once in the constructor.
 */
using OpenCvSharp;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;

public class OverexposureFilter : FilterBase
{
    private readonly byte _thresholdLevel;
    private readonly Vec3b _replacementColor;

    public override IEnumerable<MatType> SupportedMatTypes { get; } = new[]
    {
        MatType.CV_8UC3,
    };

    public OverexposureFilter(byte thresholdLevel, Vec3b replacementColor)
    {
        _thresholdLevel = thresholdLevel;
        _replacementColor = replacementColor;
    }

    public override bool HasSettings => false;

    public override bool AffectsImages => true;

    protected override void ProcessFilter(Mat src, Mat dst)
    {
        // The copy lets the mask and overwrite work on dst both when it is a separate image and
        // when it is src itself.
        if (src != dst)
        {
            src.CopyTo(dst);
        }

        // The mask is set only where each channel lies between the threshold and 255; with
        // threshold 250, (251,252,255) is replaced but (249,255,255) is not.
        using var mask = dst.InRange(new Scalar(_thresholdLevel, _thresholdLevel, _thresholdLevel), Scalar.White);
        dst.SetTo(new Scalar(_replacementColor.Item0, _replacementColor.Item1, _replacementColor.Item2), mask);
    }
}

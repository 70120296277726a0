/*
 * Marks in-focus areas of a three-channel 8-bit image by tinting its sharp edges red. A Laplacian
 * edge map is collapsed to one grey channel and used to darken blue and green and brighten red.
 * Channels are split up front and always disposed in the finally block, even if a channel step
 * throws.
 */
using OpenCvSharp;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;

public class FocusPeaksFilter : FilterBase
{
    public override bool HasSettings => false;

    public override bool AffectsImages => true;

    protected override void ProcessFilter(Mat src, Mat dst)
    {
        using var greyscale = new Mat();
        using var laplacian = new Mat();
        var bgrChannels = Cv2.Split(src);
        Cv2.Laplacian(src, laplacian, src.Type());
        Cv2.ConvertScaleAbs(laplacian, laplacian);
        Cv2.CvtColor(laplacian, laplacian, ColorConversionCodes.BGR2GRAY);
        // With a max value of zero and ToZero, edge values of 128 or below become 0 and stronger
        // ones keep their value, so only strong edges tint the image.
        Cv2.Threshold(laplacian, laplacian, 128, default, ThresholdTypes.Tozero);

        try
        {
            // The 8-bit Subtract and Add saturate, so an edge of 200 on grey (100,100,100) gives
            // (0,0,255) in BGR order.
            Cv2.Subtract(bgrChannels[0], laplacian, bgrChannels[0]);
            Cv2.Subtract(bgrChannels[1], laplacian, bgrChannels[1]);
            Cv2.Add(bgrChannels[2], laplacian, bgrChannels[2]);

            Cv2.Merge(bgrChannels, dst);
        }
        finally
        {
            foreach (var matrix in bgrChannels)
            {
                matrix.Dispose();
            }
        }
    }

    public override IEnumerable<MatType> SupportedMatTypes { get; } = new[]
    {
        MatType.CV_8UC3,
    };
}

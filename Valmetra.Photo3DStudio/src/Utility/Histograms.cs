/*
 * Holds one read-only list per colour channel. ImageHelper.GetHistograms fills them from a BGR
 * image, passing channel 2 as red and channel 0 as blue.
 */
using System.Collections.Generic;

namespace Valmetra.Photo3DStudio.Utility
{
    /// <summary>
    /// Pixel counts of an 8-bit colour image, 256 bins per channel.
    /// </summary>
    public class Histograms
    {
        /// <summary>
        /// The lists are stored as given, by reference, with no check of their lengths or for null.
        /// </summary>
        public Histograms(IReadOnlyList<float> redHistogram, IReadOnlyList<float> greenHistogram, IReadOnlyList<float> blueHistogram)
        {
            RedHistogram = redHistogram;
            GreenHistogram = greenHistogram;
            BlueHistogram = blueHistogram;
        }

        public IReadOnlyList<float> RedHistogram { get; }

        public IReadOnlyList<float> GreenHistogram { get; }

        public IReadOnlyList<float> BlueHistogram { get; }
    }
}

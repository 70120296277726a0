/*
 * Remaps each colour channel of 8-bit BGR images through a 256-entry lookup table built from an
 * input level, an output level and a gamma. The settings come from two places.
 * AdjustLevelsAutomatically takes the first and last non-empty histogram bins of each channel and
 * resets the gammas to 1. SetGrayPoint derives per-channel gammas from a sampled colour using
 * whatever levels are already set, so it belongs after any level adjustment. ProcessFilter
 * rebuilds all three tables from the current properties on every call, then splits, maps and
 * merges the channels.
 */
using System;
using System.Collections.Generic;

using Catel.Data;

using OpenCvSharp;

using Valmetra.Photo3DStudio.Utility;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models
{
    public class ColorLevelsFilter : FilterBase
    {
        /// <summary>
        /// Histogram bins whose value does not exceed this count as empty when searching for
        /// levels.
        /// </summary>
        private const float Threshold = 1e-6f;

        public override bool HasSettings => true;

        public override bool AffectsImages => true;

        public int RedInputLevel
        {
            get { return GetValue<int>(RedInputLevelProperty); }
            set { SetValue(RedInputLevelProperty, value); }
        }

        public static readonly PropertyData RedInputLevelProperty = RegisterProperty(nameof(RedInputLevel), typeof(int));

        public int RedOutputLevel
        {
            get { return GetValue<int>(RedOutputLevelProperty); }
            set { SetValue(RedOutputLevelProperty, value); }
        }

        public static readonly PropertyData RedOutputLevelProperty = RegisterProperty(nameof(RedOutputLevel), typeof(int));

        public double RedGamma
        {
            get { return GetValue<double>(RedGammaProperty); }
            set { SetValue(RedGammaProperty, value); }
        }

        public static readonly PropertyData RedGammaProperty = RegisterProperty(nameof(RedGamma), typeof(double));

        public int GreenInputLevel
        {
            get { return GetValue<int>(GreenInputLevelProperty); }
            set { SetValue(GreenInputLevelProperty, value); }
        }

        public static readonly PropertyData GreenInputLevelProperty = RegisterProperty(nameof(GreenInputLevel), typeof(int));

        public int GreenOutputLevel
        {
            get { return GetValue<int>(GreenOutputLevelProperty); }
            set { SetValue(GreenOutputLevelProperty, value); }
        }

        public static readonly PropertyData GreenOutputLevelProperty = RegisterProperty(nameof(GreenOutputLevel), typeof(int));

        public double GreenGamma
        {
            get { return GetValue<double>(GreenGammaProperty); }
            set { SetValue(GreenGammaProperty, value); }
        }

        public static readonly PropertyData GreenGammaProperty = RegisterProperty(nameof(GreenGamma), typeof(double));

        public int BlueInputLevel
        {
            get { return GetValue<int>(BlueInputLevelProperty); }
            set { SetValue(BlueInputLevelProperty, value); }
        }

        public static readonly PropertyData BlueInputLevelProperty = RegisterProperty(nameof(BlueInputLevel), typeof(int));

        public int BlueOutputLevel
        {
            get { return GetValue<int>(BlueOutputLevelProperty); }
            set { SetValue(BlueOutputLevelProperty, value); }
        }

        public static readonly PropertyData BlueOutputLevelProperty = RegisterProperty(nameof(BlueOutputLevel), typeof(int));

        public double BlueGamma
        {
            get { return GetValue<double>(BlueGammaProperty); }
            set { SetValue(BlueGammaProperty, value); }
        }

        public static readonly PropertyData BlueGammaProperty = RegisterProperty(nameof(BlueGamma), typeof(double));

        public void AdjustLevelsAutomatically(Histograms histograms)
        {
            (RedInputLevel, RedOutputLevel) = GetInputOutputValues(histograms.RedHistogram);
            RedGamma = 1.0;

            (GreenInputLevel, GreenOutputLevel) = GetInputOutputValues(histograms.GreenHistogram);
            GreenGamma = 1.0;

            (BlueInputLevel, BlueOutputLevel) = GetInputOutputValues(histograms.BlueHistogram);
            BlueGamma = 1.0;
        }

        public void SetGrayPoint(byte red, byte green, byte blue)
        {
            // Weighted lightness of the sampled colour on a 0–1 scale. The three weights sum to 1,
            // so white (255,255,255) gives 1.0.
            double lightness = red / 255.0 * 0.2224884 + green / 255.0 * 0.71690369 + blue / 255.0 * 0.06060791;

            // Each channel gets the gamma that sends its sampled value to the common lightness,
            // which pulls the sampled colour toward neutral grey.
            RedGamma = CalculateGrayPointGamma(red, RedInputLevel, RedOutputLevel, lightness);
            GreenGamma = CalculateGrayPointGamma(green, GreenInputLevel, GreenOutputLevel, lightness);
            BlueGamma = CalculateGrayPointGamma(blue, BlueInputLevel, BlueOutputLevel, lightness);
        }

        /// <summary>
        /// Per-channel tables kept as fields and fully rewritten at the start of each ProcessFilter
        /// call.
        /// </summary>
        private readonly byte[] _redLookupTable = new byte[256];
        private readonly byte[] _greenLookupTable = new byte[256];
        private readonly byte[] _blueLookupTable = new byte[256];

        protected override void ProcessFilter(Mat src, Mat dst)
        {
            // Convert.ToByte throws OverflowException if a level lies outside 0–255.
            SetLookupTable(_redLookupTable, Convert.ToByte(RedInputLevel), Convert.ToByte(RedOutputLevel), RedGamma);
            SetLookupTable(_greenLookupTable, Convert.ToByte(GreenInputLevel), Convert.ToByte(GreenOutputLevel), GreenGamma);
            SetLookupTable(_blueLookupTable, Convert.ToByte(BlueInputLevel), Convert.ToByte(BlueOutputLevel), BlueGamma);

            // Split returns channels in BGR order, so index 2 is red and index 0 is blue. Each LUT
            // maps its channel in place before the merge into dst.
            var mats = Cv2.Split(src);
            try
            {
                Cv2.LUT(mats[2], _redLookupTable, mats[2]);
                Cv2.LUT(mats[1], _greenLookupTable, mats[1]);
                Cv2.LUT(mats[0], _blueLookupTable, mats[0]);
                Cv2.Merge(mats, dst);
            }
            finally
            {
                // The split channel mats are disposed even when a LUT or the merge throws.
                foreach (var m in mats)
                {
                    m.Dispose();
                }
            }
        }

        /// <summary>
        /// Values at or below inputLevel map to 0, values at or above outputLevel map to 255, and
        /// values in between are stretched with a gamma curve. For levels 20 and 220 with gamma 1,
        /// i = 120 gives 100/200 = 0.5, so 127.5, which Convert.ToByte rounds to 128. If inputLevel
        /// ≥ outputLevel the middle loop is skipped and the last loop runs last, so for input 200
        /// and output 100, entries 0–99 become 0 and 100–255 become 255.
        /// </summary>
        private void SetLookupTable(byte[] table, byte inputLevel, byte outputLevel, double gamma)
        {
            float factor = outputLevel - inputLevel;
            for (int i = 0; i <= inputLevel; i++)
            {
                table[i] = 0;
            }

            for (int i = inputLevel + 1; i < outputLevel; i++)
            {
                // A gamma above 1 lifts midtones: with gamma 2, a position of 0.5 gives 0.5^0.5 ≈
                // 0.707, which is about 180.
                table[i] = Convert.ToByte(255.0 * Math.Pow((i - inputLevel) / factor, 1.0 / gamma));
            }

            for (int i = outputLevel; i <= 255; ++i)
            {
                table[i] = 255;
            }
        }

        /// <summary>
        /// Finds the gamma for which the table formula x^(1/gamma) equals the target lightness,
        /// where x is the value's position between the levels. For value 64, levels 0 and 255 and
        /// lightness 0.5: x ≈ 0.251, and ln 0.251 / ln 0.5 ≈ 1.99. Then 0.251^(1/1.99) ≈ 0.5.
        /// Results above 10 are capped at 10. No lower bound is applied.
        /// </summary>
        private double CalculateGrayPointGamma(byte value, int inputLevel, int outputLevel, double lightness)
        {
            var a = outputLevel / 255.0 - inputLevel / 255.0; // 0-1
            var x = (value / 255.0 - inputLevel / 255.0) / a;
            var gamma = Math.Log(x) / Math.Log(lightness);

            return gamma > 10.0 ? 10.0 : gamma;
        }

        /// <summary>
        /// Returns the first and last bins above Threshold. Each side is scanned only when its end
        /// bin is empty, otherwise it keeps 0 or 255. A histogram empty at 0–14 and 241–255 gives
        /// (15, 240), and an all-empty one gives (0, 255). Needs at least 256 entries.
        /// </summary>
        internal static (byte, byte) GetInputOutputValues(IReadOnlyList<float> histogram)
        {
            byte inputLevel = 0;
            byte outputLevel = byte.MaxValue;

            // left side
            if (Math.Abs(histogram[0]) < Threshold)
            {
                // The byte counter stops before 255, so it cannot wrap past byte.MaxValue. Bin 255
                // itself is left to the right-side scan.
                for (byte h = 0; h < byte.MaxValue; h++)
                {
                    if (histogram[h] > Threshold)
                    {
                        inputLevel = h;
                        break;
                    }
                }
            }

            // right side
            if (Math.Abs(histogram[byte.MaxValue]) < Threshold)
            {
                // Stops at 1 for the same wrap-around reason, so bin 0 is never examined here.
                for (byte h = byte.MaxValue; h > 0; h--)
                {
                    if (histogram[h] > Threshold)
                    {
                        outputLevel = h;
                        break;
                    }
                }
            }

            return (inputLevel, outputLevel);
        }

        public override IEnumerable<MatType> SupportedMatTypes { get; } = new[] { MatType.CV_8UC3 };

        /// <summary>
        /// These defaults, with input levels left at 0, build identity tables: for i in 1–254, 255
        /// × i/255 = i.
        /// </summary>
        public ColorLevelsFilter()
        {
            BlueGamma = 1.0;
            BlueOutputLevel = byte.MaxValue;
            GreenGamma = 1.0;
            GreenOutputLevel = byte.MaxValue;
            RedGamma = 1.0;
            RedOutputLevel = byte.MaxValue;
        }
    }
}

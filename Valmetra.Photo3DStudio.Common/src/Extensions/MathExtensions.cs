/*
 * Interpolates linearly between two values, with rounded integer versions.
 */
using System;

namespace Valmetra.Photo3DStudio.Common.Extensions
{
    public static class MathExtensions
    {
        /// <summary>
        /// Linear interpolation: <paramref name="from"/> at t = 0, <paramref name="to"/> at t = 1.
        /// </summary>
        public static double Lerp(this double from, double to, double t) => from + (to - from) * t;

        /// <summary>
        /// Uses banker's rounding: LerpRounded(0, 5, 0.5) gives 2.5, which rounds to 2, whereas
        /// AwayFromZero would give 3.
        /// </summary>
        public static int LerpRounded(int from, int to, double t) => LerpRounded(from, to, t, MidpointRounding.ToEven);

        /// <summary>
        /// Interpolates in double, then rounds; Convert.ToInt32 throws when t carries the result
        /// outside the int range.
        /// </summary>
        public static int LerpRounded(int from, int to, double t, MidpointRounding rounding) =>
            Convert.ToInt32(Math.Round(Lerp(from, to, t), rounding));

        public static long LerpRounded(long from, long to, double t, MidpointRounding rounding) =>
            Convert.ToInt64(Math.Round(Lerp(from, to, t), rounding));
    }
}

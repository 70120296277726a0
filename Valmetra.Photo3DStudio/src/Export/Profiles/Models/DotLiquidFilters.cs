using System;
using System.Globalization;

namespace Valmetra.Photo3DStudio.Export.Profiles.Models
{
    /// <summary>
    /// Filters the export name templates use beside DotLiquid's standard ones.
    /// </summary>
    public static class DotLiquidFilters
    {
        /// <summary>
        /// Formats a number or date by a .NET format string, e.g. <c>{{ FrameNumberX | format: '000' }}</c> gives "007".
        /// </summary>
        public static string Format(object input, string format)
        {
            return input is IFormattable formattable
                ? formattable.ToString(format, CultureInfo.InvariantCulture)
                : input?.ToString();
        }
    }
}

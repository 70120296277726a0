using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.ImageProcessing.Filters.Models
{
    /// <summary>
    /// Where the watermark is drawn; Custom places its top-left corner at the filter's Left and Top.
    /// </summary>
    public enum WatermarkPosition
    {
        [LocalizedEnum("Top left")]
        TopLeft,
        [LocalizedEnum("Top right")]
        TopRight,
        [LocalizedEnum("Center")]
        Center,
        [LocalizedEnum("Bottom left")]
        BottomLeft,
        [LocalizedEnum("Bottom right")]
        BottomRight,
        [LocalizedEnum("Custom")]
        Custom,
    }
}

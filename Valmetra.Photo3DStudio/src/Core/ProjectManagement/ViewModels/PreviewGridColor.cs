/*
 * The colors the preview grid can be drawn in, each with a LocalizedEnum display label.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels
{
    public enum PreviewGridColor
    {
        [LocalizedEnum("Red")]
        Red,
        [LocalizedEnum("Green")]
        Green,
        [LocalizedEnum("Blue")]
        Blue,
        [LocalizedEnum("Black")]
        Black,
        [LocalizedEnum("White")]
        White
    }
}

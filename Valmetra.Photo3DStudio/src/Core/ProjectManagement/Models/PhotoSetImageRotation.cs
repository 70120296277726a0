/*
 * Image rotation options for a photo set in 90-degree steps; each member carries its LocalizedEnum
 * display label.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.Models
{
    public enum PhotoSetImageRotation
    {
        [LocalizedEnum("No rotation")]
        Rotate0,
        [LocalizedEnum("90°")]
        Rotate90,
        [LocalizedEnum("180°")]
        Rotate180,
        [LocalizedEnum("270°")]
        Rotate270
    }
}

/*
 * Preview grid layouts: no grid, a center mark, or square grids of two, three, four or eight cells
 * per side.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels
{
    public enum PreviewGridType
    {
        [LocalizedEnum("No grid")]
        None,
        [LocalizedEnum("Center")]
        Center,
        [LocalizedEnum("2x2")]
        X2,
        [LocalizedEnum("3x3")]
        X3,
        [LocalizedEnum("4x4")]
        X4,
        [LocalizedEnum("8x8")]
        X8
    }
}

/*
 * Effects that can be applied over the live view: none, overexposure, or focus peaks.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels
{
    public enum LiveViewEffect
    {
        [LocalizedEnum("No effect")]
        None,

        [LocalizedEnum("Overexposure")]
        Overexposure,

        [LocalizedEnum("Focus peaks")]
        FocusPeaks
    }
}

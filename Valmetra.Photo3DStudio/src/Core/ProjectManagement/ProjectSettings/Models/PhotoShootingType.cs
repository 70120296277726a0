/*
 * The kinds of photo shooting, Standard, Video and Continuous, each with a LocalizedEnum display
 * label.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public enum PhotoShootingType
    {
        [LocalizedEnum("Standard")]
        Standard,
        
        [LocalizedEnum("Video")]
        Video,
        
        [LocalizedEnum("Continuous")]
        Continuous
    }
}

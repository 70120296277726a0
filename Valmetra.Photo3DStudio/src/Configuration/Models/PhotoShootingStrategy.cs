/*
 * Lists the two choices for where a new shot goes: replace the active 3D photo or open a new tab.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.Configuration.Models
{
    public enum PhotoShootingStrategy
    {
        [LocalizedEnumAttribute("Replace current 3D photo")]
        ReplaceContentOfActiveProject,
        [LocalizedEnumAttribute("Create new tab")]
        CreateNewProjectCloneSettings
    }
}

/*
 * Options for what happens at the start of each shooting row: nothing, AF, manual mode, or AF
 * followed by manual mode.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public enum PhotoShootingRowStartStrategy
    {
        [LocalizedEnum("None")]
        None,
        
        [LocalizedEnum("AF")]
        Af,
        
        [LocalizedEnum("Enter manual mode")]
        Manual,

        [LocalizedEnum("AF + manual mode")]
        AfWithManual
    }
}

/*
 * Lamp selections with explicit values: the single lamps are 0 to 2, and All is -1, outside that
 * range.
 */
using Valmetra.Photo3DStudio.Common.Localization;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public enum SX60Lamps
    {
        /// <summary>
        /// Left is 0, so it is also the default value of an unassigned SX60Lamps field.
        /// </summary>
        [LocalizedEnum("Left lamp")]
        Left = 0,
        
        [LocalizedEnum("Top lamp")]
        Top = 1,
        
        [LocalizedEnum("Right lamp")]
        Right = 2,
        
        [LocalizedEnum("All")]
        All = -1
    }
}

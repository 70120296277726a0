/*
 * Empty subclass that inherits the export profile list of QuickExportSettingsGroupBase unchanged.
 */
namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public class AutoSaveSettingsGroup : QuickExportSettingsGroupBase
    {
        public AutoSaveSettingsGroup()
        {
        }
    }
}

/*
 * Empty subclass that reuses the export profile list of QuickExportSettingsGroupBase and adds no
 * members.
 */
namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public class QuickSaveSettingsGroup : QuickExportSettingsGroupBase
    {
        public QuickSaveSettingsGroup()
        {
        }
    }
}

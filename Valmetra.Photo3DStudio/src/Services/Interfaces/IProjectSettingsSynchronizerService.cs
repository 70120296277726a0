/*
 * Contract for copying project settings: it clones a whole settings profile or a single settings
 * group, the generic form returning the same group type it is given.
 */
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface IProjectSettingsSynchronizerService
    {
        ProjectSettingsProfile CloneSettingsProfile(ProjectSettingsProfile settings);

        TProjectSettingsGroup CloneSettingsGroup<TProjectSettingsGroup>(TProjectSettingsGroup group)
            where TProjectSettingsGroup : ProjectSettingsGroupBase;
    }
}

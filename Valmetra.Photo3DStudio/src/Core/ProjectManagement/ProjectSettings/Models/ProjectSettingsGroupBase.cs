/*
 * Shared abstract base for project settings groups, savable through Catel.
 */
using Catel.Data;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models
{
    public abstract class ProjectSettingsGroupBase : SavableModelBase<ProjectSettingsGroupBase>
    {
    }
}

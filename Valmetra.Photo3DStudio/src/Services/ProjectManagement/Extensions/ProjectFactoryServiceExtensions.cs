/*
 * Generic shortcut that creates a default project settings profile for a content type passed as a
 * type argument instead of as a Type object.
 */
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement.Extensions
{
    public static class ProjectFactoryServiceExtensions
    {
        internal static ProjectSettingsProfile CreateDefaultSettings<TProjectContent>(this IProjectFactoryService projectFactoryService) where TProjectContent : ProjectContentBase
        {
            return projectFactoryService.CreateDefaultProjectSettingsProfile(typeof(TProjectContent));
        }
    }
}

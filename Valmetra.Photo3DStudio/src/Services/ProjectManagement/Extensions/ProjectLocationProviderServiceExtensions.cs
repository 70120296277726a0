/*
 * Overloads of the location provider lookups that take a Project and pass its Location string, so
 * a caller that holds a project does not need to read the location itself.
 */
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using System.IO.Abstractions;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement.Extensions
{
    public static class ProjectLocationProviderServiceExtensions
    {
        /// <summary>
        /// A null project throws NullReferenceException when its Location is read.
        /// </summary>
        public static IFileInfo GetProjectConfigFile(this IProjectsLocationProviderService service, Project project)
        {
            return service.GetProjectConfigFile(project.Location);
        }

        public static IDirectoryInfo GetProjectDataDirectory(this IProjectsLocationProviderService service, Project project)
        {
            return service.GetProjectDataDirectory(project.Location);
        }
    }
}

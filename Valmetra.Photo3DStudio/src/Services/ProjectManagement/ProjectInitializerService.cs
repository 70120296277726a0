/*
 * Gives the project manager its initial project locations: the names of all immediate subfolders
 * of the projects data directory.
 */
namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Orc.ProjectManagement;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

    public class ProjectInitializerService : IProjectInitializer
    {
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;

        public ProjectInitializerService(IProjectsLocationProviderService projectsLocationProviderService)
        {
            _projectsLocationProviderService = projectsLocationProviderService;
        }

        public Task<IEnumerable<string>> GetInitialLocationsAsync()
        {
            // The folders are listed immediately, and only their bare names are returned. These
            // match the GUID strings that ProjectFactoryService uses as locations. The synchronous
            // result is wrapped in a completed task.
            return Task.FromResult(_projectsLocationProviderService.ProjectsDataDirectory.GetDirectories().Select(directoryInfo => directoryInfo.Name));
        }
    }
}

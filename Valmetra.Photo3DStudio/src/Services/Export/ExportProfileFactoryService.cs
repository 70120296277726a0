/*
 * Creates a new export profile of the requested type, with its root directory set to the default
 * export directory.
 */
namespace Valmetra.Photo3DStudio.Services.Export
{
    using Valmetra.Photo3DStudio.Export.Profiles.Models;
    using Interfaces;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

    public class ExportProfileFactoryService : IExportProfileFactoryService
    {
        private readonly IProjectsLocationProviderService _projectsLocationProvider;

        public ExportProfileFactoryService(IProjectsLocationProviderService projectsLocationProviderService)
        {
            _projectsLocationProvider = projectsLocationProviderService;
        }

        public TExportProfile CreateExportProfile<TExportProfile>() where TExportProfile : ExportProfileBase, new()
        {
            // The new() constraint allows any concrete profile type; every other property keeps
            // that type's defaults, and the default path is read again on each call.
            return new TExportProfile
            {
                RootDirectoryPath = _projectsLocationProvider.GetDefaultExportDirectoryPath()
            };
        }
    }
}

/*
 * Saves a project by serializing it into its config file inside its data directory. The directory
 * is created first when it is missing. The write is synchronous, and the returned task is already
 * completed with true.
 */
using Catel.Runtime.Serialization;
using FluentAssertions;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Extensions;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using System.IO;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    internal class ProjectWriterService : ProjectWriterBase<Project>
    {
        private readonly IProjectsLocationProviderService _projectsLocationProviderService;

        private readonly ISerializer _serializer;

        private readonly ISerializationConfiguration _serializationConfiguration;

        public ProjectWriterService(IProjectsLocationProviderService projectsLocationProviderService, ISerializer serializer, ISerializationConfiguration serializationConfiguration)
        {
            _projectsLocationProviderService = projectsLocationProviderService;
            _serializer = serializer;
            _serializationConfiguration = serializationConfiguration;
        }

        protected override Task<bool> WriteToLocationAsync(Project project, string location)
        {
            // Throws when the target location differs from the project's own Location. Paths below
            // are resolved from the project itself, not from the location argument.
            project.Location.Should().Be(location, "Current application logic does not imply possibility of saving project outside of the default directory");

            // The directory must exist before the file is opened; otherwise opening with
            // FileMode.Create would fail.
            var projectDataDirectory = _projectsLocationProviderService.GetProjectDataDirectory(project);

            if (!projectDataDirectory.Exists)
            {
                projectDataDirectory.Create();
            }

            // FileMode.Create truncates an existing config file. The stream is closed before the
            // method returns.
            using (var stream = _projectsLocationProviderService.GetProjectConfigFile(project).Open(FileMode.Create, FileAccess.Write))
            {
                project.Save(stream, _serializer, _serializationConfiguration);
            }

            return Task.FromResult(true);
        }
    }
}

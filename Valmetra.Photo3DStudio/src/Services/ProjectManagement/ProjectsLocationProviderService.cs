/*
 * Resolves on-disk paths through an IFileSystem abstraction. Projects live in a Projects folder
 * under the application data directory, with one subfolder per project location. Each subfolder
 * holds the Project.xml config file and any other named project files. The class also supplies a
 * default export folder, SavedPhoto, under the user's Personal folder.
 */
using System;
using System.IO.Abstractions;
using Serilog;
using Catel.IO;
using Catel.Services;
using Path = Catel.IO.Path;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    internal class ProjectsLocationProviderService : Interfaces.IProjectsLocationProviderService
    {
        private readonly IFileSystem _fileSystem;

        private readonly IMessageService _messageService;

        public ProjectsLocationProviderService(IFileSystem fileSystem, IMessageService messageService)
        {
            _fileSystem = fileSystem;
            _messageService = messageService;
        }

        private const string ProjectDataDirectoryName = "Projects";
        private const string ProjectConfigFileName = "Project.xml";

        public IDirectoryInfo ProjectsDataDirectory
        {
            get
            {
                // The folder is created on any access where it is missing. Every project path
                // lookup below goes through this property, so the Projects folder always exists
                // afterwards.
                var directoryPath = _fileSystem.Path.Combine(Path.GetApplicationDataDirectory(), ProjectDataDirectoryName);

                var directory = _fileSystem.DirectoryInfo.FromDirectoryName(directoryPath);

                if (!directory.Exists)
                {
                    directory.Create();
                }

                return directory;
            }
        }

        public IDirectoryInfo GetProjectDataDirectory(string projectLocation)
        {
            // Only the parent Projects folder is ensured here. The project's own folder is not
            // created; the writer creates it before saving.
            var path = _fileSystem.Path.Combine(ProjectsDataDirectory.FullName, projectLocation);

            return _fileSystem.DirectoryInfo.FromDirectoryName(path);
        }

        public IFileInfo GetProjectConfigFile(string projectLocation)
        {
            var projectDataDirectory = GetProjectDataDirectory(projectLocation).FullName;

            var path = _fileSystem.Path.Combine(projectDataDirectory, ProjectConfigFileName);

            return _fileSystem.FileInfo.FromFileName(path);
        }

        /// <summary>
        /// The file name is combined with the project folder as given, with no validation.
        /// </summary>
        public IFileInfo GetProjectFile(string projectLocation, string filename)
        {
            var projectDataDirectory = GetProjectDataDirectory(projectLocation).FullName;

            var path = _fileSystem.Path.Combine(projectDataDirectory, filename);

            return _fileSystem.FileInfo.FromFileName(path);
        }

        public string GetDefaultExportDirectoryPath()
        {
            try
            {
                // Path here is Catel.IO.Path, brought in by the alias above.
                var exportDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SavedPhoto");

                var exportDirectory = _fileSystem.DirectoryInfo.FromDirectoryName(exportDirectoryPath);

                if (!exportDirectory.Exists)
                {
                    exportDirectory.Create();
                }

                return exportDirectory.FullName;
            }
            catch (Exception ex)
            {
                // Logs any failure to create or resolve the folder and reports it through the
                // message service.
                Log.Error(ex, "Unable to create default SavedPhoto directory");

                _messageService.ShowErrorAsync(ex);
            }

            // An empty string tells the caller that no default export directory could be provided.
            return string.Empty;
        }
    }
}

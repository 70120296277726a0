using System.IO.Abstractions;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces
{
    public interface IProjectsLocationProviderService
    {
        IDirectoryInfo ProjectsDataDirectory { get; }

        /// <summary>
        /// projectLocation is the folder name given to a project, such as the GUID string that
        /// ProjectFactoryService generates.
        /// </summary>
        IDirectoryInfo GetProjectDataDirectory(string projectLocation);

        IFileInfo GetProjectConfigFile(string projectLocation);

        IFileInfo GetProjectFile(string projectLocation, string filename);

        string GetDefaultExportDirectoryPath();
    }
}

namespace Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces
{
    public interface IProjectCleanerService
    {
        /// <summary>
        /// Takes a project location string, like Project.Location elsewhere.
        /// </summary>
        void CleanProjectLocation(string location);

        void StartListenProjectManager();

        void StopListenProjectManager();
    }
}

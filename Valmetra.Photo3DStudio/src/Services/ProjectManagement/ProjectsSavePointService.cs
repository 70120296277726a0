/*
 * Saves every project the project manager holds, one after another.
 */
namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    using System.Threading.Tasks;
    using Orc.ProjectManagement;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

    internal class ProjectsSavePointService : IProjectsSavePointService
    {
        private readonly IProjectManager _projectManager;

        public ProjectsSavePointService(IProjectManager projectManager)
        {
            _projectManager = projectManager;
        }

        public async Task SaveAllProjects()
        {
            foreach (var project in _projectManager.Projects)
            {
                // Each save is awaited before the next one starts. The result of SaveAsync is not
                // checked, so a failed save does not stop the remaining projects from being saved.
                await _projectManager.SaveAsync(project).ConfigureAwait(false);
            }
        }
    }
}

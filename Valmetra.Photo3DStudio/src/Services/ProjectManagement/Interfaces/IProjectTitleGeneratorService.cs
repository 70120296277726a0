using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces
{
    public interface IProjectTitleGeneratorService
    {
        /// <summary>
        /// Returns a display title for the project, worked out from its content type and Id.
        /// </summary>
        string GetGeneratedProjectTitle(Project project);
    }
}

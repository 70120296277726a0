using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Import.Models;

namespace Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces
{
    public interface IProjectFactoryService
    {
        /// <summary>
        /// The title is optional and may be null.
        /// </summary>
        Task<Project> InitializeNewEmptyPhotoSetProjectAsync(string? title = null);

        Task<Project> InitializeNewEmptyVideoProjectAsync(string? title = null);

        /// <summary>
        /// Uses the given settings profile instead of a default one.
        /// </summary>
        Task<Project> InitializeNewEmptyPhotoSetProjectWithSettingsAsync(ProjectSettingsProfile settings, string? title = null);

        /// <summary>
        /// The profile depends on the content type, for example PhotoSet.
        /// </summary>
        ProjectSettingsProfile CreateDefaultProjectSettingsProfile(Type projectContentType);

        Task InitializeExistingVideoFilesProjectAsync(string[] files);

        Task InitializeExistingPhotoSetFilesProjectFromStructureAsync(ProjectInfo projectInfo);
    }
}

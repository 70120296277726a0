/*
 * Creates a new empty photo-set project through the project factory. When the configuration flag
 * for copying settings is on and the active project holds a PhotoSet, the new project starts with
 * that project's settings. In every other case a plain empty photo set is created. The active
 * project and the flag are both read at execution time, so the settings come from whichever tab is
 * active when the command runs.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System.Threading.Tasks;
    using Catel.MVVM;
    using ProjectManagement.Models;
    using Orc.ProjectManagement;
    using Services.Interfaces;
    using Services.ProjectManagement.Interfaces;

    /// <summary>
    /// Handles ribbon 'photo set project' button clicked.
    /// </summary>
    internal class ApplicationNewPhotoSetProjectCommandContainer : CommandContainerBase
    {
        #region Fields

        /// <summary>
        /// Instance of <see cref="IProjectFactoryService"/>.
        /// </summary>
        private readonly IProjectFactoryService _projectFactoryService;

        /// <summary>
        /// Instance of <see cref="IApplicationConfigurationProviderService"/>.
        /// </summary>
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;

        /// <summary>
        /// Instance of <see cref="IProjectManager"/>.
        /// </summary>
        private readonly IProjectManager _projectManager;

        #endregion

        #region Constructors
        public ApplicationNewPhotoSetProjectCommandContainer(ICommandManager commandManager, IProjectFactoryService projectFactoryService, IApplicationConfigurationProviderService applicationConfigurationProviderService, IProjectManager projectManager)
            : base(Commands.Application.NewPhotoSetProject, commandManager)
        {
            _projectFactoryService = projectFactoryService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _projectManager = projectManager;
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        protected override async Task ExecuteAsync(object? parameter)
        {
            var activeProject = _projectManager.ActiveProject as Project;
            // The flag is read on each execution rather than stored in the constructor.
            bool isCloningActiveProjectEnabled = _applicationConfigurationProviderService.Configuration.ProjectManagement.WillCopySettingsWhenCreatingEmptyProject;

            // The null-conditional makes several cases fall through to the plain empty project: no
            // active project, an active project that is not a Project, or content that is not a
            // PhotoSet, such as a video.
            if (isCloningActiveProjectEnabled && activeProject?.ProjectContent is PhotoSet)
            {
                // Create a new one, but copy the current settings
                await _projectFactoryService.InitializeNewEmptyPhotoSetProjectWithSettingsAsync(activeProject.Settings);
            }
            else
            {
                // Used whenever copying is switched off or there is no photo-set project to copy
                // settings from.
                await _projectFactoryService.InitializeNewEmptyPhotoSetProjectAsync();
            }
        }
        #endregion
    }
}

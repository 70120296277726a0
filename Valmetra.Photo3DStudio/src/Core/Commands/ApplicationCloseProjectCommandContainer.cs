/*
 * Closes a project when the close-project command runs, and asks the user first only when it is
 * the last open project. ExecuteAsync takes the project from the command parameter, or else from
 * the project manager's active project. It returns without doing anything if neither is a Project.
 * Otherwise it awaits GetConfirmation and only then calls CloseAsync.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System.Linq;
    using System.Threading.Tasks;
    using Catel.MVVM;
    using Catel.Services;
    using ProjectManagement.Models;
    using Orc.ProjectManagement;
    using Services.Localization.Interfaces;

    /// <summary>
    /// Handles ribbon 'close project' button clicked.
    /// </summary>
    internal class ApplicationCloseProjectCommandContainer : CommandContainerBase<Project>
    {
        #region Fields
        /// <summary>
        /// Instance of <see cref="IProjectManager"/> service.
        /// </summary>
        private readonly IProjectManager _projectManager;

        /// <summary>
        /// Instance of <see cref="ILanguageServiceExtended"/>.
        /// </summary>
        private readonly ILanguageServiceExtended _languageService;

        /// <summary>
        /// Instance of <see cref="IMessageService"/>.
        /// </summary>
        private readonly IMessageService _messageService;
        #endregion

        #region Constructors
        public ApplicationCloseProjectCommandContainer(ICommandManager commandManager, IProjectManager projectManager
            , ILanguageServiceExtended languageService, IMessageService messageService)
            : base(Commands.Application.CloseProject, commandManager)
        {
            _projectManager = projectManager;
            _languageService = languageService;
            _messageService = messageService;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns true without any dialog unless exactly one project is open. For example, with
        /// three open tabs the close goes ahead directly, while with one tab the user is asked.
        /// </summary>
        private async Task<bool> GetConfirmation()
        {
            if (_projectManager.Projects.Count() != 1)
            {
                return true;
            }

            MessageResult result = await _messageService.ShowAsync(_languageService.CurrentCatalog.GetString("Are you sure you want to close last tab? All its settings will be lost!"),
                _languageService.CurrentCatalog.GetString("Confirmation"), MessageButton.YesNo, MessageImage.Question);

            // Both Yes and OK count as consent. Any other answer, such as No or a dismissed
            // dialog, keeps the project open.
            return result == MessageResult.Yes || result == MessageResult.OK;
        }

        /// <inheritdoc />
        protected override async Task ExecuteAsync(Project parameter)
        {
            if (parameter == null)
            {
                // The 'as' cast turns an active project of another type into null, which the next
                // check treats like having no project at all.
                parameter = _projectManager.ActiveProject as Project;
            }

            if (parameter == null)
            {
                return;
            }

            // Confirmation is asked only after a project has been found, so the dialog never
            // appears when there is nothing to close.
            if (await GetConfirmation())
            {
                await _projectManager.CloseAsync(parameter);
            }
        }
        #endregion
    }
}

/*
 * Creates a new empty video project when the new-video command runs, which Commands binds to
 * Ctrl+M, and leaves all the work to the project factory service. Unlike the photo-set command, it
 * never copies settings from the active project and ignores the command parameter.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System.Threading.Tasks;
    using Catel.MVVM;
    using Services.ProjectManagement.Interfaces;

    /// <summary>
    /// Handles ribbon 'new video project' button clicked.
    /// </summary>
    internal class ApplicationNewVideoProjectCommandContainer : CommandContainerBase
    {
        #region Fields

        /// <summary>
        /// Instance of <see cref="IProjectFactoryService"/>.
        /// </summary>
        private readonly IProjectFactoryService _projectFactoryService;

        #endregion

        #region Constructors
        public ApplicationNewVideoProjectCommandContainer(ICommandManager commandManager, IProjectFactoryService projectFactoryService)
            : base(Commands.Application.NewVideoProject, commandManager)
        {
            _projectFactoryService = projectFactoryService;
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        protected override async Task ExecuteAsync(object? parameter)
        {
            // The call is awaited, so a failure in the factory surfaces through this async command
            // rather than being lost.
            await _projectFactoryService.InitializeNewEmptyVideoProjectAsync();
        }
        #endregion
    }
}

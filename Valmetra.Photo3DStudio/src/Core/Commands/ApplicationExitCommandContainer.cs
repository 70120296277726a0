/*
 * Closes the whole application when the exit command runs, which Commands binds to Alt+F4. It
 * hands the request to the navigation service and does not itself look for unsaved work or ask for
 * confirmation.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using Catel.MVVM;
    using Catel.Services;

    /// <summary>
    /// Handles ribbon exit button clicked.
    /// </summary>
    internal class ApplicationExitCommandContainer : CommandContainerBase
    {
        #region Fields

        private readonly INavigationService _navigationService;

        #endregion

        #region Constructors

        public ApplicationExitCommandContainer(ICommandManager commandManager, INavigationService navigationService)
            : base(Commands.Application.Exit, commandManager)
        {
            _navigationService = navigationService;
        }

        #endregion

        #region Methods
        /// <inheritdoc />
        protected override void Execute(object? parameter)
        {
            // The command parameter is not used.
            _navigationService.CloseApplication();
        }
        #endregion
    }
}

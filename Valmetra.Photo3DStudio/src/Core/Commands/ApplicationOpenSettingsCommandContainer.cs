/*
 * Opens the settings dialog. Each execution asks the view model factory for a new
 * SettingsViewModel and passes it to the UI visualizer service, which shows it as a dialog.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System.Threading.Tasks;
    using Catel.MVVM;
    using Catel.Services;
    using Configuration.ViewModels;

    /// <summary>
    /// Handles ribbon 'open settings' button clicked.
    /// </summary>
    internal class ApplicationOpenSettingsCommandContainer : CommandContainerBase
    {
        #region Fields

        /// <summary>
        /// Instance of <see cref="IViewModelFactory"/>.
        /// </summary>
        private readonly IViewModelFactory _viewModelFactory;

        /// <summary>
        /// Instance of <see cref="IUIVisualizerService"/>.
        /// </summary>
        private readonly IUIVisualizerService _uiVisualizerService;

        #endregion

        #region Constructors

        public ApplicationOpenSettingsCommandContainer(ICommandManager commandManager, IViewModelFactory viewModelFactory, IUIVisualizerService uiVisualizerService)
            : base(Commands.Application.OpenSettings, commandManager)
        {
            _viewModelFactory = viewModelFactory;
            _uiVisualizerService = uiVisualizerService;
        }

        #endregion

        #region Methods
        /// <inheritdoc />
        protected override Task ExecuteAsync(object? parameter)
        {
            // A fresh view model is created every time, with both extra arguments null, so nothing
            // from an earlier dialog carries over.
            var settingsViewModel = _viewModelFactory.CreateViewModel(typeof(SettingsViewModel), null, null);

            // The dialog task is returned rather than awaited, so the command finishes when that
            // task does. The dialog's result is not inspected here.
            return _uiVisualizerService.ShowDialogAsync(settingsViewModel);
        }
        #endregion
    }
}

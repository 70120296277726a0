/*
 * Switches a docked panel between a settings toolbar and a filter editor. When the image
 * processing service starts editing a filter, a FilterEditorViewModel is created for that filter.
 * While it exists, IsToolbarVisible is false, and the title and both visibility properties flip.
 * When the editor finishes, the reference is cleared and the result is handed back to the service.
 * Activating a project cancels any editor that is still open.
 */
using Valmetra.Photo3DStudio.Core.ViewModels;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.ImageProcessing.ViewModels;
using Valmetra.Photo3DStudio.Services.ImageProcessing.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using System.Threading.Tasks;
using System.Windows;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;

namespace Valmetra.Photo3DStudio.ImageProcessing.ViewModels;

internal sealed class ToolbarDockableDocumentViewModel : LocalizedViewModelBase
{
    #region Fields
    private readonly IImageProcessingService _imageProcessingService;
    private readonly IViewModelFactory _viewModelFactory;
    private readonly IProjectManager _projectManager;
    #endregion

    #region Constructors
    public ToolbarDockableDocumentViewModel(MainViewModel mainViewModel, ILanguageService languageService,
        IImageProcessingService imageProcessingService, IViewModelFactory viewModelFactory,
        IProjectManager projectManager)
        : base (languageService)
    {
        MainViewModel = mainViewModel;
        _imageProcessingService = imageProcessingService;
        _viewModelFactory = viewModelFactory;
        _projectManager = projectManager;

        // Both handlers are attached here and are not detached by any code shown.
        _imageProcessingService.FilterEditingStarted += ImageProcessingServiceOnFilterEditingStarted;
        _projectManager.ProjectActivationAsync += ProjectManagerOnProjectActivationAsync;
    }
    #endregion

    #region Properties
    /// <summary>
    /// Reads "Settings" while the toolbar shows and "Filter Parameters" while a filter is being
    /// edited, both localized.
    /// </summary>
    public override string Title => IsToolbarVisible ? LanguageService.GetString("Settings") : LanguageService.GetString("Filter Parameters");

    public MainViewModel MainViewModel { get; }

    public FilterEditorViewModel? EditorViewModel { get; private set; }

    /// <summary>
    /// Derived only from EditorViewModel, so a null editor means the toolbar is shown.
    /// </summary>
    public bool IsToolbarVisible => EditorViewModel is null;

    public Visibility ToolbarVisibility => VisibilityHelper.GetVisibility(IsToolbarVisible,
        Visibility.Collapsed, Visibility.Visible);

    public Visibility FilterEditorVisibility => VisibilityHelper.GetNegateVisibility(IsToolbarVisible);
    #endregion

    #region Methods
    private Task ProjectManagerOnProjectActivationAsync(object _, ProjectUpdatingCancelEventArgs cancelEventArgs)
    {
        // With no open editor this does nothing, and activation proceeds on an already completed
        // task.
        EditorViewModel?.Cancel.Execute();

        return Task.CompletedTask;
    }

    private void ImageProcessingServiceOnFilterEditingStarted(FilterBase filter)
    {
        EditorViewModel = _viewModelFactory.CreateViewModel<FilterEditorViewModel>(filter);
        // A new editor replaces any earlier one.
        EditorViewModel.EditorFinished += result =>
        {
            // The reference is cleared before the service is signalled, so IsToolbarVisible is
            // already true when the result is passed on.
            EditorViewModel = null;
            _imageProcessingService.SignalFilterEditorFinished(result);
        };
    }
    #endregion
}

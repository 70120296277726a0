/*
 * View model of the filter editor. It finds the single PhotoSetViewModel of the active project's
 * content and lets a DynamicPreviewUpdater render the edited filter on the selected image. The
 * updater's changes are passed on as property changes for the preview and its histograms. Editing
 * ends through Apply, Cancel or the image processing service's FilterCloseRequested event. All
 * three call Finish, which runs only once: it unsubscribes, disposes the updater, clears the
 * preview override, raises EditorFinished and closes the view model.
 */
using System.Linq;
using Catel.MVVM;
using OpenCvSharp;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.Services.ImageProcessing.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility;

namespace Valmetra.Photo3DStudio.ImageProcessing.ViewModels
{
    /// <summary>
    /// Edits one filter before it is applied: its view (and view model, whose parent this is) is
    /// shown for Filter, the selected image shows the filter live, and the editor finishes with
    /// Apply, Cancel or the service's close request.
    /// </summary>
    public class FilterEditorViewModel : ViewModelBase
    {
        private readonly IImageProcessingService _imageProcessingService;
        private readonly IPhotoSetPreviewManagerService _photoSetPreviewManagerService;
        private readonly DynamicPreviewUpdater _dynamicPreviewUpdater;
        private bool _isFinished;

        public FilterEditorViewModel(FilterBase filter, IImageProcessingService imageProcessingService, IProjectManager projectManager,
            IViewModelManager viewModelManager, IPhotoSetPreviewManagerService photoSetPreviewManagerService,
            IPhotoSetContentManagerService photoSetContentManagerService)
        {
            Filter = filter;
            _imageProcessingService = imageProcessingService;
            _photoSetPreviewManagerService = photoSetPreviewManagerService;

            var project = (Project)projectManager.ActiveProject;
            // Cast and Single throw unless the project content has exactly one view model and it
            // is a PhotoSetViewModel.
            var photoSetViewModel = viewModelManager.GetViewModelsOfModel(project.ProjectContent)
                .Cast<PhotoSetViewModel>()
                .Single();
            _dynamicPreviewUpdater = new DynamicPreviewUpdater(filter, photoSetViewModel, photoSetPreviewManagerService, photoSetContentManagerService);
            // Both properties are read through the updater, so each update raises change
            // notifications for both.
            _dynamicPreviewUpdater.PreviewSourceUpdated += sender =>
            {
                RaisePropertyChanged(nameof(CurrentLivePreviewMatSource));
                RaisePropertyChanged(nameof(PreviewSourceHistograms));
            };

            Apply = new Command(() => Finish(true));
            Cancel = new Command(() => Finish(false));
            // Undone in Finish. Until then, the service keeps this view model reachable through
            // the handler.
            _imageProcessingService.FilterCloseRequested += OnFilterCloseRequested;

            // The first live preview is drawn during construction.
            _dynamicPreviewUpdater.UpdateLivePreview();
        }

        public FilterBase Filter { get; }

        public Command Apply { get; }

        public Command Cancel { get; }

        /// <summary>
        /// True when the filter is to be applied.
        /// </summary>
        public event SenderlessEventHandler<bool>? EditorFinished;

        public Mat? CurrentLivePreviewMatSource => _dynamicPreviewUpdater.CurrentLivePreviewMatSource;

        public Histograms? PreviewSourceHistograms => _dynamicPreviewUpdater.PreviewSourceHistograms;

        /// <summary>
        /// Off shows the selected image without the filter.
        /// </summary>
        public bool IsShowingEffect
        {
            get => _isShowingEffect;
            set
            {
                // The new value is stored before the updater is told, so the getter already
                // returns it when the change notification is raised.
                _isShowingEffect = value;
                _dynamicPreviewUpdater.ShowEffect(value);
                RaisePropertyChanged(nameof(IsShowingEffect));
            }
        }

        private bool _isShowingEffect = true;

        private void OnFilterCloseRequested(IImageProcessingService sender, bool shouldApply) => Finish(shouldApply);

        /// <summary>
        /// Several close paths can arrive, for example Apply followed by a service close request.
        /// The flag makes every call after the first do nothing.
        /// </summary>
        private async void Finish(bool apply)
        {
            if (_isFinished)
            {
                return;
            }

            _isFinished = true;
            _imageProcessingService.FilterCloseRequested -= OnFilterCloseRequested;
            // The updater and the preview override are released before the EditorFinished handlers
            // run.
            _dynamicPreviewUpdater.Dispose();
            _photoSetPreviewManagerService.ClearPreviewOverride();

            EditorFinished?.Invoke(apply);
            // The apply flag is passed on as the close result.
            await CloseViewModelAsync(apply);
        }
    }
}

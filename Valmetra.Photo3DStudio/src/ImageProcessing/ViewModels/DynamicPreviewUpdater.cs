/*
 * Computes live filter previews on a background task and publishes the results as preview
 * overrides for the selected photo. Filter and photo-set property changes call UpdateLivePreview.
 * That call either starts a pass or, if a pass is already running, sets a pending flag so one more
 * pass follows it. Each pass loads the selected image's preview Mat again only when the selection
 * changed, then filters a clone of it and hands the clone to the preview service. Dispose
 * unsubscribes from the events, waits for the running task and releases the cached Mat.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using OpenCvSharp;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
using Valmetra.Photo3DStudio.ImageProcessing.Filters.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Utility;
using static Valmetra.Photo3DStudio.Utility.ImageHelper;

namespace Valmetra.Photo3DStudio.ImageProcessing.ViewModels
{
    public class DynamicPreviewUpdater : IDisposable
    {
        private readonly FilterBase                  _filter;
        private readonly PhotoSetViewModel           _photoSetViewModel;
        private readonly IPhotoSetPreviewManagerService _photoSetPreviewManagerService;
        private readonly IPhotoSetContentManagerService _photoSetContentManagerService;

        /// <summary>
        /// Image whose preview Mat is cached in CurrentLivePreviewMatSource, compared by reference
        /// to decide whether that Mat must be reloaded.
        /// </summary>
        private PhotoSetImage? _currentLivePreviewPhotoSetImage;
        /// <summary>
        /// Non-null while a pass runs or has been chained by the previous one; null means idle, so
        /// the next request starts a new task.
        /// </summary>
        private Task?          _liveViewUpdateTask;
        /// <summary>
        /// Set when a request arrives during a running pass, so the pass schedules exactly one more
        /// run when it ends.
        /// </summary>
        private bool           _isLivePreviewUnderrun = false;
        private bool           _isShowingEffect = false;
        private bool           _isDisposed = false;

        public DynamicPreviewUpdater( FilterBase filter, PhotoSetViewModel photoSetViewModel, IPhotoSetPreviewManagerService photoSetPreviewManagerService, IPhotoSetContentManagerService photoSetContentManagerService )
        {
            _filter = filter;
            _photoSetViewModel = photoSetViewModel;
            _photoSetPreviewManagerService = photoSetPreviewManagerService;
            _photoSetContentManagerService = photoSetContentManagerService;

            _filter.PropertyChanged += OnFilterPropertyChanged;
            _photoSetViewModel.PropertyChanged += PhotoSetViewModelOnPropertyChanged;
            // Only enables updates; no pass runs until the first UpdateLivePreview call.
            _isShowingEffect = true;
        }

        /// <summary>
        /// Owned by this object; disposed when the selected image changes and in Dispose.
        /// </summary>
        public Mat? CurrentLivePreviewMatSource      { get; private set; }
        public Histograms? PreviewSourceHistograms   { get; private set; }

        public event TypedEventHandler<DynamicPreviewUpdater>? PreviewSourceUpdated;

        public void UpdateLivePreview()
        {
            if ( !_isShowingEffect ) return;

            // With no task running, the request starts a pass immediately and leaves the flag
            // alone.
            if ( _liveViewUpdateTask == null )
            {
                _liveViewUpdateTask = Task.Run( UpdateLivePreviewTask ); // Underrun was handled previously
            }
            else if ( _isLivePreviewUnderrun )
            {
                // Both remaining branches set the flag, so any number of requests during one pass,
                // for example three, collapse into a single extra pass.
                _isLivePreviewUnderrun = true; // Another pass is already pending after the running one
            }
            else
            {
                _isLivePreviewUnderrun = true; // Try to handle underrun if one occurs by looping again after finished task
            }
        }

        public void ShowEffect( bool show )
        {
            _isShowingEffect = show;

            if ( show )
            {
                UpdateLivePreview();
            }
            else
            {
                // Hiding the effect removes the filtered override, so the unfiltered preview shows
                // again.
                _photoSetPreviewManagerService.ClearPreviewOverride();
            }
        }

        public void Dispose()
        {
            _isDisposed = true;

            _photoSetViewModel.PropertyChanged -= PhotoSetViewModelOnPropertyChanged;
            _filter.PropertyChanged            -= OnFilterPropertyChanged;

            // Waiting first keeps the cached Mat alive until the running pass has finished using
            // it.
            _liveViewUpdateTask?.Wait();
            _liveViewUpdateTask?.Dispose();

            CurrentLivePreviewMatSource?.Dispose();
        }

        private void UpdateLivePreviewTask()
        {
            var selectedImage = _photoSetViewModel.SelectedImage;
            if ( !ReferenceEquals( _currentLivePreviewPhotoSetImage, selectedImage ) ) // Prevent exception trying to dispose Mat since it might be displayed
            {
                CurrentLivePreviewMatSource?.Dispose();

                _currentLivePreviewPhotoSetImage = selectedImage;
                // A new source is loaded only on a selection change, so filter tweaks on the same
                // image reuse the cached Mat.
                CurrentLivePreviewMatSource      = _photoSetContentManagerService.GetCurrentPreviewImage( selectedImage );

                PreviewSourceHistograms          = GetHistograms( CurrentLivePreviewMatSource );

                // Subscribers are told about the new source and histograms before any filtered
                // result is published.
                PreviewSourceUpdated?.Invoke( this );
            }

            // A crop filter or an empty selection publishes no filtered image, but a pending
            // request still chains another pass.
            if (_filter is CropFilter || selectedImage == null)
            {
                if ( _isLivePreviewUnderrun && !_isDisposed )
                {
                    _isLivePreviewUnderrun = false;
                    _liveViewUpdateTask = Task.Run( UpdateLivePreviewTask );
                }
                else
                {
                    _liveViewUpdateTask = null;
                }
                return;
            }

            // ReSharper disable once PossibleNullReferenceException
            using ( var scaledPreview = CurrentLivePreviewMatSource.Clone() )
            {

                // The clone is filtered, so the cached source stays unfiltered for later passes.
                _filter.ApplyInPlace( scaledPreview );

                // After Dispose the filtered result is dropped and not published.
                if ( _isDisposed ) return;

                // While the effect is hidden, this pass publishes nothing; ShowEffect(true) requests a fresh update.
                if ( !_isShowingEffect )
                {
                    _liveViewUpdateTask = null;
                    return;
                }

                // The override is published from the background task, before the using block
                // disposes the clone.
                _photoSetPreviewManagerService.OverridePreviewForImage( selectedImage, scaledPreview );

                // Reruns when requests arrived during filtering or the selection changed
                // meanwhile, so the preview ends up matching the latest state.
                if ( _isLivePreviewUnderrun || selectedImage != _photoSetViewModel.SelectedImage )
                {
                    _liveViewUpdateTask = Task.Run( UpdateLivePreviewTask ); // We've had one or more requests during our processing, so generate a new preview.
                    _isLivePreviewUnderrun = false;
                }
                else
                {
                    _liveViewUpdateTask = null; // We're done, so no task is running anymore
                }

            }
        }

        private void PhotoSetViewModelOnPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Only selection changes matter here; other photo-set properties don't affect the
            // preview.
            if ( e.PropertyName == nameof( PhotoSetViewModel.SelectedImage ) )
                UpdateLivePreview();
        }

        private void OnFilterPropertyChanged( object o, PropertyChangedEventArgs args )
        {
            // Don't update again when this is a cropfilter, because this only sets the ImageCrop property
            if (_filter is not CropFilter)
                UpdateLivePreview();
        }
    }
}

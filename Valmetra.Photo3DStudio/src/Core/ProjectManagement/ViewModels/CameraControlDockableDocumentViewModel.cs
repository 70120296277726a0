using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Catel.Data;
using Catel.MVVM;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using static Valmetra.Photo3DStudio.CameraControl.Interfaces.CameraApiExtensions;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels
{
    /// <summary>
    /// Document panel for one camera, titled with the camera's name and its place in the camera
    /// order.
    /// </summary>
    internal sealed class CameraControlDockableDocumentViewModel : ViewModelBase
    {
        private readonly ICameraOrderingService _cameraOrderingService;
        private readonly ICameraManagerService _cameraManagerService;

        public CameraControlDockableDocumentViewModel(
            CameraController cameraController,
            ICameraOrderingService cameraOrderingService,
            ICameraManagerService cameraManagerService)
        {
            _cameraOrderingService = cameraOrderingService;
            _cameraManagerService = cameraManagerService;
            // Must be assigned before OnCameraOrderingChanged runs, since the title is read from
            // CameraController.CameraApi.
            CameraController = cameraController;

            // Sets the first title right away, because the ordering subscription only starts in
            // InitializeAsync and nothing re-titles before then.
            OnCameraOrderingChanged();

        }

        #region Title property

        /// <summary>
        ///     Gets or sets the Title value.
        /// </summary>
        public override string Title
        {
            get => GetValue<string>(TitleProperty);
            protected set => SetValue(TitleProperty, value);
        }

        /// <summary>
        ///     Title property data.
        /// </summary>
        public static readonly PropertyData TitleProperty = RegisterProperty(nameof(Title), typeof(string));

        #endregion

        public CameraController CameraController { get; }

        #region Overrides of ViewModelBase

        /// <summary>
        /// Called when the view model is initializing.
        /// </summary>
        /// <remarks>
        /// In this method, the view model has only to handle initializations that are either mandatory for the model
        /// (view model cannot work without) or have direct relations to the model (then later cancelling can revert the
        /// values).
        /// </remarks>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Listens only while the document is open. CloseAsync disposes this, so a closed panel
            // stops re-titling.
            _subscriptions = new CompositeDisposable()
            {
                _cameraOrderingService.OrderingChanged.Subscribe(_ =>
                    {
                        OnCameraOrderingChanged();
                    }),
            };
        }

        /// <summary>
        /// Called when the view model is closed.
        /// </summary>
        protected override Task CloseAsync()
        {
            // _subscriptions stays null if the view model closes without InitializeAsync having
            // run.
            _subscriptions?.Dispose();
            return base.CloseAsync();
        }

        #endregion

        private void OnCameraOrderingChanged()
        {
            Title = CameraController.CameraApi
                .NameWithOrdering(_cameraManagerService, _cameraOrderingService);
            RaisePropertyChanged(nameof(Title));
        }

        private CompositeDisposable _subscriptions;
    }
}

/*
 * Binds one camera's capture settings, live-view commands and ordering slot to the UI.
 * InitializeAsync fills the option lists and reads the current format, shutter speed, aperture and
 * ISO from the camera's components. It then listens for changes the camera reports. User changes
 * to a Selected property are written back to the camera, while changes that come from the camera
 * are applied under _suppressCameraParametersChangeHandlers so they are not written back. Every
 * subscription is collected in _subscriptions and disposed in CloseAsync.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows;
using Catel.MVVM;
using Catel.Services;
using DynamicData;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Common.Extensions;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.ViewModels
{
    public class CameraViewModel : ViewModelBase
    {
        private readonly IMessageService _messageService;
        private readonly IDispatcherService _dispatcherService;
        private readonly ICameraOrderingService _cameraOrderingService;
        private readonly ICameraManagerService _cameraManagerService;
        /// <summary>
        /// Holds the camera-list and ordering subscriptions made in the constructor, plus the
        /// camera event detachment added by InitializeAsync, so one Dispose ends them all.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;
        /// <summary>
        /// While true, the OnSelected...Changed handlers return at once, so values read from the
        /// camera are shown without being sent back to it.
        /// </summary>
        private bool _suppressCameraParametersChangeHandlers;

        public CameraViewModel(CameraController cameraController, IMessageService messageService,
            IDispatcherService dispatcherService, ICameraOrderingService cameraOrderingService, ICameraManagerService cameraManagerService)
        {
            CameraController = cameraController;
            _messageService = messageService;
            _dispatcherService = dispatcherService;
            _cameraOrderingService = cameraOrderingService;
            _cameraManagerService = cameraManagerService;

            // Both commands go through WrapOnExecute, so a failed start or stop shows an error and
            // disposes the controller instead of throwing out of the command.
            StartLiveView = new TaskCommand(WrapOnExecute(CameraController.ExecuteStartLiveView), CameraController.CanExecuteStartLiveView);
            StopLiveView = new TaskCommand(WrapOnExecute(CameraController.ExecuteStopLiveView), CameraController.CanExecuteStopLiveView);

            // Fills AvailableOrderingIds and OrderingId before any OrderingChanged event can
            // arrive.
            OnOrderingChanged();

            _subscriptions = new CompositeDisposable

            {
                _cameraManagerService.Cameras.Connect().Subscribe(OnCamerasCollectionChanged),
                _cameraOrderingService.OrderingChanged.Subscribe(_ =>
                {
                    OnOrderingChanged();
                }),
            };
        }

        /// <summary>
        /// Catel treats CameraController as the model, which lets properties marked
        /// ViewModelToModel map to its members of the same name.
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public CameraController CameraController { get; private set; }

        /// <summary>
        /// Mirrors CameraController.State through Catel's model mapping.
        /// </summary>
        [ViewModelToModel]
        public CameraControlState State { get; private set; }

        /// <summary>
        /// These option lists are null until InitializeAsync has run.
        /// </summary>
        public ObservableCollection<ICameraImageSetFormat> AvailableFormats { get; private set; }

        public ObservableCollection<ICameraPropertyValue> AvailableShutterSpeedValues { get; private set; }

        public ObservableCollection<ICameraPropertyValue> AvailableApertureValues { get; private set; }

        public ObservableCollection<ICameraPropertyValue> AvailableIsoValues { get; private set; }

        /// <summary>
        /// Each Selected property is two-way: the user sets it to change the camera, and camera
        /// events set it through PropertyChangeAction.
        /// </summary>
        public ICameraImageSetFormat SelectedFormat { get; set; }
        public ICameraPropertyValue SelectedShutterSpeedValue { get; set; }
        public ICameraPropertyValue SelectedApertureValue { get; set; }
        public ICameraPropertyValue SelectedIsoValue { get; set; }

        /// <summary>
        /// Setting this runs OnOrderingIdChanged, which passes the new id to the ordering service.
        /// </summary>
        public int OrderingId { get; set; }
        public int[] AvailableOrderingIds { get; set; }
        /// <summary>
        /// Shows the ordering selector only with two or more cameras; with one camera the Count is
        /// 1 and it is Collapsed.
        /// </summary>
        public Visibility OrderingSelectorVisibility => _cameraManagerService.Cameras.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

        public TaskCommand StartLiveView { get; }
        public TaskCommand StopLiveView { get; }

        protected override Task CloseAsync()
        {
            // Ends the camera-list, ordering and camera event subscriptions so they stop calling
            // into this view model after it closes.
            _subscriptions.Dispose();
            return base.CloseAsync();
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            var photoShootingProvider = CameraController.CameraApi.GetComponent<IPhotoShootingProvider>();
            var basicPhotoShootingSettingsProvider = CameraController.CameraApi.GetComponent<IBasicPhotoShootingSettingsProvider>();

            AvailableFormats =
                new ObservableCollection<ICameraImageSetFormat>(photoShootingProvider.AvailableImageSetFormats);
            AvailableShutterSpeedValues =
                new ObservableCollection<ICameraPropertyValue>(basicPhotoShootingSettingsProvider
                    .AvailableShutterSpeedValues);
            AvailableApertureValues =
                new ObservableCollection<ICameraPropertyValue>(basicPhotoShootingSettingsProvider.AvailableApertureValues);
            AvailableIsoValues =
                new ObservableCollection<ICameraPropertyValue>(basicPhotoShootingSettingsProvider.AvailableIsoValues);

            // Turns on suppression for the initial read, so the handlers do not write the values
            // just read back to the camera.
            _suppressCameraParametersChangeHandlers = true;
            SelectedFormat = await photoShootingProvider.GetImageSetFormat();
            SelectedShutterSpeedValue = await basicPhotoShootingSettingsProvider.GetShutterSpeed();
            SelectedApertureValue = await basicPhotoShootingSettingsProvider.GetAperture();
            SelectedIsoValue = await basicPhotoShootingSettingsProvider.GetIso();
            _suppressCameraParametersChangeHandlers = false;

            // The event handlers are attached only after the initial values are in place.
            photoShootingProvider.ImageSetFormatChanged += OnCameraImageSetFormatChanged;
            basicPhotoShootingSettingsProvider.ShutterSpeedChanged += OnCameraShutterSpeedChanged;
            basicPhotoShootingSettingsProvider.ApertureChanged += OnCameraApertureChanged;
            basicPhotoShootingSettingsProvider.IsoChanged += OnCameraIsoChanged;
            // The detachment is registered in _subscriptions so CloseAsync also unhooks these
            // camera events.
            _subscriptions.Add(Disposable.Create(() =>
            {
                photoShootingProvider.ImageSetFormatChanged -= OnCameraImageSetFormatChanged;
                basicPhotoShootingSettingsProvider.ShutterSpeedChanged -= OnCameraShutterSpeedChanged;
                basicPhotoShootingSettingsProvider.ApertureChanged -= OnCameraApertureChanged;
                basicPhotoShootingSettingsProvider.IsoChanged -= OnCameraIsoChanged;
            }));
        }

        /// <summary>
        /// Runs on a camera event. It routes the reported value through PropertyChangeAction, so
        /// the view updates without the value being echoed to the camera.
        /// </summary>
        private void OnCameraImageSetFormatChanged(object sender, ICameraImageSetFormat value)
        {
            PropertyChangeAction(() => SelectedFormat = value);
        }

        private void OnCameraShutterSpeedChanged(object sender, ICameraPropertyValue value)
        {
            PropertyChangeAction(() => SelectedShutterSpeedValue = value);
        }

        private void OnCameraApertureChanged(object sender, ICameraPropertyValue value)
        {
            PropertyChangeAction(() => SelectedApertureValue = value);
        }

        private void OnCameraIsoChanged(object sender, ICameraPropertyValue value)
        {
            PropertyChangeAction(() => SelectedIsoValue = value);
        }

        private void OnCamerasCollectionChanged(IChangeSet<CameraController, CameraController> c)
        {
            // Only the selector's visibility depends on the camera count, so no other property is
            // refreshed.
            RaisePropertyChanged(nameof(OrderingSelectorVisibility));
        }

        private void OnOrderingChanged()
        {
            // Once the controller has been disposed, for example after a failed command, ordering
            // updates are ignored.
            if (CameraController.IsDisposed)
            {
                return;
            }

            AvailableOrderingIds = _cameraOrderingService.AvailableOrderingIds;
            OrderingId = _cameraOrderingService.GetOrderingId(CameraController.CameraApi);
        }

        /// <summary>
        /// Runs when OrderingId changes and moves this camera to the chosen ordering slot.
        /// </summary>
        private void OnOrderingIdChanged()
        {
            if (CameraController.IsDisposed)
            {
                return;
            }

            _cameraOrderingService.ChangeOrderingId(CameraController.CameraApi, OrderingId);
        }

        private Func<Task> WrapOnExecute(Func<Task> onExecute)
        {
            return async () =>
            {
                try
                {
                    await onExecute();
                }
                catch (Exception ex)
                {
                    // Shows the inner exception when there is one, so a wrapping exception does
                    // not hide the real cause.
                    await _messageService.ShowErrorAsync(ex.InnerException ?? ex);
                    Log.Error(ex, "Error while executing action from CameraViewModel");
                    // Disposing the controller makes the IsDisposed checks in every handler skip
                    // any further camera calls.
                    CameraController.Dispose();
                }
            };
        }

        /// <summary>
        /// Runs when SelectedFormat changes. It blocks on the camera calls and catches their
        /// failures, so the setter never throws.
        /// </summary>
        private void OnSelectedFormatChanged()
        {
            if (_suppressCameraParametersChangeHandlers)
            {
                return;
            }

            if (CameraController.IsDisposed)
            {
                return;
            }

            try
            {
                // Reads the camera's current format first and writes only when it differs.
                // Exceptions from Result and Wait arrive wrapped, hence the InnerException
                // unwrapping in the catch.
                if (CameraController.CameraApi.GetComponent<IPhotoShootingProvider>().GetImageSetFormat()
                        .Result != SelectedFormat)
                {
                    CameraController.CameraApi.GetComponent<IPhotoShootingProvider>().SetImageSetFormat(SelectedFormat).Wait();
                }
            }
            catch (Exception ex)
            {
                _messageService.ShowErrorAsync(ex.InnerException ?? ex);
            }
        }

        private void OnSelectedShutterSpeedValueChanged()
        {
            if (_suppressCameraParametersChangeHandlers)
            {
                return;
            }

            if (CameraController.IsDisposed)
            {
                return;
            }

            try
            {
                // Blocks until the camera accepts the shutter speed, so a failure is caught below.
                CameraController.CameraApi.GetComponent<IBasicPhotoShootingSettingsProvider>().SetShutterSpeed(SelectedShutterSpeedValue).Wait();
            }
            catch (Exception ex)
            {
                _messageService.ShowErrorAsync(ex.InnerException ?? ex);
            }
        }

        private void OnSelectedApertureValueChanged()
        {
            if (_suppressCameraParametersChangeHandlers)
            {
                return;
            }

            if (CameraController.IsDisposed)
            {
                return;
            }

            try
            {
                // Blocks until the camera accepts the aperture, so a failure is caught below.
                CameraController.CameraApi.GetComponent<IBasicPhotoShootingSettingsProvider>().SetAperture(SelectedApertureValue).Wait();
            }
            catch (Exception ex)
            {
                _messageService.ShowErrorAsync(ex.InnerException ?? ex);
            }
        }

        private void OnSelectedIsoValueChanged()
        {
            if (_suppressCameraParametersChangeHandlers)
            {
                return;
            }

            if (CameraController.IsDisposed)
            {
                return;
            }

            try
            {
                // Unlike the other setters, this does not block on the ISO task.
                CameraController.CameraApi.GetComponent<IBasicPhotoShootingSettingsProvider>().SetIso(SelectedIsoValue).Forget();
            }
            catch (Exception ex)
            {
                _messageService.ShowErrorAsync(ex.InnerException ?? ex);
            }
        }

        /// <summary>
        /// Applies a camera-originated change on the dispatcher thread, with suppression on, so the
        /// matching OnSelected...Changed handler returns without calling the camera.
        /// </summary>
        private void PropertyChangeAction(Action propertyChangeAction)
        {
            _dispatcherService.Invoke(() =>
            {
                // The flag is set inside the dispatched action, so it is on only while that
                // assignment runs.
                _suppressCameraParametersChangeHandlers = true;
                propertyChangeAction();
                _suppressCameraParametersChangeHandlers = false;
            }, true);
        }
    }
}

/*
 * Drives the status bar: turntable, crane and first-camera status texts, each with a colored
 * brush, plus the top background process and an application-update prompt. InitializeAsync
 * attaches handlers to the state managers, the language service, the background-process collection
 * and a DynamicData camera stream. It then pushes the current state once and starts the update
 * check without awaiting it. CloseAsync detaches the same handlers. The update check fills
 * _releaseNotes and then CurrentUpdateState, whose setter rebuilds the update text; the UpdateApp
 * command optionally confirms, runs the update process and resets that state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using DynamicData;
using NGettext;
using Valmetra.Photo3DStudio.Activation.Common;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using Squirrel;
using Serilog;

namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    /// <summary>
    /// StatusBarViewModel view model.
    /// </summary>
    internal class StatusBarViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Shared brushes: green for ready or live, orange for any busy phase, red for
        /// disconnected.
        /// </summary>
        private static readonly SolidColorBrush OkBrush = Brushes.Green;

        private static readonly SolidColorBrush BusyBrush = Brushes.Orange;

        private static readonly SolidColorBrush NotOkBrush = Brushes.Red;

        #endregion

        #region Fields

        private readonly IValmetraDevicesManagerService _devicesManagerService;

        private readonly ITurntableControlStateManager _turntableControlStateManager;

        private readonly ICraneControlStateManager _craneControlStateManager;

        private readonly ILanguageServiceExtended _languageService;

        private readonly IApplicationUpdateService _applicationUpdateService;

        private readonly ApplicationUpdateBackgroundProcess.Factory _updateProcessFactory;

        private readonly IMessageService _messageService;

        private readonly IUIVisualizerService _uiVisualizerService;

        private readonly IApplicationConfigurationProviderService _applicationConfigurationProvider;

        private readonly ITypeFactory _typeFactory;
        private readonly ICameraManagerService _cameraManagerService;

        /// <summary>
        /// Created in InitializeAsync and disposed in CloseAsync; null before initialization, so
        /// disposal uses a null check.
        /// </summary>
        private IDisposable? _camerasSubscription;

        /// <summary>
        /// Current update state, represents all update states via single variable 
        /// </summary>
        private UpdateState _currentUpdateState;

        /// <summary>
        /// Release notes of the update that is currently in process
        /// </summary>
        private IReadOnlyCollection<ReleaseInfo>? _releaseNotes;

        #endregion

        #region Constructors

        /// <summary>
        /// Only the collection of backgroundProcessManagerService is kept. UpdateApp's can-execute
        /// predicate reads CanUpdateApp, so the command stays disabled until
        /// HandleApplicationUpdates finds releases to apply.
        /// </summary>
        public StatusBarViewModel(IBackgroundProcessManagerService backgroundProcessManagerService, IValmetraDevicesManagerService devicesManagerService, ITurntableControlStateManager turntableControlStateManager, ICraneControlStateManager craneControlStateManager, ILanguageServiceExtended languageService, IApplicationUpdateService applicationUpdateService, ApplicationUpdateBackgroundProcess.Factory updateProcessFactory, IMessageService messageService, IUIVisualizerService uiVisualizerService, IApplicationConfigurationProviderService applicationConfigurationProvider, ITypeFactory typeFactory, ICameraManagerService cameraManagerService)
        {
            _devicesManagerService = devicesManagerService;
            _turntableControlStateManager = turntableControlStateManager;
            _craneControlStateManager = craneControlStateManager;
            _languageService = languageService;
            _applicationUpdateService = applicationUpdateService;
            _updateProcessFactory = updateProcessFactory;
            _messageService = messageService;
            _uiVisualizerService = uiVisualizerService;
            _applicationConfigurationProvider = applicationConfigurationProvider;
            _typeFactory = typeFactory;
            _cameraManagerService = cameraManagerService;

            // The same collection instance is exposed rather than a copy, so the view and
            // TopProcess see every change the manager makes.
            BackgroundProcesses = backgroundProcessManagerService.BackgroundProcesses;

            UpdateApp = new TaskCommand<bool>(UpdateAppOnExecute, _ => CanUpdateApp);
        }

        #endregion

        #region Properties

        public ObservableCollection<BackgroundProcessBase> BackgroundProcesses { get; }
        /// <summary>
        /// The last item of the collection, or null when it is empty. It is computed, so
        /// BackgroundProcessesOnCollectionChanged raises its change notification by hand.
        /// </summary>
        public BackgroundProcessBase? TopProcess => BackgroundProcesses.LastOrDefault();

        public string TurntableStatus
        {
            get { return GetValue<string>(TurntableStatusProperty); }
            set { SetValue(TurntableStatusProperty, value); }
        }

        public SolidColorBrush TurntableStatusBrush
        {
            get { return GetValue<SolidColorBrush>(TurntableStatusBrushProperty); }
            set { SetValue(TurntableStatusBrushProperty, value); }
        }

        public string TurntableInfo
        {
            get { return GetValue<string>(TurntableInfoProperty); }
            set { SetValue(TurntableInfoProperty, value); }
        }

        public string CameraName
        {
            get { return GetValue<string>(CameraNameProperty); }
            set { SetValue(CameraNameProperty, value); }
        }

        public string CameraStatus
        {
            get { return GetValue<string>(CameraStatusProperty); }
            set { SetValue(CameraStatusProperty, value); }
        }

        public SolidColorBrush CameraStatusBrush
        {
            get { return GetValue<SolidColorBrush>(CameraStatusBrushProperty); }
            set { SetValue(CameraStatusBrushProperty, value); }
        }

        public string CraneStatus
        {
            get { return GetValue<string>(CraneStatusProperty); }
            set { SetValue(CraneStatusProperty, value); }
        }

        public SolidColorBrush CraneStatusBrush
        {
            get { return GetValue<SolidColorBrush>(CraneStatusBrushProperty); }
            set { SetValue(CraneStatusBrushProperty, value); }
        }

        public string ApplicationUpdateText
        {
            get { return GetValue<string>(ApplicationUpdateTextProperty); }
            set { SetValue(ApplicationUpdateTextProperty, value); }
        }

        /// <summary>
        /// The bool argument chooses whether a confirmation dialog is shown first: true for a user
        /// click, false for the automatic path in HandleApplicationUpdates.
        /// </summary>
        public TaskCommand<bool> UpdateApp { get; set; }

        public bool CanUpdateApp
        {
            get { return GetValue<bool>(CanUpdateAppProperty); }
            set { SetValue(CanUpdateAppProperty, value); }
        }

        /// <summary>
        /// Every assignment, even of the same value, rebuilds ApplicationUpdateText. _releaseNotes
        /// must therefore hold data before this is set to a state whose text reads it.
        /// </summary>
        private UpdateState CurrentUpdateState
        {
            get => _currentUpdateState;
            set
            {
                _currentUpdateState = value;

                UpdateApplicationUpdateText();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handlers are attached before the initial values are pushed, so a state change between
        /// the two steps still reaches the view.
        /// </summary>
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Subscribe to background process to update bindings
            BackgroundProcesses.CollectionChanged += BackgroundProcessesOnCollectionChanged;

            _turntableControlStateManager.StateChanged += TurntableControlStateManagerOnStateChanged;
            _craneControlStateManager.StateChanged += CraneControlStateManagerOnStateChanged;
            _languageService.LanguageUpdated += LanguageServiceOnLanguageUpdated;

            // Initial state
            TurntableControlStateManagerOnStateChanged(_turntableControlStateManager);
            CraneControlStateManagerOnStateChanged(_craneControlStateManager);
            // The camera text follows the camera list and each camera's state.
            OnCameraStateUpdated();
            // Connect emits the current cameras and then every add or remove. Do refreshes the
            // text on each such changeset. MergeMany subscribes to each camera's StateChanged,
            // maps it to the camera itself, and drops that inner subscription when the camera
            // leaves the list.
            _camerasSubscription = _cameraManagerService.Cameras.Connect()
                .Do(_ => OnCameraStateUpdated())
                .MergeMany(camera => camera.StateChanged.Select(_ => camera))
                .Subscribe(CameraControllerItemOnStateChanged);

            // Gets the state of current process and show appropriate react
            // DO NOT AWAIT for this task it will block the Initialize completion.
            HandleApplicationUpdates().Forget();
        }

        protected override async Task CloseAsync()
        {
            // Unsubscribe handlers to avoid memory leaks
            BackgroundProcesses.CollectionChanged -= BackgroundProcessesOnCollectionChanged;

            _turntableControlStateManager.StateChanged -= TurntableControlStateManagerOnStateChanged;
            _craneControlStateManager.StateChanged -= CraneControlStateManagerOnStateChanged;
            _languageService.LanguageUpdated -= LanguageServiceOnLanguageUpdated;
            // Disposing the outer subscription also ends every per-camera StateChanged
            // subscription made by MergeMany.
            _camerasSubscription?.Dispose();

            await base.CloseAsync();
        }

        /// <summary>
        /// Reaction to <see cref="CurrentUpdateState"/> changes to visualize this in UI
        /// </summary>
        private void UpdateApplicationUpdateText()
        {
            // Both update states read _releaseNotes.First() and need at least one entry. Because
            // the notes are sorted newest first, the newest version is shown. For example, with
            // notes 2.3.0 and 2.2.0 the text reads "Photo3DStudio v2.3.0 available, click to
            // install". The current catalog is used, so a language change re-runs this method.
            ApplicationUpdateText = CurrentUpdateState switch
            {
                UpdateState.NoUpdate        => string.Empty,
                UpdateState.UpdateAvailable => _languageService.CurrentCatalog.GetString("Photo3DStudio v{0} available, click to install", _releaseNotes.First().Version),
                UpdateState.UpdateInProgress=> _languageService.CurrentCatalog.GetString("Photo3DStudio v{0} is being installed", _releaseNotes.First().Version),
                _                           => throw new ArgumentOutOfRangeException(nameof(CurrentUpdateState), CurrentUpdateState, null)
            };
        }

        /// <summary>
        /// The sender is ignored, because only the first camera in the list is displayed and
        /// OnCameraStateUpdated looks it up again.
        /// </summary>
        private void CameraControllerItemOnStateChanged(CameraController sender)
        {
            OnCameraStateUpdated();
        }

        /// <summary>
        /// Checks pending update state and updates <see cref="CurrentUpdateState"/> accordingly
        /// </summary>
        private async Task HandleApplicationUpdates()
        {
            // Assigned inside the try so that a failure of either service call lands in the single
            // catch below.
            IReadOnlyCollection<ReleaseInfo> allReleaseNotes;

            try
            {
                var updateInfo = await _applicationUpdateService.CheckForUpdate();

                allReleaseNotes = await _applicationUpdateService.GetReleaseNotes();

                // Returns before any state is assigned, so CanUpdateApp stays false and the update
                // text is never set.
                if (updateInfo.CurrentlyInstalledVersion == null)
                {
                    Log.Error("Unable to detect installed version of Photo3DStudio 2");
                    return;
                }

                // Collect info related to update
                _releaseNotes = allReleaseNotes
                                .Where(release => Version.Parse(release.Version) > updateInfo.CurrentlyInstalledVersion.Version.Version)
                                .OrderByDescending(release => Version.Parse(release.Version))
                                .ToArray();

                // Availability comes from the updater's ReleasesToApply, not from the filtered
                // notes; a null list counts as zero.
                CanUpdateApp = (updateInfo.ReleasesToApply?.Count ?? 0) > 0;

                // Assigned after _releaseNotes so that the setter's text rebuild can read the
                // newest version.
                CurrentUpdateState = CanUpdateApp ? UpdateState.UpdateAvailable : UpdateState.NoUpdate;

                // With automatic updates enabled, the command runs with false, which skips the
                // dialog. Execute is not awaited here.
                if (CanUpdateApp && _applicationConfigurationProvider.Configuration.Application.IsAutomaticUpdatesEnabled)
                {
                    UpdateApp.Execute(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure while checking, fetching notes or parsing versions is only logged.
                // Whatever state was already assigned stays as it is.
                Log.Error(ex, "Unable to check for updates");
            }
        }

        /// <summary>
        /// Runs as the UpdateApp command. Exceptions from the update process are shown through the
        /// message service instead of escaping the command.
        /// </summary>
        private async Task UpdateAppOnExecute(bool askConfirmation)
        {
            if (askConfirmation)
            {
                // The type factory supplies the dialog's remaining constructor dependencies from
                // the container. The release notes model is the only explicit argument.
                var dialogVm = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<UpdateAppDialogViewModel>(new ReleaseNotesModel(_releaseNotes));

                var result = await _uiVisualizerService.ShowDialogAsync(dialogVm);
                // A dialog result of null (closed) or false (declined) cancels before any state
                // changes.
                if (result is (null or false))
                {
                    return;
                }
            }

            try
            {
                // Switches the text to "being installed" before the process starts, so the prompt
                // changes for the whole install.
                CurrentUpdateState = UpdateState.UpdateInProgress;
                await _updateProcessFactory.StartNew(_releaseNotes).Task;

                // Runs only after the process task completes without throwing. NoUpdate yields
                // empty text, so clearing _releaseNotes first does not trigger a read of null
                // notes.
                CanUpdateApp = false;
                _releaseNotes = null;
                CurrentUpdateState = UpdateState.NoUpdate;
            }
            catch (Exception ex)
            {
                await _messageService.ShowErrorAsync(ex);
            }
        }

        /// <summary>
        /// Every status string is translated when it is assigned, so each text-producing handler is
        /// re-run to rebuild its text in the new language.
        /// </summary>
        private void LanguageServiceOnLanguageUpdated(object sender, EventArgs e)
        {
            TurntableControlStateManagerOnStateChanged(_turntableControlStateManager);
            CraneControlStateManagerOnStateChanged(_craneControlStateManager);
            OnCameraStateUpdated();
            UpdateApplicationUpdateText();
        }

        private void BackgroundProcessesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change, including add, remove or reset, may change the last item, so the
            // notification is raised unconditionally.
            RaisePropertyChanged(nameof(TopProcess));
        }

        private void TurntableControlStateManagerOnStateChanged(ITurntableControlStateManager sender)
        {
            var newState = sender.State;
            switch (newState)
            {
                case TurntableControlState.Disconnected:
                    // The "turntable" context lets translators render this "disconnected"
                    // differently from the camera's; the crane uses the plain string.
                    TurntableStatus = _languageService.CurrentCatalog.GetParticularString("turntable", "disconnected");
                    TurntableStatusBrush = NotOkBrush;
                    TurntableInfo = string.Empty;
                    break;
                case TurntableControlState.Connected:
                case TurntableControlState.Ready:
                    // .Result blocks the calling thread until the version query finishes. This
                    // happens on every Connected or Ready event and on each language change.
                    var versionInfoProvider = _devicesManagerService.TurnTableApi
                                                                    .GetComponent<IVersionInfoProvider>();
                    var versionInfo = versionInfoProvider.GetVersionInfo().Result;
                    TurntableStatus = _languageService.GetString("is ready");
                    TurntableStatusBrush = OkBrush;
                    // The result looks like "<model name> (<firmware>) with Wi-Fi support,
                    // <connection info>"; the Wi-Fi part appears only when the features contain
                    // "SUPPORT_WIFI".
                    var sb = new StringBuilder(256);
                    sb.Append(versionInfo.Model.ToModelName() + " (" + versionInfo.FirmwareVersion + ")");
                    if (versionInfo.Features.Contains("SUPPORT_WIFI"))
                    {
                        sb.Append(' ');
                        sb.Append(_languageService.GetString("with Wi-Fi support"));
                    }
                    sb.Append(", ");
                    sb.Append(_devicesManagerService.TurnTableApi.ConnectionInfo);
                    TurntableInfo = sb.ToString();
                    break;
                // The busy cases change only the status and brush. TurntableInfo keeps the text
                // from the last Connected or Ready state.
                case TurntableControlState.StartingRotation:
                case TurntableControlState.StartingRotation_WantCancel:
                case TurntableControlState.StartingRotation_WantCancelAndStartNew:
                case TurntableControlState.Rotating:
                    TurntableStatus = _languageService.GetString("is rotating");
                    TurntableStatusBrush = BusyBrush;
                    break;
                case TurntableControlState.StartingCancellingRotation:
                case TurntableControlState.StartingCancellingRotation_WantStartNew:
                case TurntableControlState.CancellingRotation:
                case TurntableControlState.CancellingRotation_WantStartNew:
                    TurntableStatus = _languageService.GetString("is stopping rotation");
                    TurntableStatusBrush = BusyBrush;
                    break;
                case TurntableControlState.SettingEngineLocked:
                    TurntableStatus = _languageService.GetString("is locking motor");
                    TurntableStatusBrush = BusyBrush;
                    break;
                case TurntableControlState.ShootingPhotos:
                    TurntableStatus = _languageService.GetString("is in photo shooting");
                    TurntableStatusBrush = BusyBrush;
                    break;
                default:
                    // Any state without a case throws, so a new enum member needs a case here
                    // before it can occur.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void CraneControlStateManagerOnStateChanged(ICraneControlStateManager sender)
        {
            var newState = sender.State;
            switch (newState)
            {
                // Connected and Ready share the same green "ready" text, and every movement,
                // waiting and cancelling phase collapses into "moving".
                case CraneControlState.Disconnected:
                    CraneStatus = _languageService.GetString("disconnected");
                    CraneStatusBrush = NotOkBrush;
                    break;
                case CraneControlState.Connected:
                case CraneControlState.Ready:
                    CraneStatus = _languageService.GetString("ready");
                    CraneStatusBrush = OkBrush;
                    break;
                case CraneControlState.StartingMovement:
                case CraneControlState.Moving:
                case CraneControlState.WaitingPosition:
                case CraneControlState.Cancelling:
                case CraneControlState.WaitingFullCancel:
                    CraneStatus = _languageService.GetString("moving");
                    CraneStatusBrush = BusyBrush;
                    break;
                case CraneControlState.ShootingPhotos:
                    CraneStatus = _languageService.GetString("is in photo shooting");
                    CraneStatusBrush = BusyBrush;
                    break;
                default:
                    // Any crane state without a case throws, just as in the turntable handler.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only the first camera in the manager's list is shown. An empty list yields an empty name
        /// and the red context-specific "disconnected" text.
        /// </summary>
        private void OnCameraStateUpdated()
        {
            var firstCamera = _cameraManagerService.Cameras.Items.FirstOrDefault();
            if (firstCamera == null)
            {
                CameraName = string.Empty;
                CameraStatus = _languageService.CurrentCatalog.GetParticularString("camera", "disconnected");
                CameraStatusBrush = NotOkBrush;
                return;
            }

            CameraName = firstCamera.CameraApi.CameraName;
            switch (firstCamera.State)
            {
                // Ready and LiveView both use the green brush; every shooting or recording state
                // uses orange.
                case CameraControlState.Ready:
                    CameraStatus = _languageService.CurrentCatalog.GetParticularString("camera", "is ready");
                    CameraStatusBrush = OkBrush;
                    break;
                case CameraControlState.LiveView:
                    CameraStatus = _languageService.GetString("is in Live View");
                    CameraStatusBrush = OkBrush;
                    break;
                case CameraControlState.ShootingSinglePhoto:
                    CameraStatus = _languageService.GetString("is shooting single photo");
                    CameraStatusBrush = BusyBrush;
                    break;
                case CameraControlState.ShootingPhotos:
                    CameraStatus = _languageService.GetString("is in photo shooting");
                    CameraStatusBrush = BusyBrush;
                    break;
                case CameraControlState.RecordingVideo:
                    CameraStatus = _languageService.GetString("is recording video");
                    CameraStatusBrush = BusyBrush;
                    break;
                default:
                    // A camera state without a case throws. That would happen inside the camera
                    // stream's subscriber or one of the other callers.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        /// <summary>
        /// Catel property registrations backing the bindable properties above; each setter raises
        /// change notification through these.
        /// </summary>
        public static readonly PropertyData TurntableStatusProperty = RegisterProperty(nameof(TurntableStatus), typeof(string));

        public static readonly PropertyData TurntableStatusBrushProperty = RegisterProperty(nameof(TurntableStatusBrush), typeof(SolidColorBrush));

        public static readonly PropertyData TurntableInfoProperty = RegisterProperty(nameof(TurntableInfo), typeof(string));

        public static readonly PropertyData CameraNameProperty = RegisterProperty(nameof(CameraName), typeof(string));

        public static readonly PropertyData CameraStatusProperty = RegisterProperty(nameof(CameraStatus), typeof(string));

        public static readonly PropertyData CameraStatusBrushProperty = RegisterProperty(nameof(CameraStatusBrush), typeof(SolidColorBrush));

        public static readonly PropertyData CraneStatusProperty = RegisterProperty(nameof(CraneStatus), typeof(string));

        public static readonly PropertyData CraneStatusBrushProperty = RegisterProperty(nameof(CraneStatusBrush), typeof(SolidColorBrush));

        public static readonly PropertyData ApplicationUpdateTextProperty = RegisterProperty(nameof(ApplicationUpdateText), typeof(string));

        public static readonly PropertyData CanUpdateAppProperty = RegisterProperty(nameof(CanUpdateApp), typeof(bool));

        /// <summary>
        /// Describes all possible update states of application
        /// </summary>
        private enum UpdateState
        {
            /// <summary>
            /// No update process is pending
            /// </summary>
            NoUpdate,

            /// <summary>
            /// Update is known and can be installed but it is not started yet
            /// </summary>
            UpdateAvailable,

            /// <summary>
            /// Update is being installed right now, typically this is accompanied with <see cref="ApplicationUpdateBackgroundProcess"/>
            /// </summary>
            UpdateInProgress
        }
    }
}

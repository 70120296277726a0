/*
 * Shoots a turntable photo set while the table rotates continuously, firing the camera from
 * rotation feedback rather than stopping at each position. OnExecuteAsync checks the licence and
 * that exactly one camera is connected, validates the angle settings, and puts the turntable and
 * camera into photo-shooting state. It then backs the table off by an acceleration margin and
 * subscribes to per-degree feedback, and issues one long rotation. OnCurrentDegreesNotifyReceived
 * turns each reported angle into a frame trigger through ShootFrame and TakeFrame, sharing the
 * photo counter, the busy flag and the cancelling flag. Once the rotation has been awaited, Finish
 * returns the table, waits for the image imports, saves projects and runs autosave exports, and
 * the finally block leaves both photo-shooting states.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using FluentAssertions;
using Catel.IoC;
using Catel.Services;
using DynamicData;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Serilog;
using Serilog.Events;

namespace Valmetra.Photo3DStudio.Core.Models
{
    /// <summary>
    /// Factory.StartNew builds an instance through the type factory and calls Start on it.
    /// </summary>
    public class ContinuousPhotoShootingBackgroundProcess : BackgroundProcessBase
    {
        private readonly ICameraManagerService _cameraManagerService;
        private readonly ILanguageServiceExtended _languageService;

        private readonly IValmetraDevicesManagerService _devicesManagerService;
        private readonly ITurntableControlStateManager _turntableControlStateManager;
        private readonly IPhotoSetContentManagerService _photoSetContentManagerService;
        private readonly IProductCodeProviderService _productCodeProviderService;
        private readonly IExportBackgroundProcessRunnerService _exportBackgroundProcessRunnerService;
        private readonly IProjectsSavePointService _projectsSavePointService;
        private readonly IMessageService _messageService;
        private readonly ISoftwareActivationService _softwareActivationService;

        /// <summary>
        /// Target set for imported images; its Project supplies the shooting and autosave settings.
        /// </summary>
        public readonly PhotoSet PhotoSet;

        /// <summary>
        /// Started after the pre-checks pass; Finish logs its elapsed time.
        /// </summary>
        private Stopwatch _stopwatch;
        /// <summary>
        /// Import tasks are started by TakeFrame without being awaited, then awaited together in
        /// Finish before saving.
        /// </summary>
        private List<Task> _importTasks;
        /// <summary>
        /// Used to tell a full-circle arc from a partial one and to pick the shorter way back in
        /// ReturnTurntableToInitialPositionAsync.
        /// </summary>
        private int _stepsPerRound;
        private bool _shouldInverseRotation;
        private CameraController _cameraController;
        /// <summary>
        /// Arc length in steps from first to last photo position.
        /// </summary>
        private int _photoShootingSteps;
        /// <summary>
        /// Frame count that ShootFrame compares against; it is one less than the configured count
        /// when the arc is not a full round.
        /// </summary>
        private int _photosCountX;
        /// <summary>
        /// Configured frame count kept unchanged for the status text.
        /// </summary>
        private int _photosCountXstatus;
        private int _currentPhotoNum;
        /// <summary>
        /// Step position converted from the latest feedback angle, including the back-off margin;
        /// used in logs, imports and the return move.
        /// </summary>
        private int _currentTurntablePosition;

        public ContinuousPhotoShootingBackgroundProcess(PhotoSet photoSet, ICameraManagerService cameraManagerService, 
            ILanguageServiceExtended languageService, IValmetraDevicesManagerService deviceManagerService,
            ITurntableControlStateManager turntableControlStateManager, ICraneControlStateManager craneControlStateManager,
            IPhotoSetContentManagerService photoSetContentManagerService, IProductCodeProviderService productCodeProviderService,
            IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService, IProjectsSavePointService projectsSavePointService,
            IMessageService messageService, ISoftwareActivationService softwareActivationService)
        {
            PhotoSet = photoSet;
            _cameraManagerService = cameraManagerService;
            _languageService = languageService;
            _devicesManagerService = deviceManagerService;
            _turntableControlStateManager = turntableControlStateManager;
            _photoSetContentManagerService = photoSetContentManagerService;
            _productCodeProviderService = productCodeProviderService;
            _exportBackgroundProcessRunnerService = exportBackgroundProcessRunnerService;
            _projectsSavePointService = projectsSavePointService;
            _messageService = messageService;
            _softwareActivationService = softwareActivationService;
            // Back-off margin in degrees; it is passed to GetSteps and compared with feedback
            // angles, so the table can reach steady speed before the first photo.
            _accelerationOffset = 30;
        }

        /// <summary>
        /// RotateStepsWithSettings is the only place shown that assigns this, setting it to
        /// Rotating.
        /// </summary>
        public PhotoShootingState ProcessState { get; private set; }

        protected override async Task OnExecuteAsync()
        {
            // Without a Pro licence the run ends after an information message, before any device
            // is touched.
            if (!_softwareActivationService.IsProLicensed)
            {
                await _messageService.ShowInformationAsync("This feature is only available with Pro license").ConfigureAwait(false);
                return;
            }

            if (_cameraManagerService.Cameras.Items.FirstOrDefault() == null)
            {
                await _messageService.ShowErrorAsync(_languageService.GetString("Camera is not connected")).ConfigureAwait(false);
                return;
            }

            // Rejecting several cameras here also keeps the SingleOrDefault in UpdateCamera from
            // seeing more than one at start.
            if (_cameraManagerService.Cameras.Count > 1)
            {
                await _messageService.ShowErrorAsync(_languageService.GetString("Continuous shooting currently supports only single camera")).ConfigureAwait(false);
                return;
            }

            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            Log.Information("Started shooting 3D photo");

            try
            {
                CurrentStatus = _languageService.GetString("Starting photo shooting");
                var photoShootingSettings = PhotoSet.Project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>();
                var turnTableApi = _devicesManagerService.TurnTableApi;
                // FluentAssertions throws on a failed check, so bad settings abort the run; the
                // finally block below still runs.
                photoShootingSettings.FirstPhotoPositionDegrees.Should().BeInRange(0, 360);
                photoShootingSettings.LastPhotoPositionDegrees.Should().BeInRange(0, 360);
                photoShootingSettings.FirstPhotoPositionDegrees.Should().BeLessThan(photoShootingSettings.LastPhotoPositionDegrees);
                photoShootingSettings.LowCranePositionDegrees.Should().BeInRange(0, 90);
                photoShootingSettings.HighCranePositionDegrees.Should().BeInRange(0, 90);
                photoShootingSettings.LowCranePositionDegrees.Should().BeLessOrEqualTo(photoShootingSettings.HighCranePositionDegrees);
                // Copied into fields because the feedback handler reads them outside this method.
                _firstPhotoPositionDegrees = photoShootingSettings.FirstPhotoPositionDegrees;
                _lastPhotoPositionDegrees = photoShootingSettings.LastPhotoPositionDegrees;

                // The turntable enters its shooting state before the camera does.
                await _turntableControlStateManager.EnterPhotoShootingStateAsync().ConfigureAwait(false);
                await UpdateCamera().ConfigureAwait(false);
                // The subscription lasts only for the shooting run, so camera reloads happen only
                // while it is in progress.
                using (_cameraManagerService.Cameras.Connect().Subscribe(CamerasOnCollectionChanged))
                {
                    // If no product code is supplied the run stops here; the finally block still
                    // exits both states.
                    if (!await _productCodeProviderService.RequestProductCode(PhotoSet.Project).ConfigureAwait(false))
                    {
                        return;
                    }
                    var rotationProvider = turnTableApi.GetComponent<IRotationProvider>();
                    _stepsPerRound = await rotationProvider.GetStepsPerRound().ConfigureAwait(false);
                    var firstPhotoPositionSteps = await rotationProvider.GetSteps(_firstPhotoPositionDegrees).ConfigureAwait(false);
                    var lastPhotoPositionSteps = await rotationProvider.GetSteps(_lastPhotoPositionDegrees).ConfigureAwait(false);
                    _photoShootingSteps = lastPhotoPositionSteps - firstPhotoPositionSteps;
                    _shouldInverseRotation = photoShootingSettings.ReverseRotation;
                    _photosCountX = photoShootingSettings.PhotosCount;
                    // Integer division truncates, e.g. first 0, last 350 and 24 photos gives 350 /
                    // 23 = 15 degrees per frame.
                    _degreesPerFrame = (_lastPhotoPositionDegrees - _firstPhotoPositionDegrees) / (_photosCountX - 1);
                    var offsetPositionSteps = await rotationProvider.GetSteps(_accelerationOffset).ConfigureAwait(false);
                    // Negative steps move the table back by the margin; the reverse setting flips
                    // the sign inside RotateStepsWithSettings.
                    await RotateStepsWithSettings(-offsetPositionSteps).ConfigureAwait(false);

                    var rotationFeedbackProvider = turnTableApi.GetComponent<IRotationFeedbackProvider>();
                    // Attached only after the back-off move has been awaited, so that move
                    // triggers no frames.
                    rotationFeedbackProvider.CurrentDegreesNotifyReceived += OnCurrentDegreesNotifyReceived;
                    await rotationFeedbackProvider.SetDegreesPerNotify(1).ConfigureAwait(false);

                    // Captured before the decrement below, so the status shows the configured
                    // count.
                    _photosCountXstatus = _photosCountX;
                    _importTasks = new List<Task>(_photosCountX);
                    // For a partial arc the last frame is handled by the equality branch in
                    // ShootFrame instead of the counting branch.
                    if (_photoShootingSteps != _stepsPerRound)
                    {
                        _photosCountX--;
                    }
                    Log.Information("Photo shooting parameters: {@Params}", new
                    {
                        StepsPerRound = _stepsPerRound,
                        AccellerationOffsetSteps = offsetPositionSteps,
                        FirstPhotoPositionSteps = firstPhotoPositionSteps,
                        LastPhotoPositionSteps = lastPhotoPositionSteps,
                        PhotoShootingSteps = _photoShootingSteps,
                        PhotosCount = _photosCountX
                    });
                    // Three degrees of extra travel past the last photo position.
                    var overrunSteps = await rotationProvider.GetSteps(3).ConfigureAwait(false);
                    // Rotates through the back-off, up to the first photo position, the whole arc and a few more steps, so the
                    // table is still moving at constant speed when it passes the last photo
                    // position.
                    await RotateStepsWithSettings(offsetPositionSteps + firstPhotoPositionSteps + _photoShootingSteps + overrunSteps).ConfigureAwait(false);

                    // Runs only once the long rotation has been awaited.
                    await Finish().ConfigureAwait(false);
                    // Called here on success; the finally block checks CanExitPhotoShootingState,
                    // so it does not exit a second time.
                    _turntableControlStateManager.ExitPhotoShootingState();
                }
            }
            finally
            {
                // Each exit has its own try block, so a camera failure still lets the turntable
                // leave its state.
                try
                {
                    // The null-conditional comparison is false when no controller exists, so a
                    // missing camera is skipped.
                    if (_cameraController?.IsDisposed == false && _cameraController.CanExitPhotoShootingState())
                    {
                        await _cameraController.ExitPhotoShootingStateAsync().ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to exit camera PhotoShootingState.");
                }

                try
                {
                    if (_turntableControlStateManager.CanExitPhotoShootingState())
                    {
                        _turntableControlStateManager.ExitPhotoShootingState();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to exit turntable PhotoShootingState");
                }
            }
        }

        /// <summary>
        /// Guards against overlapping frames: the async void handler can be entered again by a new
        /// notification while ShootFrame is still awaited.
        /// </summary>
        private bool _isShooting;
        private int _firstPhotoPositionDegrees;
        private int _lastPhotoPositionDegrees;
        private double _accelerationOffset;
        /// <summary>
        /// Whole degrees between frames, set in OnExecuteAsync.
        /// </summary>
        private int _degreesPerFrame;
        /// <summary>
        /// Angle of the frame after the one being shot; passing it while the camera is still busy
        /// means the table has outrun the camera.
        /// </summary>
        private int _nextFrameDegrees;

        /// <summary>
        /// Angles are compared as if the first photo lies at the margin plus the first photo
        /// position, which is how the code places zero at the backed-off start.
        /// </summary>
        private async void OnCurrentDegreesNotifyReceived(IRotationFeedbackProvider sender, double degrees)
        {
            // Blocks synchronously on the step conversion with Result inside the event handler.
            _currentTurntablePosition = _devicesManagerService.TurnTableApi.GetComponent<IRotationProvider>().GetSteps(degrees).Result;
            // A cancellation request is acted on at the next notification; the flag keeps Cancel
            // from being issued twice.
            if (CancellationToken.IsCancellationRequested && !_isCancelling)
            {
                await Cancel().ConfigureAwait(false);
                return;
            }

            if (degrees > _accelerationOffset)
            {
                // With a margin of 30, first position 10 and 15 degrees per frame, photo number 2
                // is due at 30 + 10 + 2 * 15 = 70 degrees.
                int nextPhotoPositionDegrees = (int)_accelerationOffset + _firstPhotoPositionDegrees + _currentPhotoNum * _degreesPerFrame;
                if (degrees >= nextPhotoPositionDegrees)
                {
                    if (!_isShooting)
                    {
                        Log.Debug("Shooting frame at {D} degrees", degrees);
                        // Continuing the example, the next frame is due at 70 + 15 = 85 degrees.
                        _nextFrameDegrees = nextPhotoPositionDegrees + _degreesPerFrame;
                        _isShooting = true;
                        await ShootFrame().ConfigureAwait(false);
                        _isShooting = false;
                    }
                    else
                    {
                        Log.Debug("Camera busy at {D} degrees", degrees);
                        // Once the angle passes the next frame's position while the camera is
                        // still busy, rotation is cancelled and the user is asked to lower speed,
                        // frame count or quality.
                        if (degrees > _nextFrameDegrees && !_isCancelling)
                        {
                            Log.Debug("Need to change settings at {D} degrees", degrees);
                            await Cancel().ConfigureAwait(false);
                            await _messageService.ShowAsync(
                                _languageService.GetString("Please set lower turntable speed, frames count or image quality settings."),
                                    string.Empty, MessageButton.OKCancel, MessageImage.None).ConfigureAwait(false);
                        }
                    }
                }
                else
                {
                    Log.Debug("Time to shoot frame at {D}", degrees);
                }
            }
            else
            {
                Log.Debug("Table in offset range at {D} degrees", degrees);
            }
        }


        /// <summary>
        /// Only updates the status; the rotation itself is stopped by the feedback handler when it
        /// sees the cancellation token.
        /// </summary>
        protected override void OnCancel()
        {
            CurrentStatus = _languageService.GetString("Cancelling photo shooting");
        }

        /// <summary>
        /// Called at start and from the camera collection handler; a controller is replaced only
        /// after it has been disposed, as TakeFrame does on errors.
        /// </summary>
        private async Task UpdateCamera()
        {
            if (_cameraController?.IsDisposed == false)
            {
                // Makes no sense to reload properly, so just leave it and wait so the error is propagated.
                throw new InvalidOperationException("Attempting to reload camera but valid CameraController already loaded.");
            }

            // SingleOrDefault leaves the field null when no camera is connected and throws when
            // several are; the reload handler catches and logs that.
            _cameraController = _cameraManagerService.Cameras.Items.SingleOrDefault();
            if (_cameraController != null)
            {
                await _cameraController.EnterPhotoShootingStateAsync().ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Returns false when there is no camera or shooting throws; ShootFrame then cancels for
        /// every frame except the last of a partial arc.
        /// </summary>
        private async Task<bool> TakeFrame()
        {
            try
            {
                var photoShootingSettings = PhotoSet.Project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>();

                if (_cameraController is null)
                {
                    Log.Error("No camera present when called TakeFrame, looks like connection was lost");
                    return false;
                }

                await Task.Delay(photoShootingSettings.DelayBeforeTakingPhoto).ConfigureAwait(false);

                Log.Information("Taking frame, current photo number is {PhotoNumber}, current turntable position is {TurntablePosition}", _currentPhotoNum, _currentTurntablePosition);
                if (_cameraController != null)
                {
                    var photoShootingProvider = _cameraController.CameraApi.GetComponent<IPhotoShootingProvider>();

                    CameraImageSet cameraImageSet;
                    // The fake provider also receives the photo number and turntable position.
                    if (photoShootingProvider is CameraControl.Fake.FakePhotoShootingProvider)
                    {
                        cameraImageSet = await ((CameraControl.Fake.FakePhotoShootingProvider)photoShootingProvider).ShootPhotos(0, _currentPhotoNum, _currentTurntablePosition, 0).ConfigureAwait(false);
                    }
                    else
                    {
                        cameraImageSet = await photoShootingProvider.ShootPhotos().ConfigureAwait(false);
                    }
                    // An empty image set imports nothing but still counts as a taken frame.
                    if (cameraImageSet.Images.Count > 0)
                    {
                        _importTasks.Add(_photoSetContentManagerService.ImportCameraImageSetAsync(
                            cameraImageSet, PhotoSet, _currentPhotoNum, 0, _currentTurntablePosition, 0, false, photoShootingSettings));
                    }
                }
                Log.Information("Frame taken");

                await Task.Delay(photoShootingSettings.DelayAfterTakingPhoto).ConfigureAwait(false);

                return true;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while taking frame, cancelling");
                // Disposing lets UpdateCamera accept a replacement controller on the next
                // collection change.
                _cameraController?.Dispose();
                return false;
            }
        }

        private void CamerasOnCollectionChanged(IChangeSet<CameraController, CameraController> change)
        {
            // Fire-and-forget; exceptions from the reload are logged as warnings instead of
            // reaching the caller.
            ReloadCameraAsync().Forget();

            async Task ReloadCameraAsync()
            {
                try
                {
                    await Task.Delay(300).ConfigureAwait(false);
                    await UpdateCamera().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Exception in CamerasOnCollectionChanged handler of PhotoShootingBackgroundProcess");
                }
            }
        }

        /// <summary>
        /// Every move, including back-off and return, passes through here, so the reverse setting
        /// flips them all: 500 steps becomes -500.
        /// </summary>
        private async Task RotateStepsWithSettings(int steps)
        {
            ProcessState = PhotoShootingState.Rotating;
            if (_shouldInverseRotation)
            {
                steps = -steps;
            }

            await _devicesManagerService.TurnTableApi.GetComponent<IRotationProvider>().RotateSteps(steps).ConfigureAwait(false);
        }

        private async Task ShootFrame()
        {
            // Reached only after the counting branch has advanced to _photosCountX; the counter is
            // not advanced here.
            if (_currentPhotoNum == _photosCountX)
            {
                if (_photoShootingSteps != _stepsPerRound)
                {
                    await TakeFrame().ConfigureAwait(false);
                }
            }
            else
            {
                // The displayed frame number is one-based.
                CurrentStatus = _languageService.CurrentCatalog.GetString("Shooting frame {0}/{1}", _currentPhotoNum + 1, _photosCountXstatus);
                Log.Information("Shooting photo {Num}", _currentPhotoNum);
                if (await TakeFrame().ConfigureAwait(false))
                {
                    _currentPhotoNum++;
                    Progress = (double) (_photosCountXstatus + _currentPhotoNum) / _photosCountXstatus;
                }
                else
                {
                    await Cancel().ConfigureAwait(false);
                }
            }
        }

        private async Task Finish()
        {
            // Unsubscribes from feedback first, so the return move triggers no frames.
            await ReturnTurntableToInitialPositionAsync().ConfigureAwait(false);

            var photoShootingSettings = PhotoSet.Project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>();
            if (photoShootingSettings.UnlockAfterPhotoShooting)
            {
                await _devicesManagerService.TurnTableApi.GetComponent<IEngineLockControlProvider>().SetEngineEnabled(false).ConfigureAwait(false);
            }

            // All imports must finish before projects are saved and exported.
            await Task.WhenAll(_importTasks).ConfigureAwait(false);
            Serilog.Log.Information("Photo shooting finished, took {0} ms", _stopwatch.ElapsedMilliseconds);

            await _projectsSavePointService.SaveAllProjects().ConfigureAwait(false);

            var autoSaveSettings = PhotoSet.Project.Settings.GetSettingsGroup<AutoSaveSettingsGroup>();
            if (autoSaveSettings.ExportProfiles.Count > 0)
            {
                Log.Information("Starting autosave");
                // Exports run one after another, each awaited before the next starts.
                foreach (ExportProfileBase exportProfile in autoSaveSettings.ExportProfiles)
                {
                    Log.Information("Performing autosave for profile of type {ExportProfileType}", exportProfile.GetType());
                    await _exportBackgroundProcessRunnerService.RunExport(PhotoSet.Project, exportProfile).ConfigureAwait(false);
                }
                Log.Information("Finished autosave");
            }
        }

        /// <summary>
        /// Set once by Cancel; nothing shown resets it.
        /// </summary>
        private bool _isCancelling;

        private async Task Cancel()
        {
            _isCancelling = true;
            Log.Information("Executing Cancelling_OnEntry");
            CurrentStatus = _languageService.GetString("Cancelling photo shooting");
            // Stops the turntable; later notifications see the flag and do not cancel again.
            await _devicesManagerService.TurnTableApi.GetComponent<IRotationProvider>().CancelRotation().ConfigureAwait(false);
        }

        private async Task ReturnTurntableToInitialPositionAsync()
        {
            var turnTableApi = _devicesManagerService.TurnTableApi;
            turnTableApi.GetComponent<IRotationFeedbackProvider>().CurrentDegreesNotifyReceived -= OnCurrentDegreesNotifyReceived;
            await turnTableApi.GetComponent<IRotationFeedbackProvider>().DisableNotifications().ConfigureAwait(false);

            var accelerationOffset = await turnTableApi.GetComponent<IRotationProvider>().GetSteps(_accelerationOffset).ConfigureAwait(false);

            // Position minus margin is the distance past the original start. With 3200 steps per
            // round and a 267-step margin, position 1000 gives 733, under 1600, so the table
            // rotates back 733 steps.
            if (_currentTurntablePosition - accelerationOffset < _stepsPerRound / 2)
            {
                await RotateStepsWithSettings(-_currentTurntablePosition + accelerationOffset).ConfigureAwait(false);
            }
            else
            {
                // Position 3000 gives 2733, at least half a round, so the table rotates forward
                // 3200 - 2733 = 467 steps to complete the circle.
                await RotateStepsWithSettings(_stepsPerRound - (_currentTurntablePosition - accelerationOffset)).ConfigureAwait(false);
            }
        }

        public class Factory
        {
            private readonly ITypeFactory _typeFactory;

            public Factory(ITypeFactory typeFactory)
            {
                _typeFactory = typeFactory;
            }

            public ContinuousPhotoShootingBackgroundProcess StartNew(PhotoSet photoSet)
            {
                // The photo set is passed explicitly and Catel resolves the remaining constructor
                // parameters from the IoC container.
                var process = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<ContinuousPhotoShootingBackgroundProcess>(photoSet);
                process.Start();
                return process;
            }
        }
    }
}

/*
 * Runs one automated 3D photo-shooting session: a turntable rotates the object between shots, an
 * optional crane arm raises the camera row by row, and a camera shutter takes and downloads each
 * frame. OnExecuteAsync validates settings, converts them into step-based parameters, puts the
 * devices into their shooting states, fires the first trigger, and then waits on a completion
 * source until the session ends. From there a Stateless state machine drives everything: each
 * state's entry action does its device work and then fires the next trigger. A state-entry
 * wrapper, OnCancel and the camera-state subscription feed cancellation and reconnection into the
 * machine. The finally block always takes the devices out of their shooting states.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Catel.Data;
using Catel.IoC;
using Catel.Services;
using DynamicData;
using FluentAssertions;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.CraneControl.Extensions;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Serilog;
using SerilogTimings;
using Stateless;

namespace Valmetra.Photo3DStudio.Core.Models
{
    /// <summary>
    /// Holds all session state in instance fields, so each instance runs exactly one session.
    /// </summary>
    public class PhotoShootingBackgroundProcess : BackgroundProcessBase
    {
        /// <summary>
        /// Creates and starts sessions, so callers receive a process that is already running.
        /// </summary>
        public class Factory
        {
            private readonly ITypeFactory _typeFactory;

            public Factory(ITypeFactory typeFactory)
            {
                _typeFactory = typeFactory;
            }

            public PhotoShootingBackgroundProcess StartNew(PhotoSet photoSet)
            {
                // Only the photo set is passed explicitly; the type factory resolves the remaining
                // constructor dependencies from the container.
                var instance = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<PhotoShootingBackgroundProcess>(photoSet);
                instance.Start();
                return instance;
            }
        }

        /// <summary>
        /// The set that receives imported images and whose project supplies the shooting and
        /// autosave settings.
        /// </summary>
        public readonly PhotoSet PhotoSet;
        private readonly ILanguageServiceExtended _languageService;
        private readonly IValmetraDevicesManagerService _devicesManagerService;
        private readonly ITurntableControlStateManager _turntableControlStateManager;
        private readonly ICraneControlStateManager _craneControlStateManager;
        private readonly IPhotoSetContentManagerService _photoSetContentManagerService;
        private readonly IProductCodeProviderService _productCodeProviderService;
        private readonly IExportBackgroundProcessRunnerService _exportBackgroundProcessRunnerService;
        private readonly IProjectsSavePointService _projectsSavePointService;
        private readonly IMessageService _messageService;
        private readonly PhotoShootingSettingsGroup _photoShootingSettings;
        private readonly ITypeFactory _typeFactory;

        /// <summary>
        /// Drives the whole session; the trigger that moves it out of Starting is fired only by
        /// OnExecuteAsync.
        /// </summary>
        private readonly StateMachine<PhotoShootingState, PhotoShootingTrigger> _stateMachine;
        /// <summary>
        /// OnExecuteAsync awaits this to hold the session open. Finished_OnEntry completes it, and
        /// OnEntryActionWrapper faults it when an entry action throws.
        /// </summary>
        private readonly TaskCompletionSource<object> _processFinishTcs;

        /// <summary>
        /// Tasks for importing are stored there, so they can be awaited before finishing photo shooting.
        /// </summary>
        private readonly List<Task> _importTasks;

        /// <summary>
        /// Null until OnExecuteAsync has validated the settings; every handler that dereferences it
        /// with ! depends on that having happened first.
        /// </summary>
        private PhotoShootingBackgroundProcessParameters? _parameters;
        /// <summary>
        /// Counters and positions that change during the session: row index, frames taken,
        /// turntable and crane positions.
        /// </summary>
        private PhotoShootingBackgroundProcessData? _data;

        /// <summary>
        /// Object representing the camera shutter which can indicate initialization and change state
        /// for normal work, for missing camera at connection time and for losing connection during photo shooting.
        /// </summary>
        private CompositeCameraShutter? _cameraShutter;

        /// <summary>
        /// Initialization timing operation object used to log how long the photo shooting took.
        /// No importance in performing the measurement until the user calls the Execute command or resumes photo shooting.
        /// </summary>
        private SerilogTimings.Operation? _logOperation;

        public PhotoShootingBackgroundProcess(
            PhotoSet photoSet,
            ILanguageServiceExtended languageService,
            IValmetraDevicesManagerService deviceManagerService,
            ITurntableControlStateManager turntableControlStateManager,
            ICraneControlStateManager craneControlStateManager,
            IPhotoSetContentManagerService photoSetContentManagerService,
            IProductCodeProviderService productCodeProviderService,
            IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService,
            IProjectsSavePointService projectsSavePointService,
            IMessageService messageService,
            ITypeFactory typeFactory)
        {
            PhotoSet = photoSet;
            // Read once here, so later edits to the project settings do not affect a session that
            // is already running.
            _photoShootingSettings = photoSet.Project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>();
            _languageService = languageService;
            _devicesManagerService = deviceManagerService;
            _turntableControlStateManager = turntableControlStateManager;
            _craneControlStateManager = craneControlStateManager;
            _photoSetContentManagerService = photoSetContentManagerService;
            _productCodeProviderService = productCodeProviderService;
            _exportBackgroundProcessRunnerService = exportBackgroundProcessRunnerService;
            _projectsSavePointService = projectsSavePointService;
            _messageService = messageService;
            _typeFactory = typeFactory;
            _processFinishTcs = new TaskCompletionSource<object>();
            _stateMachine = new StateMachine<PhotoShootingState, PhotoShootingTrigger>(PhotoShootingState.Starting);
            // 512 is only the initial capacity; the list grows if a session imports more image
            // sets.
            _importTasks = new List<Task>(512);
            // Starting has no entry action; it waits only for InitializationComplete.
            _stateMachine.Configure(PhotoShootingState.Starting)
                .Permit(PhotoShootingTrigger.InitializationComplete, PhotoShootingState.ShootingRow);

            // ShootingRow is the superstate of every per-frame state, so RowFinished and
            // StartingCancellation are accepted from any of them. Re-entering it from
            // MovingCraneArm runs its entry action again for each new row, and the initial
            // transition then drops into WaitingForUserInput.
            _stateMachine.Configure(PhotoShootingState.ShootingRow)
                .OnEntryAsync(OnEntryActionWrapper(ShootingRow_OnEntryAsync))
                .InitialTransition(PhotoShootingState.WaitingForUserInput)
                .Permit(PhotoShootingTrigger.RowFinished, PhotoShootingState.MovingCraneArm)
                .Permit(PhotoShootingTrigger.StartingCancellation, PhotoShootingState.Cancelling);
            // Each frame runs in a loop: WaitingForUserInput, StartingShootingFrame, Rotating,
            // WaitingFinishShootingFrame, and back to WaitingForUserInput.
            _stateMachine.Configure(PhotoShootingState.WaitingForUserInput)
                .SubstateOf(PhotoShootingState.ShootingRow)
                .OnEntryAsync(OnEntryActionWrapper(WaitingForUserInput_OnEntryAsync))
                .Permit(PhotoShootingTrigger.UserConfirmationReported, PhotoShootingState.StartingShootingFrame);
            // A camera error here goes straight to waiting for reconnect, because the turntable
            // has not moved for this frame yet.
            _stateMachine.Configure(PhotoShootingState.StartingShootingFrame)
                .SubstateOf(PhotoShootingState.ShootingRow)
                .OnEntryAsync(OnEntryActionWrapper(StartingShootingFrame_OnEntry))
                .Permit(PhotoShootingTrigger.ShutterReleased, PhotoShootingState.Rotating)
                .Permit(PhotoShootingTrigger.CameraError, PhotoShootingState.WaitingCameraReconnect);
            _stateMachine.Configure(PhotoShootingState.Rotating)
                .SubstateOf(PhotoShootingState.ShootingRow)
                .OnEntryAsync(OnEntryActionWrapper(Rotating_OnEntryAsync))
                .Permit(PhotoShootingTrigger.RotationFinished, PhotoShootingState.WaitingFinishShootingFrame);
            // A camera error here has to undo the rotation just done, so it passes through
            // RotatingBackAfterError before waiting for the camera.
            _stateMachine.Configure(PhotoShootingState.WaitingFinishShootingFrame)
                .SubstateOf(PhotoShootingState.ShootingRow)
                .OnEntryAsync(OnEntryActionWrapper(WaitingFinishShootingFrame_OnEntryAsync))
                .Permit(PhotoShootingTrigger.FrameFinished, PhotoShootingState.WaitingForUserInput)
                .Permit(PhotoShootingTrigger.CameraError, PhotoShootingState.RotatingBackAfterError);
            _stateMachine.Configure(PhotoShootingState.RotatingBackAfterError)
                .OnEntryAsync(OnEntryActionWrapper(RotatingBackAfterError_OnEntryAsync))
                .SubstateOf(PhotoShootingState.ShootingRow)
                .Permit(PhotoShootingTrigger.RotationFinished, PhotoShootingState.WaitingCameraReconnect);
            // No entry action: the machine sits here until OnCameraShutterStateChanged fires
            // CameraConnectionRestored, and the frame is then shot again.
            _stateMachine.Configure(PhotoShootingState.WaitingCameraReconnect)
                .SubstateOf(PhotoShootingState.ShootingRow)
                .Permit(PhotoShootingTrigger.CameraConnectionRestored, PhotoShootingState.StartingShootingFrame);
            // Chooses between starting the next row and finishing, based on the row index.
            _stateMachine.Configure(PhotoShootingState.MovingCraneArm)
                .OnEntryAsync(OnEntryActionWrapper(MoveArm_OnEntryAsync))
                .Permit(PhotoShootingTrigger.CraneMoveFinished, PhotoShootingState.ShootingRow)
                .Permit(PhotoShootingTrigger.AllPhotosShot, PhotoShootingState.Finishing);
            _stateMachine.Configure(PhotoShootingState.Finishing)
                .OnEntryAsync(OnEntryActionWrapper(Finishing_OnEntryAsync))
                .Permit(PhotoShootingTrigger.FinishingComplete, PhotoShootingState.Finished);
            // Reached only through StartingCancellation, which ShootingRow and its substates
            // accept.
            _stateMachine.Configure(PhotoShootingState.Cancelling)
                .OnEntryAsync(OnEntryActionWrapper(Cancelling_OnEntry))
                .Permit(PhotoShootingTrigger.CancellationComplete, PhotoShootingState.Finished);
            // The only state not wrapped by OnEntryActionWrapper, and the only place the
            // completion source gets a result.
            _stateMachine.Configure(PhotoShootingState.Finished)
                .OnEntry(Finished_OnEntry);
            // Runs after every transition, including the ones fired from inside entry actions.
            _stateMachine.OnTransitioned(OnStateTransitioned);
        }

        /// <summary>
        /// Mirrors the machine state for observers; it is only assigned in OnStateTransitioned, so
        /// it keeps its default value until the first transition.
        /// </summary>
        public PhotoShootingState ProcessState { get; private set; }

        /// <summary>
        /// When true, WaitingForUserInput holds each frame until ConfirmShotAsync is called.
        /// ShootingRow_OnEntryAsync sets it for the Manual and AfWithManual strategies.
        /// </summary>
        public bool IsInManualMode { get; set; }

        /// <summary>
        /// When true, the turntable does not move after a shot, and the frame is counted in
        /// NoRotationFramesTakenCount rather than FramesTakenCount.
        /// </summary>
        public bool IsInNoRotationMode { get; set; }

        /// <summary>
        /// The trigger is permitted only in WaitingForUserInput; Stateless throws for an
        /// unpermitted trigger, so callers should check CanConfirmShot first.
        /// </summary>
        public Task ConfirmShotAsync() => _stateMachine.FireAsync(PhotoShootingTrigger.UserConfirmationReported);

        public bool CanConfirmShot() => _stateMachine.CanFire(PhotoShootingTrigger.UserConfirmationReported);

        /// <summary>
        /// Exceptions thrown here or from a faulted completion source propagate to the caller after
        /// the finally block has released the devices.
        /// </summary>
        protected override async Task OnExecuteAsync()
        {
            Log.Information("Started shooting 3D photo");
            try
            {
                // Created first so that the finally block always has a shutter to exit and
                // dispose, even when validation below throws.
                _cameraShutter = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<CompositeCameraShutter>(_photoShootingSettings);
                CurrentStatus = _languageService.GetString("Starting photo shooting");

                var turnTableApi = _devicesManagerService.TurnTableApi;
                var craneApi = _devicesManagerService.CraneApi;

                // Each FluentAssertions check throws on failure, so invalid angles end the session
                // before any device moves.
                _photoShootingSettings.FirstPhotoPositionDegrees.Should().BeInRange(0, 360);
                _photoShootingSettings.LastPhotoPositionDegrees.Should().BeInRange(0, 360);
                _photoShootingSettings.FirstPhotoPositionDegrees.Should().BeLessThan(_photoShootingSettings.LastPhotoPositionDegrees);
                _photoShootingSettings.LowCranePositionDegrees.Should().BeInRange(0, 90);
                _photoShootingSettings.HighCranePositionDegrees.Should().BeInRange(0, 90);
                _photoShootingSettings.LowCranePositionDegrees.Should().BeLessOrEqualTo(_photoShootingSettings.HighCranePositionDegrees);

                // Angles are converted to turntable steps through the rotation provider, because
                // every later turntable calculation works in steps, not degrees.
                _parameters = new PhotoShootingBackgroundProcessParameters { ShouldInverseRotation = _photoShootingSettings.ReverseRotation, StepsPerRound = await turnTableApi.GetComponent<IRotationProvider>().GetStepsPerRound().ConfigureAwait(false),
                    FirstPhotoPositionSteps = await turnTableApi.GetComponent<IRotationProvider>().GetSteps(_photoShootingSettings.FirstPhotoPositionDegrees).ConfigureAwait(false),
                    LastPhotoPositionSteps = await turnTableApi.GetComponent<IRotationProvider>().GetSteps(_photoShootingSettings.LastPhotoPositionDegrees).ConfigureAwait(false),
                    LowCranePositionDegrees = _photoShootingSettings.LowCranePositionDegrees,
                    HighCranePositionDegrees = _photoShootingSettings.HighCranePositionDegrees,
                    RowFramesCountOriginal = _photoShootingSettings.PhotosCount,
                    RowsCount = _photoShootingSettings.PhotosCountY
                };
                _data = new PhotoShootingBackgroundProcessData();

                // Timing starts only after validation, so sessions rejected by the checks above
                // are not timed.
                _logOperation = Operation.Begin("Photo shooting");
                await _turntableControlStateManager.EnterPhotoShootingStateAsync().ConfigureAwait(false);
                // A crane is needed only for more than one row; a single row can be shot with the
                // turntable alone.
                if (craneApi != null)
                {
                    await _craneControlStateManager.EnterPhotoShootingStateAsync().ConfigureAwait(false);
                }
                else if (_photoShootingSettings.PhotosCountY > 1)
                {
                    throw new InvalidOperationException(_languageService.CurrentCatalog.GetString(
                        "Vertical frames count is set to {0} but Valmetra crane is not connected. Please connect the crane to perform photo shooting or set vertical frames count to one in order to shoot single horizontal row.",
                        _photoShootingSettings.PhotosCountY));
                }

                // Must finish before subscribing, so that reconnect handling sees an initialized
                // shutter.
                await _cameraShutter!.Initialize().ConfigureAwait(false);
                // Disposing the subscription at the end of the block stops reconnect triggers once
                // the session is over.
                using (_cameraShutter.StateChanged.SelectMany(OnCameraShutterStateChanged).Subscribe())
                {
                    var productCodeInitialized = await _productCodeProviderService.RequestProductCode(PhotoSet.Project).ConfigureAwait(false);
                    if (!productCodeInitialized)
                    {
                        // Returning here still runs the finally block, but the machine never
                        // leaves Starting.
                        return;
                    }

                    Log.Information("Photo shooting parameters: {@Params}", _parameters);
                    UpdateStatus();
                    // it is required to start at row 0
                    // before crane downward movement
                    if (craneApi != null && _parameters.RowsCount > 1)
                    {
                        // Places the arm at the low angle, which MoveArm_OnEntryAsync treats as
                        // row 0 when it interpolates the later rows.
                        using var op = Operation.Begin("Moving crane arm to initial angle {Angle}", _parameters.LowCranePositionDegrees);
                        await craneApi.GetComponent<ICraneMovementProvider>().MoveToAngle(_parameters.LowCranePositionDegrees).ConfigureAwait(false);
                        _data.CranePositionDegrees = _parameters.LowCranePositionDegrees;
                        op.Complete();
                    }

                    // From here the entry actions advance the machine themselves; this call only
                    // starts the first row.
                    await _stateMachine.FireAsync(PhotoShootingTrigger.InitializationComplete).ConfigureAwait(false);
                    // Completes when the machine reaches Finished, or rethrows the exception an
                    // entry action stored in the completion source.
                    await _processFinishTcs.Task.ConfigureAwait(false);
                    return;
                }
            }
            finally
            {
                // Runs on every exit from the try block, including the early return and any
                // exception.
                await _cameraShutter!.ExitPhotoShootingStates().ConfigureAwait(false);
                _cameraShutter!.Dispose();
                try
                {
                    // The turntable and crane exits are wrapped separately, so a failure on one
                    // still lets the other be attempted, and the error is logged rather than
                    // rethrown.
                    if (_turntableControlStateManager.CanExitPhotoShootingState())
                    {
                        _turntableControlStateManager.ExitPhotoShootingState();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to exit turntable PhotoShootingState");
                }

                try
                {
                    if (_craneControlStateManager.CanExitPhotoShootingState())
                    {
                        _craneControlStateManager.ExitPhotoShootingState();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to exit crane PhotoShootingState");
                }
            }
        }

        /// <summary>
        /// Only a Ready state matters, and only while the machine is in WaitingCameraReconnect, the
        /// one state that permits CameraConnectionRestored; events in any other state are ignored.
        /// </summary>
        private async Task<Unit> OnCameraShutterStateChanged(CameraShutterState state)
        {
            if (state == CameraShutterState.Ready && _stateMachine.CanFire(PhotoShootingTrigger.CameraConnectionRestored))
            {
                await _stateMachine.FireAsync(PhotoShootingTrigger.CameraConnectionRestored).ConfigureAwait(false);
            }

            return Unit.Default;
        }

        /// <summary>
        /// Fires cancellation directly only in the two states that have no running action to notice
        /// it. In all other states, OnEntryActionWrapper picks up the token at the next state
        /// entry.
        /// </summary>
        protected override void OnCancel()
        {
            if (_stateMachine.State == PhotoShootingState.WaitingCameraReconnect)
            {
                _stateMachine.FireAsync(PhotoShootingTrigger.StartingCancellation);
            }

            if (_stateMachine.State == PhotoShootingState.WaitingForUserInput)
            {
                _stateMachine.FireAsync(PhotoShootingTrigger.StartingCancellation);
            }

            CurrentStatus = _languageService.GetString("Cancelling photo shooting");
        }

        /// <summary>
        /// Keeps the status text and ProcessState in sync after every move, including moves into
        /// superstates and substates.
        /// </summary>
        private void OnStateTransitioned(StateMachine<PhotoShootingState, PhotoShootingTrigger>.Transition transition)
        {
            Log.Information("PhotoShootingBackgroundProcess state transition from {Source} to {Destination} caused by {Trigger}", transition.Source, transition.Destination,
                transition.Trigger);
            UpdateStatus();
            ProcessState = _stateMachine.State;
        }

        /// <summary>
        /// Switching manual mode off resumes automatic shooting when the machine is waiting for
        /// confirmation. The body runs through the wrapper, so an exception faults the session
        /// instead of being lost.
        /// </summary>
        private void OnIsInManualModeChanged()
        {
            if (CancellationToken.IsCancellationRequested)
            {
                return;
            }

            OnEntryActionWrapper(() =>
            {
                if (IsInManualMode)
                {
                    return Task.CompletedTask;
                }

                // Leaving manual mode also leaves no-rotation mode, so the next frame rotates
                // normally.
                IsInNoRotationMode = false;
                if (!_stateMachine.CanFire(PhotoShootingTrigger.UserConfirmationReported))
                {
                    return Task.CompletedTask;
                }

                return ConfirmShotAsync();
            })();
        }

        #region State transition handlers

        /// <summary>
        /// Runs at the start of every row: the turntable always goes back to the first photo
        /// position before the strategy-specific focus step.
        /// </summary>
        private async Task ShootingRow_OnEntryAsync()
        {
            await MoveTurntableToStartingPositionAsync().ConfigureAwait(false);

            // Af and AfWithManual focus the camera before the row; Manual and AfWithManual hold
            // every frame of the row for user confirmation.
            switch (_photoShootingSettings.RowStartStrategy)
            {
                case PhotoShootingRowStartStrategy.Af:
                    await TriggerAfEnoughTimes().ConfigureAwait(false);
                    break;
                case PhotoShootingRowStartStrategy.Manual:
                    IsInManualMode = true;
                    break;
                case PhotoShootingRowStartStrategy.AfWithManual:
                    await TriggerAfEnoughTimes().ConfigureAwait(false);
                    IsInManualMode = true;
                    break;
                case PhotoShootingRowStartStrategy.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// In automatic mode this confirms immediately, so the frame loop continues without any
        /// outside input.
        /// </summary>
        private async Task WaitingForUserInput_OnEntryAsync()
        {
            if (!IsInManualMode)
            {
                await _stateMachine.FireAsync(PhotoShootingTrigger.UserConfirmationReported).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The result of ReleaseShutter alone decides whether the frame proceeds to rotation or to
        /// waiting for the camera.
        /// </summary>
        private async Task StartingShootingFrame_OnEntry()
        {
            if (await ReleaseShutter().ConfigureAwait(false))
            {
                await _stateMachine.FireAsync(PhotoShootingTrigger.ShutterReleased).ConfigureAwait(false);
            }
            else
            {
                await _stateMachine.FireAsync(PhotoShootingTrigger.CameraError).ConfigureAwait(false);
            }
        }

        private async Task Rotating_OnEntryAsync()
        {
            // Rotation is skipped in no-rotation mode and once the row's last interpolated
            // position has been reached. The second case happens when Is360 is false and the extra
            // closing frame is shot at the last position.
            if (!IsInNoRotationMode && _data!.FramesTakenCount < _parameters!.RowFramesCount)
            {
                if (_devicesManagerService.TurnTableApi == null)
                {
                    throw new TurntableOperationFailedException("Turntable not connected");
                }

                await _turntableControlStateManager.UpdateRotationParametersAsync().ConfigureAwait(false);
                // Targets the position of the next frame. Example: first 0, last 3200 steps,
                // RowFramesCount 4, frames taken 0 gives 0 + (3200 − 0) × 1/4 = 800, and the
                // following frames give 1600, 2400 and 3200.
                var targetPosition = MathExtensions.LerpRounded(_parameters.FirstPhotoPositionSteps, _parameters.LastPhotoPositionSteps,
                    (double)(_data.FramesTakenCount + 1) / _parameters.RowFramesCount);
                await MoveTurntableToPositionAsync(targetPosition).ConfigureAwait(false);
            }

            // Fired whether or not the table moved, so the frame loop always continues.
            await _stateMachine.FireAsync(PhotoShootingTrigger.RotationFinished).ConfigureAwait(false);
        }

        /// <summary>
        /// Any exception here, including a failed download or the single-set assertion below, is
        /// turned into CameraError. That sends the machine through RotatingBackAfterError.
        /// </summary>
        private async Task WaitingFinishShootingFrame_OnEntryAsync()
        {
            try
            {
                using (var op = Operation.Begin("Waiting to finish downloading frame"))
                {
                    // Waits until the shutter reports the frame's images as downloaded and returns
                    // them grouped into image sets.
                    var cameraImageSets = await _cameraShutter!.WaitFinishAsync().ConfigureAwait(false);
                    if (_parameters!.RowsCount > 1)
                    {
                        // we have single image per image set
                        cameraImageSets.Length.Should().Be(1);
                    }

                    // With one row, several image sets are allowed, and each one is filed under
                    // its own row index, RowIndex + imageSetIndex.
                    for (var imageSetIndex = 0; imageSetIndex < cameraImageSets.Length; imageSetIndex++)
                    {
                        var set = cameraImageSets[imageSetIndex];
                        if (set.Images.Count > 0)
                        {
                            // Imports start in the background and are not awaited here; Finishing
                            // and Cancelling wait for all of them.
                            _importTasks.Add(_photoSetContentManagerService.ImportCameraImageSetAsync(
                                set,
                                PhotoSet,
                                // NoRotationFramesTakenCount should be included so row alignment is kept
                                _data!.FramesTakenCount + _data.NoRotationFramesTakenCount,
                                _data.RowIndex + imageSetIndex,
                                _data.LastFrameTurntablePosition,
                                _data.CranePositionDegrees,
                                false,
                                _photoShootingSettings));
                        }
                    }

                    op.Complete();
                }

                // Incremented only after the import call, so the frame index passed above refers
                // to the frame just taken.
                if (IsInNoRotationMode)
                {
                    ++_data!.NoRotationFramesTakenCount;
                }
                else
                {
                    ++_data!.FramesTakenCount;
                }

                // Three outcomes: more frames remain; the last interpolated position was reached;
                // or the closing frame beyond it was taken. With RowFramesCount 4 and Is360 false,
                // frames are shot at 0/4 through 4/4, and the fifth frame makes the count 5, which
                // must equal RowFramesCountOriginal.
                if (_data!.FramesTakenCount < _parameters!.RowFramesCount)
                {
                    // next
                    await _stateMachine.FireAsync(PhotoShootingTrigger.FrameFinished).ConfigureAwait(false);
                }
                else if (_data.FramesTakenCount == _parameters!.RowFramesCount)
                {
                    // When Is360 is true, the position 4/4 coincides with 0/4 and is not shot
                    // again.
                    if (_parameters.Is360)
                    {
                        await _stateMachine.FireAsync(PhotoShootingTrigger.RowFinished).ConfigureAwait(false);
                    }
                    else
                    {
                        // one frame may be missing because 360 degrees is equivalent to 0 degrees
                        // AKA all frames fit inside 360 degrees with no additional required at the end
                        await _stateMachine.FireAsync(PhotoShootingTrigger.FrameFinished).ConfigureAwait(false);
                    }
                }
                else
                {
                    _data.FramesTakenCount.Should().Be(_parameters.RowFramesCountOriginal);
                    await _stateMachine.FireAsync(PhotoShootingTrigger.RowFinished).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Logged here because the exception is consumed, and the machine recovers through
                // the error states instead of ending the session.
                Log.Error(ex, "Awaiting download frame error");
                await _stateMachine.FireAsync(PhotoShootingTrigger.CameraError).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Turns the table back to the position of the frame that failed, so the retake after
        /// reconnect is shot where the frame belongs.
        /// </summary>
        private async Task RotatingBackAfterError_OnEntryAsync()
        {
            if (!IsInNoRotationMode)
            {
                if (_devicesManagerService.TurnTableApi == null)
                {
                    throw new TurntableOperationFailedException("Turntable not connected");
                }

                await _turntableControlStateManager.UpdateRotationParametersAsync().ConfigureAwait(false);
                // Uses FramesTakenCount without the +1 used in Rotating_OnEntryAsync. Example: a
                // failure after rotating from 800 to 1600 with frames taken 1 returns to 0 + 3200
                // × 1/4 = 800.
                var targetPosition = MathExtensions.LerpRounded(_parameters!.FirstPhotoPositionSteps, _parameters.LastPhotoPositionSteps, (double)_data!.FramesTakenCount / _parameters.RowFramesCount);
                await MoveTurntableToPositionAsync(targetPosition).ConfigureAwait(false);
            }

            await _stateMachine.FireAsync(PhotoShootingTrigger.RotationFinished).ConfigureAwait(false);
        }

        /// <summary>
        /// Decides between finishing and the next row, and for a next row lifts the crane and
        /// resets the per-row counters.
        /// </summary>
        private async Task MoveArm_OnEntryAsync()
        {
            // Because a single row always ends here with RowIndex 0, the division by RowsCount − 1
            // below never divides by zero.
            if (_data!.RowIndex == _parameters!.RowsCount - 1)
            {
                await _stateMachine.FireAsync(PhotoShootingTrigger.AllPhotosShot).ConfigureAwait(false);
                return;
            }

            _data.RowIndex++;

            await Task.Delay(_photoShootingSettings!.DelayBeforeCraneLift).ConfigureAwait(false);
            // Example: low 0, high 60 degrees, RowsCount 4 gives 20, 40 and 60 degrees for rows 1,
            // 2 and 3.
            var targetCranePositionDegrees =
                MathExtensions.LerpRounded(
                    _parameters.LowCranePositionDegrees, _parameters.HighCranePositionDegrees,
                    Convert.ToDouble(_data.RowIndex) / (_parameters.RowsCount - 1));
            if (_devicesManagerService.CraneApi != null)
            {
                using var op = Operation.Begin("Moving crane arm to row {Row}/{RowsCount} at {Degrees} degrees", _data.RowIndex + 1, _parameters.RowsCount,
                    targetCranePositionDegrees);
                await _devicesManagerService.CraneApi.GetComponent<ICraneMovementProvider>().MoveToAngle(targetCranePositionDegrees).ConfigureAwait(false);
                op.Complete();
            }

            _data.CranePositionDegrees = targetCranePositionDegrees;
            // Both counters restart, so frame indexes and interpolation begin again for the new
            // row.
            _data.FramesTakenCount = 0;
            _data.NoRotationFramesTakenCount = 0;

            // Re-enters ShootingRow, whose entry action turns the table back to the first photo
            // position.
            await _stateMachine.FireAsync(PhotoShootingTrigger.CraneMoveFinished).ConfigureAwait(false);
            await Task.Delay(_photoShootingSettings.DelayAfterCraneLift).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the devices, waits for every import, saves, and runs the autosave exports, in
        /// that order, before the session can reach Finished.
        /// </summary>
        private async Task Finishing_OnEntryAsync()
        {
            await ReturnTurntableToInitialPositionAsync().ConfigureAwait(false);

            if (_photoShootingSettings.UnlockAfterPhotoShooting)
            {
                // disable engine as it may overheat otherwise
                await _devicesManagerService.TurnTableApi!.GetComponent<IEngineLockControlProvider>().SetEngineEnabled(false).ConfigureAwait(false);
            }

            if (_devicesManagerService.CraneApi != null && _photoShootingSettings.ReturnCraneToStart)
            {
                await _devicesManagerService.CraneApi.GetComponent<ICraneMovementProvider>().MoveToAngle(_parameters!.LowCranePositionDegrees).ConfigureAwait(false);
            }

            // Imports must complete before saving, so that the saved projects contain every frame.
            await Task.WhenAll(_importTasks).ConfigureAwait(false);
            await _projectsSavePointService.SaveAllProjects().ConfigureAwait(false);

            var autoSaveSettingsGroup = PhotoSet.Project.Settings.GetSettingsGroup<AutoSaveSettingsGroup>();
            if (autoSaveSettingsGroup.ExportProfiles.Count > 0)
            {
                Log.Information("Starting autosave");
                // Exports run one after another in the order of the profile list.
                foreach (var exportProfile in autoSaveSettingsGroup.ExportProfiles)
                {
                    Log.Information("Performing autosave for profile of type {ExportProfileType}", exportProfile.GetType());
                    await _exportBackgroundProcessRunnerService.RunExport(PhotoSet.Project, exportProfile).ConfigureAwait(false);
                }

                Log.Information("Finished autosave");
            }

            await _stateMachine.FireAsync(PhotoShootingTrigger.FinishingComplete).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the devices and waits for pending imports like Finishing, but saves nothing and
        /// runs no exports.
        /// </summary>
        private async Task Cancelling_OnEntry()
        {
            // Refreshes rotation parameters before moving, as the other turntable moves do.
            await _turntableControlStateManager.UpdateRotationParametersAsync().ConfigureAwait(false);
            await ReturnTurntableToInitialPositionAsync().ConfigureAwait(false);
            if (_devicesManagerService.CraneApi != null && _photoShootingSettings.ReturnCraneToStart)
            {
                await _devicesManagerService.CraneApi.GetComponent<ICraneMovementProvider>().MoveToAngle(_parameters!.LowCranePositionDegrees).ConfigureAwait(false);
            }

            await Task.WhenAll(_importTasks).ConfigureAwait(false);
            await _stateMachine.FireAsync(PhotoShootingTrigger.CancellationComplete).ConfigureAwait(false);
        }

        /// <summary>
        /// Completing the timing operation here means only sessions that reach Finished log a
        /// duration.
        /// </summary>
        private void Finished_OnEntry()
        {
            _logOperation!.Complete();
            // Releases the await in OnExecuteAsync, which then runs its cleanup.
            _processFinishTcs.SetResult(null!);
        }

        /// <summary>
        /// Every state entry goes through this wrapper. When cancellation is requested, the state's
        /// action is skipped and the machine is moved to Cancelling where that is permitted; a
        /// state without that transition runs its action, so the machine moves on. Any
        /// exception faults _processFinishTcs, which ends the session instead of leaving the
        /// machine stuck.
        /// </summary>
        private Func<Task> OnEntryActionWrapper(Func<Task> action) => async () =>
        {
            try
            {
                UpdateStatus();
                // States outside ShootingRow (MovingCraneArm, Finishing) do not permit
                // StartingCancellation, so they run their action even when cancellation has been
                // requested.
                if (CancellationToken.IsCancellationRequested && _stateMachine.State != PhotoShootingState.Cancelling
                    && _stateMachine.CanFire(PhotoShootingTrigger.StartingCancellation))
                {
                    await _stateMachine.FireAsync(PhotoShootingTrigger.StartingCancellation);
                    return;
                }
                else
                {
                    await action();
                }
            }
            catch (Exception ex)
            {
                // Records the failure on the timing operation before ending the session through
                // the completion source.
                _logOperation!.SetException(ex);
                _processFinishTcs.SetException(ex);
            }
        };

        /// <summary>
        /// Without camera use, autofocus counts as successful; with the camera not Ready, it
        /// reports UnknownError without touching the device.
        /// </summary>
        private async Task<AfResult> TriggerAf()
        {
            var situation = !_cameraShutter!.ShouldUseCamera
                ? ReleaseShutterSituation.ShouldNotUseCamera
                : _cameraShutter.CurrentState == CameraShutterState.Ready
                    ? ReleaseShutterSituation.Ready
                    : ReleaseShutterSituation.NoCamera;
            switch (situation)
            {
                case ReleaseShutterSituation.ShouldNotUseCamera:
                    return AfResult.Success;
                case ReleaseShutterSituation.NoCamera:
                    Log.Error("No camera present when called TriggerAf, looks like connection was lost");
                    return AfResult.UnknownError;
                case ReleaseShutterSituation.Ready:
                    return await _cameraShutter!.TriggerAllAf().ConfigureAwait(false);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Tries to trigger autofocus up to three times.
        /// </summary>
        private async Task TriggerAfEnoughTimes()
        {
            // CannotFocus is the only result that is retried; any other result stops the loop at
            // once.
            const int maxAfAttempts = 3;

            // Every outcome ends with a return and never throws for a focus failure, so the row
            // starts even when focus was not achieved.
            for (var i = 0; i < maxAfAttempts; i++)
            {
                var result = await TriggerAf().ConfigureAwait(false);
                switch (result)
                {
                    case AfResult.Success:
                        // success, exit
                        return;
                    case AfResult.UnknownError:
                        // unexpected result, exit
                        await _messageService.ShowErrorAsync("Unable to perform autofocus due to camera error").ConfigureAwait(false);
                        return;
                    case AfResult.CannotFocus:
                        // retriable scenario
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(result));
                }
            }

            // ran out of retries
            await _messageService.ShowErrorAsync("Autofocus failed: unable to focus on object").ConfigureAwait(false);
        }

        /// <summary>
        /// Returns false only when the camera should be used but is not Ready, or when releasing
        /// the shutters fails; StartingShootingFrame_OnEntry then fires CameraError.
        /// </summary>
        private async Task<bool> ReleaseShutter()
        {
            var situation = !_cameraShutter!.ShouldUseCamera
                ? ReleaseShutterSituation.ShouldNotUseCamera
                : _cameraShutter.CurrentState == CameraShutterState.Ready
                    ? ReleaseShutterSituation.Ready
                    : ReleaseShutterSituation.NoCamera;
            // Captured before any rotation, so the import in WaitingFinishShootingFrame tags the
            // images with the position at which they were taken.
            _data!.LastFrameTurntablePosition = _data.CurrentTurntablePosition;
            switch (situation)
            {
                // Without a camera the configured delays still run, so timing matches a real
                // shoot.
                case ReleaseShutterSituation.ShouldNotUseCamera:
                    Log.Information("Photo shooting without camera, no action taken");
                    await Task.Delay(_photoShootingSettings!.DelayBeforeTakingPhoto).ConfigureAwait(false);
                    await Task.Delay(_photoShootingSettings.DelayAfterTakingPhoto).ConfigureAwait(false);
                    return true;
                case ReleaseShutterSituation.NoCamera:
                    Log.Error("No camera present when called ReleaseShutter, looks like connection was lost");
                    return false;
                case ReleaseShutterSituation.Ready:
                    Log.Information(
                        "Taking frame, current photo number is {PhotoNumber} at row {Row}, current turntable position is {TurntablePosition}, manual mode is {IsInManualMode}, no rotation mode is {IsInNoRotationMode}",
                        _data.FramesTakenCount, _data.RowIndex, _data.CurrentTurntablePosition, IsInManualMode, IsInNoRotationMode);
                    await Task.Delay(_photoShootingSettings!.DelayBeforeTakingPhoto).ConfigureAwait(false);
                    var result = await _cameraShutter!
                        .ReleaseAllShutters(new ReleaseShutterDebugData(_data.RowIndex, _data.FramesTakenCount, _data.CurrentTurntablePosition, _data.CranePositionDegrees))
                        .ConfigureAwait(false);
                    // The after-photo delay applies only to a successful release.
                    if (result)
                    {
                        await Task.Delay(_photoShootingSettings.DelayAfterTakingPhoto).ConfigureAwait(false);
                    }

                    return result;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Turns by the shorter way around the table, either forward or through the wrap-around
        /// point. CurrentTurntablePosition is kept in the range 0 to StepsPerRound − 1.
        /// </summary>
        private async Task MoveTurntableToPositionAsync(int targetPosition)
        {
            var op = Operation.Begin("Rotating turntable from position {CurrentPosition} to {TargetPosition}", _data!.CurrentTurntablePosition, targetPosition);
            try
            {
                if (targetPosition == _data.CurrentTurntablePosition)
                {
                    op.Complete();
                    return;
                }

                int steps;
                // Example with StepsPerRound 3200: from 100 to 3000, direct is 2900 and post360 is
                // −200, so the table turns −200. On a tie, the direct move wins.
                if (targetPosition > _data.CurrentTurntablePosition)
                {
                    var directStepsCount = targetPosition - _data.CurrentTurntablePosition;
                    var post360StepsCount = targetPosition - _data.CurrentTurntablePosition - _parameters!.StepsPerRound;
                    steps = Math.Abs(directStepsCount) > Math.Abs(post360StepsCount) ? post360StepsCount : directStepsCount;
                }
                else
                {
                    // Example with StepsPerRound 3200: from 3000 to 0, pre360 is 200 and direct is
                    // −3000, so the table turns 200. On a tie, the wrap-around move wins.
                    var pre360StepsCount = _parameters!.StepsPerRound - _data.CurrentTurntablePosition + targetPosition;
                    var directStepsCount = targetPosition - _data.CurrentTurntablePosition;
                    steps = Math.Abs(pre360StepsCount) > Math.Abs(directStepsCount) ? directStepsCount : pre360StepsCount;
                }

                await RotateSteps(steps).ConfigureAwait(false);
                // A target of a full turn is stored as 0. Example: 3200 % 3200 = 0.
                _data.CurrentTurntablePosition = targetPosition % _parameters!.StepsPerRound;
                op.Complete();
            }
            finally
            {
                // If rotation throws, the operation is disposed without having been completed, and
                // SerilogTimings records it as abandoned.
                op?.Dispose();
            }
        }

        /// <summary>
        /// Uses the first photo position in steps, which OnExecuteAsync computed from the
        /// configured degrees.
        /// </summary>
        private Task MoveTurntableToStartingPositionAsync() => MoveTurntableToPositionAsync(_parameters!.FirstPhotoPositionSteps);

        /// <summary>
        /// Step position 0 is the reference from which CurrentTurntablePosition is counted.
        /// </summary>
        private Task ReturnTurntableToInitialPositionAsync() => MoveTurntableToPositionAsync(0);

        /// <summary>
        /// Shows the frame number counted across all rows and sets Progress to the same fraction.
        /// Example: RowFramesCountOriginal 24, RowsCount 3, RowIndex 1, frames taken 5 gives frame
        /// 1 × 24 + 6 = 30 of 72, so Progress is about 0.417.
        /// </summary>
        private void UpdateStatus()
        {
            // clamped to allow correct status update in the case of motion failure
            var framesCountForStatus = Math.Min(_data!.FramesTakenCount + 1, _parameters!.RowFramesCountOriginal);
            CurrentStatus = _languageService.CurrentCatalog.GetString(
                "Shooting frame {0}/{1}",
                _data!.RowIndex * _parameters.RowFramesCountOriginal + framesCountForStatus,
                _parameters.RowFramesCountOriginal * _parameters.RowsCount);
            Progress = (double)(_data.RowIndex * _parameters.RowFramesCountOriginal + framesCountForStatus) / (_parameters.RowFramesCountOriginal * _parameters.RowsCount);
        }

        #endregion

        #region Device API wrappers

        /// <summary>
        /// The inversion happens only here, so every position calculation can stay in one direction
        /// and only the motor command is flipped.
        /// </summary>
        private async Task RotateSteps(int steps)
        {
            if (_parameters!.ShouldInverseRotation)
            {
                steps = -steps;
            }

            await _devicesManagerService.TurnTableApi!.GetComponent<IRotationProvider>().RotateSteps(steps).ConfigureAwait(false);
        }

        #endregion
    }
}

/*
 * Drives a turntable through a Stateless state machine that turns requests (rotate by degrees,
 * rotate endlessly, start or stop manual rotation, cancel, lock the engine, photo shooting) into
 * device commands and tracks their progress. Requests fire triggers, and entry actions start
 * device commands on background tasks. Those tasks fire TurntableCommandAcceptedOrFinished when a
 * command enters processing and, for rotations, again when it finishes, which moves the machine
 * on. Every fire and every state read goes through a lock on the state machine object, since
 * triggers arrive both from callers and from background continuations. Connection is followed
 * through the devices manager's TurntableApiChanged event, and turntable configuration changes are
 * pushed to the devices manager and the rotation provider.
 */
namespace Valmetra.Photo3DStudio.Services;

using System;
using System.Net;
using System.Threading.Tasks;
using Catel.Data;
using Interfaces;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Serilog;
using Stateless;

internal class TurntableControlStateManager : ITurntableControlStateManager
{
    private readonly IValmetraDevicesManagerService _devicesManagerService;
    private readonly IProjectManager _projectManager;
    private readonly IApplicationConfigurationProviderService _applicationConfiguration;

    /// <summary>
    /// Starts in Disconnected and is configured entirely in the constructor; the same object is the
    /// lock for every fire and state read.
    /// </summary>
    private readonly StateMachine<TurntableControlState, TurntableControlTrigger> _stateMachine;
    /// <summary>
    /// Parameterized triggers carry the requested angle, the infinite-rotation direction and the
    /// requested lock value into the matching entry actions; firing the plain enum value would pass
    /// no argument to them.
    /// </summary>
    private readonly StateMachine<TurntableControlState, TurntableControlTrigger>.TriggerWithParameters<double> _requestedRotateAngleTrigger;
    private readonly StateMachine<TurntableControlState, TurntableControlTrigger>.TriggerWithParameters<bool> _requestedRotateInfiniteTrigger;
    private readonly StateMachine<TurntableControlState, TurntableControlTrigger>.TriggerWithParameters<bool> _requestedSetEngineLockedTrigger;

    /// <summary>
    /// Direction of the rotation command last started: the infinite-rotation flag, or true for a
    /// positive angle (zero and negative give false). The direction selector compares it with the
    /// desired manual direction.
    /// </summary>
    private bool _currentRotationDirection;
    /// <summary>
    /// Set by ExecuteStartManualRotation and read when a manual or restarted rotation begins, by
    /// the direction selector, and by CanExecuteStartOrStopManualRotationAtGivenDirection.
    /// </summary>
    private bool _desiredManualRotationDirection;

    public TurntableControlStateManager(
        IValmetraDevicesManagerService devicesManagerService,
        IProjectManager projectManager,
        IApplicationConfigurationProviderService applicationConfiguration)
    {
        _devicesManagerService = devicesManagerService;
        _projectManager = projectManager;
        _applicationConfiguration = applicationConfiguration;

        // Connection changes drive the Connected and Disconnected triggers through
        // OnTurntableApiChanged.
        _devicesManagerService.TurntableApiChanged += OnTurntableApiChanged;

        _stateMachine = new StateMachine<TurntableControlState, TurntableControlTrigger>(TurntableControlState.Disconnected);

        _requestedRotateAngleTrigger =
            new StateMachine<TurntableControlState, TurntableControlTrigger>.TriggerWithParameters<double>(TurntableControlTrigger.RequestedRotateAngle);
        _requestedRotateInfiniteTrigger =
            new StateMachine<TurntableControlState, TurntableControlTrigger>.TriggerWithParameters<bool>(TurntableControlTrigger.RequestedRotateInfinite);
        _requestedSetEngineLockedTrigger =
            new StateMachine<TurntableControlState, TurntableControlTrigger>.TriggerWithParameters<bool>(TurntableControlTrigger.RequestedSetEngineLocked);

        _stateMachine.Configure(TurntableControlState.Disconnected)
            .Permit(TurntableControlTrigger.Connected, TurntableControlState.Connected);

        // Connected only groups the other states: entering it moves straight on to Ready. Every
        // state except Disconnected is its substate, so Disconnected can be fired from any of
        // them.
        _stateMachine.Configure(TurntableControlState.Connected)
            .InitialTransition(TurntableControlState.Ready)
            .Permit(TurntableControlTrigger.Disconnected, TurntableControlState.Disconnected);

        // Ready is the only state that accepts new rotation, engine-lock or photo-shooting
        // requests. The engine-lock request is permitted only when the turntable API exposes an
        // IEngineLockControlProvider, so CanExecuteSetEngineLockEnabled is false otherwise.
        _stateMachine.Configure(TurntableControlState.Ready)
            .SubstateOf(TurntableControlState.Connected)

            .Permit(TurntableControlTrigger.RequestedRotateAngle, TurntableControlState.StartingRotation)
            .Permit(TurntableControlTrigger.RequestedRotateInfinite, TurntableControlState.StartingRotation)
            .Permit(TurntableControlTrigger.RequestedStartManualRotate, TurntableControlState.StartingRotation)
            .PermitIf(TurntableControlTrigger.RequestedSetEngineLocked,
                TurntableControlState.SettingEngineLocked,
                () => _devicesManagerService.TurnTableApi.HasComponent<IEngineLockControlProvider>(),
                "Can engine be be locked")
            .Permit(TurntableControlTrigger.PhotoShootingStarted, TurntableControlState.ShootingPhotos);

        // Each entry action is chosen by the trigger that led here and starts the matching device
        // command. Acceptance of the command moves on to Rotating. A manual stop during startup is
        // recorded as WantCancel instead of being sent at once, because the start is still
        // pending.
        _stateMachine.Configure(TurntableControlState.StartingRotation)
            .SubstateOf(TurntableControlState.Connected)

            .OnEntryFrom(
                _requestedRotateAngleTrigger,
                StartingRotation_OnEntryFrom_RequestedRotateAngle,
                "Start rotate degrees")

            .OnEntryFrom(
                _requestedRotateInfiniteTrigger,
                StartingRotation_OnEntryFrom_RequestedRotateInfinite,
                "Start rotate infinite")

            .OnEntryFrom(
                TurntableControlTrigger.RequestedStartManualRotate,
                transition =>
                {
                    // Returning from WantCancel in the same direction: the rotate command is already running
                    if (transition.Source != TurntableControlState.StartingRotation_WantCancel)
                    {
                        StartingRotation_OnEntryFrom_RequestedStartManualRotate();
                    }
                },
                "Start manual rotation")

            .OnEntryFrom(
                TurntableControlTrigger.TurntableCommandAcceptedOrFinished,
                StartingRotation_OnEntryFrom_TurntableCommandFinished,
                "From manual rotation to start again")

            .Permit(TurntableControlTrigger.RequestedStopManualRotate, TurntableControlState.StartingRotation_WantCancel)
            .Permit(TurntableControlTrigger.TurntableCommandAcceptedOrFinished, TurntableControlState.Rotating);

        // Waits for the pending start to be accepted and then cancels it. A new manual start here
        // picks its target by direction: the same direction returns to StartingRotation without a
        // new command, and a different one records that a restart is wanted.
        _stateMachine.Configure(TurntableControlState.StartingRotation_WantCancel)
            .SubstateOf(TurntableControlState.Connected)

            .PermitDynamic(TurntableControlTrigger.RequestedStartManualRotate,
                StartingRotation_WantCancel_RequestedStartManualRotation_DestinationStateSelector,
                "Return to previous state if same direction")
            .Permit(TurntableControlTrigger.TurntableCommandAcceptedOrFinished, TurntableControlState.StartingCancellingRotation);

        // Acceptance of the pending start leads to cancelling with a queued restart; a stop
        // request drops the restart and keeps only the cancel.
        _stateMachine.Configure(TurntableControlState.StartingRotation_WantCancelAndStartNew)
            .SubstateOf(TurntableControlState.Connected)

            .Permit(TurntableControlTrigger.RequestedStopManualRotate, TurntableControlState.StartingRotation_WantCancel)
            .Permit(TurntableControlTrigger.TurntableCommandAcceptedOrFinished, TurntableControlState.StartingCancellingRotation_WantStartNew);

        // The next TurntableCommandAcceptedOrFinished, fired by the rotation task when its command
        // ends, returns to Ready. A stop or cancel request starts the cancel command instead.
        _stateMachine.Configure(TurntableControlState.Rotating)
            .SubstateOf(TurntableControlState.Connected)

            .Permit(TurntableControlTrigger.RequestedStopManualRotate, TurntableControlState.StartingCancellingRotation)
            .Permit(TurntableControlTrigger.RequestedCancellation, TurntableControlState.StartingCancellingRotation)
            .Permit(TurntableControlTrigger.TurntableCommandAcceptedOrFinished, TurntableControlState.Ready);

        // Entry starts the cancel command, whose task fires TurntableCommandAcceptedOrFinished
        // once, on acceptance, moving to CancellingRotation. CancellingRotation then returns to
        // Ready on the following TurntableCommandAcceptedOrFinished, such as the one the rotation
        // task fires when its command ends.
        _stateMachine.Configure(TurntableControlState.StartingCancellingRotation)
            .SubstateOf(TurntableControlState.Connected)

            .OnEntry(StartingCancellingRotation_OnEntry)

            .Permit(TurntableControlTrigger.RequestedStartManualRotate, TurntableControlState.StartingCancellingRotation_WantStartNew)
            .Permit(TurntableControlTrigger.TurntableCommandAcceptedOrFinished, TurntableControlState.CancellingRotation);

        _stateMachine.Configure(TurntableControlState.CancellingRotation)
            .SubstateOf(TurntableControlState.Connected)

            .Permit(TurntableControlTrigger.RequestedStartManualRotate, TurntableControlState.CancellingRotation_WantStartNew)
            .Permit(TurntableControlTrigger.TurntableCommandAcceptedOrFinished, TurntableControlState.Ready);

        // Cancel with a queued manual restart. The cancel command is started on entry only when
        // arriving by acceptance from WantCancelAndStartNew; from StartingCancellingRotation it is
        // already running. A stop request drops the restart, and the source check in
        // StartingCancellingRotation_OnEntry keeps it from sending a second cancel.
        _stateMachine.Configure(TurntableControlState.StartingCancellingRotation_WantStartNew)
            .SubstateOf(TurntableControlState.Connected)

            .OnEntryFrom(
                TurntableControlTrigger.TurntableCommandAcceptedOrFinished,
                StartingCancellingRotation_OnEntry,
                "Start cancel before starting new rotation")

            .Permit(TurntableControlTrigger.RequestedStopManualRotate, TurntableControlState.StartingCancellingRotation)
            .Permit(TurntableControlTrigger.TurntableCommandAcceptedOrFinished, TurntableControlState.CancellingRotation_WantStartNew);

        // When the cancel completes, TurntableCommandAcceptedOrFinished reenters StartingRotation,
        // whose entry action for that trigger starts infinite rotation in the desired manual
        // direction.
        _stateMachine.Configure(TurntableControlState.CancellingRotation_WantStartNew)
            .SubstateOf(TurntableControlState.Connected)

            .Permit(TurntableControlTrigger.RequestedStopManualRotate, TurntableControlState.CancellingRotation)
            .Permit(TurntableControlTrigger.TurntableCommandAcceptedOrFinished, TurntableControlState.StartingRotation);

        // Entry sends the requested lock value, and completion of that call returns to Ready.
        _stateMachine.Configure(TurntableControlState.SettingEngineLocked)
            .SubstateOf(TurntableControlState.Connected)

            .OnEntryFrom(_requestedSetEngineLockedTrigger, SettingEngineLocked_OnEntry_SetEngineLocked)
            .Permit(TurntableControlTrigger.TurntableCommandAcceptedOrFinished, TurntableControlState.Ready);

        // No rotation request is accepted while photos are shot; only PhotoShootingFinished
        // leaves, back to Ready.
        _stateMachine.Configure(TurntableControlState.ShootingPhotos)
            .SubstateOf(TurntableControlState.Connected)

            .Permit(TurntableControlTrigger.PhotoShootingFinished, TurntableControlState.Ready);

        // Runs after each transition during the firing call, so StateChanged handlers can run on a
        // background thread when a command task fires the trigger.
        _stateMachine.OnTransitioned(transition =>
        {
            StateChanged?.Invoke(this);
            Log.Information("TurntableControlStateManager state transition from {Source} to {Destination} caused by {Trigger}",
                transition.Source,
                transition.Destination,
                transition.Trigger);
        });

        // Applies the current turntable configuration once at construction, then again on every
        // change of any turntable configuration property. The arguments are never read, so null is
        // passed.
        TurntableConfigurationOnPropertyChanged(null, null);
        _applicationConfiguration.Configuration.Turntable.PropertyChanged += TurntableConfigurationOnPropertyChanged;
    }

    public event TypedEventHandler<ITurntableControlStateManager>? StateChanged;

    public TurntableControlState State
    {
        get
        {
            // Read under the same lock as the fires, so a transition in progress on another thread
            // is not observed halfway.
            lock (_stateMachine)
            {
                return _stateMachine.State;
            }
        }
    }

    /// <summary>
    /// Reads the active project's turntable settings, converts target speed and, where supported,
    /// acceleration to absolute values for the current turntable API, and writes them to the
    /// device. It runs before every rotation command and before photo shooting. The active project
    /// must be a Project, and the turntable API must be set and expose an IRotationProvider.
    /// </summary>
    public async Task UpdateRotationParametersAsync()
    {
        var activeSettings = ((Project)_projectManager.ActiveProject).Settings.GetSettingsGroup<TurntableSettingsGroup>();
        var rotationProvider = _devicesManagerService.TurnTableApi.GetComponent<IRotationProvider>();
        var accelerationControlProvider = _devicesManagerService.TurnTableApi.GetComponent<IAccelerationControlProvider>();

        var targetSpeed = await activeSettings.GetAbsoluteTargetSpeedAsync(_devicesManagerService.TurnTableApi).ConfigureAwait(false);
        await rotationProvider.SetTargetSpeed(targetSpeed).ConfigureAwait(false);

        // Acceleration is skipped for devices without an IAccelerationControlProvider.
        if (accelerationControlProvider is not null)
        {
            var acceleration = await activeSettings.GetAbsoluteAccelerationAsync(_devicesManagerService.TurnTableApi).ConfigureAwait(false);
            await accelerationControlProvider.SetAcceleration(acceleration).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// An API counts as connected only when it exposes an IRotationProvider. Disconnected is fired
    /// only when permitted, that is from a substate of Connected, because Stateless throws on a
    /// trigger the current state does not permit. A null or rotation-less API while already
    /// Disconnected is ignored.
    /// </summary>
    private void OnTurntableApiChanged(IValmetraDevicesManagerService sender)
    {
        if (sender.TurnTableApi?.GetComponent<IRotationProvider>() is not null)
        {
            FireTrigger(TurntableControlTrigger.Connected);

            // Rotation feedback notifications are turned off, blocking until done. The
            // configuration is then reapplied so the new API also gets the steps-per-round
            // setting.
            sender.TurnTableApi.GetComponent<IRotationFeedbackProvider>()?.DisableNotifications()?.Wait();
            TurntableConfigurationOnPropertyChanged(null, null);
        }
        else if (CanFireTrigger(TurntableControlTrigger.Disconnected))
        {
            FireTrigger(TurntableControlTrigger.Disconnected);
        }
    }

    /// <summary>
    /// Sets the RD300 endpoint and the steps-per-round override from the turntable configuration.
    /// IPAddress.Parse throws a FormatException when RD300Ip is not a valid address. The override
    /// reaches the device only when a turntable API with an IRotationProvider exists, which is why
    /// a new connection reapplies it.
    /// </summary>
    private void TurntableConfigurationOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_applicationConfiguration.Configuration.Turntable.ShouldConnectToRD300)
        {
            var ip = _applicationConfiguration.Configuration.Turntable.RD300Ip;
            var port = _applicationConfiguration.Configuration.Turntable.RD300Port;
            _devicesManagerService.RD300EndPoint = new IPEndPoint(IPAddress.Parse(ip), port);
        }
        else
        {
            _devicesManagerService.RD300EndPoint = null;
        }

        if (_applicationConfiguration.Configuration.Turntable.IsOverridingStepsPerRound)
        {
            _devicesManagerService.TurnTableApi?.GetComponent<IRotationProvider>()
                ?.OverrideStepsPerRound(_applicationConfiguration.Configuration.Turntable.StepsPerRoundOverrideValue);
        }
        else
        {
            _devicesManagerService.TurnTableApi?.GetComponent<IRotationProvider>()?.DisableStepsPerRoundOverride();
        }
    }

    /// <summary>
    /// Permission depends on the current state and on guards such as the engine-lock component
    /// check.
    /// </summary>
    private bool CanFireTrigger(TurntableControlTrigger trigger)
    {
        lock (_stateMachine)
        {
            return _stateMachine.CanFire(trigger);
        }
    }

    public bool CanExecuteCancelRotation()
    {
        return CanFireTrigger(TurntableControlTrigger.RequestedCancellation);
    }

    public bool CanExecuteStopManualRotation()
    {
        return CanFireTrigger(TurntableControlTrigger.RequestedStopManualRotate);
    }

    public bool CanExecuteRotateDegrees()
    {
        return CanFireTrigger(TurntableControlTrigger.RequestedRotateAngle);
    }

    /// <summary>
    /// The direction is not checked: either value gives the same answer.
    /// </summary>
    public bool CanExecuteRotateInfinite(bool clockwise)
    {
        return CanFireTrigger(TurntableControlTrigger.RequestedRotateInfinite);
    }

    public bool CanExecuteStartManualRotation(bool clockwise)
    {
        return CanFireTrigger(TurntableControlTrigger.RequestedStartManualRotate);
    }

    public bool CanExecuteSetEngineLockEnabled(bool enabled)
    {
        return CanFireTrigger(TurntableControlTrigger.RequestedSetEngineLocked);
    }

    public bool CanEnterPhotoShootingState()
    {
        return CanFireTrigger(TurntableControlTrigger.PhotoShootingStarted);
    }

    public bool CanExitPhotoShootingState()
    {
        return CanFireTrigger(TurntableControlTrigger.PhotoShootingFinished);
    }

    /// <summary>
    /// Decides whether one direction button can act. It may start a manual rotation, or stop one
    /// only in the direction last requested. Example: after ExecuteStartManualRotation(true) the
    /// machine reaches Rotating, which permits stop but not start, so clockwise true gives true and
    /// false gives false.
    /// </summary>
    public bool CanExecuteStartOrStopManualRotationAtGivenDirection(bool clockwise)
    {
        var canExecuteStart = CanFireTrigger(TurntableControlTrigger.RequestedStartManualRotate);
        var canExecuteStop = CanFireTrigger(TurntableControlTrigger.RequestedStopManualRotate);

        var directionsMatch = clockwise == _desiredManualRotationDirection;

        return canExecuteStart || (canExecuteStop && directionsMatch);
    }

    /// <summary>
    /// Stateless's Fire throws InvalidOperationException when the trigger is not permitted in the
    /// current state; the CanExecute methods report this in advance. The lock serializes fires from
    /// callers and from command tasks, and a Monitor lock can be taken again by the thread that
    /// already holds it.
    /// </summary>
    private void FireTrigger(TurntableControlTrigger trigger)
    {
        lock (_stateMachine)
        {
            _stateMachine.Fire(trigger);
        }
    }

    private void FireTrigger<TParam>(StateMachine<TurntableControlState, TurntableControlTrigger>.TriggerWithParameters<TParam> trigger, TParam arg)
    {
        lock (_stateMachine)
        {
            _stateMachine.Fire(trigger, arg);
        }
    }

    /// <summary>
    /// The lock covers only the start of FireAsync and the return of its task; the caller awaits
    /// the rest outside the lock.
    /// </summary>
    private Task FireTriggerAsync<TParam>(StateMachine<TurntableControlState, TurntableControlTrigger>.TriggerWithParameters<TParam> trigger, TParam arg)
    {
        lock (_stateMachine)
        {
            return _stateMachine.FireAsync(trigger, arg);
        }
    }

    public void ExecuteCancelRotation()
    {
        FireTrigger(TurntableControlTrigger.RequestedCancellation);
    }

    public void ExecuteStopManualRotation()
    {
        FireTrigger(TurntableControlTrigger.RequestedStopManualRotate);
    }

    public void ExecuteRotateDegrees(double degrees)
    {
        FireTrigger(_requestedRotateAngleTrigger, degrees);
    }

    public void ExecuteRotateInfinite(bool clockwise)
    {
        FireTrigger(_requestedRotateInfiniteTrigger, clockwise);
    }

    public void ExecuteStartManualRotation(bool clockwise)
    {
        // Stored before firing because the entry action and the direction selector read it while
        // the trigger is processed.
        _desiredManualRotationDirection = clockwise;

        FireTrigger(TurntableControlTrigger.RequestedStartManualRotate);
    }

    public Task ExecuteSetEngineLockEnabledAsync(bool enabled)
    {
        return FireTriggerAsync(_requestedSetEngineLockedTrigger, enabled);
    }

    public async Task EnterPhotoShootingStateAsync()
    {
        // Speed and acceleration are written first; if that throws, PhotoShootingStarted is never
        // fired.
        await UpdateRotationParametersAsync().ConfigureAwait(false);

        FireTrigger(TurntableControlTrigger.PhotoShootingStarted);
    }

    public void ExitPhotoShootingState()
    {
        FireTrigger(TurntableControlTrigger.PhotoShootingFinished);
    }

    /// <summary>
    /// Runs a command task without awaiting it at the call site. If the task throws, the error is
    /// logged with the calling method's name, which CallerMemberName fills in, and the turntable
    /// API is disposed.
    /// </summary>
    private void FireAndForgetTaskExceptionHandlerWrapper(Task task, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
    {
        async Task TaskExceptionHandler()
        {
            try
            {
                await task;
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error occured in TurntableControlStateManager method {CallerName} while performing turntable operation", callerName);

                _devicesManagerService.TurnTableApi?.Dispose();
            }
        }

        TaskExceptionHandler().Forget();
    }

    private void StartingCancellingRotation_OnEntry(StateMachine<TurntableControlState, TurntableControlTrigger>.Transition transition)
    {
        // Entering from ..Cancel_WantStartNew means the cancel command is already running
        if (transition.Source == TurntableControlState.StartingCancellingRotation_WantStartNew)
        {
            return;
        }

        // The task fires TurntableCommandAcceptedOrFinished only when the cancel is accepted, not
        // when it finishes; it still waits for the finish before the using block disposes the
        // command.
        FireAndForgetTaskExceptionHandlerWrapper(WaitForCommandStart());

        async Task WaitForCommandStart()
        {
            using var command = await _devicesManagerService.TurnTableApi!.GetComponent<IRotationProvider>().StartCancelRotationCommand().ConfigureAwait(false);

            await command.WaitEnterProcessingStateAsync().ConfigureAwait(false);
            FireTrigger(TurntableControlTrigger.TurntableCommandAcceptedOrFinished);

            await command.WaitFinishAsync().ConfigureAwait(false);
        }
    }

    private void StartingRotation_OnEntryFrom_RequestedRotateAngle(double degrees)
    {
        // Positive angles record direction true, and zero or negative angles record false.
        _currentRotationDirection = degrees > 0;

        // The task fires TurntableCommandAcceptedOrFinished twice: on acceptance (StartingRotation
        // to Rotating) and on finish (Rotating to Ready, or a cancelling state onward after a
        // stop).
        FireAndForgetTaskExceptionHandlerWrapper(WaitForRotateDegrees());

        async Task WaitForRotateDegrees()
        {
            // Speed and acceleration are rewritten before each rotation, so settings changed since
            // the last command take effect.
            await UpdateRotationParametersAsync().ConfigureAwait(false);

            using var command = await _devicesManagerService.TurnTableApi!.GetComponent<IRotationProvider>().StartRotateDegreesCommand(degrees).ConfigureAwait(false);

            await command.WaitEnterProcessingStateAsync().ConfigureAwait(false);
            FireTrigger(TurntableControlTrigger.TurntableCommandAcceptedOrFinished);

            await command.WaitFinishAsync().ConfigureAwait(false);
            FireTrigger(TurntableControlTrigger.TurntableCommandAcceptedOrFinished);
        }
    }

    private void StartingRotation_OnEntryFrom_RequestedRotateInfinite(bool clockwise)
    {
        _currentRotationDirection = clockwise;

        // Same two-fire pattern as the angle rotation; the finish fire is what ends Rotating or a
        // cancelling state once the endless rotation is stopped.
        FireAndForgetTaskExceptionHandlerWrapper(WaitForRotateInfinite());

        async Task WaitForRotateInfinite()
        {
            await UpdateRotationParametersAsync().ConfigureAwait(false);

            using var command = await _devicesManagerService.TurnTableApi!.GetComponent<IRotationProvider>().StartRotateInfiniteCommand(clockwise).ConfigureAwait(false);

            await command.WaitEnterProcessingStateAsync().ConfigureAwait(false);
            FireTrigger(TurntableControlTrigger.TurntableCommandAcceptedOrFinished);

            await command.WaitFinishAsync().ConfigureAwait(false);
            FireTrigger(TurntableControlTrigger.TurntableCommandAcceptedOrFinished);
        }
    }

    private void StartingRotation_OnEntryFrom_RequestedStartManualRotate()
    {
        // Manual rotation is infinite rotation in the direction stored by
        // ExecuteStartManualRotation.
        StartingRotation_OnEntryFrom_RequestedRotateInfinite(_desiredManualRotationDirection);
    }

    /// <summary>
    /// Reached when CancellingRotation_WantStartNew finishes cancelling. It restarts infinite
    /// rotation in the latest desired manual direction, which may have changed while cancelling.
    /// </summary>
    private void StartingRotation_OnEntryFrom_TurntableCommandFinished()
    {
        StartingRotation_OnEntryFrom_RequestedRotateInfinite(_desiredManualRotationDirection);
    }

    /// <summary>
    /// Example: the starting rotation is true and the user now asks for false, so the result is
    /// WantCancelAndStartNew. If the user asks for true again, the result is StartingRotation, and
    /// its entry action skips a new command because the source is WantCancel.
    /// </summary>
    private TurntableControlState StartingRotation_WantCancel_RequestedStartManualRotation_DestinationStateSelector()
    {
        return _currentRotationDirection != _desiredManualRotationDirection ? TurntableControlState.StartingRotation_WantCancelAndStartNew : TurntableControlState.StartingRotation;
    }

    private void SettingEngineLocked_OnEntry_SetEngineLocked(bool locked)
    {
        // Only one trigger is fired, after SetEngineEnabled completes, taking SettingEngineLocked
        // back to Ready. A failure goes to the wrapper's logging and disposal.
        FireAndForgetTaskExceptionHandlerWrapper(WaitForSettingEngineLock());

        async Task WaitForSettingEngineLock()
        {
            await _devicesManagerService.TurnTableApi!.GetComponent<IEngineLockControlProvider>().SetEngineEnabled(locked).ConfigureAwait(false);

            FireTrigger(TurntableControlTrigger.TurntableCommandAcceptedOrFinished);
        }
    }
}

/*
 * Tracks the crane arm with a Stateless state machine that is fed by device-connection events, UI
 * requests and the results of device commands running in the background. Connecting reads the arm
 * position and then reaches Ready. From Ready a move to an angle, a manual move or photo shooting
 * may start, and each ends by reading the position again. Every fire and state read locks the
 * state machine, since device tasks fire triggers from other threads. A failing device task logs
 * the error and disposes the crane API instead of firing its trigger.
 */
namespace Valmetra.Photo3DStudio.Services;

using System;
using System.Threading.Tasks;
using Interfaces;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Serilog;
using Stateless;

/// <summary>
/// The crane's counterpart of <see cref="TurntableControlStateManager"/>: moves the arm by angle or
/// manually (up to 90 or down to 0 degrees until cancelled), and keeps it still while photos are shot.
/// </summary>
internal class CraneControlStateManager : ICraneControlStateManager
{
    /// <summary>
    /// A manual move heads for one of these limits and stops when it reaches it or is cancelled.
    /// </summary>
    private const int LowestAngle = 0;
    private const int HighestAngle = 90;

    private readonly IValmetraDevicesManagerService _devicesManagerService;

    private readonly StateMachine<CraneControlState, CraneControlTrigger> _stateMachine;
    private readonly StateMachine<CraneControlState, CraneControlTrigger>.TriggerWithParameters<int> _requestedMoveToAngleTrigger;
    private readonly StateMachine<CraneControlState, CraneControlTrigger>.TriggerWithParameters<bool> _requestedManualMoveTrigger;

    /// <summary>
    /// Direction of the manual move in progress (true is up), null for a move to an angle. Only a
    /// key release of the same direction cancels it.
    /// </summary>
    private bool? _manualMoveUp;
    /// <summary>
    /// Set on entering Cancelling, so that the failure a cancelled move command ends with is
    /// swallowed rather than treated as a device error.
    /// </summary>
    private bool _cancellationRequested;
    /// <summary>
    /// Set when the move command has ended. WaitingFullCancel reads it to move on at once when the
    /// move ended while the cancel command was still running.
    /// </summary>
    private bool _movementFinished;

    public CraneControlStateManager(IValmetraDevicesManagerService devicesManagerService)
    {
        _devicesManagerService = devicesManagerService;
        _devicesManagerService.CraneApiChanged += OnCraneApiChanged;

        // Starts Disconnected; the constructor's final OnCraneApiChanged call moves it on if a
        // crane is already present.
        _stateMachine = new StateMachine<CraneControlState, CraneControlTrigger>(CraneControlState.Disconnected);
        _requestedMoveToAngleTrigger = _stateMachine.SetTriggerParameters<int>(CraneControlTrigger.RequestedMoveToAngle);
        _requestedManualMoveTrigger = _stateMachine.SetTriggerParameters<bool>(CraneControlTrigger.RequestedManualMove);

        _stateMachine.Configure(CraneControlState.Disconnected)
            .Permit(CraneControlTrigger.Connected, CraneControlState.Connected);

        // Connected is only a parent state: the arm position is read first, then the crane is Ready.
        _stateMachine.Configure(CraneControlState.Connected)
            .InitialTransition(CraneControlState.WaitingPosition)
            .Permit(CraneControlTrigger.Disconnected, CraneControlState.Disconnected);

        _stateMachine.Configure(CraneControlState.WaitingPosition)
            .SubstateOf(CraneControlState.Connected)
            .OnEntry(WaitingPosition_OnEntry)
            .Permit(CraneControlTrigger.PositionReceived, CraneControlState.Ready);

        _stateMachine.Configure(CraneControlState.Ready)
            .SubstateOf(CraneControlState.Connected)
            .Permit(CraneControlTrigger.RequestedMoveToAngle, CraneControlState.StartingMovement)
            .Permit(CraneControlTrigger.RequestedManualMove, CraneControlState.StartingMovement)
            .Permit(CraneControlTrigger.PhotoShootingStarted, CraneControlState.ShootingPhotos);

        // The entry action depends on the trigger. A move to an angle passes the requested degrees
        // and no direction. A manual move aims for 90 when up or 0 when down, and records its
        // direction.
        _stateMachine.Configure(CraneControlState.StartingMovement)
            .SubstateOf(CraneControlState.Connected)
            .OnEntryFrom(_requestedMoveToAngleTrigger, degrees => StartMovement(degrees, null))
            .OnEntryFrom(_requestedManualMoveTrigger, up => StartMovement(up ? HighestAngle : LowestAngle, up))
            .Permit(CraneControlTrigger.MovementStarted, CraneControlState.Moving);

        // A move that finishes without a cancel goes straight back to reading the position.
        _stateMachine.Configure(CraneControlState.Moving)
            .SubstateOf(CraneControlState.Connected)
            .Permit(CraneControlTrigger.RequestedCancellation, CraneControlState.Cancelling)
            .Permit(CraneControlTrigger.MovementFinished, CraneControlState.WaitingPosition);

        // The move may end before the cancel command does; WaitingFullCancel then moves on at once.
        _stateMachine.Configure(CraneControlState.Cancelling)
            .SubstateOf(CraneControlState.Connected)
            .OnEntry(Cancelling_OnEntry)
            .Permit(CraneControlTrigger.CancellationSent, CraneControlState.WaitingFullCancel);

        _stateMachine.Configure(CraneControlState.WaitingFullCancel)
            .SubstateOf(CraneControlState.Connected)
            .OnEntry(() =>
            {
                // Handles a move that ended while in Cancelling, where MovementFinished is not
                // permitted and so was not fired then. Otherwise StartMovement fires it when the
                // move ends.
                if (_movementFinished)
                {
                    _stateMachine.Fire(CraneControlTrigger.MovementFinished);
                }
            })
            .Permit(CraneControlTrigger.MovementFinished, CraneControlState.WaitingPosition);

        // The photo shooting moves the arm itself; its position is read again afterwards.
        _stateMachine.Configure(CraneControlState.ShootingPhotos)
            .SubstateOf(CraneControlState.Connected)
            .Permit(CraneControlTrigger.PhotoShootingFinished, CraneControlState.WaitingPosition);

        // Raised after every transition, including ones fired from background device tasks, so
        // handlers may run off the UI thread.
        _stateMachine.OnTransitioned(transition =>
        {
            StateChanged?.Invoke(this);
            Log.Information("CraneControlStateManager state transition from {Source} to {Destination} caused by {Trigger}",
                transition.Source,
                transition.Destination,
                transition.Trigger);
        });

        // Brings the state in line with a crane API that already existed when this was
        // constructed.
        OnCraneApiChanged(_devicesManagerService);
    }

    public event TypedEventHandler<ICraneControlStateManager>? StateChanged;

    public CraneControlState State
    {
        get
        {
            lock (_stateMachine)
            {
                return _stateMachine.State;
            }
        }
    }

    public int PositionDegrees { get; private set; }

    /// <summary>
    /// Assumes a crane API is present. It is read only in entry actions of substates of Connected.
    /// </summary>
    private ICraneMovementProvider MovementProvider => _devicesManagerService.CraneApi!.GetComponent<ICraneMovementProvider>();

    private void OnCraneApiChanged(IValmetraDevicesManagerService sender)
    {
        // A crane counts as connected only when its API has a movement provider. The CanFire
        // checks make repeated notifications of the same condition harmless.
        if (sender.CraneApi?.GetComponent<ICraneMovementProvider>() is not null)
        {
            if (CanFireTrigger(CraneControlTrigger.Connected))
            {
                FireTrigger(CraneControlTrigger.Connected);
            }
        }
        else if (CanFireTrigger(CraneControlTrigger.Disconnected))
        {
            FireTrigger(CraneControlTrigger.Disconnected);
        }
    }

    public bool CanExecuteMoveToAngle() => CanFireTrigger(CraneControlTrigger.RequestedMoveToAngle);

    public bool CanExecuteManualMove() => CanFireTrigger(CraneControlTrigger.RequestedManualMove);

    /// <summary>
    /// Cancel is offered only for a manual move whose direction matches the given one. A move to an
    /// angle leaves the direction null and so is never cancelled here.
    /// </summary>
    public bool CanExecuteCancelMove(bool up) => CanFireTrigger(CraneControlTrigger.RequestedCancellation) && _manualMoveUp == up;

    public bool CanExitPhotoShootingState() => CanFireTrigger(CraneControlTrigger.PhotoShootingFinished);

    public void ExecuteMoveToAngle(double degrees)
    {
        lock (_stateMachine)
        {
            // Degrees are truncated to a whole number: 45.9 becomes 45.
            _stateMachine.Fire(_requestedMoveToAngleTrigger, (int)degrees);
        }
    }

    public void ExecuteManualMove(bool up)
    {
        lock (_stateMachine)
        {
            _stateMachine.Fire(_requestedManualMoveTrigger, up);
        }
    }

    public void ExecuteCancelMove() => FireTrigger(CraneControlTrigger.RequestedCancellation);

    public Task EnterPhotoShootingStateAsync()
    {
        lock (_stateMachine)
        {
            // The lock is held only while FireAsync is called; the returned task is awaited
            // outside the lock.
            return _stateMachine.FireAsync(CraneControlTrigger.PhotoShootingStarted);
        }
    }

    public void ExitPhotoShootingState() => FireTrigger(CraneControlTrigger.PhotoShootingFinished);

    private bool CanFireTrigger(CraneControlTrigger trigger)
    {
        lock (_stateMachine)
        {
            return _stateMachine.CanFire(trigger);
        }
    }

    private void FireTrigger(CraneControlTrigger trigger)
    {
        lock (_stateMachine)
        {
            _stateMachine.Fire(trigger);
        }
    }

    /// <summary>
    /// Runs a device task without blocking the entry action. A failure is logged and the crane API
    /// disposed, since the awaited trigger would never come.
    /// </summary>
    private void FireAndForgetTaskExceptionHandlerWrapper(Func<Task> action, [System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
    {
        async Task TaskExceptionHandler()
        {
            try
            {
                await action().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error occured in CraneControlStateManager method {CallerName} while performing crane operation", callerName);

                _devicesManagerService.CraneApi?.Dispose();
            }
        }

        TaskExceptionHandler().Forget();
    }

    private void WaitingPosition_OnEntry()
    {
        FireAndForgetTaskExceptionHandlerWrapper(async () =>
        {
            // The position is stored before PositionReceived fires, so anything reacting to Ready
            // sees the new value.
            PositionDegrees = await MovementProvider.GetArmPositionDegrees().ConfigureAwait(false);
            FireTrigger(CraneControlTrigger.PositionReceived);
        });
    }

    private void StartMovement(int degrees, bool? manualMoveUp)
    {
        // Resets the per-move flags before the command is sent, so values left from a previous
        // move are not reused.
        _manualMoveUp = manualMoveUp;
        _cancellationRequested = false;
        _movementFinished = false;

        FireAndForgetTaskExceptionHandlerWrapper(async () =>
        {
            using var command = await MovementProvider.StartMoveToAngleCommand(degrees).ConfigureAwait(false);

            // MovementStarted fires only once the device reports processing, so a cancel cannot be
            // requested before the command is running.
            await command.WaitEnterProcessingStateAsync().ConfigureAwait(false);
            FireTrigger(CraneControlTrigger.MovementStarted);

            try
            {
                // A failure here is swallowed only when a cancel was requested. Any other failure
                // reaches the wrapper, which disposes the API.
                await command.WaitFinishAsync().ConfigureAwait(false);
            }
            catch (TurntableOperationFailedException) when (_cancellationRequested)
            {
                // A cancelled move ends as failed.
            }

            // Setting the flag and checking CanFire under one lock means that either Moving fires
            // MovementFinished here, or WaitingFullCancel finds the flag on entry.
            lock (_stateMachine)
            {
                _movementFinished = true;
                if (_stateMachine.CanFire(CraneControlTrigger.MovementFinished))
                {
                    _stateMachine.Fire(CraneControlTrigger.MovementFinished);
                }
            }
        });
    }

    private void Cancelling_OnEntry()
    {
        // Set before the cancel command starts, so the move task recognises its failed
        // WaitFinishAsync as a cancel.
        _cancellationRequested = true;

        FireAndForgetTaskExceptionHandlerWrapper(async () =>
        {
            using var command = await MovementProvider.StartCancelMovementCommand().ConfigureAwait(false);
            await command.WaitFinishAsync().ConfigureAwait(false);
            // Fired once the cancel command has finished; WaitingFullCancel then waits for the
            // move itself to end.
            FireTrigger(CraneControlTrigger.CancellationSent);
        });
    }
}

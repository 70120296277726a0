/*
 * Runs a set of connected cameras as one shutter. Initialize records the current camera count as
 * the target, puts each present or later-added camera into its photo shooting state with retries,
 * and waits until the replayed state stream reports Ready. ReleaseAllShutters requires Ready,
 * orders the cameras by ordering id, and starts shooting either one camera at a time with a
 * configured delay or all at once. It keeps the resulting commands only if every camera succeeded.
 * WaitFinishAsync then awaits those stored commands, turns them into image sets and clears them,
 * so the calls go Initialize, ReleaseAllShutters, WaitFinishAsync.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Polly;
using Serilog;
using Serilog.Events;
using SerilogTimings;
using FluentAssertions;
using DynamicData;
using Valmetra.Photo3DStudio.CameraControl.Fake;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;

namespace Valmetra.Photo3DStudio.Core.Models;

public class CompositeCameraShutter : IDisposable
{
    private readonly PhotoShootingSettingsGroup _settings;
    private readonly ICameraManagerService _cameraManagerService;
    private readonly ICameraOrderingService _cameraOrderingService;
    private readonly CompositeDisposable _subscriptions;
    /// <summary>
    /// Commands from the last successful release. Null before any release and again after
    /// WaitFinishAsync consumes them.
    /// </summary>
    private IReadOnlyCollection<IShootPhotosCommand>? _currentCommands;
    /// <summary>
    /// Starts at 0, so the state reads Ready until Initialize sets a target. Each emission also
    /// recomputes the state, because this subject is one of the combined sources.
    /// </summary>
    private readonly BehaviorSubject<int> _targetCountChanged = new(0);

    public CompositeCameraShutter(PhotoShootingSettingsGroup settings, ICameraManagerService cameraManagerService, ICameraOrderingService cameraOrderingService)
    {
        _settings = settings;
        _cameraManagerService = cameraManagerService;
        _cameraOrderingService = cameraOrderingService;
        _subscriptions = new CompositeDisposable();
        
        // Ready only when every connected camera is in its photo shooting state (entered in
        // Initialize) and the live count equals the count captured there; either a camera not in
        // that state or a dropped one yields WaitingForReconnect.
        var stateChangedObs = _cameraManagerService.Cameras
            .Connect()
            .TrueForAll(k => k.StateChanged, v => v == CameraControlState.ShootingPhotos)
            .StartWith(false)
            .CombineLatest(_cameraManagerService.Cameras.CountChanged, _targetCountChanged, (allReady, count, _) => (allReady, count))
            .Select(pair =>
                {
                    var (allReady, cameraManagerCount) = pair;
                    // A zero target means no cameras were present at Initialize, or Initialize has
                    // not run yet; the shutter counts as Ready, and ShouldUseCamera is false.
                    if (TargetCamerasCount <= 0)
                        return CameraShutterState.Ready;
                    // With a target of 3 and every camera shooting-ready, a drop to 2 live cameras
                    // gives WaitingForReconnect. A return to 3 ready cameras gives Ready again.
                    if (!allReady || cameraManagerCount != TargetCamerasCount)
                        return CameraShutterState.WaitingForReconnect;
                    return CameraShutterState.Ready;
                })
            .Do(state =>
                {
                    // Logs before assigning, so OldState is still the previous value.
                    Log.Information("CompositeCameraShutter state changed from {OldState} to {NewState}", CurrentState, state);
                    CurrentState = state;
                })
            .Replay(1);
        
        StateChanged = stateChangedObs;
        // Connecting the Replay(1) here starts the pipeline at construction and keeps it running
        // until Dispose. Later subscribers, such as the wait in Initialize, receive the latest
        // state at once.
        _subscriptions.Add(stateChangedObs.Connect());
    }

    public IObservable<CameraShutterState> StateChanged { get; }
    public CameraShutterState CurrentState { get; private set; }
    public int TargetCamerasCount => _targetCountChanged.Value;
    public bool ShouldUseCamera => TargetCamerasCount > 0;

    public async Task Initialize()
    {
        using var op = Operation.Begin("Initializing CompositeCameraShutter");
        try
        {
            // A snapshot of the live count. Cameras added later push the live count above this
            // target, which keeps the state WaitingForReconnect until the counts match.
            _targetCountChanged.OnNext(_cameraManagerService.Cameras.Count);
            // Connect first emits the cameras already present, so every existing camera and every
            // later-added one is passed to InitializeCamera.
            _subscriptions.Add(_cameraManagerService.Cameras.Connect()
                .OnItemAdded(InitializeCamera)
                .Subscribe());

            // Wait for cameras to be ready
            await StateChanged
                .FirstAsync(state => state == CameraShutterState.Ready);
            // Reached only once a Ready state arrives; if the cameras never become ready, the
            // await above does not complete.
            op.Complete();
        }
        catch (Exception e)
        {
            op.SetException(e);
            // Records the failure on the timing operation, then rethrows it to the caller.
            throw;
        }
    }

    public async Task ExitPhotoShootingStates()
    {
        // Snapshots the collection so the loop walks a fixed set of cameras while awaiting each
        // exit.
        foreach (var camera in _cameraManagerService.Cameras.Items.ToArray())
        {
            try
            {
                await camera.ExitPhotoShootingStateAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to exit photo shooting state for camera {CameraName}, disposing", NameOfCamera(camera));
                // A failing camera is disposed and the loop carries on with the remaining cameras.
                camera.Dispose();
            }
        }
    }

    public async Task<AfResult> TriggerAllAf()
    {
        // Results combine with precedence. {Success, CannotFocus} gives CannotFocus, and
        // {CannotFocus, UnknownError} gives UnknownError. With no cameras, All is true and the
        // result is Success.
        var afResults = await Task.WhenAll(_cameraManagerService.Cameras.Items.Select(TriggerSingleAf));
        if (afResults.All(r => r == AfResult.Success))
            return AfResult.Success;
        if (afResults.Any(r => r == AfResult.UnknownError))
            return AfResult.UnknownError;
        return AfResult.CannotFocus;
    }

    public async Task<bool> ReleaseAllShutters(ReleaseShutterDebugData debugData)
    {
        // Throws an assertion exception unless the shutter is Ready.
        CurrentState.Should().Be(CameraShutterState.Ready);
        
        // The ordering id sets both the release order and the row index offset each camera
        // receives.
        var camerasOrdered = _cameraManagerService.Cameras.Items
            .OrderBy(c => _cameraOrderingService.GetOrderingId(c))
            .ToArray();

        // Use sequential shutter release if delay between cameras is configured
        var commands = _settings.DelayBetweenCameras > TimeSpan.Zero
            ? await ReleaseAllShuttersSequential(debugData, camerasOrdered)
            : await ReleaseAllShuttersParallel(debugData, camerasOrdered);
        
        // Null means at least one camera failed; the previously stored commands are left as they
        // were.
        if (commands == null)
            return false;
        
        // Success, assign commands
        _currentCommands = commands;
        return true;
    }

    private async Task<IReadOnlyCollection<IShootPhotosCommand>?> ReleaseAllShuttersSequential(ReleaseShutterDebugData debugData, CameraController[] cameras)
    {
        var commands = new List<IShootPhotosCommand>();
        
        for (var i = 0; i < cameras.Length; i++)
        {
            var camera = cameras[i];
            
            // Release shutter for this camera
            var command = await ReleaseSingleShutter(camera, debugData with { RowIndex = debugData.RowIndex + i });
            
            // ReleaseSingleShutter has already disposed the failing camera. The commands already
            // created are disposed, and later cameras are not attempted.
            if (command == null)
            {
                // Failure - dispose already created commands and return null
                commands.ForEach(c => c.Dispose());
                return null;
            }
            
            commands.Add(command);
            
            // Wait for configured delay before next camera (except for the last camera)
            if (i < cameras.Length - 1)
            {
                // The delay runs only between cameras, so 4 cameras with 200 ms of delay spend 600
                // ms waiting.
                await Task.Delay(_settings.DelayBetweenCameras);
            }
        }
        
        return commands;
    }

    private async Task<IReadOnlyCollection<IShootPhotosCommand>?> ReleaseAllShuttersParallel(ReleaseShutterDebugData debugData, CameraController[] cameras)
    {
        // Every release runs on the thread pool. The Select index gives the same row offsets as
        // the sequential path.
        var releaseTasks = cameras.Select((camera, i) => Task.Run(async () =>
            {
                var command = await ReleaseSingleShutter(camera, debugData with { RowIndex = debugData.RowIndex + i });
                return (camera, command);
            })).ToArray();

        var results = await Task.WhenAll(releaseTasks);
        // Cleanup happens only after every release has finished, whether it succeeded or not.
        if (results.Any(r => r.command == null))
        {
            // one of them failed, dispose all command instances (if any) and stop waiting
            foreach (var res in results)
                res.command?.Dispose();

            return null;
        }

        // The check above guarantees every command here is non-null.
        return results.Select(r => r.command!).ToArray();
    }

    public async Task<CameraImageSet[]> WaitFinishAsync()
    {
        // With no target cameras nothing was shot, so an empty result is returned without needing
        // stored commands.
        if (TargetCamerasCount == 0)
        {
            return Array.Empty<CameraImageSet>();
        }
        
        if (_currentCommands == null)
            throw new InvalidOperationException("No running photo shooting commands");

        // Every command must finish before any image set is built. The result holds one set per
        // command, in release order.
        await Task.WhenAll(_currentCommands.Select(c => c.WaitFinishAsync()));

        var imageSets = _currentCommands.Select(c => c.CreateCameraImageSet()).ToArray();
        // Cleared so that a second call without a new release throws.
        _currentCommands = null;
        return imageSets;
    }

    public void Dispose()
    {
        Log.Information("Disposing composite camera shutter");
        // Stops the state pipeline connection and the camera-added subscription.
        _subscriptions.Dispose();
    }

    private void InitializeCamera(CameraController camera)
    {
        // Fire-and-forget, so the add callback returns immediately. Failures are handled inside
        // the task.
        _ = Task.Run(async () =>
        {
            // Three retries after the first attempt, with waits of 100, 200 and 300 ms.
            var retryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(3, i => TimeSpan.FromMilliseconds(i * 100),
                    (ex, _) => { Log.Error(ex, "Error in CompositeCameraShutter while trying to enter photo shooting state, retrying"); });
        
            try
            {
                // After four failed attempts the last exception reaches the catch below.
                await retryPolicy.ExecuteAsync(camera.EnterPhotoShootingStateAsync);
            }
            catch (Exception e)
            {
                Log.Error(e, "CompositeCameraShutter is unable to set camera into photo shooting state, disposing camera controller");
                camera.Dispose();
            }
        });
    }

    private string NameOfCamera(CameraController camera)
    {
        return camera.CameraApi.NameWithOrdering(_cameraManagerService, _cameraOrderingService);
    }

    private async Task<AfResult> TriggerSingleAf(CameraController camera)
    {
        using var op = Operation.Begin("Triggering AF");
        try
        {
            var api = camera.CameraApi.GetComponent<IPhotoShootingProvider>();
            // Retries on a CannotFocus result or on an exception. When retries run out, a
            // CannotFocus result is returned as is, while an exception propagates to the catch and
            // becomes UnknownError.
            var retryPolicy = Policy.HandleResult<TriggerAfResult>(r => r == TriggerAfResult.CannotFocus)
                .Or<Exception>()
                .WaitAndRetryAsync(3, i => TimeSpan.FromMilliseconds(i * 100),
                    (result, _) =>
                    {
                        // result.Exception is null when the retry was triggered by a CannotFocus
                        // result.
                        Log.Error(result.Exception, "Exception while attempting to trigger AF for camera {CameraName}, retrying", NameOfCamera(camera));
                    });
            var apiResult = await retryPolicy.ExecuteAsync(api.TriggerAf);
            op.Complete();
            // Any other result value throws, and the catch below maps it to UnknownError.
            return apiResult switch
            {
                TriggerAfResult.Success => AfResult.Success,
                TriggerAfResult.CannotFocus => AfResult.CannotFocus,
                _ => throw new ArgumentOutOfRangeException(nameof(apiResult))
            };
        }
        catch (Exception e)
        {
            op.SetException(e);
            return AfResult.UnknownError;
        }
    }

    private async Task<IShootPhotosCommand?> ReleaseSingleShutter(CameraController camera, ReleaseShutterDebugData debugData)
    {
        using var op = Operation.Begin("Releasing shutter for camera {CameraName}", camera.CameraApi.NameWithOrdering(_cameraManagerService, _cameraOrderingService));
        
        try
        {
            var api = camera.CameraApi.GetComponent<IPhotoShootingProvider>();
            // The fake provider receives the debug data to shape its simulated shot; every other
            // provider is called without it.
            var command = api switch
            {
                FakePhotoShootingProvider fakePhotoShootingProvider =>
                    await fakePhotoShootingProvider.BeginShootPhotos(
                        debugData.RowIndex,
                        debugData.FramesTakenCount,
                        debugData.TurntablePosition,
                        debugData.CranePositionDegrees),
                _ => await api.BeginShootPhotos()
            };

            // A release counts as successful only once the camera has started downloading frames.
            await command.WaitStartDownloadingFrames();
            op.Complete();
            return command;
        }
        catch (Exception e)
        {
            op.SetException(e);
            Log.Information("Disposing camera {CameraName} due to failed ReleaseShutter operation", NameOfCamera(camera));
            // The failing camera is disposed here, and callers receive only null.
            camera.Dispose();
            return null;
        }
    }
}

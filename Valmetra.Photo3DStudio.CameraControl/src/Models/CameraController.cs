/*
 * Drives one camera through a Stateless state machine whose states are Ready, LiveView,
 * ShootingSinglePhoto, ShootingPhotos and RecordingVideo. The CanExecute and CanEnter/CanExit
 * methods ask the machine whether a trigger is permitted. The Execute and Enter/Exit methods fire
 * that trigger. Entering LiveView starts the provider's live view, and leaving it stops the live
 * view and emits None. After every transition, the new state is copied into the Catel State
 * property and pushed to StateChanged. When the wrapped camera API raises Disposed, the controller
 * disposes itself.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Catel.Data;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Serilog;
using Stateless;
using OneOf;
using OneOf.Types;


namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    /// <summary>
    /// Catel model, so changes to State and IsDisposed go through the registered property data and
    /// raise property-change notifications.
    /// </summary>
    public sealed class CameraController : ModelBase, IDisposableExtended
    {
        public event TypedEventHandler<IDisposableExtended>? Disposed;

        public static readonly PropertyData StateProperty = RegisterProperty<CameraControlState>(nameof(State));
        public static readonly PropertyData IsDisposedProperty = RegisterProperty<bool>(nameof(IsDisposed));

        private readonly StateMachine<CameraControlState, CameraControlTrigger> _stateMachine;
        /// <summary>
        /// Emits None when live view stops. It is merged into LiveView so subscribers learn that
        /// frames have ended.
        /// </summary>
        private readonly Subject<OneOf<CameraImage, None>> _liveViewDisabledSubject;
        private readonly Subject<CameraControlState> _stateChangedSubject;

        public CameraController(ICameraApi cameraApi)
        {
            _stateChangedSubject = new Subject<CameraControlState>();
            _liveViewDisabledSubject = new Subject<OneOf<CameraImage, None>>();

            CameraApi = cameraApi;

            // The component is looked up once here. If it is absent, live view can never start
            // because of the PermitIf guard below.
            var liveViewProvider = CameraApi.GetComponent<ILiveViewProvider>();
            if (liveViewProvider is not null)
            {
                // Each frame is wrapped as the CameraImage case of the union, and the None signals
                // from the subject are interleaved with the frames.
                LiveView = liveViewProvider.LiveViewUpdated
                    .Select(OneOf<CameraImage, None>.FromT0)
                    .Merge(_liveViewDisabledSubject);
            }
            else
            {
                // Without a live-view component the stream never emits and never completes, so
                // subscribers need no special case.
                LiveView = Observable.Never<OneOf<CameraImage, None>>();
            }

            _stateMachine = new StateMachine<CameraControlState, CameraControlTrigger>(CameraControlState.Ready);

            // StartLiveView is permitted only while the camera exposes a live-view component.
            // CanExecuteStartLiveView evaluates the same guard, so it returns false for cameras
            // without one.
            _stateMachine.Configure(CameraControlState.Ready)
                .PermitIf(CameraControlTrigger.RequestedStartLiveView, CameraControlState.LiveView, () => CameraApi.HasComponent<ILiveViewProvider>())
                .Permit(CameraControlTrigger.RequestedShootSinglePhoto, CameraControlState.ShootingSinglePhoto)
                .Permit(CameraControlTrigger.PhotoShootingStarted, CameraControlState.ShootingPhotos)
                .Permit(CameraControlTrigger.RequestedStartRecordingVideo, CameraControlState.RecordingVideo);

            // Firing a shoot trigger from LiveView leaves this state, so OnExit stops live view
            // first. When the shot finishes the machine goes to Ready, not back to LiveView.
            _stateMachine.Configure(CameraControlState.LiveView)
                .OnEntryAsync(LiveView_OnEntryAsync)
                .OnExitAsync(LiveView_OnExitAsync)
                .Permit(CameraControlTrigger.RequestedStopLiveView, CameraControlState.Ready)
                .Permit(CameraControlTrigger.RequestedShootSinglePhoto, CameraControlState.ShootingSinglePhoto)
                .Permit(CameraControlTrigger.PhotoShootingStarted, CameraControlState.ShootingPhotos);

            // Only FinishedShootSinglePhoto is accepted here. Stateless throws for any other
            // trigger by default, so a second shot cannot start during the first.
            _stateMachine.Configure(CameraControlState.ShootingSinglePhoto)
                .Permit(CameraControlTrigger.FinishedShootSinglePhoto, CameraControlState.Ready);

            _stateMachine.Configure(CameraControlState.ShootingPhotos)
                .Permit(CameraControlTrigger.PhotoShootingFinished, CameraControlState.Ready);

            // Runs after every transition. It copies the machine's state into the bindable
            // property and publishes it, which keeps State and StateChanged in step.
            _stateMachine.OnTransitioned(transition =>
            {
                State = _stateMachine.State;
                _stateChangedSubject.OnNext(State);
                Log.Information("CameraController state transition from {Source} to {Destination}", transition.Source, transition.Destination);
            });

            // Disposing the camera API disposes this controller. Dispose's IsDisposed guard stops
            // a re-entrant call from repeating the work.
            CameraApi.Disposed += _ => Dispose();
        }
        
        public ICameraApi CameraApi { get; }
        public CameraControlState State
        {
            get => GetValue<CameraControlState>(StateProperty);
            set => SetValue(StateProperty, value);
        }
        public IObservable<OneOf<CameraImage, None>> LiveView { get; }
        public IObservable<CameraControlState> StateChanged => _stateChangedSubject;
        public bool IsDisposed
        {
            get => GetValue<bool>(IsDisposedProperty);
            private set => SetValue(IsDisposedProperty, value);
        }

        public bool CanExecuteStartLiveView()
        {
            // CanFire evaluates PermitIf guards, so this reflects both the current state and
            // whether live view is available.
            return _stateMachine.CanFire(CameraControlTrigger.RequestedStartLiveView);
        }

        public bool CanExecuteStopLiveView()
        {
            return _stateMachine.CanFire(CameraControlTrigger.RequestedStopLiveView);
        }

        public bool CanExecuteShootSinglePhoto()
        {
            return _stateMachine.CanFire(CameraControlTrigger.RequestedShootSinglePhoto);
        }

        public bool CanEnterPhotoShootingState()
        {
            return _stateMachine.CanFire(CameraControlTrigger.PhotoShootingStarted);
        }

        public bool CanExitPhotoShootingState()
        {
            return _stateMachine.CanFire(CameraControlTrigger.PhotoShootingFinished);
        }

        public Task ExecuteStartLiveView()
        {
            return _stateMachine.FireAsync(CameraControlTrigger.RequestedStartLiveView);
        }

        public Task ExecuteStopLiveView()
        {
            return _stateMachine.FireAsync(CameraControlTrigger.RequestedStopLiveView);
        }

        /// <summary>
        /// FinishedShootSinglePhoto is fired even if ShootPhotos throws, so the machine returns to
        /// Ready.
        /// </summary>
        public async Task<CameraImageSet> ExecuteShootSinglePhoto()
        {
            // If the trigger is not permitted in the current state, FireAsync throws before any
            // shot is taken, and the finally block is not reached.
            await _stateMachine.FireAsync(CameraControlTrigger.RequestedShootSinglePhoto);

            try
            {
                var photoShootingProvider = CameraApi.GetComponent<IPhotoShootingProvider>();
                return await photoShootingProvider.ShootPhotos();
            }
            finally
            {
                // Returns the machine to Ready. A shot started from LiveView therefore ends with
                // live view stopped.
                await _stateMachine.FireAsync(CameraControlTrigger.FinishedShootSinglePhoto);
            }
        }

        public async Task EnterPhotoShootingStateAsync()
        {
            // Only permitted from Ready or LiveView. From LiveView this stops live view through
            // OnExit before the machine enters ShootingPhotos.
            await _stateMachine.FireAsync(CameraControlTrigger.PhotoShootingStarted);
        }

        public async Task ExitPhotoShootingStateAsync()
        {
            // Only permitted from ShootingPhotos. The machine returns to Ready.
            await _stateMachine.FireAsync(CameraControlTrigger.PhotoShootingFinished);
        }

        public void Dispose()
        {
            // This logs on every call, including repeated ones, because it runs before the guard.
            Log.Debug("Disposing CameraController for {CameraName}", CameraApi?.CameraName);

            if (IsDisposed)
                return;

            // Set before the camera API is disposed, so a Disposed callback that re-enters this
            // method returns at the guard.
            IsDisposed = true;

            (CameraApi as IDisposable)?.Dispose();

            // Raised once, after the camera API has been disposed.
            Disposed?.Invoke(this);
            Log.Debug("Disposed CameraController for {CameraName}", CameraApi?.CameraName);
        }

        private async Task LiveView_OnExitAsync()
        {
            // Live view is stopped first, and None is emitted only after StopLiveView completes,
            // so subscribers see the end marker after the last frame request.
            await CameraApi.GetComponent<ILiveViewProvider>().StopLiveView();
            _liveViewDisabledSubject.OnNext(new None());
        }

        private Task LiveView_OnEntryAsync()
        {
            // The entry task is awaited by FireAsync, so ExecuteStartLiveView completes only after
            // live view has started.
            return CameraApi.GetComponent<ILiveViewProvider>().StartLiveView();
        }
    }
}

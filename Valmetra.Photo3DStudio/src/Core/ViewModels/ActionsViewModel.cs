/*
 * Exposes turntable and crane-arm controls to a view, forwarding each command to the turntable or
 * crane state manager and letting those managers decide when a command is enabled. InitializeAsync
 * subscribes to both managers' state-changed events and CloseAsync unsubscribes. Each turntable
 * event copies the new state, raises change notifications for the computed can-execute flags and
 * invalidates commands. Writing ArmPosition sends a move to the crane. When the crane reports
 * Ready, its actual position is written back, unless ArmSliderBusy is set.
 */
using System.Threading.Tasks;
using Catel;
using Catel.Data;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    internal class ActionsViewModel : ViewModelBase
    {
        private readonly ITurntableControlStateManager _tableControl;
        private readonly ICraneControlStateManager _craneControl;

        private readonly ICommandManager _commandManager;
        /// <summary>
        /// Held as an int even though ArmPosition is a double, so any fractional arm angle is lost
        /// on every write.
        /// </summary>
        private int _armPosition;

        #region Constructors
        public ActionsViewModel(ITurntableControlStateManager turnTableControlStateManager,
            ICraneControlStateManager craneControlStateManager,
            ICameraManagerService cameraManagerService,
            ICommandManager commandManager)
        {
            // Defaults to one full turn. The Increase and Decrease commands then adjust it from
            // here.
            RotationAngle = 360;
            _tableControl = turnTableControlStateManager;
            _craneControl = craneControlStateManager;

            _commandManager = commandManager;

            // The bool parameter is ignored for enablement; the rotation direction only matters
            // when the command runs.
            RotateAngle = new Command<bool>(OnRotateAngleExecute, (_) => 
                CanExecuteRotateDegrees);
            // These commands bind the manager's methods directly, so both execution and enablement
            // live entirely in the turntable manager.
            RotateInfinite = new Command<bool>(_tableControl.ExecuteRotateInfinite,
                _tableControl.CanExecuteRotateInfinite);
            RequestStartManualRotation = new Command<bool>(OnRequestStartManualRotationExecute,
                _tableControl.CanExecuteStartManualRotation);
            CancelRotation = new Command(_tableControl.ExecuteCancelRotation,
                _tableControl.CanExecuteCancelRotation);
            RequestStopManualRotation = new Command(_tableControl.ExecuteStopManualRotation,
                _tableControl.CanExecuteStopManualRotation);
            SetEngineLocked =
                new TaskCommand<bool>(_tableControl.ExecuteSetEngineLockEnabledAsync,
                    _tableControl.CanExecuteSetEngineLockEnabled);
            // There is no bound on the resulting angle. From 360, five decreases give -90, and a
            // counterclockwise rotate then sends +90.
            IncreaseRotationAngle = 
                new Command(OnIncreaseRotationAngleExecute, () => _tableControl.CanExecuteRotateDegrees());
            DecreaseRotationAngle = 
                new Command(OnDecreaseRotationAngleExecute, () => _tableControl.CanExecuteRotateDegrees());
        }
        #endregion

        #region Properties
        public double RotationAngle
        {
            get { return GetValue<double>(RotationAngleProperty); }
            set { SetValue(RotationAngleProperty, value); }
        }

        public double ArmPosition
        {
            get => _armPosition;
            set
            {
                // The cast truncates toward zero, so 45.7 is stored as 45, and the move below
                // reads the truncated 45.0 back through the getter.
                _armPosition = (int)value;
                RaisePropertyChanged(nameof(ArmPosition));
                // When the crane cannot move, the value is kept but no move is sent. The next
                // Ready event replaces it with the crane's real position unless ArmSliderBusy is
                // true.
                if (_craneControl.CanExecuteMoveToAngle())
                {
                    _craneControl.ExecuteMoveToAngle(ArmPosition);
                }
            }
        }

        public Command<bool> RotateAngle { get; }
        public Command<bool> RotateInfinite { get; }
        public TaskCommand<bool> SetEngineLocked { get; }
        public Command CancelRotation { get; }
        public Command<bool> RequestStartManualRotation { get; }
        public Command RequestStopManualRotation { get; }
        public Command IncreaseRotationAngle { get; }
        public Command DecreaseRotationAngle { get; }

        /// <summary>
        /// Passes false here and true for the clockwise property below, matching the bool that the
        /// manual-rotation start command receives.
        /// </summary>
        public bool CanExecuteStartManualRotationCounterClockwise =>
            _tableControl.CanExecuteStartOrStopManualRotationAtGivenDirection(false);

        public bool CanExecuteStartManualRotationClockwise =>
            _tableControl.CanExecuteStartOrStopManualRotationAtGivenDirection(true);
        public bool CanExecuteRotateDegrees => _tableControl.CanExecuteRotateDegrees();

        /// <summary>
        /// Written only by the turntable state handler; the private setter keeps it read-only from
        /// outside.
        /// </summary>
        private TurntableControlState State
        {
            get { return GetValue<TurntableControlState>(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public bool IsCraneAvailable
        {
            get { return GetValue<bool>(IsCraneAvailableProperty); }
            set { SetValue(IsCraneAvailableProperty, value); }
        }

        /// <summary>
        /// While true, crane Ready events leave ArmPosition alone, so a value being changed on the
        /// slider is not overwritten.
        /// </summary>
        public bool ArmSliderBusy
        {
            get { return GetValue<bool>(ArmSliderBusyProperty); }
            set { SetValue(ArmSliderBusyProperty, value); }
        }
        #endregion
        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync(); 
            // After subscribing, both handlers are called once directly so the view starts from
            // the managers' current state instead of waiting for the first change.
            _tableControl.StateChanged += OnTurntableControlStateChanged;
            _craneControl.StateChanged += OnCraneControlStateChanged;
            
            OnTurntableControlStateChanged(_tableControl);
            OnCraneControlStateChanged(_craneControl);
        }

        protected override Task CloseAsync()
        {
            // Detaching here stops the long-lived managers from referencing this view model and
            // updating it after it closes.
            _tableControl.StateChanged -= OnTurntableControlStateChanged;
            _craneControl.StateChanged -= OnCraneControlStateChanged;
            
            return base.CloseAsync();
            
        }
        
        private void OnRequestStartManualRotationExecute(bool clockwise)
        {
            _tableControl.ExecuteStartManualRotation(clockwise);
        }

        private void OnRotateAngleExecute(bool clockwise)
        {
            // The sign carries the direction. A 270 degree counterclockwise request sends -270.
            double angle = clockwise ? RotationAngle : -RotationAngle;
            _tableControl.ExecuteRotateDegrees(angle);
        }

        private void OnTurntableControlStateChanged(ITurntableControlStateManager sender)
        {
            State = sender.State;
            // These properties are computed with no backing store, so bindings only re-read them
            // when notified here.
            RaisePropertyChanged(nameof(CanExecuteRotateDegrees));
            RaisePropertyChanged(nameof(CanExecuteStartManualRotationClockwise));
            RaisePropertyChanged(nameof(CanExecuteStartManualRotationCounterClockwise));
            // Re-queries CanExecute on registered commands so buttons reflect the new turntable
            // state.
            _commandManager.InvalidateCommands();
        }

        private void OnCraneControlStateChanged(ICraneControlStateManager sender)
        {
            // Moving or ShootingPhotos disables the arm and Ready enables it. Any other state
            // leaves IsCraneAvailable unchanged.
            if (sender.State == CraneControlState.Moving || sender.State == CraneControlState.ShootingPhotos)
            {
                IsCraneAvailable = false;
            }

            if (sender.State == CraneControlState.Ready)
            {
                IsCraneAvailable = true;
                if (!ArmSliderBusy)
                {
                    // Writes the field rather than the setter so the position is not sent straight
                    // back to the crane as a new move.
                    _armPosition = _craneControl.PositionDegrees;
                    RaisePropertyChanged(nameof(ArmPosition));
                }
            }
            // Runs for every crane state, including those that change no property above.
            _commandManager.InvalidateCommands();
        }

        private void OnIncreaseRotationAngleExecute()
        {
            RotationAngle += 90.0;
        }

        private void OnDecreaseRotationAngleExecute()
        {
            RotationAngle -= 90.0;
        }

        /// <summary>
        /// Catel keeps these values in its property bag and raises change notification on each
        /// SetValue.
        /// </summary>
        public static readonly PropertyData RotationAngleProperty = RegisterProperty(nameof(RotationAngle), typeof(double));

        public static readonly PropertyData StateProperty = RegisterProperty(nameof(State), typeof(TurntableControlState));

        public static readonly PropertyData IsCraneAvailableProperty = RegisterProperty(nameof(IsCraneAvailable), typeof(bool));

        public static readonly PropertyData ArmSliderBusyProperty = RegisterProperty(nameof(ArmSliderBusy), typeof(bool));
    }
}

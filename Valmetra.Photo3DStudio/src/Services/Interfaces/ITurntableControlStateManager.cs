/*
 * Contract of the turntable's state machine: it exposes the current TurntableControlState, raises
 * StateChanged, and pairs each Execute, Enter and Exit method with a CanExecute, CanEnter or
 * CanExit query. Rotations are a fixed number of degrees, endless, or started and stopped
 * manually, with the direction given as clockwise or not; updating rotation parameters, setting
 * the engine lock and entering photo shooting are asynchronous.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface ITurntableControlStateManager
    {
        event TypedEventHandler<ITurntableControlStateManager>? StateChanged;

        TurntableControlState State { get; }

        Task UpdateRotationParametersAsync();

        bool CanExecuteCancelRotation();

        bool CanExecuteStopManualRotation();

        bool CanExecuteRotateDegrees();

        bool CanExecuteRotateInfinite(bool clockwise);

        bool CanExecuteStartManualRotation(bool clockwise);

        bool CanExecuteSetEngineLockEnabled(bool enabled);

        bool CanEnterPhotoShootingState();

        bool CanExitPhotoShootingState();

        bool CanExecuteStartOrStopManualRotationAtGivenDirection(bool clockwise);

        void ExecuteCancelRotation();

        void ExecuteStopManualRotation();

        void ExecuteRotateDegrees(double degrees);

        void ExecuteRotateInfinite(bool clockwise);

        void ExecuteStartManualRotation(bool clockwise);

        Task ExecuteSetEngineLockEnabledAsync(bool enabled);

        Task EnterPhotoShootingStateAsync();

        void ExitPhotoShootingState();
    }
}

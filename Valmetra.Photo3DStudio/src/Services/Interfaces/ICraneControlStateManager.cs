/*
 * Contract of the crane's state machine: it exposes the current CraneControlState and the position
 * in whole degrees, raises StateChanged, and pairs most commands with a CanExecute query; entering
 * photo shooting has no such query and is asynchronous.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface ICraneControlStateManager
    {
        event TypedEventHandler<ICraneControlStateManager>? StateChanged;

        CraneControlState State { get; }

        int PositionDegrees { get; }

        bool CanExecuteMoveToAngle();

        void ExecuteMoveToAngle(double degrees);

        bool CanExecuteManualMove();

        void ExecuteManualMove(bool up);

        bool CanExecuteCancelMove(bool up);

        void ExecuteCancelMove();

        Task EnterPhotoShootingStateAsync();

        bool CanExitPhotoShootingState();

        void ExitPhotoShootingState();
    }
}

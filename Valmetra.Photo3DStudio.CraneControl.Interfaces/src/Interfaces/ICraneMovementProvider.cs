/*
 * Declares the crane component that reads the arm position and starts movement commands, each
 * returning an ITurntableCommand that callers await through WaitFinishAsync.
 */
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.CraneControl.Interfaces
{
    public interface ICraneMovementProvider : ITurntableApiComponent
    {
        /// <summary>
        /// Returns position directly read from the crane.
        /// </summary>
        /// <returns>Task with position.</returns>
        Task<int> GetArmPositionDegrees();

        /// <summary>
        /// Takes a raw position, not degrees; CraneInfo gives its MinPosition and MaxPosition.
        /// </summary>
        Task<ITurntableCommand> StartMoveToPositionCommand(int targetPosition);

        Task<ITurntableCommand> StartMoveToAngleCommand(int targetAngle);

        Task<ITurntableCommand> StartCancelMovementCommand();
    }
}

using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using System;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.CraneControl.Extensions
{
    public static class CraneMovementProviderExtensions
    {
        /// <summary>
        /// Executes and waits for the command that moves the crane arm to target position (not angle in degrees).
        /// </summary>
        /// <param name="craneMovementProvider">Instance that provides the command.</param>
        /// <param name="targetPosition">Target position in 1/100 degrees, see Min/Max in the CraneInfo structure.</param>
        public static async Task MoveToPosition(this ICraneMovementProvider craneMovementProvider, int targetPosition)
        {
            // The outer await only starts the command; the returned command must still be awaited
            // through WaitFinishAsync, or this would return while the arm is moving.
            await (await craneMovementProvider.StartMoveToPositionCommand(targetPosition)).WaitFinishAsync();
        }

        /// <summary>
        /// Executes and waits for the command that moves the crane arm to target angle (not position).
        /// </summary>
        /// <param name="craneMovementProvider">Instance that provides the command.</param>
        /// <param name="targetAngle">Target angle in degrees.</param>
        public static async Task MoveToAngle(this ICraneMovementProvider craneMovementProvider, int targetAngle)
        {
            // Same two-step pattern as MoveToPosition; the angle is passed in whole degrees rather
            // than 1/100 degrees.
            await (await craneMovementProvider.StartMoveToAngleCommand(targetAngle)).WaitFinishAsync();
        }

        /// <summary>
        /// Executes and waits for the command that cancels any movement which is being being executed.
        /// </summary>
        /// <param name="craneMovementProvider">Instance that provides the command.</param>
        public static async Task CancelMovement(this ICraneMovementProvider craneMovementProvider)
        {
            // Waits until the cancel command itself finishes, so the arm has been told to stop
            // before this returns.
            await (await craneMovementProvider.StartCancelMovementCommand()).WaitFinishAsync();
        }
    }
}

/*
 * Rotates by a step count sent as "RotateSteps:<steps>", so 200 gives "RotateSteps:200"; any reply
 * other than a status name throws.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class RotateStepsCommand : LantelinCommandBase
    {
        public RotateStepsCommand(int steps)
            : base($"RotateSteps:{steps}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

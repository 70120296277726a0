/*
 * Sends a target speed as "SetTargetSpeed:<value>", so 1000 gives "SetTargetSpeed:1000"; any
 * non-status reply throws InvalidDataReceivedException.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class SetTargetSpeedCommand : LantelinCommandBase
    {
        public SetTargetSpeedCommand(int targetSpeed)
            : base($"SetTargetSpeed:{targetSpeed}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

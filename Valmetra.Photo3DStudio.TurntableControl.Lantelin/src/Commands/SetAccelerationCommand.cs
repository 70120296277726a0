/*
 * Sends a new acceleration as "SetAcceleration:<value>" with no range check here; the only
 * accepted replies are status names.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class SetAccelerationCommand : LantelinCommandBase
    {
        public SetAccelerationCommand(int acceleration)
            : base($"SetAcceleration:{acceleration}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

/*
 * Sends a speed value as "SetSpeedManually:<speed>", unchecked here; any reply that is not a
 * status name raises InvalidDataReceivedException.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class SetSpeedManually : LantelinCommandBase
    {
        public SetSpeedManually(int speed)
            : base($"SetSpeedManually:{speed}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

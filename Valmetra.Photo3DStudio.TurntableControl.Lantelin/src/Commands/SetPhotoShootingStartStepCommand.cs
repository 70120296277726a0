/*
 * Internal command that sends a photo-shooting start step as "SetPhotoShootingStartStep:<steps>";
 * negative values pass unchecked and non-status replies throw.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    internal sealed class SetPhotoShootingStartStepCommand : LantelinCommandBase
    {
        public SetPhotoShootingStartStepCommand(int steps)
            : base($"SetPhotoShootingStartStep:{steps}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

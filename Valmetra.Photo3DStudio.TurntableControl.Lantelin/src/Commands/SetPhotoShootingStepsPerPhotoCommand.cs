/*
 * Internal command sending a step interval as "SetPhotoShootingStepsPerPhoto:<stepsInterval>";
 * zero or negative intervals are not checked here, and non-status replies throw.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    internal sealed class SetPhotoShootingStepsPerPhotoCommand : LantelinCommandBase
    {
        public SetPhotoShootingStepsPerPhotoCommand(int stepsInterval)
            : base($"SetPhotoShootingStepsPerPhoto:{stepsInterval}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

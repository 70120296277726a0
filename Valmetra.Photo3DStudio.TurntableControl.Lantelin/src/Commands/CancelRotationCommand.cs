/*
 * Wraps the CancelRotation command text for the command base and treats any extra message from the
 * device during this command as invalid data.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class CancelRotationCommand : LantelinCommandBase
    {
        public CancelRotationCommand() : base("CancelRotation")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

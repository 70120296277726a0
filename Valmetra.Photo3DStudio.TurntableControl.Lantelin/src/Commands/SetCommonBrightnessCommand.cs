/*
 * Sends a common brightness byte, so the value is 0 to 255 and 128 sends
 * "SetCommonBrightness:128"; non-status replies throw InvalidDataReceivedException.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class SetCommonBrightnessCommand : LantelinCommandBase
    {
        public SetCommonBrightnessCommand(byte brightness)
            : base($"SetCommonBrightness:{brightness}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

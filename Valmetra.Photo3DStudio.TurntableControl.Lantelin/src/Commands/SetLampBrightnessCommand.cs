/*
 * Sends the encodedBytes value exactly as given, in decimal after "SetLampBrightness:", with no
 * encoding done here; non-status replies are rejected.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class SetLampBrightnessCommand : LantelinCommandBase
    {
        public SetLampBrightnessCommand(long encodedBytes)
            : base($"SetLampBrightness:{encodedBytes}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

/*
 * Sends an unsigned delay value as "SetCustomEsp8266CommandsDelay:<delay>"; uint keeps it
 * non-negative, and any non-status reply raises InvalidDataReceivedException.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class SetCustomEsp8266CommandsDelayCommand : LantelinCommandBase
    {
        public SetCustomEsp8266CommandsDelayCommand(uint delay)
            : base($"SetCustomEsp8266CommandsDelay:{delay}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

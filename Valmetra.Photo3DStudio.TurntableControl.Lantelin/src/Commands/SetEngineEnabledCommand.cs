/*
 * Switches the engine on or off by sending the flag as 1 or 0, so false gives
 * "SetEngineEnabled:0"; only status-name replies are accepted.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class SetEngineEnabledCommand : LantelinCommandBase
    {
        public SetEngineEnabledCommand(bool enabled)
            : base($"SetEngineEnabled:{Convert.ToInt32(enabled)}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

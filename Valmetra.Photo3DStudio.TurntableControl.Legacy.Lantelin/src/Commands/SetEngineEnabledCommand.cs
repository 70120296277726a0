/*
 * Builds the "e" command: "e1" enables the engine and "e0" disables it.
 */
using System;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class SetEngineEnabledCommand : LegacyLantelinCommandBase
    {
        public SetEngineEnabledCommand(bool enabled) : base($"e{Convert.ToInt32(enabled)}")
        {
        }
    }
}

/*
 * Builds the ExecuteCustomEsp8266CommandAppendNewline: command with the caller's text placed after
 * the colon as is, and throws on any additional message that arrives while the command is active.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class ExecuteCustomEsp8266CommandCommandAppendNewline : LantelinCommandBase
    {
        public ExecuteCustomEsp8266CommandCommandAppendNewline(string command) : base(
            $"ExecuteCustomEsp8266CommandAppendNewline:{command}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

/*
 * Holds the short text each legacy command puts on the wire, which ToString also returns, and lets
 * the command runner set or abort the command's status. Commands expecting extra reply lines
 * override HandleCustomMessage. The default rejects any such line as invalid data.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    /// <summary>
    /// Represents a turntable command. Derive from this class to create your own commands.
    /// </summary>
    public abstract class LegacyLantelinCommandBase : TurntableCommandBase
    {
        protected LegacyLantelinCommandBase(string commandString)
        {
            CommandString = commandString;
        }

        public string CommandString { get; }

        public virtual void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }

        public override string ToString()
        {
            return CommandString;
        }

        public void SetStatus(TurntableCommandStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Internal, so only code in this assembly can mark a command aborted.
        /// </summary>
        internal void Abort()
        {
            Status = TurntableCommandStatus.Aborted;
        }
    }
}

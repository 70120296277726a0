/*
 * Base class for every crane command. It holds the fixed command string, which is used both to
 * send the command and to match its completion line. By default it rejects any extra data line,
 * and it lets the runner and providers set the status directly.
 */
using Valmetra.Photo3DStudio.TurntableControl;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands
{
    public abstract class StandardCraneCommandBase : TurntableCommandBase
    {
        protected StandardCraneCommandBase(string commandString)
        {
            CommandString = commandString;
        }

        public string CommandString { get; }

        /// <summary>
        /// Subclasses that receive data lines override this; for every other command, a forwarded
        /// data line raises InvalidDataReceivedException.
        /// </summary>
        public virtual void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }

        /// <summary>
        /// Log messages print the command through this, so they show the raw command string.
        /// </summary>
        public override string ToString()
        {
            return CommandString;
        }

        public void SetStatus(TurntableCommandStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// The runner's Dispose calls this for every command still pending.
        /// </summary>
        internal void Abort()
        {
            Status = TurntableCommandStatus.Aborted;
        }
    }
}

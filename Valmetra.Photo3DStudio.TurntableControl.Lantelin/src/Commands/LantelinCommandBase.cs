/*
 * Base for every command here: it holds the text sent to the device and takes replies one string
 * at a time, routing exact TurntableCommandStatus names to Status and everything else to the
 * subclass's HandleCustomMessage.
 */
using System.Collections.Generic;

using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public abstract class LantelinCommandBase : TurntableCommandBase
    {
        private static readonly Dictionary<string, TurntableCommandStatus> StatusesStrings;

        protected abstract void HandleCustomMessage(string message);

        static LantelinCommandBase()
        {
            StatusesStrings = new Dictionary<string, TurntableCommandStatus>();
            foreach (var status in typeof(TurntableCommandStatus).GetEnumValues())
            {
                StatusesStrings.Add(typeof(TurntableCommandStatus).GetEnumName(status), (TurntableCommandStatus)status);
            }
        }

        protected LantelinCommandBase(string commandString)
        {
            CommandString = commandString;
        }

        public string CommandString { get; }

        public override string ToString()
        {
            return CommandString;
        }

        internal void Abort()
        {
            // Sets Status directly, without any reply from the device.
            Status = TurntableCommandStatus.Aborted;
        }

        internal void OnMessageReceived(string message)
        {
            // Matching is ordinal and case-sensitive, so "Processing" sets Status while
            // "processing" or "42" goes to HandleCustomMessage.
            if (StatusesStrings.TryGetValue(message, out TurntableCommandStatus status))
            {
                Status = status;
                return;
            }

            HandleCustomMessage(message);
        }
    }
}

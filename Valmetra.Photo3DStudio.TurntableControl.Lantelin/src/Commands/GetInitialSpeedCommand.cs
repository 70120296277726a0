/*
 * Reads the configured initial speed in steps per second: the fixed command string is sent and
 * each non-status reply is parsed as an int.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetInitialSpeedCommand : LantelinCommandBase
    {
        private int _initialStepsPerSecond;

        public GetInitialSpeedCommand()
            : base("GetInitialSpeed")
        {
        }

        public int InitialStepsPerSecond
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _initialStepsPerSecond;
            }
            private set
            {
                _initialStepsPerSecond = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // Until a numeric reply arrives the backing field keeps its default of 0, and a
                // later reply replaces an earlier one; unparsable text becomes
                // InvalidDataReceivedException.
                InitialStepsPerSecond = int.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}

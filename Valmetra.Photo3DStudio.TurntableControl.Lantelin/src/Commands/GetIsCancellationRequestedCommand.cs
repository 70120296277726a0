/*
 * Reads whether the device reports a pending cancellation, turning a numeric reply into a bool and
 * exposing it through IsCancellationRequested after the command has finished.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetIsCancellationRequestedCommand : LantelinCommandBase
    {
        private bool _isCancellationRequested;

        public GetIsCancellationRequestedCommand()
            : base("GetIsCancellationRequested")
        {
        }

        public bool IsCancellationRequested
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _isCancellationRequested;
            }
            private set
            {
                _isCancellationRequested = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // Any non-zero integer counts as true: "0" gives false, "1" or "-3" give true,
                // while "true" is not a number and throws InvalidDataReceivedException.
                IsCancellationRequested = int.Parse(message) != 0;
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}

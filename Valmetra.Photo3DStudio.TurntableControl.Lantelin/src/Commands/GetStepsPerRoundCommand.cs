/*
 * Reads the device's steps-per-round value, parsing the non-status reply as an int exposed through
 * StepsPerRound once the command has finished.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetStepsPerRoundCommand : LantelinCommandBase
    {
        private int _stepsPerRound;

        public GetStepsPerRoundCommand()
            : base("GetStepsPerRound")
        {
        }

        public int StepsPerRound
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _stepsPerRound;
            }
            private set
            {
                _stepsPerRound = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // A later non-status reply replaces the stored value; the original parse exception
                // is dropped when rethrowing.
                StepsPerRound = int.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}

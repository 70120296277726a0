/*
 * Asks the device for its current step position; a non-status reply is parsed as a 32-bit signed
 * integer and read through CurrentSteps after the command ends.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetCurrentStepsCommand : LantelinCommandBase
    {
        private int _currentSteps;

        public GetCurrentStepsCommand()
            : base("GetCurrentSteps")
        {
        }

        public int CurrentSteps
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _currentSteps;
            }
            private set
            {
                _currentSteps = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // Negative values parse, since the field is signed; text such as "12.5" or an
                // empty reply fails and is rethrown without the original exception.
                CurrentSteps = int.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}

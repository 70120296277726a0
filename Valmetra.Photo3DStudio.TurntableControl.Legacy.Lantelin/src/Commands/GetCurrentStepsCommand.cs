/*
 * Defines the "m1" query command, which expects one extra reply line holding an integer and stores
 * it in CurrentSteps through HandleCustomMessage. The getter is guarded by
 * ThrowIfNotFinishedSuccessfully. Any reply that does not parse is reported as
 * InvalidDataReceivedException.
 */
using System;
using System.Linq;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class GetCurrentStepsCommand : LegacyLantelinCommandBase
    {
        private int _currentSteps;

        public GetCurrentStepsCommand() : base("m1")
        {
        }

        public int CurrentSteps
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _currentSteps;
            }
            private set { _currentSteps = value; }
        }

        public override void HandleCustomMessage(string message)
        {
            try
            {
                CurrentSteps = Int32.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}

/*
 * Defines the "n1" query command, which expects one integer reply stored in StepsPerRound. The
 * getter is guarded by ThrowIfNotFinishedSuccessfully. Unparseable text becomes
 * InvalidDataReceivedException.
 */
using System;
using System.Linq;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class GetStepsPerRoundCommand : LegacyLantelinCommandBase
    {
        private int _stepsPerRound;

        public GetStepsPerRoundCommand() : base("n1")
        {
        }

        public int StepsPerRound
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _stepsPerRound;
            }
            private set { _stepsPerRound = value; }
        }

        public override void HandleCustomMessage(string message)
        {
            try
            {
                // Zero or negative values are accepted here; the rotation provider replaces them
                // with its 5120 fallback.
                StepsPerRound = Int32.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}

/*
 * Tells the device to reset its accumulated step count; only status-name replies are expected, so
 * any other text is rejected.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class ResetAccumulatedStepsCountCommand : LantelinCommandBase
    {
        public ResetAccumulatedStepsCountCommand()
            : base("ResetAccumulatedStepsCount")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

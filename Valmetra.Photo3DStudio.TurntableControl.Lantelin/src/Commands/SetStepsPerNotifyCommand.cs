/*
 * Sends the steps-per-notify setting as "SetStepsPerNotify:<value>"; the int is not validated here
 * and non-status replies are rejected.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class SetStepsPerNotifyCommand : LantelinCommandBase
    {
        public SetStepsPerNotifyCommand(int stepsPerNotify)
            : base($"SetStepsPerNotify:{stepsPerNotify}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}

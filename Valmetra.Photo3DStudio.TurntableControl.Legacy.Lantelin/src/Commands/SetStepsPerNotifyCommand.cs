/*
 * Builds the "v" command with a raw steps-per-notify integer: 100 gives "v100".
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class SetStepsPerNotifyCommand : LegacyLantelinCommandBase
    {
        public SetStepsPerNotifyCommand(int stepsPerNotify) : base($"v{stepsPerNotify}")
        {
        }
    }
}

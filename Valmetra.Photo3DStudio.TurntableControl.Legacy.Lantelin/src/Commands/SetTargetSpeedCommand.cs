/*
 * Builds the "s" command; the rotation provider fills it with a converted firmware speed.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class SetTargetSpeedCommand : LegacyLantelinCommandBase
    {
        public SetTargetSpeedCommand(int targetSpeed) : base($"s{targetSpeed}")
        {
        }
    }
}

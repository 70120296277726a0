/*
 * Builds the "a" command with a raw integer acceleration appended as decimal text.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class SetAccelerationCommand : LegacyLantelinCommandBase
    {
        public SetAccelerationCommand(int acceleration) : base($"a{acceleration}")
        {
        }
    }
}

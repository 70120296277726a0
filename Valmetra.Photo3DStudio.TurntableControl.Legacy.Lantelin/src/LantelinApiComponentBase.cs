/*
 * Base for the turntable API components: it stores the command runner passed to the constructor,
 * and derived providers send their commands through it.
 */
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    abstract class LantelinApiComponentBase : ITurntableApiComponent
    {
        protected readonly LegacyLantelinCommandRunner CommandRunner;

        protected LantelinApiComponentBase(LegacyLantelinCommandRunner commandRunner)
        {
            CommandRunner = commandRunner;
        }
    }
}

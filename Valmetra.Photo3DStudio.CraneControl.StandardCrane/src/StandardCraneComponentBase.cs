/*
 * Public base class that only keeps a command runner for subclasses; unlike
 * StandardCraneApiComponentBase, it implements no component interface.
 */
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane
{
    public class StandardCraneComponentBase
    {
        protected readonly StandardCraneCommandRunner CommandRunner;

        protected StandardCraneComponentBase(StandardCraneCommandRunner commandRunner)
        {
            CommandRunner = commandRunner;
        }
    }
}

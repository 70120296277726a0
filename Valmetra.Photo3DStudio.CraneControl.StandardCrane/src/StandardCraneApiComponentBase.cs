/*
 * Base for the internal crane components: it stores the shared command runner and marks them as
 * ITurntableApiComponent, so the API can pass them to InitializeComponents.
 */
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane
{
    internal abstract class StandardCraneApiComponentBase : ITurntableApiComponent
    {
        protected readonly StandardCraneCommandRunner CommandRunner;

        protected StandardCraneApiComponentBase(StandardCraneCommandRunner commandRunner)
        {
            CommandRunner = commandRunner;
        }
    }
}

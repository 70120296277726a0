/*
 * Turns the turntable motor on or off with one command. It waits until the runner reports that
 * command finished, then disposes the command.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    internal class LegacyLantelinEngineLockControlProvider : LantelinApiComponentBase, IEngineLockControlProvider
    {
        public LegacyLantelinEngineLockControlProvider(LegacyLantelinCommandRunner commandRunner) : base(commandRunner)
        {
        }

        public async Task SetEngineEnabled(bool enabled)
        {
            // The using block disposes the command only after WaitFinishAsync completes or throws.
            using (var command = new SetEngineEnabledCommand(enabled))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }
    }
}

/*
 * Switches the turntable engine on or off with one command and returns only after the runner
 * reports that command finished.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
	internal class LantelinEngineLockControlProvider : LantelinApiComponentBase, IEngineLockControlProvider
	{
		public LantelinEngineLockControlProvider(LantelinCommandRunner commandRunner)
			: base(commandRunner)
		{
		}

		public async Task SetEngineEnabled(bool enabled)
		{
			using var command = new SetEngineEnabledCommand(enabled);
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
		}
	}
}

/*
 * Resets and reads the device's accumulated step counter. Each operation is one command sent
 * through the shared runner and awaited to completion.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
	internal sealed class LantelinAccumulatedStepsCountProvider
		: LantelinApiComponentBase, IAccumulatedStepsCountProvider
	{
		public LantelinAccumulatedStepsCountProvider(LantelinCommandRunner commandRunner)
			: base(commandRunner)
		{
		}

		public async Task ResetAccumulatedStepsCount()
		{
			using var command = new ResetAccumulatedStepsCountCommand();
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
		}

		public async Task<ulong> GetAccumulatedStepsCount()
		{
			using var command = new GetAccumulatedStepsCountCommand();
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

			// AccumulatedStepsCount is read only after WaitFinishAsync returns, once the reply has
			// been parsed into the command.
			return command.AccumulatedStepsCount;
		}
	}
}

/*
 * Sets the turntable's acceleration. It converts a value in degrees per second squared to device
 * steps through the shared rotation provider, then sends one command and waits until the runner
 * reports it finished.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
	internal class LantelinAccelerationControlProvider
		: LantelinApiComponentBase, IAccelerationControlProvider
	{
		public LantelinAccelerationControlProvider(LantelinCommandRunner commandRunner, IRotationProvider rotationProvider)
			: base(commandRunner)
		{
			_rotationProvider = rotationProvider;
		}

		public async Task SetAcceleration(double degreesPerSecondSquared)
		{
			// The conversion must finish before the command is built, because the command carries
			// only the step count.
			int steps = await _rotationProvider.GetSteps(degreesPerSecondSquared).ConfigureAwait(false);

			using var command = new SetAccelerationCommand(steps);
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
		}

		private readonly IRotationProvider _rotationProvider;
	}
}

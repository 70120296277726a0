/*
 * Adds rotation queries and initial-speed control on top of the concrete rotation provider. It
 * needs that provider both for degree-to-step conversion and to keep the provider's cached initial
 * speed current.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
	internal sealed class LantelinExtendedRotationProvider
		: LantelinApiComponentBase, IExtendedRotationProvider
	{
		public LantelinExtendedRotationProvider(LantelinCommandRunner commandRunner, LantelinRotationProvider rotationProvider)
			: base(commandRunner)
		{
			_rotationProvider = rotationProvider;
		}

		public async Task SetInitialSpeed(double degreesPerSecond)
		{
			int steps = await _rotationProvider.GetSteps(degreesPerSecond).ConfigureAwait(false);

			using var command = new SetInitialSpeedCommand(steps);
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

			// The cache is updated only after the command completes, so if the wait throws, the
			// cached speed keeps its old value. The cache stores degrees per second, not the
			// converted steps.
			_rotationProvider.UpdateCachedInitialSpeed(degreesPerSecond);
		}

		public async Task<bool> GetIsRotating()
		{
			using var command = new GetIsRotatingCommand();
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

			return command.IsRotating;
		}

		public async Task<bool> GetIsCancellationRequested()
		{
			using var command = new GetIsCancellationRequestedCommand();
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

			return command.IsCancellationRequested;
		}

		private readonly LantelinRotationProvider _rotationProvider;
	}
}

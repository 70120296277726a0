/*
 * Drives the device's built-in photo shooting. Angles are converted to steps through the rotation
 * provider before sending, and each operation is one command awaited to completion, with its
 * parsed results read afterwards.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
	internal sealed class LantelinEmbeddedPhotoShootingProvider
		: LantelinApiComponentBase, IEmbeddedPhotoShootingProvider
	{
		public LantelinEmbeddedPhotoShootingProvider(LantelinCommandRunner commandRunner, IRotationProvider rotationProvider)
			: base(commandRunner)
		{
			_rotationProvider = rotationProvider;
		}

		public async Task<bool> GetIsShootingPhotos()
		{
			using var command = new GetIsShootingPhotosCommand();
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

			return command.IsShootingPhotos;
		}

		public async Task SetPhotoShootingStartAngle(double degrees)
		{
			// The start angle and the per-photo angle use the same degree-to-step conversion, so
			// both reach the device as step counts.
			int steps = await _rotationProvider.GetSteps(degrees).ConfigureAwait(false);

			using var command = new SetPhotoShootingStartStepCommand(steps);
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
		}

		public async Task SetPhotoShootingDegreesPerPhoto(double degrees)
		{
			int steps = await _rotationProvider.GetSteps(degrees).ConfigureAwait(false);

			using var command = new SetPhotoShootingStepsPerPhotoCommand(steps);
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
		}

		public async Task<int> ShootPhotos(int numberOfPhotos)
		{
			using var command = new ShootPhotosCommand(numberOfPhotos);
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

			// Returns the step count the device reports for this shoot, read from the command once
			// it has finished.
			return command.StepsToRotate;
		}

		private readonly IRotationProvider _rotationProvider;
	}
}

/*
 * Controls individual and common lamp brightness, sending one command per call and awaiting it.
 * Brightness travels as a byte, and a per-lamp setting packs the index and brightness into one
 * parameter.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
	/// <summary>
	/// Registered only for the SX60 model. The lamp count is cached after the first query.
	/// </summary>
	internal sealed class LantelinLightControlProvider
		: LantelinApiComponentBase, ILightControlProvider
	{
		public LantelinLightControlProvider(LantelinCommandRunner commandRunner)
			: base(commandRunner)
		{
		}

		public async Task<int> GetLampsCount()
		{
			// Once set, the count is never refreshed, so later calls return the first value
			// without contacting the device.
			if (_lampsCount != null)
			{
				return (int)_lampsCount;
			}

			using var getLampsCountCommand = new GetLampsCountCommand();
			await CommandRunner.RunCommand(getLampsCountCommand).WaitFinishAsync().ConfigureAwait(false);

			_lampsCount = getLampsCountCommand.LampsCount;

			return (int)_lampsCount;
		}

		public async Task<byte> GetLampBrightness(int lampIndex)
		{
			using var command = new GetLampBrightnessCommand(lampIndex);
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);

			return command.LampBrightness;
		}

		public async Task SetLampBrightness(int lampIndex, byte brightness)
		{
			// The brightness is shifted into the second byte and the index is added below it: lamp
			// 2 at brightness 100 gives 2 + 25600 = 25602.
			long parameter = lampIndex + ((long)brightness << 8);

			using var command = new SetLampBrightnessCommand(parameter);
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
		}

		public async Task SetCommonBrightness(byte brightness)
		{
			using var command = new SetCommonBrightnessCommand(brightness);
			await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
		}

		private int? _lampsCount;
	}
}

/*
 * Sets the turntable's acceleration. The value in degrees per second squared is converted to a
 * firmware value using the current turntable type, then sent as one command that is awaited until
 * it finishes.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    internal class LegacyLantelinAccelerationControlProvider : LantelinApiComponentBase, IAccelerationControlProvider
    {
        readonly LegacyLantelinRotationProvider _rotationProvider;

        public LegacyLantelinAccelerationControlProvider(LegacyLantelinCommandRunner commandRunner, LegacyLantelinRotationProvider rotationProvider) : base(commandRunner)
        {
            _rotationProvider = rotationProvider;
        }

        public async Task SetAcceleration(double degreesPerSecondSquared)
        {
            // The turntable type is fetched on every call rather than cached, because the
            // conversion to the firmware value is done by that type.
            var firmwareValue = (await _rotationProvider.GetTurntableType().ConfigureAwait(false)).
                ConvertDegreesPerSecondSquaredToFirmwareAcceleration(degreesPerSecondSquared);
            using (var command = new SetAccelerationCommand(firmwareValue))
            {
                await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            }
        }
    }
}

/*
 * Exposes the turntable's manual rotation mode through the shared command runner. Each method
 * builds one command, runs it, awaits its completion and disposes it before returning. Speeds
 * arrive in degrees per second and are turned into motor steps by the injected rotation provider
 * before anything is sent.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin
{
    internal sealed class LantelinManualRotationProvider : LantelinApiComponentBase, IManualRotationProvider
    {
        private readonly IRotationProvider _rotationProvider;

        public LantelinManualRotationProvider(LantelinCommandRunner commandRunner, IRotationProvider rotationProvider) : base(
            commandRunner)
        {
            _rotationProvider = rotationProvider;
        }

        public async Task<bool> GetManualRotationModeEnabled()
        {
            using var command = new GetManualRotationModeEnabledCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            return command.IsManualRotationModeEnabled;
        }

        public async Task SetManualRotationModeEnabled(bool enabled)
        {
            using var command = new SetManualRotationModeEnabled(enabled);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task SetSpeedManually(double degreesPerSecond)
        {
            // The conversion finishes before the command is created, so an exception from the
            // lookup means nothing is sent to the device.
            var steps = await _rotationProvider.GetSteps(degreesPerSecond).ConfigureAwait(false);
            using var command = new SetSpeedManually(steps);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }
    }
}

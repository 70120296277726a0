/*
 * Offers extra turntable operations: setting the start speed, and reading the rotating and
 * cancellation flags. Each one runs a single command through the shared command runner and waits
 * for it to finish. A speed in degrees per second is first converted to the device's ushort value
 * by the rotation provider passed in.
 */
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Commands;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300
{
    internal sealed class ModbusExtendedRotationProvider : ModbusTurntableApiComponentBase, IExtendedRotationProvider
    {
        private readonly ModbusRotationProvider _rotationProvider;

        public ModbusExtendedRotationProvider(ModbusCommandRunner commandRunner, ModbusRotationProvider rotationProvider) : base(commandRunner)
        {
            _rotationProvider = rotationProvider;
        }

        public async Task SetInitialSpeed(double degreesPerSecond)
        {
            // The conversion is awaited before the command is built, so a failing conversion sends
            // nothing to the device.
            ushort speed = await _rotationProvider.GetSpeedFromDegreesPerSecond(degreesPerSecond)
                .ConfigureAwait(false);

            using var command = new SetInitialSpeedCommand(speed);
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
        }

        public async Task<bool> GetIsRotating()
        {
            using var command = new GetIsRotatingCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            // The result is read after the command has finished, before the using declaration
            // disposes the command at method exit.
            return command.IsRotating;
        }

        public async Task<bool> GetIsCancellationRequested()
        {
            using var command = new GetIsCancellationRequestedCommand();
            await CommandRunner.RunCommand(command).WaitFinishAsync().ConfigureAwait(false);
            // The flag comes from the device through a new read command each time, not from a
            // cached value.
            return command.IsCancellationRequested;
        }
    }
}

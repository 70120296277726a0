/*
 * Writes a raw target speed, already in device units, to the target-speed register and succeeds
 * once the write completes; ModbusRotationProvider.SetTargetSpeed converts degrees per second into
 * this value.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class SetTargetSpeedCommand : ModbusCommandBase
    {
        private readonly ushort _targetSpeed;

        public SetTargetSpeedCommand(ushort targetSpeed)
        {
            _targetSpeed = targetSpeed;
        }

        internal override async Task OnRun(ModbusCommandRunner commandRunner)
        {
            // If the turntable is rotating - that will affect the target speed.
            // So we'll avoid that scenario.
            if (commandRunner.IsRotatingRegister.IsTrue)
            {
                Status = TurntableCommandStatus.Failed;
                return;
            }

            // Unlike the rotate and cancel commands, this command has no Processing phase, so it
            // is finished when this method returns.
            await commandRunner.WriteRegistersAsync((commandRunner.TargetSpeedRegister, _targetSpeed)).ConfigureAwait(false);

            Status = TurntableCommandStatus.Success;
        }
    }
}

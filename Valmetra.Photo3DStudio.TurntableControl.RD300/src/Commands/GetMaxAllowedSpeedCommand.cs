/*
 * Reads the raw maximum-speed register value, in the device's speed units rather than degrees, and
 * completes synchronously; ModbusRotationProvider.GetMaxAllowedSpeed converts it to degrees per
 * second.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class GetMaxAllowedSpeedCommand : ModbusCommandBase
    {
        private ushort _maxAllowedSpeed;

        public ushort MaxAllowedSpeed
        {
            get
            {
                // This is a guarded read: the value is returned only after
                // ThrowIfNotFinishedSuccessfully passes.
                this.ThrowIfNotFinishedSuccessfully();

                return _maxAllowedSpeed;
            }

            private set => _maxAllowedSpeed = value;
        }

        internal override Task OnRun(ModbusCommandRunner commandRunner)
        {
            MaxAllowedSpeed = commandRunner.MaxAllowedSpeedRegister.Value;

            Status = TurntableCommandStatus.Success;

            return Task.FromResult(0);
        }
    }
}

using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class SetInitialSpeedCommand : ModbusCommandBase
    {
        private readonly ushort _initialSpeed;

        public SetInitialSpeedCommand(ushort initialSpeed)
        {
            _initialSpeed = initialSpeed;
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

            await commandRunner.WriteRegistersAsync((commandRunner.InitialSpeedRegister, _initialSpeed)).ConfigureAwait(false);

            Status = TurntableCommandStatus.Success;
        }
    }
}

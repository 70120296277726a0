/*
 * Reads the raw initial-speed register value into InitialSpeed and marks the command successful in
 * one synchronous step, with no bus write.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class GetInitialSpeedCommand : ModbusCommandBase
    {
        private ushort _initialSpeed;

        public ushort InitialSpeed
        {
            get
            {
                // Reading InitialSpeed goes through ThrowIfNotFinishedSuccessfully first, so the
                // stored value is handed out only after that check passes.
                this.ThrowIfNotFinishedSuccessfully();

                return _initialSpeed;
            }

            private set => _initialSpeed = value;
        }

        internal override Task OnRun(ModbusCommandRunner commandRunner)
        {
            InitialSpeed = commandRunner.InitialSpeedRegister.Value;

            Status = TurntableCommandStatus.Success;

            return Task.FromResult(0);
        }
    }
}

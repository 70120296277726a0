/*
 * Reads the device's steps-per-round register in one synchronous step; ModbusRotationProvider uses
 * this count as the divisor in its speed conversions unless an override is set.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class GetStepsPerRoundCommand : ModbusCommandBase
    {
        private ushort _stepsPerRound;

        public ushort StepsPerRound
        {
            get
            {
                // The stored count is returned only after ThrowIfNotFinishedSuccessfully passes.
                this.ThrowIfNotFinishedSuccessfully();

                return _stepsPerRound;
            }

            private set => _stepsPerRound = value;
        }

        internal override Task OnRun(ModbusCommandRunner commandRunner)
        {
            StepsPerRound = commandRunner.StepsPerRoundRegister.Value;

            Status = TurntableCommandStatus.Success;

            return Task.FromResult(0);
        }
    }
}

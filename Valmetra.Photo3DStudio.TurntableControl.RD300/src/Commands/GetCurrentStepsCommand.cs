/*
 * Reads a step position that the device splits over two 16-bit registers and joins the two words
 * into one 32-bit value, completing synchronously with Success.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class GetCurrentStepsCommand : ModbusCommandBase
    {
        private uint _currentSteps;

        public uint CurrentSteps
        {
            get
            {
                // The value is returned only after ThrowIfNotFinishedSuccessfully has passed.
                this.ThrowIfNotFinishedSuccessfully();

                return _currentSteps;
            }
            private set => _currentSteps = value;
        }

        internal override Task OnRun(ModbusCommandRunner commandRunner)
        {
            var lower = commandRunner.CurrentStepsLowerRegister.Value;
            var higher = commandRunner.CurrentStepsHigherRegister.Value;

            // The lower word's bytes come first, so on a little-endian host a lower value of 16
            // and a higher value of 2 give 2 × 65536 + 16 = 131088.
            byte[] bytes = BitConverter.GetBytes(lower).Concat(BitConverter.GetBytes(higher)).ToArray();

            CurrentSteps = BitConverter.ToUInt32(bytes, 0);

            Status = TurntableCommandStatus.Success;

            return Task.FromResult(0);
        }
    }
}

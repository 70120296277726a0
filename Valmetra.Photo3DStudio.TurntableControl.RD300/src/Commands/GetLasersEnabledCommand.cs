/*
 * Reads the lasers register and turns its raw value into a BitInfo bit field through
 * BitFieldsHelper, completing synchronously; SetLasersEnabledCommand writes the same register from
 * a BitInfo.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;
using static Valmetra.Photo3DStudio.TurntableControl.RD300.Registers.LasersEnabledRegister;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class GetLasersEnabledCommand : ModbusCommandBase
    {
        private BitInfo _lasersInfo;

        public BitInfo LasersInfo
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();

                return _lasersInfo;
            }
            private set => _lasersInfo = value;
        }

        internal override Task OnRun(ModbusCommandRunner commandRunner)
        {
            var lasersRegisterValue = commandRunner.LasersEnabledRegister.Value;

            // BitInfo is the nested type of LasersEnabledRegister brought in by the static using,
            // so its layout decides how the register bits are split.
            LasersInfo = BitFieldsHelper.CreateBitField<BitInfo>(lasersRegisterValue);

            Status = TurntableCommandStatus.Success;

            return Task.FromResult(0);
        }
    }
}

/*
 * Writes a whole BitInfo laser state to the lasers register in one write and reports Success as
 * soon as that write completes, with no wait for the device to confirm.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;
using static Valmetra.Photo3DStudio.TurntableControl.RD300.Registers.LasersEnabledRegister;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class SetLasersEnabledCommand : ModbusCommandBase
    {
        private readonly ushort _registerValue;

        public SetLasersEnabledCommand(BitInfo lasersState)
        {
            // The ushort form is fixed at construction, so changes made to lasersState afterwards
            // are not seen.
            _registerValue = lasersState.ToUShort();
        }

        internal override async Task OnRun(ModbusCommandRunner commandRunner)
        {
            await commandRunner.WriteRegistersAsync((commandRunner.LasersEnabledRegister, _registerValue)).ConfigureAwait(false);

            Status = TurntableCommandStatus.Success;
        }
    }
}

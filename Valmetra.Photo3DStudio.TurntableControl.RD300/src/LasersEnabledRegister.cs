/*
 * Observable register at address 14; its value can be split into the nested BitInfo layout with
 * BitFieldsHelper.
 */
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300;

internal static partial class Registers
{
    public partial class LasersEnabledRegister : ObservableRegisterBase
    {
        public override ushort RegisterAddress
        {
            get => 14;
        }
    }
}

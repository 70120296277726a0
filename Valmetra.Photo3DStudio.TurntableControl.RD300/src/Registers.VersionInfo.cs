/*
 * Observable register at address 0. It holds a raw 16-bit value and raises ValueChanged whenever
 * that value changes.
 */
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300;

internal static partial class Registers
{
    public class VersionInfo : ObservableRegisterBase
    {
        public override ushort RegisterAddress
        {
            get => 0;
        }
    }
}

/*
 * Observable register at address 12. IsTrue treats any nonzero value as set, so both 1 and 0xFFFF
 * read as true.
 */
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300;

internal static partial class Registers
{
    public class IsRotating : ObservableRegisterBase
    {
        public override ushort RegisterAddress
        {
            get => 12;
        }

        public bool IsTrue
        {
            get => Value != 0;
        }
    }
}

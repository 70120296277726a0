/*
 * Observable register at address 13. IsTrue treats any nonzero value as set, so both 1 and 0xFFFF
 * read as true.
 */
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300;

internal static partial class Registers
{
    public class IsCancellationRequested : ObservableRegisterBase
    {
        public override ushort RegisterAddress
        {
            get => 13;
        }

        public bool IsTrue
        {
            get => Value != 0;
        }
    }
}

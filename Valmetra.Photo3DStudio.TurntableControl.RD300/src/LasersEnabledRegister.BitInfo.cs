/*
 * Bit layout for LasersEnabledRegister: the low byte holds the first laser's flag and the high
 * byte the second's, and any nonzero byte unpacks as true.
 */
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300;

internal static partial class Registers
{
    public partial class LasersEnabledRegister
    {
        [BitFieldNumberOfBits(16)]
        public struct BitInfo : IBitField
        {
            [BitFieldInfo(0, 8)]
            public bool IsFirstLaserEnabled { get; set; }

            [BitFieldInfo(8, 8)]
            public bool IsSecondLaserEnabled { get; set; }
        }
    }
}

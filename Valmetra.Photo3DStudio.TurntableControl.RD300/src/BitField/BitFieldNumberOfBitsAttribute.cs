/*
 * Declares the total width in bits of a bit-field class or struct. The constructor rejects any
 * count outside 1 to 64 with ArgumentOutOfRangeException, raised when the attribute is read.
 */
using System;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.BitField
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    internal sealed class BitFieldNumberOfBitsAttribute : Attribute
    {
        public BitFieldNumberOfBitsAttribute(byte bitCount)
        {
            if (bitCount is < 1 or > 64)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bitCount),
                    bitCount,
                    "The number of bits must be between 1 and 64.");
            }

            BitCount = bitCount;
        }

        public byte BitCount { get; }
    }
}

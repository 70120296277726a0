/*
 * Marks a property or field as a bit field that takes Length bits, starting Offset bits up from
 * the least significant bit.
 */
using System;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.BitField
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    internal sealed class BitFieldInfoAttribute : Attribute
    {
        public BitFieldInfoAttribute(byte offset, byte length)
        {
            Offset = offset;
            Length = length;
        }

        public byte Offset { get; }

        public byte Length { get; }
    }
}

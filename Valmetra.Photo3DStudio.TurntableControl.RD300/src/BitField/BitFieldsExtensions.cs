/*
 * Packs an IBitField into a ushort: each property that has the attribute is read through
 * reflection, masked to its length and ORed in at its offset.
 */
using System;
using System.Reflection;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.BitField
{
    internal static class BitFieldsExtensions
    {
        public static ushort ToUShort(this IBitField obj)
        {
            ushort bits = 0;

            PropertyInfo[] properties = BitFieldCache.GetProperties(obj.GetType());
            foreach (PropertyInfo property in properties)
            {
                BitFieldAttributes bitFieldAttributes = BitFieldCache.GetAttributes(property);

                if (bitFieldAttributes.BitFieldInfoAttribute != null)
                {
                    ushort mask = 0;
                    // Sets the low Length bits, so a length of 8 gives the mask 0xFF.
                    for (byte i = 0; i < bitFieldAttributes.BitFieldInfoAttribute.Length; ++i)
                    {
                        mask |= (ushort)(1 << i);
                    }

                    ushort propValue = Convert.ToUInt16(property.GetValue(obj));
                    // A bool converts to 0 or 1. For BitInfo with only the second laser on, 1 &
                    // 0xFF shifted left by 8 gives 0x0100.
                    bits |= (ushort)((propValue & mask) << bitFieldAttributes.BitFieldInfoAttribute.Offset);
                }
            }

            return bits;
        }
    }
}

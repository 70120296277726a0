/*
 * Unpacks a ushort into a new bit-field struct: each property that has the attribute gets the bits
 * at its offset and length, converted to the property's type.
 */
using System;
using System.Reflection;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.BitField
{
    internal static class BitFieldsHelper
    {
        public static T CreateBitField<T>(ushort value) where T : struct
        {
            // The struct stays boxed as object, so SetValue changes the boxed struct itself; with
            // an unboxed T, each set would change only a copy.
            object t = Activator.CreateInstance<T>();

            PropertyInfo[] properties = BitFieldCache.GetProperties(t.GetType());
            foreach (PropertyInfo property in properties)
            {
                BitFieldAttributes bitFieldAttributes = BitFieldCache.GetAttributes(property);

                if (bitFieldAttributes.BitFieldInfoAttribute != null)
                {
                    ushort mask = (ushort)(Math.Pow(2, bitFieldAttributes.BitFieldInfoAttribute.Length) - 1);
                    // For 0x0100 and BitInfo, the first field gets 0x0100 & 0xFF = 0, which is
                    // false, and the second gets (0x0100 >> 8) & 0xFF = 1, which is true.
                    object? propValue =
                        Convert.ChangeType(
                            (value >> bitFieldAttributes.BitFieldInfoAttribute.Offset) & mask,
                            property.PropertyType);
                    property.SetValue(t, propValue);
                }
            }

            return (T)t;
        }
    }
}

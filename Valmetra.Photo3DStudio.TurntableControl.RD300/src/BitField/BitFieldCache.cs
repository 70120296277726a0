/*
 * Builds two lookups once, in the static constructor. One maps every IBitField type in that
 * interface's assembly to its public properties, and the other maps each of those properties to
 * its BitFieldInfoAttribute. The packing and unpacking helpers read these tables through
 * GetProperties and GetAttributes, so they do not reflect again on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Valmetra.Photo3DStudio.TurntableControl.RD300.BitField;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.BitField
{
    internal static class BitFieldCache
    {
        private static readonly Dictionary<Type, PropertyInfo[]> TypeToProperties;
        private static readonly Dictionary<PropertyInfo, BitFieldAttributes> PropertyToBitFieldAttributes;

        static BitFieldCache()
        {
            TypeToProperties = new();
            PropertyToBitFieldAttributes = new();

            Type bitFieldInterfaceType = typeof(IBitField);
            // Any class or struct assignable to IBitField counts, such as
            // LasersEnabledRegister.BitInfo; the interface itself is excluded, and types in other
            // assemblies are never cached.
            Type[] bitFieldTypes = bitFieldInterfaceType.Assembly
                .GetTypes()
                .Where(t => bitFieldInterfaceType.IsAssignableFrom(t) && t != bitFieldInterfaceType)
                .ToArray();
            foreach (Type bitFieldType in bitFieldTypes)
            {
                PropertyInfo[] properties = bitFieldType.GetProperties();
                TypeToProperties[bitFieldType] = properties;

                foreach (PropertyInfo property in properties)
                {
                    BitFieldInfoAttribute? bitFieldInfoAttribute =
                        GetAttribute<BitFieldInfoAttribute>(property);

                    // Every property gets an entry, even one without the attribute. Its attribute
                    // is then null, and the packers skip it.
                    PropertyToBitFieldAttributes[property] = new BitFieldAttributes(bitFieldInfoAttribute);
                }
            }
        }

        public static PropertyInfo[] GetProperties(Type type)
        {
            // A type outside the scanned set throws ArgumentException; it is not reflected on
            // demand.
            if (!TypeToProperties.ContainsKey(type))
            {
                throw new ArgumentException("Unknown type", "type");
            }

            return TypeToProperties[type];
        }

        public static BitFieldAttributes GetAttributes(PropertyInfo property)
        {
            if (!PropertyToBitFieldAttributes.ContainsKey(property))
            {
                throw new ArgumentException("Unknown property", "property");
            }

            return PropertyToBitFieldAttributes[property];
        }

        private static T? GetAttribute<T>(PropertyInfo property) where T : Attribute
        {
            return property.GetCustomAttribute(typeof(T)) as T;
        }
    }
}

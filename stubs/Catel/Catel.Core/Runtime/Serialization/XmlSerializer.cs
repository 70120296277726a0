// Stands in for Catel (Catel.Runtime.Serialization and .Xml): saves a model graph as XML, one element per
// property name, and loads it back. Polymorphic values carry ctl:type, shared and cyclic references
// ctl:graphid / ctl:graphrefid. Elements are matched by local name, whatever their XML namespace.
namespace Catel.Runtime.Serialization
{
    using System;
    using System.Globalization;
    using System.IO;

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ExcludeFromSerializationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class IncludeInSerializationAttribute : Attribute
    {
    }

    public interface ISerializationConfiguration
    {
        CultureInfo Culture { get; set; }
    }

    public class SerializationConfiguration : ISerializationConfiguration
    {
        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
    }

    public interface ISerializer
    {
        void Serialize(object model, Stream stream, ISerializationConfiguration configuration = null);
        object Deserialize(Type modelType, Stream stream, ISerializationConfiguration configuration = null);
    }
}

namespace Catel.Runtime.Serialization.Xml
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using Catel.Data;

    public class XmlSerializationConfiguration : SerializationConfiguration
    {
        public XmlReaderSettings ReaderSettings { get; set; }
        public XmlWriterSettings WriterSettings { get; set; }
    }

    public interface IXmlSerializer : ISerializer
    {
    }

    public class XmlSerializer : IXmlSerializer
    {
        private static readonly XNamespace Ctl = "http://schemas.catelproject.com";
        private static readonly ConcurrentDictionary<string, Type> TypesByName = new ConcurrentDictionary<string, Type>();

        public void Serialize(object model, Stream stream, ISerializationConfiguration configuration = null)
        {
            var writer = new Writer(configuration?.Culture ?? CultureInfo.InvariantCulture);
            var root = new XElement(XmlConvert.EncodeLocalName(model.GetType().Name), new XAttribute(XNamespace.Xmlns + "ctl", Ctl), new XAttribute(Ctl + "type", model.GetType().FullName));
            writer.WriteContent(root, model, model.GetType());

            var settings = (configuration as XmlSerializationConfiguration)?.WriterSettings?.Clone() ?? new XmlWriterSettings { Indent = true };
            settings.Async = false;
            settings.CloseOutput = false;
            using (var xmlWriter = XmlWriter.Create(stream, settings))
            {
                new XDocument(root).Save(xmlWriter);
            }
        }

        public object Deserialize(Type modelType, Stream stream, ISerializationConfiguration configuration = null)
        {
            var settings = (configuration as XmlSerializationConfiguration)?.ReaderSettings?.Clone() ?? new XmlReaderSettings();
            settings.Async = false;
            settings.CloseInput = false;
            XDocument document;
            using (var xmlReader = XmlReader.Create(stream, settings))
            {
                document = XDocument.Load(xmlReader);
            }

            return new Reader(configuration?.Culture ?? CultureInfo.InvariantCulture).ReadValue(document.Root, modelType);
        }

        #region Members
        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset)
                || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Version) || type == typeof(Uri) || type == typeof(CultureInfo) || typeof(Type).IsAssignableFrom(type))
            {
                return true;
            }

            if (typeof(IEnumerable).IsAssignableFrom(type))
            {
                return false;
            }

            var converter = TypeDescriptor.GetConverter(type);
            return converter.GetType() != typeof(TypeConverter) && converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string));
        }

        /// <summary>
        /// The members written for an object: registered properties of models (plus CLR properties marked
        /// [IncludeInSerialization]), public fields of structs that have them, else public read/write properties.
        /// </summary>
        private static IEnumerable<(string Name, Type Type, Func<object, object> Get, Action<object, object> Set)> GetMembers(Type type)
        {
            if (typeof(ModelBase).IsAssignableFrom(type))
            {
                foreach (var property in ModelBase.GetRegisteredProperties(type).Values.Where(p => p.IncludeInSerialization))
                {
                    yield return (property.Name, property.Type, o => ((ModelBase)o).GetValue(property.Name), (o, v) => ((ModelBase)o).LoadValue(property.Name, v));
                }

                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (property.GetCustomAttribute<IncludeInSerializationAttribute>() != null && property.CanRead && property.CanWrite
                        && !ModelBase.GetRegisteredProperties(type).ContainsKey(property.Name))
                    {
                        yield return (property.Name, property.PropertyType, property.GetValue, property.SetValue);
                    }
                }

                yield break;
            }

            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            if (type.IsValueType && fields.Length > 0)
            {
                foreach (var field in fields)
                {
                    yield return (field.Name, field.FieldType, field.GetValue, field.SetValue);
                }

                yield break;
            }

            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 && property.GetSetMethod() != null
                    && property.GetCustomAttribute<ExcludeFromSerializationAttribute>() == null)
                {
                    yield return (property.Name, property.PropertyType, property.GetValue, property.SetValue);
                }
            }
        }

        private static Type GetItemType(Type collectionType)
        {
            if (collectionType.IsArray)
            {
                return collectionType.GetElementType();
            }

            var enumerable = collectionType.GetInterfaces().Concat(new[] { collectionType })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable?.GetGenericArguments()[0] ?? typeof(object);
        }

        private static Type FindType(string name)
        {
            return TypesByName.GetOrAdd(name, n => Type.GetType(n)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"Unknown type '{n}' in the serialized data"));
        }
        #endregion

        private sealed class Writer
        {
            private readonly CultureInfo _culture;
            private readonly Dictionary<object, int> _ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

            public Writer(CultureInfo culture) => _culture = culture;

            public void WriteValue(XElement element, object value, Type declaredType)
            {
                var type = value.GetType();
                if (type != (Nullable.GetUnderlyingType(declaredType) ?? declaredType))
                {
                    element.SetAttributeValue(Ctl + "type", type.FullName);
                }

                if (IsScalar(type))
                {
                    element.Value = ToText(value);
                    return;
                }

                if (_ids.TryGetValue(value, out var id))
                {
                    element.SetAttributeValue(Ctl + "graphrefid", id);
                    return;
                }

                if (!type.IsValueType)
                {
                    id = _ids.Count + 1;
                    _ids[value] = id;
                    element.SetAttributeValue(Ctl + "graphid", id);
                }

                WriteContent(element, value, type);
            }

            public void WriteContent(XElement element, object value, Type type)
            {
                if (!_ids.ContainsKey(value) && !type.IsValueType)
                {
                    _ids[value] = _ids.Count + 1;
                    element.SetAttributeValue(Ctl + "graphid", _ids[value]);
                }

                if (value is IDictionary dictionary)
                {
                    var arguments = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(object), typeof(object) };
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        var item = new XElement("Item");
                        var key = new XElement("Key");
                        WriteValue(key, entry.Key, arguments[0]);
                        item.Add(key);
                        if (entry.Value != null)
                        {
                            var itemValue = new XElement("Value");
                            WriteValue(itemValue, entry.Value, arguments[1]);
                            item.Add(itemValue);
                        }

                        element.Add(item);
                    }

                    return;
                }

                if (value is IEnumerable enumerable && !(value is string))
                {
                    var itemType = GetItemType(type);
                    foreach (var item in enumerable)
                    {
                        var itemElement = new XElement(XmlConvert.EncodeLocalName(item?.GetType().Name ?? "Item"));
                        if (item is null)
                        {
                            itemElement.SetAttributeValue(Ctl + "null", true);
                        }
                        else
                        {
                            WriteValue(itemElement, item, itemType);
                        }

                        element.Add(itemElement);
                    }

                    return;
                }

                foreach (var member in GetMembers(type))
                {
                    var memberValue = member.Get(value);
                    if (memberValue != null)
                    {
                        var memberElement = new XElement(member.Name);
                        WriteValue(memberElement, memberValue, member.Type);
                        element.Add(memberElement);
                    }
                }
            }

            private string ToText(object value)
            {
                switch (value)
                {
                    case DateTime dateTime: return dateTime.ToString("o", CultureInfo.InvariantCulture);
                    case DateTimeOffset dateTimeOffset: return dateTimeOffset.ToString("o", CultureInfo.InvariantCulture);
                    case TimeSpan timeSpan: return timeSpan.ToString("c", CultureInfo.InvariantCulture);
                    case Type type: return type.AssemblyQualifiedName;
                    case CultureInfo culture: return culture.Name;
                    case Enum enumValue: return enumValue.ToString();
                    case double number: return number.ToString("R", _culture);
                    case float number: return number.ToString("R", _culture);
                    case IFormattable formattable: return formattable.ToString(null, _culture);
                    case string text: return text;
                    case bool flag: return flag.ToString(); // "True"/"False", the form the program's migrations look for
                }

                return TypeDescriptor.GetConverter(value.GetType()).ConvertToString(null, _culture, value);
            }
        }

        private sealed class Reader
        {
            private readonly CultureInfo _culture;
            private readonly Dictionary<int, object> _objects = new Dictionary<int, object>();

            public Reader(CultureInfo culture) => _culture = culture;

            public object ReadValue(XElement element, Type declaredType)
            {
                if ((bool?)element.Attribute(Ctl + "null") == true)
                {
                    return null;
                }

                var reference = (int?)element.Attribute(Ctl + "graphrefid");
                if (reference.HasValue)
                {
                    return _objects.TryGetValue(reference.Value, out var known) ? known : null;
                }

                var typeName = (string)element.Attribute(Ctl + "type");
                var type = typeName != null ? FindType(typeName) : Nullable.GetUnderlyingType(declaredType) ?? declaredType;
                if (IsScalar(type))
                {
                    return FromText(element.Value, type);
                }

                var id = (int?)element.Attribute(Ctl + "graphid");
                if (type.IsArray)
                {
                    var list = (IList)ReadCollection(element, typeof(List<>).MakeGenericType(type.GetElementType()), null);
                    var array = Array.CreateInstance(type.GetElementType(), list.Count);
                    list.CopyTo(array, 0);
                    return Remember(id, array);
                }

                if (typeof(IEnumerable).IsAssignableFrom(type) && !typeof(IDictionary).IsAssignableFrom(type) && (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) is null))
                {
                    // An interface such as IReadOnlyList<T>, or a collection made from its items: read the items into a list.
                    var list = ReadCollection(element, typeof(List<>).MakeGenericType(GetItemType(type)), null);
                    return Remember(id, type.IsInstanceOfType(list) ? list : Activator.CreateInstance(type, list));
                }

                var value = Activator.CreateInstance(type, nonPublic: true);
                if (id.HasValue)
                {
                    _objects[id.Value] = value;
                }

                if (value is IDictionary || (value is IEnumerable && !(value is string)))
                {
                    return ReadCollection(element, type, value);
                }

                var members = GetMembers(type).ToDictionary(m => m.Name);
                foreach (var child in element.Elements())
                {
                    if (members.TryGetValue(child.Name.LocalName, out var member))
                    {
                        member.Set(value, ReadValue(child, member.Type));
                    }
                }

                return value;
            }

            private object Remember(int? id, object value)
            {
                if (id.HasValue)
                {
                    _objects[id.Value] = value;
                }

                return value;
            }

            private object ReadCollection(XElement element, Type type, object collection)
            {
                collection ??= Activator.CreateInstance(type, nonPublic: true);
                if (collection is IDictionary dictionary)
                {
                    var arguments = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(object), typeof(object) };
                    foreach (var item in element.Elements())
                    {
                        var key = ReadValue(item.Elements().First(e => e.Name.LocalName == "Key"), arguments[0]);
                        var valueElement = item.Elements().FirstOrDefault(e => e.Name.LocalName == "Value");
                        dictionary[key] = valueElement is null ? null : ReadValue(valueElement, arguments[1]);
                    }

                    return collection;
                }

                var itemType = GetItemType(type);
                var list = collection as IList;
                var add = list is null ? type.GetMethod("Add", new[] { itemType }) : null;
                foreach (var item in element.Elements())
                {
                    var itemValue = ReadValue(item, itemType);
                    if (list != null)
                    {
                        list.Add(itemValue);
                    }
                    else
                    {
                        add?.Invoke(collection, new[] { itemValue });
                    }
                }

                return collection;
            }

            private object FromText(string text, Type type)
            {
                if (type == typeof(string)) return text;
                if (type.IsEnum) return Enum.Parse(type, text);
                if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                if (type == typeof(Guid)) return Guid.Parse(text);
                if (type == typeof(Version)) return Version.Parse(text);
                if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
                if (type == typeof(CultureInfo)) return new CultureInfo(text);
                if (typeof(Type).IsAssignableFrom(type)) return Type.GetType(text);
                if (type == typeof(bool)) return XmlConvert.ToBoolean(text.ToLowerInvariant());
                if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(text, type, _culture);
                return TypeDescriptor.GetConverter(type).ConvertFromString(null, _culture, text);
            }
        }
    }
}

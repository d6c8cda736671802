using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Rebar.Util
{
    /// <summary>
    /// A serializer strategy in the SimpleJson style for property-list values: strings, bool,
    /// numbers, DateTime, byte[], Dictionary&lt;string, object&gt; and List&lt;object&gt;. The
    /// serializer hands it the values that are none of these; DeserializeObject turns plist values
    /// back into the requested type. Plain objects map to dictionaries of their public fields and
    /// read/write properties.
    /// </summary>
    public class PocoPlistSerializerStrategy
    {
        /// <summary>
        /// Converts a value that is not a plist value into one the serializer can write (a
        /// dictionary's values may still need converting in turn). False when it cannot.
        /// </summary>
        public virtual bool TrySerializeNonPrimitiveObject(object input, out object output)
        {
            return TrySerializeKnownTypes(input, out output) || TrySerializePoco(input, out output);
        }

        /// <summary>
        /// Enums become their number, Guid and Uri their text, DateTimeOffset its UTC DateTime.
        /// </summary>
        protected virtual bool TrySerializeKnownTypes(object input, out object output)
        {
            output = null;
            if (input is Enum)
                output = Convert.ToInt64(input, CultureInfo.InvariantCulture);
            else if (input is Guid || input is Uri)
                output = input.ToString();
            else if (input is DateTimeOffset)
                output = ((DateTimeOffset)input).UtcDateTime;
            return output != null;
        }

        private static bool TrySerializePoco(object input, out object output)
        {
            output = null;
            if (input == null || input is IEnumerable)
                return false;
            var dict = new Dictionary<string, object>();
            Type type = input.GetType();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                dict[field.Name] = field.GetValue(input);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    dict[property.Name] = property.GetValue(input);
            output = dict;
            return true;
        }

        /// <summary>
        /// Turns a plist value into type: numbers, enums (from number or name), DateTime, Guid,
        /// byte[] (from base64 text), arrays, lists, sets, dictionaries and plain objects. Throws
        /// FormatException when the value cannot become that type.
        /// </summary>
        public virtual object DeserializeObject(object value, Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (value == null)
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (underlying != null)
                type = underlying;
            if (type.IsInstanceOfType(value))
                return value;

            if (type.IsEnum)
                return value is string ? Enum.Parse(type, (string)value, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(Guid))
                return new Guid(value.ToString());
            if (type == typeof(byte[]) && value is string)
                return Convert.FromBase64String((string)value);
            if (type == typeof(DateTime) && value is string)
                return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

            if (type.IsArray && value is IList)
            {
                var source = (IList)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Count);
                for (int i = 0; i < source.Count; i++)
                    array.SetValue(DeserializeObject(source[i], type.GetElementType()), i);
                return array;
            }

            Type dictionaryType = GenericInterface(type, typeof(IDictionary<,>));
            if (dictionaryType != null && value is IDictionary)
            {
                Type[] args = dictionaryType.GetGenericArguments();
                var result = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(args) : type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                    result[DeserializeObject(entry.Key, args[0])] = DeserializeObject(entry.Value, args[1]);
                return result;
            }

            Type collectionType = GenericInterface(type, typeof(ICollection<>)) ?? GenericInterface(type, typeof(IEnumerable<>));
            if (collectionType != null && value is IEnumerable)
            {
                Type element = collectionType.GetGenericArguments()[0];
                object result = Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(element) : type);
                MethodInfo add = result.GetType().GetMethod("Add", new[] { element });
                foreach (object item in (IEnumerable)value)
                    add.Invoke(result, new[] { DeserializeObject(item, element) });
                return result;
            }

            var members = value as IDictionary<string, object>;
            if (members != null)
            {
                object result = Activator.CreateInstance(type, true);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (!field.IsInitOnly && members.ContainsKey(field.Name))
                        field.SetValue(result, DeserializeObject(members[field.Name], field.FieldType));
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                    if (property.CanWrite && property.GetIndexParameters().Length == 0 && members.ContainsKey(property.Name))
                        property.SetValue(result, DeserializeObject(members[property.Name], property.PropertyType));
                return result;
            }

            throw new FormatException("Cannot make a " + type + " from a " + value.GetType());
        }

        private static Type GenericInterface(Type type, Type definition)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
                return type;
            return type.GetInterfaces().FirstOrDefault(e => e.IsGenericType && e.GetGenericTypeDefinition() == definition);
        }
    }
}

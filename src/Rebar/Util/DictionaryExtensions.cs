using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rebar.Util
{
    /// <summary>
    /// Typed reads from the string-keyed dictionaries that parsed config and save data come in.
    /// A missing key, a null dictionary or a value that does not convert gives the default.
    /// Numbers convert to the requested numeric type whatever type the parser produced (int, long,
    /// double); enums read from their name or number; strings read numbers in invariant culture.
    /// </summary>
    public static class DictionaryExtensions
    {
        public static T Get<T>(this IDictionary<string, object> dict, string key, T defaultValue = default(T))
        {
            return Read<T, string, object>(dict, key, defaultValue);
        }

        /// <summary>
        /// For explicit type arguments, e.g. Get&lt;bool, string, object&gt;. It takes any sequence of
        /// pairs so that, when types are inferred, the other overloads win; anything but a
        /// dictionary reads as empty.
        /// </summary>
        public static T Get<T, K, V>(this IEnumerable<KeyValuePair<K, V>> dict, K key, T defaultValue = default(T))
        {
            return Read<T, K, V>(dict as IDictionary<K, V>, key, defaultValue);
        }

        /// <summary>
        /// The stored value as it is.
        /// </summary>
        public static V Get<K, V>(this IDictionary<K, V> dict, K key, V defaultValue = default(V))
        {
            return Read<V, K, V>(dict, key, defaultValue);
        }

        public static T GetValueType<T>(this IDictionary<string, object> dict, string key, T defaultValue = default(T)) where T : struct
        {
            return Read<T, string, object>(dict, key, defaultValue);
        }

        /// <summary>
        /// Follows the keys down through nested dictionaries; null when any step is missing or not a
        /// dictionary.
        /// </summary>
        public static Dictionary<string, object> GetChildDictionary(this IDictionary<string, object> dict, params string[] path)
        {
            IDictionary<string, object> current = dict;
            foreach (string key in path)
            {
                object value;
                if (current == null || !current.TryGetValue(key, out value))
                    return null;
                current = value as IDictionary<string, object>;
            }
            return current as Dictionary<string, object> ?? (current == null ? null : new Dictionary<string, object>(current));
        }

        /// <summary>
        /// The stored list itself (so additions to it are kept), or a new list: a string is split at
        /// separator ('\0' keeps it whole), another collection is copied, a single value is wrapped.
        /// Null when the key is missing.
        /// </summary>
        public static List<object> GetList<K>(this IDictionary<K, object> dict, K key, char separator = ',')
        {
            object value;
            if (dict == null || key == null || !dict.TryGetValue(key, out value) || value == null)
                return null;
            var list = value as List<object>;
            if (list != null)
                return list;
            var text = value as string;
            if (text != null)
            {
                if (separator == '\0')
                    return new List<object> { text };
                return text.Split(separator).Select(e => e.Trim()).Where(e => e.Length > 0).Cast<object>().ToList();
            }
            var collection = value as IEnumerable;
            if (collection != null && !(value is IDictionary))
                return collection.Cast<object>().ToList();
            return new List<object> { value };
        }

        /// <summary>
        /// A DateTime value as it is; a string parsed in invariant culture (UTC unless it names a
        /// zone); a number as Unix seconds. Missing gives defaultValue, unreadable gives
        /// invalidValue.
        /// </summary>
        public static DateTime GetDateTime(this IDictionary<string, object> dict, string key, DateTime defaultValue, DateTime invalidValue)
        {
            object value;
            if (dict == null || !dict.TryGetValue(key, out value) || value == null)
                return defaultValue;
            if (value is DateTime)
                return (DateTime)value;
            var text = value as string;
            if (text != null)
            {
                DateTime parsed;
                return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out parsed) ? parsed : invalidValue;
            }
            double seconds;
            if (TryConvert(value, out seconds))
                return DateTimeOffset.FromUnixTimeMilliseconds((long)(seconds * 1000)).UtcDateTime;
            return invalidValue;
        }

        /// <summary>
        /// Same keys with equal values; two nulls are equal.
        /// </summary>
        public static bool DictionaryEquals<K, V>(this IDictionary<K, V> a, IDictionary<K, V> b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null || a.Count != b.Count)
                return false;
            foreach (var pair in a)
            {
                V other;
                if (!b.TryGetValue(pair.Key, out other) || !Equals(pair.Value, other))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A new dictionary with the entries of both; on a shared key the other's value wins, and two
        /// dictionaries under one key are merged the same way.
        /// </summary>
        public static Dictionary<string, object> MergeDictionary(this Dictionary<string, object> dict, Dictionary<string, object> other)
        {
            var result = new Dictionary<string, object>(dict);
            if (other == null)
                return result;
            foreach (var pair in other)
            {
                object mine;
                var mineDict = result.TryGetValue(pair.Key, out mine) ? mine as Dictionary<string, object> : null;
                var otherDict = pair.Value as Dictionary<string, object>;
                result[pair.Key] = mineDict != null && otherDict != null ? mineDict.MergeDictionary(otherDict) : pair.Value;
            }
            return result;
        }

        private static T Read<T, K, V>(IDictionary<K, V> dict, K key, T defaultValue)
        {
            V value;
            if (dict == null || key == null || !dict.TryGetValue(key, out value))
                return defaultValue;
            T result;
            return TryConvert(value, out result) ? result : defaultValue;
        }

        private static bool TryConvert<T>(object value, out T result)
        {
            if (value is T)
            {
                result = (T)value;
                return true;
            }
            result = default(T);
            if (value == null)
                return false;
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                object converted;
                if (target.IsEnum)
                    converted = value is string ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    converted = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                else
                    return false;
                result = (T)converted;
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }
    }
}

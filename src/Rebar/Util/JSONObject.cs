/*
 * Holds JSON as a tree of JSONValue, JSONArray and JSONObject nodes. JSONObject.Parse copies a
 * System.Text.Json document into the tree through the From methods, and ToString writes it back
 * through the Write methods. A JSONValue fills only the property its Type names, and a null
 * string, object or array becomes a Null value. Both collections store the shared JSONValue.Null
 * instead of a null, so the recursive Write and ToPlain never meet a null element. The extensions
 * add typed reads with defaults, a recursive merge and conversion to plain dictionaries and lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Rebar.Util
{
    public enum JSONValueType
    {
        String,
        Number,
        Object,
        Array,
        Boolean,
        Null,
    }

    /// <summary>
    /// One JSON value of any type.
    /// </summary>
    public class JSONValue
    {
        /// <summary>
        /// A null string gives a Null value rather than a String with a null Str, so it writes as
        /// the JSON literal null.
        /// </summary>
        public JSONValue(string str)
        {
            Type = str == null ? JSONValueType.Null : JSONValueType.String;
            Str = str;
        }

        public JSONValue(double number)
        {
            Type = JSONValueType.Number;
            Number = number;
        }

        public JSONValue(bool boolean)
        {
            Type = JSONValueType.Boolean;
            Boolean = boolean;
        }

        public JSONValue(JSONObject obj)
        {
            Type = obj == null ? JSONValueType.Null : JSONValueType.Object;
            Obj = obj;
        }

        public JSONValue(JSONArray array)
        {
            Type = array == null ? JSONValueType.Null : JSONValueType.Array;
            Array = array;
        }

        private JSONValue()
        {
            Type = JSONValueType.Null;
        }

        /// <summary>
        /// The one JSON null instance, shared by From, JSONArray.Add and the JSONObject indexer;
        /// nothing here changes its properties after construction.
        /// </summary>
        internal static readonly JSONValue Null = new JSONValue();

        public JSONValueType Type { get; private set; }
        public string Str { get; private set; }
        public double Number { get; private set; }
        public bool Boolean { get; private set; }
        public JSONObject Obj { get; private set; }
        public JSONArray Array { get; private set; }

        public static implicit operator JSONValue(string str) { return new JSONValue(str); }
        /// <summary>
        /// An int or long argument converts to double first, so obj["n"] = 3 stores 3.0, and a long
        /// above 2^53 loses exactness: 9007199254740993 becomes 9007199254740992.
        /// </summary>
        public static implicit operator JSONValue(double number) { return new JSONValue(number); }
        public static implicit operator JSONValue(bool boolean) { return new JSONValue(boolean); }
        public static implicit operator JSONValue(JSONObject obj) { return new JSONValue(obj); }
        public static implicit operator JSONValue(JSONArray array) { return new JSONValue(array); }

        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                // Disposing the writer flushes it, and that must happen before stream.ToArray(),
                // or buffered bytes are missing. The relaxed encoder leaves non-ASCII letters and
                // characters such as < and & unescaped.
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    Write(writer);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal void Write(Utf8JsonWriter writer)
        {
            switch (Type)
            {
                case JSONValueType.String: writer.WriteStringValue(Str); break;
                // Utf8JsonWriter throws ArgumentException for NaN and infinities, so a Number
                // holding one of them cannot be written.
                case JSONValueType.Number: writer.WriteNumberValue(Number); break;
                case JSONValueType.Boolean: writer.WriteBooleanValue(Boolean); break;
                case JSONValueType.Object: Obj.Write(writer); break;
                case JSONValueType.Array: Array.Write(writer); break;
                default: writer.WriteNullValue(); break;
            }
        }

        /// <summary>
        /// Copies a parsed element into new nodes, recursing through arrays here and through
        /// objects in JSONObject.From; the result holds no reference to the element, so it stays
        /// usable after the JsonDocument is disposed.
        /// </summary>
        internal static JSONValue From(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String: return new JSONValue(element.GetString());
                // Every number, whole or not, is read as a double, so an integer such as
                // 9007199254740993 arrives as 9007199254740992.
                case JsonValueKind.Number: return new JSONValue(element.GetDouble());
                case JsonValueKind.True: return new JSONValue(true);
                case JsonValueKind.False: return new JSONValue(false);
                case JsonValueKind.Object: return new JSONValue(JSONObject.From(element));
                case JsonValueKind.Array:
                    var array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                        array.Add(From(item));
                    return new JSONValue(array);
                default: return Null;
            }
        }

        /// <summary>
        /// Plain values: string, long for whole numbers, double, bool, Dictionary, List, null.
        /// </summary>
        internal object ToPlain()
        {
            switch (Type)
            {
                case JSONValueType.String: return Str;
                case JSONValueType.Number:
                    // A whole number under 9e18 in size, which keeps the cast inside long's range,
                    // comes out as long: 3.0 gives 3L, while 2.5, 1e19 and NaN (which fails the
                    // equality test) stay double.
                    return Number == Math.Floor(Number) && Math.Abs(Number) < 9e18 ? (object)(long)Number : Number;
                case JSONValueType.Boolean: return Boolean;
                case JSONValueType.Object: return Obj.ToDictionary();
                case JSONValueType.Array: return Array.Select(e => e.ToPlain()).ToList();
                default: return null;
            }
        }
    }

    public class JSONArray : IEnumerable<JSONValue>
    {
        private readonly List<JSONValue> values = new List<JSONValue>();

        public int Length
        {
            get { return values.Count; }
        }

        public void Add(JSONValue value)
        {
            // A null argument is stored as the shared Null, so enumerating never yields a C# null.
            values.Add(value ?? JSONValue.Null);
        }

        public IEnumerator<JSONValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return new JSONValue(this).ToString();
        }

        internal void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONValue value in values)
                value.Write(writer);
            writer.WriteEndArray();
        }
    }

    /// <summary>
    /// A JSON object: names to values, in the order they were added. The typed getters give null
    /// (strings, objects, arrays), NaN (numbers) or false (booleans) for a missing name or a value
    /// of another type.
    /// </summary>
    public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
    {
        private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

        /// <summary>
        /// Null when the text is not a JSON object.
        /// </summary>
        public static JSONObject Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                // A root that is valid JSON but not an object, such as [1] or 3, gives null; the
                // tree is copied out before the using block disposes the document's pooled memory.
                using (JsonDocument document = JsonDocument.Parse(text))
                    return document.RootElement.ValueKind == JsonValueKind.Object ? From(document.RootElement) : null;
            }
            catch (JsonException)
            {
                // Malformed text makes JsonDocument.Parse throw a JsonException, which also gives
                // null.
                return null;
            }
        }

        internal static JSONObject From(JsonElement element)
        {
            var obj = new JSONObject();
            foreach (JsonProperty property in element.EnumerateObject())
                obj[property.Name] = JSONValue.From(property.Value);
            return obj;
        }

        /// <summary>
        /// Reading a missing name gives null; setting null stores a JSON null.
        /// </summary>
        public JSONValue this[string key]
        {
            get
            {
                JSONValue value;
                // A missing name gives a C# null, but a stored JSON null gives the shared Null
                // value, so the two stay distinguishable.
                return values.TryGetValue(key, out value) ? value : null;
            }
            set { values[key] = value ?? JSONValue.Null; }
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public string GetString(string key)
        {
            JSONValue value = this[key];
            return value != null && value.Type == JSONValueType.String ? value.Str : null;
        }

        public double GetNumber(string key)
        {
            JSONValue value = this[key];
            // Callers must test the result with double.IsNaN, since NaN compares unequal even to
            // itself.
            return value != null && value.Type == JSONValueType.Number ? value.Number : double.NaN;
        }

        public bool GetBoolean(string key)
        {
            JSONValue value = this[key];
            return value != null && value.Type == JSONValueType.Boolean && value.Boolean;
        }

        public JSONObject GetObject(string key)
        {
            JSONValue value = this[key];
            // No type test is needed: Obj is non-null only on values built from a non-null object,
            // so any other value gives null; GetArray relies on the same rule for Array.
            return value != null ? value.Obj : null;
        }

        public JSONArray GetArray(string key)
        {
            JSONValue value = this[key];
            return value != null ? value.Array : null;
        }

        public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The object as JSON text.
        /// </summary>
        public override string ToString()
        {
            return new JSONValue(this).ToString();
        }

        internal void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (var pair in values)
            {
                writer.WritePropertyName(pair.Key);
                pair.Value.Write(writer);
            }
            writer.WriteEndObject();
        }
    }

    public static class JSONObjectExtensions
    {
        /// <summary>
        /// The type of the named value; Null when it is missing.
        /// </summary>
        public static JSONValueType GetValueType(this JSONObject obj, string key)
        {
            JSONValue value = obj[key];
            return value != null ? value.Type : JSONValueType.Null;
        }

        public static string OptString(this JSONObject obj, string key, string defaultValue = null)
        {
            return obj.GetValueType(key) == JSONValueType.String ? obj.GetString(key) : defaultValue;
        }

        public static bool OptBoolean(this JSONObject obj, string key, bool defaultValue = false)
        {
            // Unlike GetBoolean, a missing or non-boolean value gives defaultValue: with
            // {"a":"yes"}, OptBoolean("a", true) is true while GetBoolean("a") is false.
            return obj.GetValueType(key) == JSONValueType.Boolean ? obj.GetBoolean(key) : defaultValue;
        }

        /// <summary>
        /// A new object with the values of both; on a shared name the other's value wins, and two
        /// objects under one name are merged the same way. The inputs are not changed.
        /// </summary>
        public static JSONObject MergedObject(this JSONObject obj, JSONObject other)
        {
            // Copies top-level pairs only; unmerged values stay the same JSONValue instances as in
            // the inputs, so later changes to a nested object through the result reach the input
            // too.
            var result = new JSONObject();
            foreach (var pair in obj)
                result[pair.Key] = pair.Value;
            if (other == null)
                return result;
            foreach (var pair in other)
            {
                JSONObject mine = result.GetObject(pair.Key);
                // Recursion happens only when both sides hold objects: {"a":{"x":1,"y":2}} merged
                // with {"a":{"y":3},"b":true} gives {"a":{"x":1,"y":3},"b":true}; otherwise the
                // other object's value, JSON null included, replaces the first one's.
                result[pair.Key] = mine != null && pair.Value.Obj != null ? new JSONValue(mine.MergedObject(pair.Value.Obj)) : pair.Value;
            }
            return result;
        }

        /// <summary>
        /// The object as the plain values that DictionaryExtensions read: nested Dictionary and
        /// List, long for whole numbers, double, string, bool, null.
        /// </summary>
        public static Dictionary<string, object> ToDictionary(this JSONObject obj)
        {
            var result = new Dictionary<string, object>();
            foreach (var pair in obj)
                result[pair.Key] = pair.Value.ToPlain();
            return result;
        }
    }
}

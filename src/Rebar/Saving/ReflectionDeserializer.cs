using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Rebar.Saving
{
    /// <summary>
    /// The property-list dictionary of one object, to be read back into an object
    /// (ReflectionSerialization.Deserialize) or into a new one of a given type.
    /// </summary>
    public class ReflectionDeserializer
    {
        public readonly Dictionary<string, object> Values;

        public ReflectionDeserializer(Dictionary<string, object> values)
        {
            Values = values;
        }

        /// <summary>
        /// JSON written by ReflectionSerializer; throws JsonException for bad text.
        /// </summary>
        internal static T Deserialize<T>(byte[] json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
                return (T)ReflectionSerialization.FromPlist(ToPlist(document.RootElement), typeof(T));
        }

        static object ToPlist(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    return element.EnumerateObject().ToDictionary(e => e.Name, e => ToPlist(e.Value));
                case JsonValueKind.Array:
                    return element.EnumerateArray().Select(ToPlist).ToList();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    ulong large;
                    if (element.TryGetInt64(out integer))
                        return integer;
                    if (element.TryGetUInt64(out large))
                        return large;
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}

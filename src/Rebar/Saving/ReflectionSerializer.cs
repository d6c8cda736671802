/*
 * Writes values as JSON. The value is first turned into property-list form by
 * ReflectionSerialization.ToPlist, then Write walks it recursively into a Utf8JsonWriter.
 * Dictionary keys are sorted, so equal data always gives identical text; Difference relies on this
 * when it compares leaves by their JSON. SerializeToJSON decodes the UTF-8 bytes that
 * SerializeToBytes produces.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Rebar.Saving
{
    /// <summary>
    /// Writes an object (see ReflectionSerialization) as JSON: dictionary keys in ordinal order,
    /// DateTime as round-trip text, byte[] as base64, non-finite floats as text.
    /// </summary>
    public static class ReflectionSerializer
    {
        public static string SerializeToJSON(object value)
        {
            return Encoding.UTF8.GetString(SerializeToBytes(value));
        }

        internal static byte[] SerializeToBytes(object value)
        {
            var stream = new MemoryStream();
            // Relaxed escaping writes characters such as <, & and non-ASCII text unescaped.
            // Disposing the writer flushes it before the stream is read.
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(writer, ReflectionSerialization.ToPlist(value));
            return stream.ToArray();
        }

        static void Write(Utf8JsonWriter writer, object value)
        {
            var dict = value as Dictionary<string, object>;
            var list = value as List<object>;
            if (value == null)
                writer.WriteNullValue();
            else if (dict != null)
            {
                writer.WriteStartObject();
                // Ordinal order compares raw character codes, so "B" sorts before "a".
                foreach (var pair in dict.OrderBy(e => e.Key, StringComparer.Ordinal))
                {
                    writer.WritePropertyName(pair.Key);
                    Write(writer, pair.Value);
                }
                writer.WriteEndObject();
            }
            else if (list != null)
            {
                writer.WriteStartArray();
                foreach (object item in list)
                    Write(writer, item);
                writer.WriteEndArray();
            }
            else if (value is bool)
                writer.WriteBooleanValue((bool)value);
            else if (value is DateTime)
                writer.WriteStringValue(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
            else if (value is byte[])
                writer.WriteBase64StringValue((byte[])value);
            else if (value is float && !float.IsFinite((float)value) || value is double && !double.IsFinite((double)value))
                writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (value is float)
                writer.WriteNumberValue((float)value);
            else if (value is double)
                writer.WriteNumberValue((double)value);
            else if (value is ulong)
                writer.WriteNumberValue((ulong)value);
            else if (value is string || value is char)
                writer.WriteStringValue(value.ToString());
            else
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }
    }
}

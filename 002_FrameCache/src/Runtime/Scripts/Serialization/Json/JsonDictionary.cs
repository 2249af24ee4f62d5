/*
 * Holds a JSON object as nested JsonDictionary, JsonList, string, double, bool and null values:
 * Parse walks a JsonDocument into that tree and ToJson writes it back with Utf8JsonWriter. Numbers
 * always read back as double, and non-finite floats or doubles travel as the strings "Infinity",
 * "-Infinity" or "NaN", which Read turns back into doubles.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Dorredor.Serialization.Json
{
    public sealed class JsonDictionary : Dictionary<string, object>
    {
        /// <summary>
        /// True only if the key exists and its value is a T; a null value or another type, such as
        /// asking for float where parsing stored a double, gives false and default.
        /// </summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            if (base.TryGetValue(key, out var raw) && raw is T typed)
            {
                value = typed;
                return true;
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a missing key and InvalidCastException when the value
        /// isn't an object.
        /// </summary>
        public JsonDictionary GetDictionary(string key) => (JsonDictionary)this[key];

        public string GetString(string key) => (string)this[key];

        /// <summary>
        /// Null for a missing key or for a value that isn't a boxed double, such as a float set
        /// directly by PackageForJson before any round-trip.
        /// </summary>
        public double? GetNumber(string key) => TryGetValue(key, out double number) ? number : (double?)null;

        public static JsonDictionary Parse(string json)
        {
            using var document = JsonDocument.Parse(json);
            // The root must be a JSON object; an array or scalar root makes this cast throw.
            return (JsonDictionary)Read(document.RootElement);
        }

        public string ToJson()
        {
            using var stream = new MemoryStream();
            // Disposing the writer flushes it, so the stream is read only after this block ends.
            using (var writer = new Utf8JsonWriter(stream))
            {
                Write(writer, this);
            }

            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static object Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var dictionary = new JsonDictionary();
                    foreach (var property in element.EnumerateObject())
                    {
                        dictionary[property.Name] = Read(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    var list = new JsonList();
                    foreach (var item in element.EnumerateArray())
                    {
                        list.Add(Read(item));
                    }
                    return list;
                case JsonValueKind.String:
                    var text = element.GetString();
                    return text == "Infinity" || text == "-Infinity" || text == "NaN" ? double.Parse(text, CultureInfo.InvariantCulture) : text;
                case JsonValueKind.Number:
                    // Integers become doubles too, so 3 reads back as 3.0 (double).
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void Write(Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                case string text:
                    writer.WriteStringValue(text);
                    break;
                case bool flag:
                    writer.WriteBooleanValue(flag);
                    break;
                case JsonDictionary dictionary:
                    writer.WriteStartObject();
                    foreach (var (key, item) in dictionary)
                    {
                        writer.WritePropertyName(key);
                        Write(writer, item);
                    }
                    writer.WriteEndObject();
                    break;
                // This case must follow the string and JsonDictionary cases, since both are
                // enumerable and would otherwise be taken as arrays.
                case IEnumerable items:
                    writer.WriteStartArray();
                    foreach (var item in items)
                    {
                        Write(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                case float number:
                    WriteNumber(writer, number);
                    break;
                case double number:
                    WriteNumber(writer, number);
                    break;
                default:
                    // Other values, such as int or long, are written through decimal; a value that
                    // Convert can't turn into a decimal throws.
                    writer.WriteNumberValue(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        private static void WriteNumber(Utf8JsonWriter writer, double number)
        {
            // JSON has no numbers for infinity or NaN, so these go out as the invariant-culture
            // strings that Read recognizes.
            if (double.IsFinite(number))
            {
                writer.WriteNumberValue(number);
            }
            else
            {
                writer.WriteStringValue(number.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
}

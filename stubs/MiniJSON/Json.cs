// Stand-in for MiniJSON.cs (Calvin Rien's MiniJSON, shipped with the SG SDK): the same API and value shapes,
// handing on to System.Text.Json. Objects are Dictionary<string, object>, arrays List<object>, numbers long when
// integral else double, strings, bools and null; text that is not JSON gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Parses a JSON string into Dictionary/List/long/double/string/bool/null; null for invalid JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                // JsonDocument.Parse rejects text after the first value and nesting deeper than
                // 64, so both give null here, where MiniJSON returns the first value and has no
                // depth limit.
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return ToValue(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToValue(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var table = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        table[p.Name] = ToValue(p.Value);
                    }
                    return table;
                case JsonValueKind.Array:
                    var array = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        array.Add(ToValue(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    // An integral number written with an exponent, or too large for long, comes
                    // out as double here, while MiniJSON parses any number without a '.' as long
                    // and gives 0 when that fails.
                    if (e.TryGetInt64(out long l))
                    {
                        return l;
                    }
                    return e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>Writes a Dictionary/List/array/string/number/bool/null as JSON; other values as their ToString().</summary>
        public static string Serialize(object obj)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream))
                {
                    Write(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void Write(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null:
                    w.WriteNullValue();
                    break;
                case string s:
                    w.WriteStringValue(s);
                    break;
                case bool b:
                    w.WriteBooleanValue(b);
                    break;
                case char c:
                    w.WriteStringValue(c.ToString());
                    break;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry entry in dict)
                    {
                        w.WritePropertyName(entry.Key.ToString());
                        Write(w, entry.Value);
                    }
                    w.WriteEndObject();
                    break;
                case IList list:
                    w.WriteStartArray();
                    foreach (object item in list)
                    {
                        Write(w, item);
                    }
                    w.WriteEndArray();
                    break;
                case float f:
                    w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture), true);
                    break;
                case double _:
                case decimal _:
                    w.WriteRawValue(Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture), true);
                    break;
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                case ulong _:
                    w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
                default:
                    w.WriteStringValue(value.ToString());
                    break;
            }
        }
    }
}

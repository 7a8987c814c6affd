// Stand-in for MiniJSON: Json.Serialize/Deserialize handing on to System.Text.Json.
// Deserialize gives objects as Dictionary<string, object>, arrays as List<object>, whole numbers as long, other numbers as double,
// strings, bools and null (null for text that is not JSON). Serialize takes dictionaries, lists and arrays, strings, bools and numbers;
// anything else is written as its ToString() text, as MiniJSON does.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using var doc = JsonDocument.Parse(json);
                return Read(doc.RootElement);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject())
                    {
                        dict[p.Name] = Read(p.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var x in e.EnumerateArray())
                    {
                        list.Add(Read(x));
                    }
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms))
            {
                Write(w, obj);
            }
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static void Write(Utf8JsonWriter w, object v)
        {
            switch (v)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case float f: w.WriteNumberValue(f); break;
                case double d: w.WriteNumberValue(d); break;
                case int i: w.WriteNumberValue(i); break;
                case long l: w.WriteNumberValue(l); break;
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
                    foreach (var x in list)
                    {
                        Write(w, x);
                    }
                    w.WriteEndArray();
                    break;
                // Numbers other than int, long, float and double (uint, short, byte, ulong,
                // decimal and so on) reach this case and are written as quoted text in this stub,
                // whereas MiniJSON writes them as JSON numbers.
                default: w.WriteStringValue(v.ToString()); break;
            }
        }
    }
}

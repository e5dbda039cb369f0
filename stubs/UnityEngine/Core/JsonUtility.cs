// Stand-in for the Unity engine's JsonUtility, on System.Text.Json, with the engine's rules: public and [SerializeField]
// fields of serializable types (see Serialization.cs), base class fields first; no properties, no dictionaries;
// engine structs as their fields (Vector3 → {"x":..,"y":..,"z":..}); enums as numbers; a null string, array or
// [Serializable] object is written as "", [] or an object of default values; engine object references as {"instanceID":n}.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Turns serializable objects into JSON and back.</summary>
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        internal static readonly JsonDocumentOptions ReaderOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            Type t = obj.GetType();
            if (t.IsPrimitive || t.IsEnum || obj is string || obj is Array || obj is IList)
            {
                return "{}";
            }
            JsonWriterOptions options = new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                SkipValidation = true,
            };
            using (MemoryStream ms = new MemoryStream())
            {
                using (Utf8JsonWriter w = new Utf8JsonWriter(ms, options))
                {
                    WriteObject(w, obj, 0);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            if (depth <= MaxDepth)
            {
                foreach (FieldInfo f in Serialization.SerializedFields(obj.GetType()))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
                }
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type declared, int depth)
        {
            if (typeof(Object).IsAssignableFrom(declared))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", Object.IsNullOrDestroyed((Object)v) ? 0 : ((Object)v).GetInstanceID());
                w.WriteEndObject();
                return;
            }
            if (declared == typeof(string))
            {
                w.WriteStringValue((string)v ?? "");
                return;
            }
            if (declared == typeof(bool))
            {
                w.WriteBooleanValue((bool)v);
                return;
            }
            if (declared == typeof(float))
            {
                w.WriteRawValue(FormatFloat((float)v), true);
                return;
            }
            if (declared == typeof(double))
            {
                w.WriteRawValue(FormatDouble((double)v), true);
                return;
            }
            if (declared == typeof(char))
            {
                w.WriteNumberValue((int)(char)v);
                return;
            }
            if (declared.IsEnum || declared.IsPrimitive)
            {
                object number = declared.IsEnum ? Convert.ChangeType(v, Enum.GetUnderlyingType(declared), CultureInfo.InvariantCulture) : v;
                if (number is ulong ul)
                {
                    w.WriteNumberValue(ul);
                }
                else
                {
                    w.WriteNumberValue(Convert.ToInt64(number, CultureInfo.InvariantCulture));
                }
                return;
            }
            if (v is byte[] bytes)
            {
                w.WriteStartArray();
                foreach (byte b in bytes)
                {
                    w.WriteNumberValue(b);
                }
                w.WriteEndArray();
                return;
            }
            if (declared.IsArray || Serialization.IsListType(declared))
            {
                Type elementType = Serialization.ElementType(declared);
                w.WriteStartArray();
                if (v != null && depth <= MaxDepth)
                {
                    foreach (object item in (IEnumerable)v)
                    {
                        WriteValue(w, item, elementType, depth + 1);
                    }
                }
                w.WriteEndArray();
                return;
            }
            if (v == null)
            {
                v = depth <= MaxDepth ? Serialization.NewInstance(declared) : null;
                if (v == null)
                {
                    w.WriteStartObject();
                    w.WriteEndObject();
                    return;
                }
            }
            WriteObject(w, v, depth);
        }

        static string FormatFloat(float f)
        {
            if (float.IsNaN(f) || float.IsInfinity(f))
            {
                return "0.0";
            }
            string s = f.ToString("R", CultureInfo.InvariantCulture);
            return s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 ? s + ".0" : s;
        }

        static string FormatDouble(double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d))
            {
                return "0.0";
            }
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            return s.IndexOfAny(new[] { '.', 'E', 'e' }) < 0 ? s + ".0" : s;
        }

        // ---- reading ----

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object target = Serialization.NewInstance(type);
            FromJsonOverwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException(nameof(objectToOverwrite));
            }
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, ReaderOptions);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                Overwrite(doc.RootElement, objectToOverwrite, 0);
            }
        }

        /// <summary>Sets the serialized fields named in the JSON object; fields it does not name keep their values.</summary>
        internal static void Overwrite(JsonElement e, object target, int depth)
        {
            foreach (FieldInfo f in Serialization.SerializedFields(target.GetType()))
            {
                if (e.TryGetProperty(f.Name, out JsonElement value))
                {
                    f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target), depth + 1));
                }
            }
        }

        internal static object ReadValue(JsonElement e, Type type, object current, int depth)
        {
            try
            {
                return ReadValueCore(e, type, current, depth);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidOperationException || ex is OverflowException)
            {
                return current;
            }
        }

        static object ReadValueCore(JsonElement e, Type type, object current, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return current;
            }
            if (type == typeof(string))
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.String:
                        return e.GetString();
                    case JsonValueKind.Number:
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        return e.GetRawText();
                    case JsonValueKind.Null:
                        return "";
                    default:
                        return current;
                }
            }
            if (type == typeof(bool))
            {
                switch (e.ValueKind)
                {
                    case JsonValueKind.True:
                        return true;
                    case JsonValueKind.False:
                        return false;
                    case JsonValueKind.Number:
                        return e.GetDouble() != 0;
                    case JsonValueKind.String:
                        return bool.TryParse(e.GetString(), out bool b) ? b : current;
                    default:
                        return current;
                }
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                double number;
                if (e.ValueKind == JsonValueKind.Number)
                {
                    if (type.IsEnum || (type != typeof(float) && type != typeof(double)))
                    {
                        if (e.TryGetInt64(out long l))
                        {
                            return type.IsEnum ? Enum.ToObject(type, l) : Convert.ChangeType(l, type, CultureInfo.InvariantCulture);
                        }
                        if (type == typeof(ulong) && e.TryGetUInt64(out ulong ul))
                        {
                            return ul;
                        }
                    }
                    number = e.GetDouble();
                }
                else if (e.ValueKind == JsonValueKind.String)
                {
                    string s = e.GetString();
                    if (type.IsEnum)
                    {
                        return Enum.TryParse(type, s, true, out object ev) ? ev : current;
                    }
                    if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        return current;
                    }
                }
                else
                {
                    return current;
                }
                if (type == typeof(float))
                {
                    return (float)number;
                }
                if (type == typeof(double))
                {
                    return number;
                }
                if (type == typeof(char))
                {
                    return (char)(int)number;
                }
                long truncated = (long)number;
                return type.IsEnum ? Enum.ToObject(type, truncated) : Convert.ChangeType(truncated, type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || Serialization.IsListType(type))
            {
                if (e.ValueKind != JsonValueKind.Array)
                {
                    return current;
                }
                if (type == typeof(byte[]))
                {
                    byte[] bytes = new byte[e.GetArrayLength()];
                    int i = 0;
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        bytes[i++] = item.ValueKind == JsonValueKind.Number && item.TryGetByte(out byte b) ? b : (byte)0;
                    }
                    return bytes;
                }
                Type elementType = Serialization.ElementType(type);
                IList items = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(elementType));
                foreach (JsonElement item in e.EnumerateArray())
                {
                    items.Add(ReadValue(item, elementType, DefaultOf(elementType), depth + 1));
                }
                if (type.IsArray)
                {
                    Array arr = Array.CreateInstance(elementType, items.Count);
                    items.CopyTo(arr, 0);
                    return arr;
                }
                return items;
            }
            if (e.ValueKind != JsonValueKind.Object || depth > MaxDepth)
            {
                return current;
            }
            object target = current ?? Serialization.NewInstance(type);
            Overwrite(e, target, depth);
            return target;
        }

        static object DefaultOf(Type t)
        {
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }
    }
}

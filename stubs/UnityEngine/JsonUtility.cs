// Stand-in for the Unity engine: JsonUtility, Unity's serialization rules over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            var options = new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, options))
                    WriteObject(writer, obj, 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object obj = CreateInstance(type);
            ReadObject(Parse(json), obj, 0);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
                return;
            if (objectToOverwrite == null)
                throw new ArgumentNullException(nameof(objectToOverwrite));
            ReadObject(Parse(json), objectToOverwrite, 0);
        }

        private static JsonObject Parse(string json)
        {
            JsonNode root;
            try
            {
                root = JsonNode.Parse(json);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (!(root is JsonObject obj))
                throw new ArgumentException("JSON must represent an object type.");
            return obj;
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            lock (_fields)
            {
                if (_fields.TryGetValue(type, out FieldInfo[] cached))
                    return cached;
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    if (t.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(t))
                        break;
                    chain.Insert(0, t);
                }
                var fields = new List<FieldInfo>();
                foreach (Type t in chain)
                {
                    var declared = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .OrderBy(f => f.MetadataToken);
                    foreach (FieldInfo f in declared)
                    {
                        if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0)
                            continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
                            continue;
                        if (IsSerializable(f.FieldType, true))
                            fields.Add(f);
                    }
                }
                FieldInfo[] result = fields.ToArray();
                _fields[type] = result;
                return result;
            }
        }

        private static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t))
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsArray)
                return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (IsList(t))
                return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t))
                return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System"))
                return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsList(Type t)
        {
            return t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            writer.WriteStartObject();
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                bool nested = !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string)
                    && !typeof(Object).IsAssignableFrom(f.FieldType);
                if (nested && depth >= MaxDepth)
                    continue;
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.FieldType, f.GetValue(obj), depth + 1);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, Type type, object value, int depth)
        {
            if (type == typeof(string))
                writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool))
                writer.WriteBooleanValue((bool)value);
            else if (type == typeof(float))
                WriteReal(writer, ((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double))
                WriteReal(writer, ((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(ulong))
                writer.WriteNumberValue((ulong)value);
            else if (type == typeof(char))
                writer.WriteNumberValue((char)value);
            else if (type.IsPrimitive || type.IsEnum)
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", (Object)value == null ? 0 : ((Object)value).GetInstanceID());
                writer.WriteEndObject();
            }
            else if (IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                writer.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                        WriteValue(writer, element, item, depth);
                }
                writer.WriteEndArray();
            }
            else
                WriteObject(writer, value ?? CreateInstance(type), depth);
        }

        private static void WriteReal(Utf8JsonWriter writer, string text)
        {
            if (text.All(c => char.IsDigit(c) || c == '-'))
                text += ".0";
            writer.WriteRawValue(text, true);
        }

        private static void ReadObject(JsonObject json, object target, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (!json.TryGetPropertyValue(f.Name, out JsonNode node))
                    continue;
                f.SetValue(target, ReadValue(node, f.FieldType, f.GetValue(target), depth + 1));
            }
        }

        private static object ReadValue(JsonNode node, Type type, object existing, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return existing;
            if (node == null)
                return type == typeof(string) ? "" : type.IsValueType ? Activator.CreateInstance(type) : ReadValue(new JsonArray(), type, null, depth);
            if (IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = new List<object>();
                if (node is JsonArray array)
                {
                    foreach (JsonNode item in array)
                        items.Add(ReadValue(item, element, null, depth));
                }
                if (type.IsArray)
                {
                    Array result = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                        result.SetValue(items[i], i);
                    return result;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in items)
                    list.Add(item);
                return list;
            }
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum)
                return ReadScalar(node, type);
            object obj = existing ?? CreateInstance(type);
            if (node is JsonObject nested && depth <= MaxDepth)
                ReadObject(nested, obj, depth);
            return obj;
        }

        private static object ReadScalar(JsonNode node, Type type)
        {
            JsonValueKind kind = node.GetValueKind();
            if (type == typeof(string))
                return kind == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (type == typeof(bool))
                return kind == JsonValueKind.True || (kind == JsonValueKind.Number && node.GetValue<double>() != 0);
            if (kind != JsonValueKind.Number)
                return Activator.CreateInstance(type);
            if (type == typeof(float))
                return (float)node.GetValue<double>();
            if (type == typeof(double))
                return node.GetValue<double>();
            if (type == typeof(ulong))
                return node.GetValue<ulong>();
            long whole = node.AsValue().TryGetValue(out long l) ? l : (long)node.GetValue<double>();
            if (type.IsEnum)
                return Enum.ToObject(type, whole);
            if (type == typeof(char))
                return (char)whole;
            return Convert.ChangeType(whole, type, CultureInfo.InvariantCulture);
        }
    }
}

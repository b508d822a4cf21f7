// Stands in for the Unity engine's serializer: which fields are serialized, the field copy that Instantiate
// makes, and JsonUtility on System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<System.Type, FieldInfo[]> fields = new Dictionary<System.Type, FieldInfo[]>();

        // Public or [SerializeField] instance fields of a serializable type, base classes' first.
        internal static FieldInfo[] Fields(System.Type type)
        {
            if (fields.TryGetValue(type, out FieldInfo[] found)) return found;
            var levels = new List<IEnumerable<FieldInfo>>();
            for (System.Type t = type; t != null && t != typeof(object) && t != typeof(System.ValueType) && t != typeof(Object); t = t.BaseType)
            {
                levels.Insert(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType)));
            }
            return fields[type] = levels.SelectMany(l => l).ToArray();
        }

        static bool Serializable(System.Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || ElementType(t) != null
            || (t.IsValueType && t.Namespace == "UnityEngine")
            || (t.IsSerializable && !t.IsGenericType && !(t.Namespace ?? "").StartsWith("System"));

        internal static System.Type ElementType(System.Type t)
        {
            System.Type element = t.IsArray ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            return element != null && Serializable(element) ? element : null;
        }

        internal static IList Collection(System.Type t, System.Type element, List<object> items)
        {
            IList list = t.IsArray ? System.Array.CreateInstance(element, items.Count) : (IList)System.Activator.CreateInstance(t);
            for (int i = 0; i < items.Count; i++)
            {
                if (t.IsArray) list[i] = items[i]; else list.Add(items[i]);
            }
            return list;
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType())) f.SetValue(target, Copy(f.GetValue(source), f.FieldType, map));
        }

        // Objects inside the copied hierarchy map to their copies; collections and serializable classes are copied.
        static object Copy(object value, System.Type type, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (ElementType(type) is System.Type element)
            {
                return Collection(type, element, ((IEnumerable)value).Cast<object>().Select(v => Copy(v, element, map)).ToList());
            }
            if (type.IsValueType || value is string) return value;
            object clone = System.Activator.CreateInstance(type, true);
            CopyFields(value, clone, map);
            return clone;
        }

        // As after Unity's serializer, a serialized array or list is never null.
        internal static void FillEmptyCollections(object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (ElementType(f.FieldType) is System.Type element && f.GetValue(target) == null)
                {
                    f.SetValue(target, Collection(f.FieldType, element, new List<object>()));
                }
            }
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint)
        {
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
            {
                WriteObject(writer, obj);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            using JsonDocument document = JsonDocument.Parse(json);
            // Any type is built here with Activator, even one derived from Object; Unity's
            // FromJson throws for MonoBehaviour and ScriptableObject types and expects
            // FromJsonOverwrite for them.
            return (T)ReadObject(document.RootElement, typeof(T), null);
        }

        internal static void FillEmptyCollections(object target) => Serialization.FillEmptyCollections(target);

        static void WriteObject(Utf8JsonWriter writer, object obj)
        {
            writer.WriteStartObject();
            foreach (FieldInfo f in Serialization.Fields(obj.GetType()))
            {
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), f.FieldType);
            }
            writer.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter writer, object value, System.Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", value is Object o && o != null ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            else if (type == typeof(string)) writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) writer.WriteBooleanValue((bool)value);
            else if (type == typeof(float)) writer.WriteNumberValue((float)value);
            else if (type == typeof(double)) writer.WriteNumberValue((double)value);
            else if (type.IsPrimitive || type.IsEnum) writer.WriteNumberValue(System.Convert.ToInt64(value));
            else if (type == typeof(Vector3Int))
            {
                var v = (Vector3Int)value;
                writer.WriteStartObject();
                writer.WriteNumber("x", v.x);
                writer.WriteNumber("y", v.y);
                writer.WriteNumber("z", v.z);
                writer.WriteEndObject();
            }
            else if (Serialization.ElementType(type) is System.Type element)
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value ?? new object[0]) WriteValue(writer, item, element);
                writer.WriteEndArray();
            }
            else WriteObject(writer, value ?? System.Activator.CreateInstance(type, true));
        }

        // A field missing from the text keeps its default, but collections are never left null.
        static object ReadObject(JsonElement? element, System.Type type, object target)
        {
            object obj = target ?? System.Activator.CreateInstance(type, true);
            foreach (FieldInfo f in Serialization.Fields(type))
            {
                if (element is JsonElement e && e.ValueKind == JsonValueKind.Object && e.TryGetProperty(f.Name, out JsonElement property))
                {
                    f.SetValue(obj, ReadValue(property, f.FieldType));
                }
                else if (Serialization.ElementType(f.FieldType) is System.Type item)
                {
                    if (f.GetValue(obj) == null) f.SetValue(obj, Serialization.Collection(f.FieldType, item, new List<object>()));
                }
                else if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string)
                    && !typeof(Object).IsAssignableFrom(f.FieldType) && f.FieldType.Namespace != "UnityEngine")
                {
                    f.SetValue(obj, ReadObject(null, f.FieldType, f.GetValue(obj)));
                }
            }
            return obj;
        }

        static object ReadValue(JsonElement e, System.Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object found = e.ValueKind == JsonValueKind.Object && e.TryGetProperty("instanceID", out JsonElement id) ? Engine.ById(id.GetInt32()) : null;
                return type.IsInstanceOfType(found) ? found : null;
            }
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : null;
            if (type == typeof(bool)) return e.GetBoolean();
            if (type == typeof(float)) return e.GetSingle();
            if (type == typeof(double)) return e.GetDouble();
            if (type.IsEnum) return System.Enum.ToObject(type, e.GetInt64());
            if (type.IsPrimitive) return System.Convert.ChangeType(e.GetInt64(), type);
            if (type == typeof(Vector3Int))
            {
                int Axis(string name) => e.TryGetProperty(name, out JsonElement v) ? v.GetInt32() : 0;
                return new Vector3Int(Axis("x"), Axis("y"), Axis("z"));
            }
            if (Serialization.ElementType(type) is System.Type element)
            {
                var items = e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().Select(x => ReadValue(x, element)).ToList() : new List<object>();
                return Serialization.Collection(type, element, items);
            }
            return ReadObject(e, type, null);
        }
    }
}

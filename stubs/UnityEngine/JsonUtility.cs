// Stand-in for UnityEngine.JsonUtility with Unity's serialization rules (public and [SerializeField] fields, [Serializable] types, arrays/lists, enums as numbers).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity serializes, base class first.</summary>
        static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var chain = new List<Type>();
            for (var x = t; x != null && x != typeof(object) && x != typeof(Object) && x != typeof(MonoBehaviour) && x != typeof(ScriptableObject)
                 && x != typeof(Behaviour) && x != typeof(Component); x = x.BaseType) chain.Insert(0, x);
            return fieldCache[t] = chain.SelectMany(x => x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(fi => !fi.IsNotSerialized && !fi.IsInitOnly && (fi.IsPublic || fi.IsDefined(typeof(SerializeField), false)) && Serializable(fi.FieldType, true))
                .ToArray();
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type ElementOf(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        static bool Serializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if ((t.IsArray && t.GetArrayRank() == 1) || IsList(t)) return allowCollection && Serializable(ElementOf(t), false);
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        // ---------------- writing ----------------
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            var fields = Fields(obj.GetType());
            sb.Append('{');
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) sb.Append(',');
                if (pretty) sb.Append('\n').Append(' ', (depth + 1) * 4);
                WriteString(sb, fields[i].Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, fields[i].GetValue(obj), fields[i].FieldType, pretty, depth + 1);
            }
            if (pretty && fields.Length > 0) sb.Append('\n').Append(' ', depth * 4);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int depth)
        {
            if (t == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(double)) { sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(char)) { sb.Append((int)(char)v); return; }
            if (t.IsPrimitive || t == typeof(decimal)) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(t)) { sb.Append("{\"instanceID\":").Append(v is Object o && o ? o.GetInstanceID() : 0).Append('}'); return; }
            if (t.IsArray || IsList(t))
            {
                var et = ElementOf(t);
                var items = v == null ? new object[0] : ((IEnumerable)v).Cast<object>().ToArray();
                sb.Append('[');
                for (int i = 0; i < items.Length; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (pretty) sb.Append('\n').Append(' ', (depth + 1) * 4);
                    WriteValue(sb, items[i], et, pretty, depth + 1);
                }
                if (pretty && items.Length > 0) sb.Append('\n').Append(' ', depth * 4);
                sb.Append(']');
                return;
            }
            // A null field is written as a fresh default instance. Unity stops nesting at a depth
            // limit and warns. This stub has no limit, so a [Serializable] class with a field of
            // its own type recurses until the stack overflows, even when that field is null.
            WriteObject(sb, v ?? New(t), pretty, depth);
        }

        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            sb.Append('"');
        }

        // ---------------- reading ----------------
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = New(type);
            FromJsonOverwrite(json, obj, type, out obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            FromJsonOverwrite(json, objectToOverwrite, objectToOverwrite.GetType(), out _);
        }
        static void FromJsonOverwrite(string json, object target, Type type, out object result)
        {
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                result = ReadObject(doc.RootElement, target, type);
            }
        }

        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static object ReadObject(JsonElement el, object target, Type t)
        {
            target ??= New(t);
            foreach (var f in Fields(t))
                if (el.TryGetProperty(f.Name, out var v))
                    f.SetValue(target, Read(v, f.FieldType, f.GetValue(target)));
            return target;
        }

        static object Read(JsonElement el, Type t, object existing)
        {
            try
            {
                if (t == typeof(string)) return el.ValueKind == JsonValueKind.String ? el.GetString() : el.ValueKind == JsonValueKind.Null ? existing : el.GetRawText();
                if (t == typeof(bool)) return el.ValueKind == JsonValueKind.True || (el.ValueKind == JsonValueKind.Number && el.GetDouble() != 0);
                if (t.IsEnum) return el.ValueKind == JsonValueKind.String ? Enum.Parse(t, el.GetString(), true) : Enum.ToObject(t, el.GetInt64());
                if (t == typeof(char)) return (char)el.GetInt32();
                if (t.IsPrimitive || t == typeof(decimal))
                {
                    var text = el.ValueKind == JsonValueKind.String ? el.GetString() : el.GetRawText();
                    if (t == typeof(float) || t == typeof(double) || t == typeof(decimal)) return Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), t);
                    if (t == typeof(long) || t == typeof(ulong)) return Convert.ChangeType(decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), t);
                    return Convert.ChangeType(Math.Truncate(double.Parse(text, CultureInfo.InvariantCulture)), t);
                }
                if (typeof(Object).IsAssignableFrom(t)) return existing;
                if (t.IsArray || IsList(t))
                {
                    if (el.ValueKind != JsonValueKind.Array) return existing;
                    var et = ElementOf(t);
                    var items = el.EnumerateArray().Select(x => Read(x, et, et.IsValueType ? Activator.CreateInstance(et) : null)).ToList();
                    if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (var x in items) list.Add(x);
                    return list;
                }
                return el.ValueKind == JsonValueKind.Object ? ReadObject(el, existing, t) : existing;
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is OverflowException) { return existing; }
        }
    }
}

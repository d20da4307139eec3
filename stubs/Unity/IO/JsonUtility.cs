// Stand-in for the Unity engine (JsonUtility): written for this project, not Unity's code.
// Unity's rules: the object is a class or struct (nested ones must be [Serializable]) or a MonoBehaviour /
// ScriptableObject. Its serialized fields are the public and [SerializeField] instance fields that are not
// readonly or [NonSerialized], base class first, in declaration order. Field types: primitives, enums (as
// integers), string, Unity's value structs (Rect as x/y/width/height, Bounds as m_Center/m_Extent),
// [Serializable] classes and structs (a null class is written with its default values; nesting stops
// at depth 10 like Unity), List<T> and T[] of those (not nested), and UnityEngine.Object references written as
// {"instanceID":n} (read back to the live object with that id, else null). Other fields (properties,
// dictionaries, interfaces, System types) are skipped. FromJson: missing fields keep their defaults, unknown
// fields and values of the wrong kind are ignored, bad JSON throws ArgumentException("JSON parse error: ...").
// Floats are written round-trippable in invariant culture; prettyPrint indents by 4 spaces.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        sealed class Member
        {
            public string name;
            public Type type;
            public Func<object, object> get;
            public Action<object, object> set;
        }

        static readonly ConcurrentDictionary<Type, Member[]> members = new ConcurrentDictionary<Type, Member[]>();

        // ------------------------------------------------------------ public API
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (obj is Object && !(obj is MonoBehaviour) && !(obj is ScriptableObject))
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            if (!IsObjectType(t)) return "{}";
            var sb = new StringBuilder();
            WriteObject(sb, obj, t, prettyPrint, 0, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (!IsObjectType(type)) throw new ArgumentException("JSON must represent an object type.");
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException($"Cannot deserialize JSON to new instances of type '{type.Name}.'");
            if (string.IsNullOrWhiteSpace(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (!(Json.Parse(json) is JsonObject root)) throw new ArgumentException("JSON must represent an object type.");
            object target = Create(type);
            Fill(target, type, root, 0);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            Type type = objectToOverwrite.GetType();
            if (objectToOverwrite is Object && !(objectToOverwrite is MonoBehaviour) && !(objectToOverwrite is ScriptableObject))
                throw new ArgumentException("Engine types cannot be overwritten from JSON outside of the Editor.");
            if (!IsObjectType(type)) throw new ArgumentException("JSON must represent an object type.");
            if (string.IsNullOrWhiteSpace(json)) return;
            if (!(Json.Parse(json) is JsonObject root)) throw new ArgumentException("JSON must represent an object type.");
            Fill(objectToOverwrite, type, root, 0);
        }

        // ------------------------------------------------------------ what is serialized
        static bool IsObjectType(Type t) =>
            !t.IsPrimitive && !t.IsEnum && !t.IsArray && !t.IsInterface && !t.IsAbstract && !t.IsPointer
            && t != typeof(string) && t != typeof(decimal) && !IsList(t) && !typeof(Delegate).IsAssignableFrom(t);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null;

        static bool IsNumber(Type t) =>
            t == typeof(int) || t == typeof(float) || t == typeof(double) || t == typeof(long) || t == typeof(bool)
            || t == typeof(byte) || t == typeof(sbyte) || t == typeof(short) || t == typeof(ushort)
            || t == typeof(uint) || t == typeof(ulong) || t == typeof(char);

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (IsNumber(t) || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || IsList(t))
                return allowCollection && (!t.IsArray || t.GetArrayRank() == 1) && IsSerializableType(ElementType(t), false);
            if (t.IsPrimitive || t.IsInterface || t.IsAbstract || t.IsPointer || t.ContainsGenericParameters) return false;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal)) return false;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        static bool IsNestedObject(Type t)
        {
            Type e = ElementType(t) ?? t;
            return !IsNumber(e) && !e.IsEnum && e != typeof(string) && !typeof(Object).IsAssignableFrom(e);
        }

        static Member[] MembersOf(Type type) => members.GetOrAdd(type, BuildMembers);

        static Member[] BuildMembers(Type type)
        {
            if (type == typeof(Rect))
                return new[] { "x", "y", "width", "height" }.Select(n => PropertyMember(type, n, n)).ToArray();
            if (type == typeof(Bounds))
                return new[] { PropertyMember(type, "m_Center", "center"), PropertyMember(type, "m_Extent", "extents") };

            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(MonoBehaviour)
                 && t != typeof(ScriptableObject) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                chain.Add(t);
            chain.Reverse();
            var result = new List<Member>();
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializableType(f.FieldType, true)) continue;
                    result.Add(FieldMember(f.Name, f));
                }
            return result.ToArray();
        }

        static Member FieldMember(string name, FieldInfo f) =>
            new Member { name = name, type = f.FieldType, get = f.GetValue, set = f.SetValue };

        static Member PropertyMember(Type type, string name, string property)
        {
            PropertyInfo p = type.GetProperty(property);
            return new Member { name = name, type = p.PropertyType, get = p.GetValue, set = p.SetValue };
        }

        static object Create(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ------------------------------------------------------------ writing
        static void WriteObject(StringBuilder sb, object obj, Type type, bool pretty, int indent, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (Member m in MembersOf(type))
            {
                if (depth >= MaxDepth && IsNestedObject(m.type)) continue;
                if (!first) sb.Append(',');
                first = false;
                if (pretty) Json.NewLine(sb, indent + 1);
                Json.String(sb, m.name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, m.get(obj), m.type, pretty, indent + 1, depth + 1);
            }
            if (!first && pretty) Json.NewLine(sb, indent);
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, bool pretty, int indent, int depth)
        {
            if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t == typeof(float)) sb.Append(Json.Float((float)v));
            else if (t == typeof(double)) sb.Append(Json.Double((double)v));
            else if (t == typeof(char)) sb.Append(((int)(char)v).ToString(Inv));
            else if (t.IsEnum) sb.Append(Convert.ToString(Convert.ChangeType(v, Enum.GetUnderlyingType(t), Inv), Inv));
            else if (IsNumber(t)) sb.Append(Convert.ToString(v, Inv));
            else if (t == typeof(string)) Json.String(sb, (string)v);
            else if (typeof(Object).IsAssignableFrom(t))
            {
                var o = v as Object;
                int id = o != null ? o.GetInstanceID() : 0;
                sb.Append('{');
                if (pretty) Json.NewLine(sb, indent + 1);
                sb.Append(pretty ? "\"instanceID\": " : "\"instanceID\":").Append(id.ToString(Inv));
                if (pretty) Json.NewLine(sb, indent);
                sb.Append('}');
            }
            else if (t.IsArray || IsList(t))
            {
                Type e = ElementType(t);
                sb.Append('[');
                bool first = true;
                if (v != null)
                    foreach (object item in (IList)v)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        if (pretty) Json.NewLine(sb, indent + 1);
                        WriteValue(sb, item, e, pretty, indent + 1, depth);
                    }
                if (!first && pretty) Json.NewLine(sb, indent);
                sb.Append(']');
            }
            else WriteObject(sb, v ?? Create(t), t, pretty, indent, depth);
        }

        // ------------------------------------------------------------ reading
        static void Fill(object target, Type type, JsonObject node, int depth)
        {
            Member[] list = MembersOf(type);
            foreach (var pair in node)
            {
                Member m = null;
                foreach (Member candidate in list)
                    if (candidate.name == pair.Key) { m = candidate; break; }
                if (m == null || (depth >= MaxDepth && IsNestedObject(m.type))) continue;
                if (TryRead(pair.Value, m.type, m.get(target), depth + 1, out object value)) m.set(target, value);
            }
        }

        static bool TryRead(object node, Type t, object current, int depth, out object value)
        {
            value = null;
            if (t == typeof(bool))
            {
                if (!(node is bool b)) return false;
                value = b;
                return true;
            }
            if (t == typeof(float)) { if (!Json.TryFloat(node, out float f)) return false; value = f; return true; }
            if (t == typeof(double)) { if (!Json.TryDouble(node, out double d)) return false; value = d; return true; }
            if (t.IsEnum)
            {
                if (!Json.TryLong(node, out long n)) return false;
                value = Enum.ToObject(t, n);
                return true;
            }
            if (IsNumber(t))
            {
                if (!Json.TryLong(node, out long n))
                {
                    if (t != typeof(ulong) || !(node is JsonNumber big) || !ulong.TryParse(big.text, NumberStyles.None, Inv, out ulong u)) return false;
                    value = u;
                    return true;
                }
                try { value = t == typeof(char) ? (object)checked((char)n) : Convert.ChangeType(n, t, Inv); }
                catch (OverflowException) { return false; }
                return true;
            }
            if (t == typeof(string))
            {
                if (!(node is string s)) return false;
                value = s;
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (!(node is JsonObject o)) return false;
                Object found = o.TryGet("instanceID", out object idNode) && Json.TryLong(idNode, out long id) ? FindById((int)id) : null;
                value = found != null && t.IsInstanceOfType(found) ? found : null;
                return true;
            }
            if (t.IsArray || IsList(t))
            {
                if (!(node is List<object> items)) return false;
                Type e = ElementType(t);
                IList result = t.IsArray ? Array.CreateInstance(e, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    object item = e.IsValueType ? Activator.CreateInstance(e) : e == typeof(string) ? "" : null;
                    if (TryRead(items[i], e, null, depth, out object read)) item = read;
                    else if (item == null && IsNestedObject(e)) item = Create(e);
                    if (t.IsArray) result[i] = item; else result.Add(item);
                }
                value = result;
                return true;
            }
            if (!(node is JsonObject obj)) return false;
            object target = current ?? Create(t);
            Fill(target, t, obj, depth);
            value = target;
            return true;
        }

        static Object FindById(int id)
        {
            if (id == 0) return null;
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (go.GetInstanceID() == id) return go;
                foreach (Component c in go.components)
                    if (c.GetInstanceID() == id) return c;
            }
            foreach (ScriptableObject so in Engine.ScriptableObjects())
                if (so.GetInstanceID() == id) return so;
            return null;
        }
    }
}

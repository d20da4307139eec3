// Stand-in for the Unity engine (Object.Instantiate): written for this project, not Unity's code.
// Copies the object tree with Unity's serialization rules: public and [SerializeField] fields of
// serializable types are copied (plain [Serializable] classes and lists by value); references to
// objects inside the copied tree point at the copies; everything else keeps the new instance's
// initial value. Awake/OnEnable run on the copy once it is in place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)CloneValue(original, new Dictionary<Object, Object>(), 0, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject srcGo = original is Component comp ? comp.go : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CopyTree(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component sc) CopyFields(sc, pair.Value, map);

            Transform t = clone.tr;
            if (parent != null)
            {
                parent.children.Add(t);
                t.parentTransform = parent;
                if (worldPositionStays && position == null)
                {
                    t.position = srcGo.tr.position; t.rotation = srcGo.tr.rotation;
                }
            }
            else
            {
                Engine.AddRoot(clone);
                if (position == null) { t.position = srcGo.tr.position; t.rotation = srcGo.tr.rotation; }
            }
            if (position != null) t.position = position.Value;
            if (rotation != null) t.rotation = rotation.Value;

            Engine.RefreshActive(clone);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.tr is RectTransform, true);
            go.tag = src.tag;
            go.layer = src.layer;
            go.SetActiveSilently(src.activeSelf);
            map[src] = go;
            map[src.tr] = go.tr;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.tr.children)
            {
                if (child.destroyed) continue;
                var cgo = CopyTree(child.go, map);
                cgo.tr.parentTransform = go.tr;
                go.tr.children.Add(cgo.tr);
            }
            return go;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity would serialize on this type, base classes included.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (f.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) && !f.IsDefined(typeof(SerializeReference))) continue;
                    if (!Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            // A [SerializeReference] field of interface or abstract type is therefore skipped
            // here, while Unity serializes such a field with its concrete object.
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType && !typeof(Events.UnityEventBase).IsAssignableFrom(t)) return false;
            if (t == typeof(decimal)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, 0, false, f.FieldType));
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, int depth, bool topLevelAsset, Type declared = null)
        {
            // Filling a null field below also gives a null [SerializeReference] field of a
            // concrete class a new object, while Unity keeps such a field null.
            if (value == null)
            {
                // Unity's serializer never leaves a string field null either.
                if (declared == typeof(string)) return "";
                // Unity's serializer never leaves a plain serializable class field null.
                if (declared != null && depth < 7 && declared.IsClass && declared != typeof(string) && !declared.IsArray
                    && !typeof(Object).IsAssignableFrom(declared) && Serializable(declared) && declared.GetConstructor(Type.EmptyTypes) != null)
                    return CloneValue(Activator.CreateInstance(declared), map, depth, false);
                return null;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Object uo && !topLevelAsset)
                return map.TryGetValue(uo, out var mapped) ? mapped : uo;
            if (depth > 10) return null;
            if (type.IsArray)
            {
                var arr = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), map, depth + 1, false), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CloneValue(item, map, depth + 1, false));
                return copy;
            }
            object result;
            // Every field is copied as it stands, unserialized ones included, and reference fields
            // such as lists stay shared with the original. Unity's Instantiate of a
            // ScriptableObject copies only serialized fields and gives the copy its own lists.
            if (topLevelAsset)
            {
                // non-scene objects (materials, textures, scriptable objects): a shallow member-wise copy
                result = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                ((Object)result).NewInstanceId();
                ((Object)result).destroyed = false;
                return result;
            }
            result = type.IsValueType ? value : Activator.CreateInstance(type, true);
            if (type.IsValueType && SerializedFields(type).Length == 0) return value;
            object boxed = result;
            foreach (var f in SerializedFields(type))
                f.SetValue(boxed, CloneValue(f.GetValue(value), map, depth + 1, false, f.FieldType));
            return boxed;
        }
    }
}

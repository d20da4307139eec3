// Stand-in for the Unity engine (UnityEngine.Object): written for this project, not Unity's code.
// Destroyed objects compare equal to null and convert to false, as in Unity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every engine object gets a unique instance id from a static counter, and Compare gives it
    /// Unity-style null semantics. Destruction is handed to Engine. Lookups walk all game objects,
    /// their live components, and ScriptableObjects.
    /// </summary>
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public class Object
    {
        static int nextId;
        internal int instanceId = ++nextId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => instanceId;
        internal void NewInstanceId() => instanceId = ++nextId;

        static bool Compare(Object a, Object b)
        {
            bool aNull = (object)a == null, bNull = (object)b == null;
            if (aNull && bNull) return true;
            if (bNull) return a.destroyed;
            if (aNull) return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) => Compare(x, y);
        public static bool operator !=(Object x, Object y) => !Compare(x, y);
        public static implicit operator bool(Object exists) => !Compare(exists, null);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return Compare(this, other as Object);
        }
        public override int GetHashCode() => instanceId;
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";

        // ---- lifetime ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj == null) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// This stub ignores allowDestroyingAssets, while Unity refuses to destroy an asset, with
        /// an error, unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if ((object)obj == null || obj.destroyed) return;
            Engine.DestroyNow(obj);
        }

        // ---- copies ----
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);

        // ---- lookups over the loaded scene (active objects unless asked otherwise) ----
        internal static IEnumerable<T> Loaded<T>(bool includeInactive)
        {
            foreach (var go in Engine.AllGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) { yield return g; continue; }
                foreach (var c in go.components.ToArray())
                    if (c is T t && !c.destroyed) yield return t;
            }
            foreach (var so in Engine.ScriptableObjects())
                if (so is T t) yield return t;
        }

        public static T FindFirstObjectByType<T>() where T : Object => Loaded<T>(false).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => Loaded<T>(findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Sorted(Loaded<T>(false), sortMode);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Sorted(Loaded<T>(findObjectsInactive == FindObjectsInactive.Include), sortMode);
        static T[] Sorted<T>(IEnumerable<T> items, FindObjectsSortMode mode) where T : Object
            => mode == FindObjectsSortMode.InstanceID ? items.OrderBy(o => o.instanceId).ToArray() : items.ToArray();
    }
}

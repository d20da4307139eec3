// Stand-in for the Unity engine (GameObject): written for this project, not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a game object's components in a list whose first entry is its Transform. New objects
    /// are registered as scene roots through Engine. Component and scene lookups walk that list and
    /// the transform tree, skipping destroyed components and, unless asked, inactive objects.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        bool activeSelfValue = true;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            tr = rect ? new RectTransform() : new Transform();
            Attach(tr);
            Engine.AddRoot(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // used by Instantiate: a bare object that is not yet in the scene
        internal GameObject(string name, bool rectTransform, bool _)
        {
            this.name = name;
            tr = rectTransform ? new RectTransform() : new Transform();
            Attach(tr);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// This stub stores any integer, while Unity accepts only layers 0 to 31 and logs an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && activeSelfValue && (tr.parentTransform == null || tr.parentTransform.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed) return;
            activeSelfValue = value;
            Engine.RefreshActive(this);
        }

        internal void SetActiveSilently(bool value) => activeSelfValue = value;

        public string tag
        {
            get => tagValue;
            // This stub keeps any non-empty string, while Unity rejects a tag that is not defined
            // in the project's tag list with an error.
            set => tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }
        /// <summary>
        /// This is a plain string comparison, while Unity logs an error when the tag asked for is
        /// not defined.
        /// </summary>
        public bool CompareTag(string tag) => tagValue == tag;

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(tr is RectTransform)) ReplaceTransform();
                return tr;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            Engine.ComponentAdded(c);
            return c;
        }

        void ReplaceTransform()
        {
            var old = tr;
            var rt = new RectTransform();
            rt.go = this;
            components[components.IndexOf(old)] = rt;
            rt.TakeHierarchyFrom(old);
            tr = rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (var go in SelfAndDescendants(includeInactive))
            {
                var c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = tr; t != null; t = t.parentTransform)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (destroyed || (!includeInactive && !activeInHierarchy)) yield break;
            yield return this;
            foreach (var child in tr.children.ToArray())
                foreach (var g in child.go.SelfAndDescendants(includeInactive)) yield return g;
        }

        // ---- scene lookups (active objects only, like Unity) ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains('/'))
            {
                bool rooted = name.StartsWith("/");
                string path = name.TrimStart('/');
                foreach (var go in Engine.AllGameObjects())
                {
                    if (!go.activeInHierarchy) continue;
                    if (rooted && go.tr.parentTransform != null) continue;
                    string full = go.tr.GetPath();
                    if (full == path || (!rooted && full.EndsWith("/" + path))) return go;
                }
                return null;
            }
            return Engine.AllGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }
}

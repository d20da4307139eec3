// Stand-in for the Unity engine (UnityEngine.SceneManagement, and the Rendering and Pool namespaces): written
// for this project, not Unity's code. src only imports the SceneManagement and Rendering namespaces.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement { internal static class SceneManagementNamespace { } }

namespace UnityEngine.Rendering { internal static class RenderingNamespace { } }

namespace UnityEngine.Pool
{
    public static class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        public static TCollection Get() => new TCollection();
        public static void Release(TCollection toRelease) => toRelease.Clear();
    }
}

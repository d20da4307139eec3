// Stand-in for the Unity engine (UnityEngine.SceneManagement, and the Rendering and Pool namespaces): written
// for this project, not Unity's code. There is one scene: everything the host creates.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => "Main";
        public int buildIndex => 0;
        public bool isLoaded => true;
        public bool IsValid() => true;
        public int rootCount => Engine.Roots().Length;
        public GameObject[] GetRootGameObjects() => Engine.Roots();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
        public static int sceneCount => 1;
    }
}

namespace UnityEngine.Rendering { internal static class RenderingNamespace { } }

namespace UnityEngine.Pool
{
    public static class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        public static TCollection Get() => new TCollection();
        public static void Release(TCollection toRelease) => toRelease.Clear();
    }

    public static class ListPool<T>
    {
        public static List<T> Get() => new List<T>();
        public static void Release(List<T> toRelease) => toRelease.Clear();
    }
}

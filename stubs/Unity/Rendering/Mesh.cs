// Stand-in for the Unity engine (Mesh, MeshFilter): written for this project, not Unity's code.
// A Mesh keeps its arrays (getters return copies, as in Unity); assigning triangles recalculates the bounds.
// MeshFilter.mesh instantiates like Unity: the first read copies the assigned mesh ("<name> Instance"), or makes
// a new empty mesh when none is assigned; sharedMesh only reads and assigns.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        // Every array is replaced, never written in place, so a member-wise copy (Instantiate) stays independent.
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Vector3[] m_Normals = new Vector3[0];
        [SerializeField] Vector4[] m_Tangents = new Vector4[0];
        [SerializeField] Color[] m_Colors = new Color[0];
        [SerializeField] Vector2[][] m_UVs = new Vector2[8][];
        [SerializeField] int[][] m_SubMeshes = { new int[0] };
        [SerializeField] MeshTopology[] m_Topologies = { MeshTopology.Triangles };
        [SerializeField] Bounds m_Bounds;
        [SerializeField] IndexFormat m_IndexFormat = IndexFormat.UInt16;

        public Mesh() { name = ""; }

        internal Mesh Copy()
        {
            var m = new Mesh
            {
                m_Vertices = m_Vertices, m_Normals = m_Normals, m_Tangents = m_Tangents, m_Colors = m_Colors,
                m_UVs = (Vector2[][])m_UVs.Clone(), m_SubMeshes = (int[][])m_SubMeshes.Clone(),
                m_Topologies = (MeshTopology[])m_Topologies.Clone(), m_Bounds = m_Bounds, m_IndexFormat = m_IndexFormat
            };
            m.name = name;
            return m;
        }

        public int vertexCount => m_Vertices.Length;

        int MaxIndex()
        {
            int max = -1;
            foreach (var sub in m_SubMeshes) foreach (int i in sub) if (i > max) max = i;
            return max;
        }

        static T[] Resized<T>(T[] a, int n)
        {
            if (a.Length == 0) return a;
            var r = (T[])a.Clone();
            System.Array.Resize(ref r, n);
            return r;
        }

        bool SameLength(int length, string what)
        {
            if (length == 0 || length == m_Vertices.Length) return true;
            Debug.LogError($"Mesh.{what} is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return false;
        }

        // ---- vertices and per-vertex data ----
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                var v = value ?? new Vector3[0];
                if (MaxIndex() >= v.Length)
                {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
                if (v.Length != m_Vertices.Length)
                {
                    // the other vertex attributes follow the new vertex count
                    m_Normals = Resized(m_Normals, v.Length); m_Tangents = Resized(m_Tangents, v.Length); m_Colors = Resized(m_Colors, v.Length);
                    var uvs = new Vector2[8][];
                    for (int i = 0; i < uvs.Length; i++) uvs[i] = m_UVs[i] == null ? null : Resized(m_UVs[i], v.Length);
                    m_UVs = uvs;
                }
                m_Vertices = (Vector3[])v.Clone();
            }
        }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set { var v = value ?? new Vector3[0]; if (SameLength(v.Length, "normals")) m_Normals = (Vector3[])v.Clone(); } }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set { var v = value ?? new Vector4[0]; if (SameLength(v.Length, "tangents")) m_Tangents = (Vector4[])v.Clone(); } }
        public Color32[] colors32
        {
            get { var r = new Color32[m_Colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i]; return r; }
            set
            {
                var v = value ?? new Color32[0];
                if (!SameLength(v.Length, "colors32")) return;
                var c = new Color[v.Length];
                for (int i = 0; i < c.Length; i++) c[i] = v[i];
                m_Colors = c;
            }
        }

        Vector2[] GetUV(int channel) => m_UVs[channel] == null ? new Vector2[0] : (Vector2[])m_UVs[channel].Clone();
        void SetUV(int channel, Vector2[] value, string what)
        {
            var v = value ?? new Vector2[0];
            if (!SameLength(v.Length, what)) return;
            var uvs = (Vector2[][])m_UVs.Clone();
            uvs[channel] = (Vector2[])v.Clone();
            m_UVs = uvs;
        }
        public Vector2[] uv { get => GetUV(0); set => SetUV(0, value, "uv"); }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => SetUV(channel, uvs?.ToArray(), "uv");

        // ---- sub-meshes and indices ----
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_SubMeshes.Length; i++) if (m_Topologies[i] == MeshTopology.Triangles) all.AddRange(m_SubMeshes[i]);
                return all.ToArray();
            }
            set
            {
                var v = value ?? new int[0];
                if (!ValidIndices(v, 3)) return;
                m_SubMeshes = new[] { (int[])v.Clone() };
                m_Topologies = new[] { MeshTopology.Triangles };
                RecalculateBounds();
            }
        }

        bool ValidIndices(int[] indices, int multiple)
        {
            if (multiple > 1 && indices.Length % multiple != 0)
            {
                Debug.LogError($"Failed setting triangles. The number of supplied triangle indices must be a multiple of {multiple}.");
                return false;
            }
            foreach (int i in indices)
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_Vertices.Length);
                    return false;
                }
            return true;
        }

        static int Multiple(MeshTopology t) => t == MeshTopology.Triangles ? 3 : t == MeshTopology.Quads ? 4 : t == MeshTopology.Lines ? 2 : 1;

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            var v = indices ?? new int[0];
            if (submesh < 0 || submesh >= m_SubMeshes.Length) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            if (!ValidIndices(v, Multiple(topology))) return;
            var subs = (int[][])m_SubMeshes.Clone();
            var tops = (MeshTopology[])m_Topologies.Clone();
            subs[submesh] = (int[])v.Clone();
            tops[submesh] = topology;
            m_SubMeshes = subs; m_Topologies = tops;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh) => SetIndices(triangles?.ToArray(), MeshTopology.Triangles, submesh, true);

        // ---- derived data ----
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            m_Bounds = b;
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// The keepVertexLayout argument is ignored here, so every attribute is emptied either way;
        /// in Unity, passing false also resets the vertex layout to its default.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_Colors = new Color[0];
            m_UVs = new Vector2[8][];
            m_SubMeshes = new int[m_SubMeshes.Length][];
            for (int i = 0; i < m_SubMeshes.Length; i++) m_SubMeshes[i] = new int[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        Mesh instance;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); instance = m_Mesh; }
                else if (!ReferenceEquals(m_Mesh, instance)) { instance = m_Mesh.Copy(); instance.name = m_Mesh.name + " Instance"; m_Mesh = instance; }
                return m_Mesh;
            }
            set => m_Mesh = value;
        }
    }
}

// Stand-in for the Unity UI package (VertexHelper): written for this project, not Unity's code.
// The vertex and index lists a Graphic's OnPopulateMesh fills and the mesh effects (BaseMeshEffect) rewrite.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's VertexHelper also has AddUIVertexQuad, AddUIVertexStream and SetUIVertex, which this
    /// stub lacks.
    /// </summary>
    public class VertexHelper : IDisposable
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<Vector4> m_Uv0S = new List<Vector4>();
        readonly List<Vector4> m_Uv1S = new List<Vector4>();
        readonly List<Vector4> m_Uv2S = new List<Vector4>();
        readonly List<Vector4> m_Uv3S = new List<Vector4>();
        readonly List<Vector3> m_Normals = new List<Vector3>();
        readonly List<Vector4> m_Tangents = new List<Vector4>();
        readonly List<int> m_Indices = new List<int>();

        static readonly Vector4 s_DefaultTangent = new Vector4(1f, 0f, 0f, -1f);
        static readonly Vector3 s_DefaultNormal = Vector3.back;

        public VertexHelper() { }

        /// <summary>
        /// Reads only UV channel 0, and pads short color, normal or tangent arrays with white and
        /// the default normal and tangent. Unity's constructor reads all four UV channels and
        /// copies each array as it is.
        /// </summary>
        public VertexHelper(Mesh m)
        {
            if (m == null) return;
            var verts = m.vertices;
            var colors = m.colors32;
            var uv = m.uv;
            var normals = m.normals;
            var tangents = m.tangents;
            for (int i = 0; i < verts.Length; i++)
                AddVert(verts[i], i < colors.Length ? colors[i] : new Color32(255, 255, 255, 255), i < uv.Length ? (Vector4)uv[i] : Vector4.zero,
                        Vector4.zero, i < normals.Length ? normals[i] : s_DefaultNormal, i < tangents.Length ? tangents[i] : s_DefaultTangent);
            m_Indices.AddRange(m.triangles);
        }

        public void Clear()
        {
            m_Positions.Clear(); m_Colors.Clear();
            m_Uv0S.Clear(); m_Uv1S.Clear(); m_Uv2S.Clear(); m_Uv3S.Clear();
            m_Normals.Clear(); m_Tangents.Clear(); m_Indices.Clear();
        }

        public int currentVertCount => m_Positions.Count;

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex.position = m_Positions[i];
            vertex.color = m_Colors[i];
            vertex.uv0 = m_Uv0S[i];
            vertex.uv1 = m_Uv1S[i];
            vertex.uv2 = m_Uv2S[i];
            vertex.uv3 = m_Uv3S[i];
            vertex.normal = m_Normals[i];
            vertex.tangent = m_Tangents[i];
        }

        public void FillMesh(Mesh mesh)
        {
            if (m_Positions.Count >= 65000) throw new ArgumentException("Mesh can not have more than 65000 vertices");
            // Only the triangles are cleared, and UV1 to UV3 and the tangents are never written.
            // Unity's FillMesh calls mesh.Clear, sets all four UV channels and the tangents, and
            // recalculates bounds.
            mesh.triangles = new int[0];
            mesh.SetVertices(m_Positions);
            mesh.SetColors(m_Colors);
            var uv = new List<Vector2>(m_Uv0S.Count);
            foreach (var u in m_Uv0S) uv.Add(u);
            mesh.SetUVs(0, uv);
            mesh.SetNormals(m_Normals);
            mesh.SetTriangles(m_Indices, 0);
        }

        public void Dispose() => Clear();

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector4 uv2, Vector4 uv3, Vector3 normal, Vector4 tangent)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uv0S.Add(uv0);
            m_Uv1S.Add(uv1);
            m_Uv2S.Add(uv2);
            m_Uv3S.Add(uv3);
            m_Normals.Add(normal);
            m_Tangents.Add(tangent);
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent) =>
            AddVert(position, color, uv0, uv1, Vector4.zero, Vector4.zero, normal, tangent);

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) =>
            AddVert(position, color, uv0, Vector4.zero, s_DefaultNormal, s_DefaultTangent);

        public void AddVert(UIVertex v) => AddVert(v.position, v.color, v.uv0, v.uv1, v.uv2, v.uv3, v.normal, v.tangent);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        /// <summary>Adds a list of triangles: every three vertices make one.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int start = currentVertCount;
            foreach (var v in verts) AddVert(v);
            for (int i = 0; i + 2 < verts.Count; i += 3) AddTriangle(start + i, start + i + 1, start + i + 2);
        }

        /// <summary>The mesh as a list of triangles: one vertex per index.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null) return;
            stream.Clear();
            var v = new UIVertex();
            foreach (int i in m_Indices)
            {
                PopulateUIVertex(ref v, i);
                stream.Add(v);
            }
        }
    }
}

// Stand-in for the Unity engine (Renderer, LineRenderer, MeshRenderer): written for this project, not Unity's code.
// Nothing is drawn; the renderers keep their data. Renderer.material instantiates like Unity:
// the first read copies the shared material ("<name> (Instance)") unless this renderer made that copy itself;
// setting material or sharedMaterial only assigns. The scene dump shows a line's points in world space.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1, Local = 1 }
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3, Static = 4 }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] int m_SortingOrder;
        // copies made by the material getter (runtime only)
        readonly HashSet<Material> instances = new HashSet<Material>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        Material Instance(int i)
        {
            var m = m_Materials[i];
            if (m == null || instances.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            instances.Add(copy);
            m_Materials[i] = copy;
            return copy;
        }

        public Material material
        {
            get => m_Materials.Length == 0 ? null : Instance(0);
            set => sharedMaterial = value;
        }
        public Material sharedMaterial
        {
            get => m_Materials.Length == 0 ? null : m_Materials[0];
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        internal static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGBA(c);
        internal static string Num(float f) => f.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f, m_WidthMultiplier = 1f;
        [SerializeField] Color m_StartColor = Color.white, m_EndColor = Color.white;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_UseWorldSpace = true;
        [SerializeField] int m_NumCapVertices, m_NumCornerVertices;
        [SerializeField] LineAlignment m_Alignment = LineAlignment.View;
        [SerializeField] LineTextureMode m_TextureMode = LineTextureMode.Stretch;
        [SerializeField] Vector2 m_TextureScale = Vector2.one;

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                int n = Mathf.Max(0, value);
                if (n == m_Positions.Length) return;
                var a = m_Positions;
                System.Array.Resize(ref a, n);
                m_Positions = a;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_Positions[index] = position;
        }
        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return m_Positions[index];
        }
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            for (int i = 0; i < Mathf.Min(positions.Length, m_Positions.Length); i++) m_Positions[i] = positions[i];
        }

        public float startWidth { get => m_StartWidth * m_WidthMultiplier; set => m_StartWidth = m_WidthMultiplier != 0f ? value / m_WidthMultiplier : value; }
        public float endWidth { get => m_EndWidth * m_WidthMultiplier; set => m_EndWidth = m_WidthMultiplier != 0f ? value / m_WidthMultiplier : value; }
        public Color startColor { get => m_StartColor; set => m_StartColor = value; }
        public Color endColor { get => m_EndColor; set => m_EndColor = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
        public int numCapVertices { get => m_NumCapVertices; set => m_NumCapVertices = Mathf.Max(0, value); }
        public int numCornerVertices { get => m_NumCornerVertices; set => m_NumCornerVertices = Mathf.Max(0, value); }
        public LineAlignment alignment { get => m_Alignment; set => m_Alignment = value; }
        public LineTextureMode textureMode { get => m_TextureMode; set => m_TextureMode = value; }
        public Vector2 textureScale { get => m_TextureScale; set => m_TextureScale = value; }

        Vector3 World(Vector3 p) => m_UseWorldSpace || go == null ? p : transform.TransformPoint(p);

        internal override string DumpInfo()
        {
            if (!enabled) return null;
            var sb = new StringBuilder("LineRenderer line=");
            for (int i = 0; i < m_Positions.Length; i++)
            {
                Vector3 p = World(m_Positions[i]);
                if (i > 0) sb.Append("->");
                sb.Append('(').Append(Num(p.x)).Append(',').Append(Num(p.y)).Append(')');
            }
            if (m_Loop) sb.Append(" loop");
            sb.Append(" width=").Append(Num(m_StartWidth));
            sb.Append(" color=").Append(Hex(m_StartColor));
            if (m_EndColor != m_StartColor) sb.Append("->").Append(Hex(m_EndColor));
            return sb.ToString();
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override string DumpInfo()
        {
            if (!enabled) return null;
            var mf = go.GetComponent<MeshFilter>();
            var mesh = mf != null ? mf.sharedMesh : null;
            var sb = new StringBuilder("MeshRenderer vertices=").Append(mesh != null ? mesh.vertexCount : 0);
            var mat = sharedMaterial;
            if (mat != null) sb.Append(" color=").Append(Hex(mat.color));
            return sb.ToString();
        }
    }
}

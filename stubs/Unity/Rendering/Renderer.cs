// Stand-in for the Unity engine (Renderer, LineRenderer, MeshRenderer, SpriteRenderer): written for this project, not Unity's code.
// Nothing is drawn; the renderers keep their data. Renderer.material instantiates like Unity:
// the first read copies the shared material ("<name> (Instance)") unless this renderer made that copy itself;
// setting material or sharedMaterial only assigns. The scene dump shows a line's points in world space.
using System.Collections.Generic;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1, Local = 1 }
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3, Static = 4 }
    public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] int m_SortingOrder;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingLayerID;
        [SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] bool m_ReceiveShadows = true;
        // copies made by the material getter (runtime only)
        readonly HashSet<Material> instances = new HashSet<Material>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isVisible => m_Enabled && go != null && go.activeInHierarchy && !destroyed;
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value ?? "Default"; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
        public ShadowCastingMode shadowCastingMode { get => m_CastShadows; set => m_CastShadows = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }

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
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Instance(i);
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_Materials); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        public virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);
        public virtual Bounds bounds => TransformBounds(localBounds);

        internal Bounds TransformBounds(Bounds local)
        {
            if (go == null) return local;
            var m = transform.localToWorldMatrix;
            Vector3 min = local.min, max = local.max;
            var b = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return b;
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
        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) return 0;
            int n = Mathf.Min(positions.Length, m_Positions.Length);
            for (int i = 0; i < n; i++) positions[i] = m_Positions[i];
            return n;
        }

        public float widthMultiplier { get => m_WidthMultiplier; set => m_WidthMultiplier = value; }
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

        public override Bounds bounds
        {
            get
            {
                if (m_Positions.Length == 0) return new Bounds(go != null ? transform.position : Vector3.zero, Vector3.zero);
                var b = new Bounds(World(m_Positions[0]), Vector3.zero);
                for (int i = 1; i < m_Positions.Length; i++) b.Encapsulate(World(m_Positions[i]));
                return b;
            }
        }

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
        public override Bounds localBounds
        {
            get
            {
                var mf = go != null ? go.GetComponent<MeshFilter>() : null;
                var mesh = mf != null ? mf.sharedMesh : null;
                return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            }
        }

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

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX, m_FlipY;
        [SerializeField] Vector2 m_Size = Vector2.one;
        [SerializeField] SpriteDrawMode m_DrawMode;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                if (value != null && m_DrawMode == SpriteDrawMode.Simple) m_Size = value.rect.size / value.pixelsPerUnit;
            }
        }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public bool flipY { get => m_FlipY; set => m_FlipY = value; }
        public Vector2 size { get => m_Size; set => m_Size = value; }
        public SpriteDrawMode drawMode { get => m_DrawMode; set => m_DrawMode = value; }

        public override Bounds localBounds
        {
            get
            {
                if (m_Sprite == null) return new Bounds(Vector3.zero, Vector3.zero);
                Bounds b = m_Sprite.bounds;
                if (m_DrawMode != SpriteDrawMode.Simple)
                {
                    Vector2 pivot = new Vector2(m_Sprite.pivot.x / m_Sprite.rect.width, m_Sprite.pivot.y / m_Sprite.rect.height);
                    b = new Bounds(new Vector3((0.5f - pivot.x) * m_Size.x, (0.5f - pivot.y) * m_Size.y, 0f), new Vector3(m_Size.x, m_Size.y, 0f));
                }
                if (m_FlipX) b.center = new Vector3(-b.center.x, b.center.y, b.center.z);
                if (m_FlipY) b.center = new Vector3(b.center.x, -b.center.y, b.center.z);
                return b;
            }
        }

        internal override string DumpInfo()
        {
            if (!enabled) return null;
            var sb = new StringBuilder("SpriteRenderer sprite=").Append(m_Sprite != null ? m_Sprite.name : "none");
            sb.Append(" color=").Append(Hex(m_Color));
            if (m_FlipX) sb.Append(" flipX");
            if (m_FlipY) sb.Append(" flipY");
            return sb.ToString();
        }
    }
}

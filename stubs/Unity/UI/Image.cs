// Stand-in for the Unity UI package (Image, RawImage, the legacy Text): written for this project, not Unity's code.
// Plain data for the renderer; the mesh is the Graphic's quad. Image's alpha hit
// test reads the sprite's texture when it is readable (else every point is accepted, with Unity's error message).
using System.Text;

namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ICanvasRaycastFilter, ILayoutElement
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] Sprite m_Sprite;
        /// <summary>
        /// Type, preserveAspect and fillAmount change no geometry here because Image keeps the
        /// Graphic's quad with UVs from 0 to 1; Unity slices, tiles, fills or letterboxes the
        /// sprite and uses the sprite's own UVs.
        /// </summary>
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] float m_PixelsPerUnitMultiplier = 1f;
        Sprite m_OverrideSprite;
        /// <summary>
        /// Nothing here sets this field, so it stays 0 and IsRaycastLocationValid accepts every
        /// point at its first check; Unity sets it through the public alphaHitTestMinimumThreshold.
        /// </summary>
        float m_AlphaHitTestMinimumThreshold;

        protected Image() { useLegacyMeshGeneration = false; }

        public Sprite sprite
        {
            get => m_Sprite;
            set { if (m_Sprite == value && (object)m_Sprite == value) return; m_Sprite = value; SetAllDirty(); }
        }
        public Sprite overrideSprite
        {
            get => activeSprite;
            set { if (m_OverrideSprite == value && (object)m_OverrideSprite == value) return; m_OverrideSprite = value; SetAllDirty(); }
        }
        Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;

        public Type type { get => m_Type; set { if (m_Type == value) return; m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { if (m_PreserveAspect == value) return; m_PreserveAspect = value; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { value = Mathf.Clamp01(value); if (m_FillAmount == value) return; m_FillAmount = value; SetVerticesDirty(); } }
        public float pixelsPerUnitMultiplier
        {
            get => m_PixelsPerUnitMultiplier;
            set { m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); SetVerticesDirty(); }
        }

        public float pixelsPerUnit
        {
            get
            {
                float spritePpu = activeSprite != null ? activeSprite.pixelsPerUnit : 100f;
                float refPpu = canvas != null ? canvas.referencePixelsPerUnit : 100f;
                return spritePpu / refPpu * m_PixelsPerUnitMultiplier;
            }
        }
        public override Texture mainTexture
        {
            get
            {
                var s = activeSprite;
                if (s != null && s.texture != null) return s.texture;
                if (material != null && material.mainTexture != null) return material.mainTexture;
                return Texture2D.whiteTexture;
            }
        }

        public override void SetNativeSize()
        {
            var s = activeSprite;
            if (s == null) return;
            float ppu = pixelsPerUnit > 0f ? pixelsPerUnit : 1f;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(s.rect.width / ppu, s.rect.height / ppu);
            SetAllDirty();
        }

        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            if (m_AlphaHitTestMinimumThreshold <= 0f) return true;
            if (m_AlphaHitTestMinimumThreshold > 1f) return false;
            var s = activeSprite;
            if (s == null || s.texture == null) return true;
            if (!s.texture.isReadable)
            {
                Debug.LogError("Using alphaHitTestMinimumThreshold greater than 0 on Image whose sprite texture cannot be read. Texture '" + s.texture.name + "' is not readable.");
                return true;
            }
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPoint, eventCamera, out Vector2 local)) return false;
            Rect r = GetPixelAdjustedRect();
            if (r.width <= 0f || r.height <= 0f) return false;
            // The point maps straight across the whole textureRect and ignores type, sprite
            // borders and preserveAspect, all of which Unity's mapping accounts for; the rect's
            // centre, nx = ny = 0.5, reads the centre of the sprite's textureRect.
            float nx = (local.x - r.x) / r.width, ny = (local.y - r.y) / r.height;
            Rect tr = s.textureRect;
            float u = (tr.x + tr.width * nx) / s.texture.width;
            float v = (tr.y + tr.height * ny) / s.texture.height;
            return s.texture.GetPixelBilinear(u, v).a >= m_AlphaHitTestMinimumThreshold;
        }

        // ILayoutElement
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => activeSprite == null ? 0f : activeSprite.rect.width / (pixelsPerUnit > 0f ? pixelsPerUnit : 1f);
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => activeSprite == null ? 0f : activeSprite.rect.height / (pixelsPerUnit > 0f ? pixelsPerUnit : 1f);
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        internal override string DumpInfo()
        {
            var sb = new StringBuilder("Image");
            if (activeSprite != null) sb.Append(" sprite=").Append(activeSprite.name);
            if (m_Type != Type.Simple) sb.Append(" type=").Append(m_Type);
            if (m_Type == Type.Filled && m_FillAmount < 1f) sb.Append(System.FormattableString.Invariant($" fill={m_FillAmount:0.##}"));
            sb.Append(" color=").Append(Hex(color)).Append(TintInfo());
            return sb.ToString();
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        [SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        protected RawImage() { useLegacyMeshGeneration = false; }

        public Texture texture
        {
            get => m_Texture;
            set { if (m_Texture == value && (object)m_Texture == value) return; m_Texture = value; SetVerticesDirty(); SetMaterialDirty(); }
        }
        public Rect uvRect { get => m_UVRect; set { if (m_UVRect == value) return; m_UVRect = value; SetVerticesDirty(); } }
        public override Texture mainTexture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                if (material != null && material.mainTexture != null) return material.mainTexture;
                return Texture2D.whiteTexture;
            }
        }

        public override void SetNativeSize()
        {
            var tex = mainTexture;
            if (tex == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(tex.width * m_UVRect.width, tex.height * m_UVRect.height);
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            Rect uv = m_UVRect;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(uv.xMin, uv.yMin));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(uv.xMin, uv.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(uv.xMax, uv.yMax));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(uv.xMax, uv.yMin));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        internal override string DumpInfo()
        {
            var sb = new StringBuilder("RawImage");
            if (m_Texture != null) sb.Append(" texture=").Append(string.IsNullOrEmpty(m_Texture.name) ? $"({m_Texture.width}x{m_Texture.height})" : m_Texture.name);
            if (m_UVRect != new Rect(0f, 0f, 1f, 1f)) sb.Append(System.FormattableString.Invariant($" uv=({m_UVRect.x:0.###},{m_UVRect.y:0.###},{m_UVRect.width:0.###},{m_UVRect.height:0.###})"));
            sb.Append(" color=").Append(Hex(color)).Append(TintInfo());
            return sb.ToString();
        }
    }

    /// <summary>The legacy UI text: plain data; preferred size from a fixed per-character width (0.5 of the font size).</summary>
    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] int m_FontSize = 14;
        [SerializeField] float m_LineSpacing = 1f;

        /// <summary>
        /// Text keeps the Graphic's OnPopulateMesh, so it draws a plain quad in its colour over the
        /// rect, whereas Unity's Text builds glyph quads from its font.
        /// </summary>
        protected Text() { useLegacyMeshGeneration = false; }

        public virtual string text
        {
            get => m_Text;
            set { value ??= ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); SetLayoutDirty(); }
        }
        public int fontSize { get => m_FontSize; set { m_FontSize = value; SetVerticesDirty(); } }
        public override Texture mainTexture => Texture2D.whiteTexture;

        string[] Lines() => (m_Text ?? "").Replace("\r", "").Split('\n');

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth
        {
            get { int n = 0; foreach (var l in Lines()) n = Mathf.Max(n, l.Length); return n * m_FontSize * 0.5f; }
        }
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        /// <summary>
        /// This stub formula stands in for Unity's font-based measurement: "a\nb" at fontSize 14
        /// and lineSpacing 1 gives 2 × 14 × 1.15 = 32.2.
        /// </summary>
        public virtual float preferredHeight => Lines().Length * m_FontSize * 1.15f * m_LineSpacing;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        internal override string DumpInfo()
        {
            string t = (m_Text ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"");
            return "Text text=\"" + t + "\" color=" + Hex(color) + TintInfo();
        }
    }
}

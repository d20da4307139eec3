// Stand-in for the Unity UI package (Graphic, MaskableGraphic): written for this project, not Unity's code.
// Also IMeshModifier, IMaterialModifier, ICanvasElement.
// Nothing is drawn. SetVerticesDirty marks the graphic; the next Canvas.ForceUpdateCanvases() or the start of the
// next frame runs OnPopulateMesh and then every enabled IMeshModifier (BaseMeshEffect.ModifyMesh) on the object,
// like Unity's canvas rebuild, and keeps the result in the CanvasRenderer's mesh.
// CrossFadeColor/CrossFadeAlpha (the Selectable tint) take effect at once on the CanvasRenderer colour, as Unity's
// tween would at its end; Graphic.color itself is unchanged. The scene dump shows that tint when it is not white.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);
        void ModifyMesh(VertexHelper verts);
    }

    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        static Material s_DefaultUI;
        static readonly HashSet<Graphic> s_Dirty = new HashSet<Graphic>();

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        [SerializeField] Vector4 m_RaycastPadding;

        bool m_VertsDirty = true;
        bool m_MaterialDirty = true;
        Mesh m_Mesh;

        protected bool useLegacyMeshGeneration { get; set; } = true;

        protected Graphic() { }

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null) s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
                return s_DefaultUI;
            }
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); }
        }
        public virtual Texture mainTexture => Texture2D.whiteTexture;

        public virtual Color color
        {
            get => m_Color;
            set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); }
        }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public Vector4 raycastPadding { get => m_RaycastPadding; set => m_RaycastPadding = value; }

        public RectTransform rectTransform
        {
            get
            {
                if (gameObject == null) return null;
                if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
                return transform as RectTransform;
            }
        }

        /// <summary>The nearest enabled Canvas on this object or a parent.</summary>
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    foreach (var c in t.gameObject.components)
                        if (c is Canvas cv && !cv.destroyed && cv.enabled) return cv;
                return null;
            }
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        /// <summary>
        /// Each graphic here keeps its own mesh, whereas Unity's workerMesh is one static mesh
        /// shared by all graphics, so CanvasRenderer.SetMesh in UpdateGeometry receives a
        /// per-graphic instance.
        /// </summary>
        protected Mesh workerMesh => m_Mesh ??= new Mesh { name = "Shared UI Mesh" };

        // ---------------------------------------------------------------- dirtiness
        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }
        /// <summary>
        /// This is empty in this stub, so no graphic change ever triggers a layout rebuild; Unity's
        /// Graphic marks the RectTransform for a layout rebuild here.
        /// </summary>
        public virtual void SetLayoutDirty() { }
        public virtual void SetVerticesDirty() { m_VertsDirty = true; s_Dirty.Add(this); }
        public virtual void SetMaterialDirty() { m_MaterialDirty = true; s_Dirty.Add(this); }

        protected override void OnEnable()
        {
            if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>();
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            s_Dirty.Remove(this);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            if (gameObject.activeInHierarchy) SetVerticesDirty();
        }

        /// <summary>Rebuilds the meshes of the graphics marked dirty (Canvas.ForceUpdateCanvases and each frame).</summary>
        internal static void RebuildDirty()
        {
            if (s_Dirty.Count == 0) return;
            var list = new List<Graphic>(s_Dirty);
            s_Dirty.Clear();
            foreach (var g in list)
            {
                if (g == null || !g.isActiveAndEnabled || g.canvas == null) continue;
                try
                {
                    g.Rebuild(CanvasUpdate.PreRender);
                }
                catch (System.Exception ex) { Engine.Report(ex); }
            }
        }

        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            if (m_VertsDirty) { UpdateGeometry(); m_VertsDirty = false; }
            if (m_MaterialDirty) { UpdateMaterial(); m_MaterialDirty = false; }
        }

        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        /// <summary>
        /// This is empty in this stub, so the CanvasRenderer never receives the material or
        /// mainTexture, and SetMaterialDirty only leads to this flag being cleared at the next
        /// rebuild; Unity pushes both to the CanvasRenderer here.
        /// </summary>
        protected virtual void UpdateMaterial() { }

        protected virtual void UpdateGeometry()
        {
            var vh = new VertexHelper();
            if (rectTransform != null && rectTransform.rect.width >= 0 && rectTransform.rect.height >= 0) OnPopulateMesh(vh);
            else vh.Clear();
            foreach (var c in gameObject.components.ToArray())
                if (c is IMeshModifier m && !c.destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled)) m.ModifyMesh(vh);
            vh.FillMesh(workerMesh);
            canvasRenderer.SetMesh(workerMesh);
        }

        /// <summary>The default mesh: one quad over the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector4(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector4(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector4(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector4(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public virtual void SetNativeSize() { }

        // ---------------------------------------------------------------- raycast
        /// <summary>
        /// The filters on the way up (ICanvasRaycastFilter: this graphic, masks, canvas groups with their
        /// blocksRaycasts and ignoreParentGroups) accept the point; stops above a Canvas with overrideSorting.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool ignoreParentGroups = false;
            for (var t = transform; t != null;)
            {
                bool continueTraversal = true;
                foreach (var c in t.gameObject.components.ToArray())
                {
                    if (c.destroyed) continue;
                    if (c is Canvas cv && cv.enabled && cv.overrideSorting) continueTraversal = false;
                    if (!(c is ICanvasRaycastFilter filter)) continue;
                    if (c is Behaviour b && !b.enabled) continue;
                    if (c is CanvasGroup group)
                    {
                        if (ignoreParentGroups) continue;
                        if (group.ignoreParentGroups) ignoreParentGroups = true;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                t = continueTraversal ? t.parent : null;
            }
            return true;
        }

        /// <summary>
        /// This always returns the raw rect, whereas Unity snaps it to whole pixels through
        /// RectTransformUtility.PixelAdjustRect when the canvas has pixelPerfect on and is not in
        /// world space.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);

        // ---------------------------------------------------------------- tint (immediate)
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) =>
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            var r = canvasRenderer;
            Color current = r.GetColor();
            Color target = targetColor;
            if (!useRGB) target = new Color(current.r, current.g, current.b, targetColor.a);
            if (!useAlpha) target.a = current.a;
            r.SetColor(target);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) =>
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);

        protected static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGBA(c);

        /// <summary>" tint=#.." when the CanvasRenderer colour (the Selectable tint) is not white.</summary>
        internal string TintInfo()
        {
            var r = GetComponent<CanvasRenderer>();
            return r != null && r.GetColor() != Color.white ? " tint=" + Hex(r.GetColor()) : "";
        }
    }

    public abstract class MaskableGraphic : Graphic, IMaterialModifier
    {
        protected MaskableGraphic() { }

        /// <summary>
        /// This returns the material unchanged, whereas Unity's MaskableGraphic substitutes a
        /// stencil material when the graphic sits under a Mask, so masking never shows up in the
        /// material here.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }
}

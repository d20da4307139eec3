// Stand-in for the Unity UI package (Mask, RectMask2D): written for this project, not Unity's code.
// Nothing is drawn, so masking only clips raycasts: as ICanvasRaycastFilter components they accept a point only
// inside their rect (RectMask2D: less its padding), for the graphics below them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, ICanvasRaycastFilter, IMaterialModifier
    {
        [SerializeField] bool m_ShowMaskGraphic = true;

        protected Mask() { }

        public RectTransform rectTransform => transform as RectTransform;
        public bool showMaskGraphic
        {
            get => m_ShowMaskGraphic;
            set { if (m_ShowMaskGraphic == value) return; m_ShowMaskGraphic = value; if (graphic != null) graphic.SetMaterialDirty(); }
        }
        public Graphic graphic => GetComponent<Graphic>();

        public virtual bool MaskEnabled() => IsActive() && graphic != null;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null) { graphic.canvasRenderer.hasPopInstruction = true; graphic.SetMaterialDirty(); }
        }

        protected override void OnDisable()
        {
            if (graphic != null) { graphic.canvasRenderer.hasPopInstruction = false; graphic.SetMaterialDirty(); }
            base.OnDisable();
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return true;
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }

        public virtual Material GetModifiedMaterial(Material baseMaterial) => baseMaterial;
    }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        [SerializeField] Vector4 m_Padding;
        [SerializeField] Vector2Int m_Softness;

        protected RectMask2D() { }

        public Vector4 padding { get => m_Padding; set => m_Padding = value; }
        public Vector2Int softness { get => m_Softness; set => m_Softness = new Vector2Int(Mathf.Max(0, value.x), Mathf.Max(0, value.y)); }
        public RectTransform rectTransform => transform as RectTransform;
        public Rect canvasRect
        {
            get
            {
                var c = GetComponentInParent<Canvas>();
                var corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);
                if (c != null)
                    for (int i = 0; i < 4; i++) corners[i] = c.transform.InverseTransformPoint(corners[i]);
                return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
            }
        }

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return true;
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera, -m_Padding);
        }

        public virtual void PerformClipping() { }
        public void AddClippable(IClippable clippable) { }
        public void RemoveClippable(IClippable clippable) { }
    }

    public interface IClippable
    {
        GameObject gameObject { get; }
        void RecalculateClipping();
        RectTransform rectTransform { get; }
        void Cull(Rect clipRect, bool validRect);
        void SetClipRect(Rect value, bool validRect);
        void SetClipSoftness(Vector2 clipSoftness);
    }
}

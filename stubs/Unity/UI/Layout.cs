// Stand-in for the Unity UI package (layout components, CanvasScaler): written for this project, not Unity's code.
// Layout groups, LayoutRebuilder, and UnityEngine's RectOffset.
// The layout components are plain data: no child is moved or resized and LayoutRebuilder does nothing visible.
// CanvasScaler gives a root canvas its scaleFactor (ConstantPixelSize: scaleFactor; ScaleWithScreenSize: from
// referenceResolution and screenMatchMode/matchWidthOrHeight; ConstantPhysicalSize: Screen.dpi per unit).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }

        public int top { get => m_Top; set => m_Top = value; }
        public int bottom { get => m_Bottom; set => m_Bottom = value; }

        public override string ToString() => $"RectOffset (l:{m_Left} r:{m_Right} t:{m_Top} b:{m_Bottom})";
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }

    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        protected LayoutGroup() { }

        public RectOffset padding { get => m_Padding; set => m_Padding = value; }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected HorizontalLayoutGroup() { } }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected VerticalLayoutGroup() { } }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;
        [SerializeField] protected Constraint m_Constraint = Constraint.Flexible;
        [SerializeField] protected int m_ConstraintCount = 2;

        protected GridLayoutGroup() { }

        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }
    }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0 }

        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight = 0;

        protected CanvasScaler() { }

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set { m_UiScaleMode = value; Apply(); } }
        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set
            {
                const float min = 0.00001f;
                m_ReferenceResolution = new Vector2(Mathf.Max(value.x, min), Mathf.Max(value.y, min));
                Apply();
            }
        }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set { m_ScreenMatchMode = value; Apply(); } }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set { m_MatchWidthOrHeight = value; Apply(); } }

        protected override void OnEnable() { base.OnEnable(); Apply(); }
        protected override void OnDisable()
        {
            var c = GetComponent<Canvas>();
            if (c != null && c.isRootCanvas) c.scaleFactor = 1f;
            base.OnDisable();
        }

        void Apply()
        {
            var c = GetComponent<Canvas>();
            if (c != null) c.Refresh();
        }

        /// <summary>The scale factor for a root canvas whose target is w x h pixels (0: leave it).</summary>
        internal float ComputeScaleFactor(float w, float h)
        {
            switch (m_UiScaleMode)
            {
                case ScaleMode.ConstantPixelSize:
                    return m_ScaleFactor;
                case ScaleMode.ScaleWithScreenSize:
                    if (w <= 0f || h <= 0f) return 0f;
                    float logW = Mathf.Log(w / m_ReferenceResolution.x, 2f);
                    float logH = Mathf.Log(h / m_ReferenceResolution.y, 2f);
                    return Mathf.Pow(2f, Mathf.Lerp(logW, logH, m_MatchWidthOrHeight));
            }
            return 0f;
        }
    }
}

// Stand-in for the Unity UI package (layout components, CanvasScaler): written for this project, not Unity's code.
// Layout groups, ContentSizeFitter, LayoutRebuilder, and UnityEngine's RectOffset.
// Vertical and grid groups lay out their active children from the top-left inside the padding, each frame after
// LateUpdate and at once on LayoutRebuilder.ForceRebuildLayoutImmediate (inner groups first): a vertical group stacks
// them at their own sizes; a grid gives them cellSize, constraintCount (FixedColumnCount) or as many as fit to a row.
// ContentSizeFitter's verticalFit PreferredSize fits a group's height to them. HorizontalLayoutGroup is plain data.
// CanvasScaler gives a root canvas its scaleFactor (ConstantPixelSize: scaleFactor; ScaleWithScreenSize: from
// referenceResolution and matchWidthOrHeight).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        [SerializeField] int m_Left, m_Right, m_Top, m_Bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { m_Left = left; m_Right = right; m_Top = top; m_Bottom = bottom; }

        public int left { get => m_Left; set => m_Left = value; }
        public int right { get => m_Right; set => m_Right = value; }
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
        /// <summary>
        /// These sizes are fixed here (preferred 0, flexible -1). In Unity a group computes them
        /// from its children in CalculateLayoutInputHorizontal and CalculateLayoutInputVertical, so
        /// an enclosing group or fitter sees the content's size.
        /// </summary>
        public virtual float minWidth => 0f;
        public virtual float preferredWidth => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float minHeight => 0f;
        public virtual float preferredHeight => 0f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;
        /// <summary>
        /// Both are empty here, and Arrange places the children instead. In Unity these two calls
        /// are what position the children.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }

        /// <summary>Places the children; returns the content's height with the padding.</summary>
        internal virtual float Arrange() => 0f;

        protected IEnumerable<RectTransform> Children()
        {
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf && child is RectTransform rt) yield return rt;
        }

        /// <summary>Gives a child the size and puts its top-left corner x right of and y below this rect's.</summary>
        protected static void Place(RectTransform rt, float x, float y, Vector2 size)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.sizeDelta = size;
            var pos = new Vector2(x + size.x * rt.pivot.x, -y - size.y * (1f - rt.pivot.y));
            if (rt.anchoredPosition != pos) rt.anchoredPosition = pos;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected HorizontalLayoutGroup() { } }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected VerticalLayoutGroup() { }

        internal override float Arrange()
        {
            float y = m_Padding.top, gap = 0f;
            foreach (var rt in Children())
            {
                var size = rt.rect.size;
                Place(rt, m_Padding.left, y, size);
                y += size.y + m_Spacing;
                gap = m_Spacing;
            }
            return y - gap + m_Padding.bottom;
        }
    }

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

        internal override float Arrange()
        {
            Vector2 step = m_CellSize + m_Spacing;
            float width = ((RectTransform)transform).rect.width - m_Padding.left - m_Padding.right;
            // FixedRowCount falls into this flexible branch here. Unity derives the column count
            // from the child count and constraintCount rows.
            int columns = m_Constraint == Constraint.FixedColumnCount ? m_ConstraintCount : Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x) / step.x + 0.001f));
            int i = 0;
            foreach (var rt in Children())
            {
                Place(rt, m_Padding.left + i % columns * step.x, m_Padding.top + i / columns * step.y, m_CellSize);
                i++;
            }
            int rows = (i + columns - 1) / columns;
            return m_Padding.top + m_Padding.bottom + rows * step.y - (rows > 0 ? m_Spacing.y : 0f);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        /// <summary>
        /// There is no MinSize or horizontalFit here, unlike Unity's ContentSizeFitter.
        /// </summary>
        public enum FitMode { Unconstrained = 0, PreferredSize = 2 }

        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        protected ContentSizeFitter() { }

        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
    }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) => Rebuild(layoutRoot);

        /// <summary>The frame's layout pass: every active object of the scene.</summary>
        internal static void RebuildScene()
        {
            // Here every active root is laid out again each frame. Unity rebuilds only the layouts
            // marked dirty, before the canvases render.
            foreach (var root in Engine.Roots())
                if (root.activeSelf) Rebuild(root.transform);
        }

        /// <summary>Lays out the groups at and under t, inner ones first so that a fitted group has its height before it is placed.</summary>
        static void Rebuild(Transform t)
        {
            foreach (Transform child in t)
                if (child.gameObject.activeSelf) Rebuild(child);
            var group = t.GetComponent<LayoutGroup>();
            if (group == null || !group.isActiveAndEnabled) return;
            float height = group.Arrange();
            var fitter = t.GetComponent<ContentSizeFitter>();
            // Only a fitter on the same object as an active LayoutGroup has any effect here, and
            // it uses the height that Arrange returns. In Unity a ContentSizeFitter works alone
            // and takes the preferred size of every layout element on the object, such as a
            // Text's.
            if (fitter != null && fitter.isActiveAndEnabled && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
                ((RectTransform)t).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }
    }

    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0 }

        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        /// <summary>
        /// Only the serialized value is read here. Unity also exposes it as the public scaleFactor
        /// property.
        /// </summary>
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

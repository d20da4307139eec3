// Stand-in for the Unity UI package (ScrollRect, Scrollbar): written for this project, not Unity's code.
// ScrollRect: the wheel (IScrollHandler, scrollDelta * scrollSensitivity, up shows what is above) and a left drag
// move content's anchoredPosition; with Clamped or Elastic movement the content is kept covering the viewport
// (no elastic spring, no inertia). normalizedPosition reads and sets the position as in Unity. Linked scrollbars
// follow the content in LateUpdate, when onValueChanged also fires, and move it when they change.
// Scrollbar: value 0..1 (stepped by numberOfSteps), size, handle placed by anchors; a left press or drag on its
// rect sets the value from the pointer.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_HorizontalScrollbar;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        Vector2 m_PointerStartLocalCursor;
        Vector2 m_ContentStartPosition;
        bool m_Dragging;
        Vector2 m_PrevPosition = new Vector2(float.NaN, float.NaN);
        Bounds m_ContentBounds, m_ViewBounds;
        Scrollbar m_ListenedH, m_ListenedV;

        protected ScrollRect() { }

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

        RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        protected override void OnEnable()
        {
            base.OnEnable();
            Listen();
        }

        protected override void OnDisable()
        {
            Unlisten();
            m_Dragging = false;
            base.OnDisable();
        }

        void Listen()
        {
            Unlisten();
            if (!isActiveAndEnabled) return;
            m_ListenedH = m_HorizontalScrollbar;
            m_ListenedV = m_VerticalScrollbar;
            if (m_ListenedH != null) m_ListenedH.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            if (m_ListenedV != null) m_ListenedV.onValueChanged.AddListener(SetVerticalNormalizedPosition);
        }

        void Unlisten()
        {
            if (m_ListenedH != null) m_ListenedH.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            if (m_ListenedV != null) m_ListenedV.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_ListenedH = m_ListenedV = null;
        }

        public override bool IsActive() => base.IsActive() && m_Content != null;

        // ---------------------------------------------------------------- bounds
        protected void UpdateBounds()
        {
            var view = viewRect;
            if (view == null) return;
            Rect vr = view.rect;
            m_ViewBounds = new Bounds(vr.center, vr.size);
            if (m_Content == null) { m_ContentBounds = new Bounds(); return; }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            var toLocal = view.worldToLocalMatrix;
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (var c in corners)
            {
                var p = toLocal.MultiplyPoint3x4(c);
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            var b = new Bounds(min, Vector3.zero);
            b.Encapsulate(max);
            // a content smaller than the view counts as the view's size, placed by the content's pivot
            Vector3 size = b.size, center = b.center;
            Vector2 pivot = m_Content.pivot;
            Vector3 excess = m_ViewBounds.size - size;
            if (excess.x > 0f) { center.x -= excess.x * (pivot.x - 0.5f); size.x = m_ViewBounds.size.x; }
            if (excess.y > 0f) { center.y -= excess.y * (pivot.y - 0.5f); size.y = m_ViewBounds.size.y; }
            m_ContentBounds = new Bounds(center, size);
        }

        Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            Vector2 min = m_ContentBounds.min, max = m_ContentBounds.max;
            if (m_Horizontal)
            {
                min.x += delta.x; max.x += delta.x;
                if (min.x > m_ViewBounds.min.x) offset.x = m_ViewBounds.min.x - min.x;
                else if (max.x < m_ViewBounds.max.x) offset.x = m_ViewBounds.max.x - max.x;
            }
            if (m_Vertical)
            {
                min.y += delta.y; max.y += delta.y;
                if (max.y < m_ViewBounds.max.y) offset.y = m_ViewBounds.max.y - max.y;
                else if (min.y > m_ViewBounds.min.y) offset.y = m_ViewBounds.min.y - min.y;
            }
            return offset;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position != m_Content.anchoredPosition)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        void MoveTo(Vector2 position)
        {
            UpdateBounds();
            position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        // ---------------------------------------------------------------- normalized position
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float cs = m_ContentBounds.size[axis], vs = m_ViewBounds.size[axis];
            if (cs <= vs || Mathf.Approximately(cs, vs))
                return m_ViewBounds.min[axis] > m_ContentBounds.min[axis] ? 1f : 0f;
            return (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / (cs - vs);
        }

        void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);
        void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            UpdateBounds();
            float hidden = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            float contentMin = m_ViewBounds.min[axis] - value * hidden;
            float newPos = m_Content.anchoredPosition[axis] + contentMin - m_ContentBounds.min[axis];
            Vector2 p = m_Content.anchoredPosition;
            if (Mathf.Abs(p[axis] - newPos) > 0.01f)
            {
                p[axis] = newPos;
                m_Content.anchoredPosition = p;
                UpdateBounds();
            }
        }

        // ---------------------------------------------------------------- events
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive()) return;
            UpdateBounds();
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (m_Horizontal && !m_Vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            MoveTo(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            UpdateBounds();
            m_PointerStartLocalCursor = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out m_PointerStartLocalCursor);
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            MoveTo(m_ContentStartPosition + (local - m_PointerStartLocalCursor));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            Vector2 pos = m_Content.anchoredPosition;
            if (pos == m_PrevPosition) return;
            m_PrevPosition = pos;
            Vector2 normalized = normalizedPosition;
            float hs = m_ContentBounds.size.x > 0f ? Mathf.Clamp01(m_ViewBounds.size.x / m_ContentBounds.size.x) : 1f;
            float vs = m_ContentBounds.size.y > 0f ? Mathf.Clamp01(m_ViewBounds.size.y / m_ContentBounds.size.y) : 1f;
            if (m_HorizontalScrollbar != null) { m_HorizontalScrollbar.size = hs; m_HorizontalScrollbar.SetValueWithoutNotify(normalized.x); }
            if (m_VerticalScrollbar != null) { m_VerticalScrollbar.size = vs; m_VerticalScrollbar.SetValueWithoutNotify(normalized.y); }
            m_OnValueChanged.Invoke(normalized);
        }
    }

    public class Scrollbar : Selectable, IBeginDragHandler, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] int m_NumberOfSteps;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        Vector2 m_Offset;

        protected Scrollbar() { }

        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            set => Set(value);
        }
        public float size { get => m_Size; set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
        public ScrollEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        int axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1;
        bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        void Set(float input, bool sendCallback = true)
        {
            float old = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (old == value) return;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }

        void UpdateVisuals()
        {
            if (m_HandleRect == null) return;
            Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
            float movement = Mathf.Clamp01(value) * (1f - m_Size);
            if (reverseValue) { anchorMin[axis] = 1f - movement - m_Size; anchorMax[axis] = 1f - movement; }
            else { anchorMin[axis] = movement; anchorMax[axis] = movement + m_Size; }
            m_HandleRect.anchorMin = anchorMin;
            m_HandleRect.anchorMax = anchorMax;
        }

        RectTransform ContainerRect() => m_HandleRect != null && m_HandleRect.parent is RectTransform p ? p : transform as RectTransform;

        void UpdateDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            var container = ContainerRect();
            if (container == null) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(container, eventData.position, eventData.pressEventCamera, out Vector2 local)) return;
            float parentSize = container.rect.size[axis];
            float remaining = parentSize * (1f - m_Size);
            if (remaining <= 0f) return;
            float handleCenter = (local - container.rect.position - m_Offset)[axis];
            float v = (handleCenter - parentSize * m_Size * 0.5f) / remaining;
            value = reverseValue ? 1f - v : v;
        }

        bool MayDrag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData) || m_HandleRect == null) return;
            m_Offset = Vector2.zero;
            if (RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.enterEventCamera) &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, eventData.pointerPressRaycast.screenPosition, eventData.pressEventCamera, out Vector2 local))
                m_Offset = local - m_HandleRect.rect.center;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            if (m_HandleRect == null || !RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, eventData.position, eventData.enterEventCamera))
            {
                m_Offset = Vector2.zero;
                UpdateDrag(eventData);
            }
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;

        internal override string DumpInfo() => System.FormattableString.Invariant($"Scrollbar value={value:0.###}") + StateInfo();
    }
}

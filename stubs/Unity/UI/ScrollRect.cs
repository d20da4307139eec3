// Stand-in for the Unity UI package (ScrollRect): written for this project, not Unity's code.
// ScrollRect: the wheel (IScrollHandler, scrollDelta * scrollSensitivity, up shows what is above) and a left drag
// move content's anchoredPosition; with Clamped or Elastic movement the content is kept covering the viewport
// (no elastic spring, no inertia).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] RectTransform m_Viewport;

        Vector2 m_PointerStartLocalCursor;
        Vector2 m_ContentStartPosition;
        bool m_Dragging;
        Bounds m_ContentBounds, m_ViewBounds;

        protected ScrollRect() { }

        /// <summary>
        /// Only content, horizontal and viewport have properties here. Unity also has vertical,
        /// movementType and scrollSensitivity, which here come only from serialized data.
        /// </summary>
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

        RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        protected override void OnDisable()
        {
            m_Dragging = false;
            base.OnDisable();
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
            // Elastic is clamped here exactly like Clamped. In Unity, Elastic lets a drag pull the
            // content past the view with resistance and springs it back, and a wheel scroll is not
            // clamped at all.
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

        /// <summary>
        /// The body is empty here. Unity uses this call on a left press to zero the scroll
        /// velocity.
        /// </summary>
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
    }
}

// Stand-in for the Unity UI package (Slider): written for this project, not Unity's code.
// value is clamped to minValue..maxValue (and rounded when wholeNumbers); onValueChanged fires on a change (not
// from SetValueWithoutNotify). fillRect and handleRect are moved with their anchors like Unity's. A left press on
// the slider (outside the handle) and a drag set the value from the pointer position along the handle's parent
// rect (else the fill's parent, else the slider's own rect); a press on the handle keeps the grab offset.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Slider, this stub does not override OnMove, so arrow-key or gamepad moves
    /// never step the value here; Unity's Slider steps it along the slider's axis.
    /// </summary>
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] RectTransform m_FillRect;
        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        Vector2 m_Offset = Vector2.zero;

        protected Slider() { }

        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get => m_Direction; set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get => m_MinValue; set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); UpdateVisuals(); } }
        public float maxValue { get => m_MaxValue; set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); UpdateVisuals(); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); UpdateVisuals(); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        Axis axis => m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? Axis.Horizontal : Axis.Vertical;
        bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            if (IsActive()) UpdateVisuals();
        }

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers) v = Mathf.Round(v);
            return v;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue) return;
            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(newValue);
        }

        void UpdateVisuals()
        {
            int a = (int)axis;
            float nv = normalizedValue;
            if (m_FillRect != null)
            {
                Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
                var fillImage = m_FillRect.GetComponent<Image>();
                if (fillImage != null && fillImage.type == Image.Type.Filled) fillImage.fillAmount = nv;
                else if (reverseValue) anchorMin[a] = 1f - nv;
                else anchorMax[a] = nv;
                m_FillRect.anchorMin = anchorMin;
                m_FillRect.anchorMax = anchorMax;
            }
            if (m_HandleRect != null)
            {
                Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one;
                anchorMin[a] = anchorMax[a] = reverseValue ? 1f - nv : nv;
                m_HandleRect.anchorMin = anchorMin;
                m_HandleRect.anchorMax = anchorMax;
            }
        }

        /// <summary>
        /// When neither the handle nor the fill has a RectTransform parent, this stub measures the
        /// pointer against the slider's own rect. In that case Unity's Slider ignores presses and
        /// drags and leaves the value unchanged.
        /// </summary>
        RectTransform ClickRect()
        {
            if (m_HandleRect != null && m_HandleRect.parent is RectTransform h) return h;
            if (m_FillRect != null && m_FillRect.parent is RectTransform f) return f;
            return transform as RectTransform;
        }

        void UpdateDrag(PointerEventData eventData, Camera cam)
        {
            var clickRect = ClickRect();
            int a = (int)axis;
            if (clickRect == null || clickRect.rect.size[a] <= 0f) return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(clickRect, eventData.position, cam, out Vector2 local)) return;
            local -= clickRect.rect.position;
            float val = Mathf.Clamp01((local - m_Offset)[a] / clickRect.rect.size[a]);
            normalizedValue = reverseValue ? 1f - val : val;
        }

        bool MayDrag(PointerEventData eventData) => IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left;

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            base.OnPointerDown(eventData);
            m_Offset = Vector2.zero;
            Vector2 pressPoint = eventData.pointerPressRaycast.screenPosition;
            if (m_HandleRect != null && m_HandleRect.parent is RectTransform &&
                RectTransformUtility.RectangleContainsScreenPoint(m_HandleRect, pressPoint, eventData.enterEventCamera))
            {
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(m_HandleRect, pressPoint, eventData.pressEventCamera, out Vector2 localMousePos))
                    m_Offset = localMousePos;
            }
            else UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            UpdateDrag(eventData, eventData.pressEventCamera);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => eventData.useDragThreshold = false;

        internal override string DumpInfo() => System.FormattableString.Invariant($"Slider value={value:0.###}") + StateInfo();
    }
}

// Stand-in for the Unity UI package (EventSystem): written for this project, not Unity's code.
// EventSystem.current is the first enabled EventSystem. In its Update (run before other scripts) it sends
// IUpdateSelectedHandler to the selected object and processes the mouse like Unity's StandaloneInputModule:
// the topmost raycast-target Graphic under Input.mousePosition (see UnityEngine.UI.GraphicRaycaster for the
// raycast and its order) gets enter/exit along the hierarchy, down/up/click, potential/begin/drag/end drag,
// drop and scroll, for the left, right and middle buttons. No keyboard navigation, no submit/cancel.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(-1000)]
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s.destroyed);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set
            {
                // An EventSystem that is not in the list is ignored without a message, unlike
                // Unity, which logs an error for an unknown EventSystem.
                int i = s_Systems.IndexOf(value);
                if (i <= 0) return;
                s_Systems.RemoveAt(i);
                s_Systems.Insert(0, value);
            }
        }

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] int m_DragThreshold = 10;

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;
        PointerEventData[] m_Pointers;
        const float DoubleClickTime = 0.3f;

        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        protected EventSystem() { }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this)) s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            if (m_Pointers != null)
                foreach (var p in m_Pointers) PointerExitAndEnter(p, null);
            m_Pointers = null;
            s_Systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && m_CurrentSelected == null) SetSelectedGameObject(m_FirstSelected);
        }

        // ------------------------------------------------------------ selection
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected && (object)selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        // ------------------------------------------------------------ raycasts
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Only graphics can be hit, through GraphicRaycaster with no camera. Unity instead
            // asks every active raycaster, physics raycasters included, and sorts all their hits
            // together.
            UnityEngine.UI.GraphicRaycaster.RaycastAllGraphics(eventData.position, null, raycastResults);
        }

        // ------------------------------------------------------------ the frame
        protected virtual void Update()
        {
            if (current != this) return;
            if (m_CurrentSelected != null)
                ExecuteEvents.Execute(m_CurrentSelected, new BaseEventData(this), ExecuteEvents.updateSelectedHandler);
            ProcessMouse();
        }

        void ProcessMouse()
        {
            Vector2 pos = Input.mousePosition;
            if (m_Pointers == null)
            {
                m_Pointers = new PointerEventData[3];
                for (int b = 0; b < 3; b++)
                    m_Pointers[b] = new PointerEventData(this) { pointerId = -1 - b, button = (PointerEventData.InputButton)b, position = pos };
            }
            var left = m_Pointers[0];
            var results = new List<RaycastResult>();
            UnityEngine.UI.GraphicRaycaster.RaycastAllGraphics(pos, null, results);
            RaycastResult hit = results.Count > 0 ? results[0] : default;
            for (int b = 0; b < 3; b++)
            {
                var p = m_Pointers[b];
                p.Reset();
                p.delta = pos - p.position;
                p.position = pos;
                p.scrollDelta = b == 0 ? Input.mouseScrollDelta : Vector2.zero;
                p.button = (PointerEventData.InputButton)b;
                p.pointerCurrentRaycast = hit;
                if (b > 0) p.pointerEnter = left.pointerEnter;
            }

            ProcessPress(left, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            PointerExitAndEnter(left, hit.gameObject);
            ProcessDrag(left);
            for (int b = 1; b < 3; b++)
            {
                ProcessPress(m_Pointers[b], Input.GetMouseButtonDown(b), Input.GetMouseButtonUp(b));
                ProcessDrag(m_Pointers[b]);
            }
            if (left.IsScrolling())
            {
                var scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(hit.gameObject);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, left, ExecuteEvents.scrollHandler);
            }
        }

        void ProcessPress(PointerEventData data, bool pressed, bool released)
        {
            var over = data.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;

                // pressing anything that is not the selected object (or a child of it) deselects it
                if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != m_CurrentSelected)
                    SetSelectedGameObject(null, data);

                var newPressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
                var newClick = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (newPressed == null) newPressed = newClick;

                float time = Time.unscaledTime;
                if (newPressed != null && newPressed == data.lastPress && time - data.clickTime < DoubleClickTime) data.clickCount++;
                else data.clickCount = 1;
                data.clickTime = time;

                data.pointerPress = newPressed;
                data.rawPointerPress = over;
                data.pointerClick = newClick;
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
                if (data.pointerDrag != null)
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
            }
            if (released)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (data.pointerClick != null && data.pointerClick == clickHandler && data.eligibleForClick)
                    ExecuteEvents.Execute(data.pointerClick, data, ExecuteEvents.pointerClickHandler);
                if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);

                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
                data.pointerClick = null;

                if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                data.dragging = false;
                data.pointerDrag = null;
            }
        }

        void ProcessDrag(PointerEventData data)
        {
            // The cursor lock state is not checked here, unlike Unity's pointer input module,
            // which skips drag processing entirely while the cursor is locked.
            if (data.pointerDrag == null || !data.IsPointerMoving()) return;
            if (!data.dragging)
            {
                float threshold = m_DragThreshold;
                if (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= threshold * threshold)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                }
            }
            if (!data.dragging) return;
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        // exit from the old target up to the common parent, enter from the new target up to it
        static void PointerExitAndEnter(PointerEventData data, GameObject target)
        {
            if (target == null || data.pointerEnter == null)
            {
                foreach (var h in data.hovered.ToArray()) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Clear();
                if (target == null) { data.pointerEnter = null; return; }
            }
            if (data.pointerEnter == target) return;

            GameObject common = null;
            if (data.pointerEnter != null)
                for (var t = target.transform; t != null && common == null; t = t.parent)
                    if (data.pointerEnter.transform.IsChildOf(t)) common = t.gameObject;

            if (data.pointerEnter != null)
            {
                for (var t = data.pointerEnter.transform; t != null && t.gameObject != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                }
            }
            data.pointerEnter = target;
            var entered = new List<GameObject>();
            for (var t = target.transform; t != null && t.gameObject != common; t = t.parent) entered.Add(t.gameObject);
            foreach (var go in entered)
            {
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerEnterHandler);
                if (!data.hovered.Contains(go)) data.hovered.Add(go);
            }
        }

        public override string ToString() => "EventSystem selected=" + (m_CurrentSelected != null ? m_CurrentSelected.name : "none");
    }
}

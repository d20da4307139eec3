// Stand-in for the Unity UI package (BaseEventData, PointerEventData, RaycastResult): written for this project, not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        /// <summary>
        /// This body is empty and the class has no Use method or used flag, unlike Unity, where Use
        /// marks the event as used and Reset clears that mark again.
        /// </summary>
        public virtual void Reset() { }
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system argument is dropped and nothing keeps it, unlike Unity, where
        /// BaseEventData stores it and reads currentInputModule and selectedObject through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        /// <summary>
        /// Properties keep their C# defaults here, so pointerId starts at 0 and useDragThreshold at
        /// false. Unity's constructor sets pointerId to -1 and useDragThreshold to true.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerClick { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }

        public Camera enterEventCamera => pointerCurrentRaycast.eventCamera;
        public Camera pressEventCamera => pointerPressRaycast.eventCamera;

        /// <summary>The object that received the press; setting it remembers the previous one as lastPress.</summary>
        public GameObject pointerPress
        {
            get => m_PointerPress;
            set
            {
                if (m_PointerPress == value) return;
                lastPress = m_PointerPress;
                m_PointerPress = value;
            }
        }
        GameObject m_PointerPress;

        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;

        public override string ToString() =>
            $"<b>Position</b>: {position}\n<b>delta</b>: {delta}\n<b>eligibleForClick</b>: {eligibleForClick}\n" +
            $"<b>pointerEnter</b>: {pointerEnter}\n<b>pointerPress</b>: {pointerPress}\n<b>pointerDrag</b>: {pointerDrag}\n" +
            $"<b>dragging</b>: {dragging}\n<b>button</b>: {button}\n<b>Current Raycast:</b> {pointerCurrentRaycast}";
    }

    public struct RaycastResult
    {
        GameObject m_GameObject;
        public GameObject gameObject { get => m_GameObject; set => m_GameObject = value; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        // the camera the hit was seen through (null for a screen space overlay canvas)
        internal Camera eventCamera;

        /// <summary>True when something was hit (the stand-in does not require a raycaster module).</summary>
        public bool isValid => m_GameObject != null;

        public override string ToString() =>
            isValid ? $"Name: {m_GameObject}\nmodule: {module}\ndistance: {distance}\nindex: {index}\ndepth: {depth}\nworldPosition: {worldPosition}\nscreenPosition: {screenPosition}\nsortingOrder: {sortingOrder}" : "";
    }
}

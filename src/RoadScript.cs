/*
 * A placed road piece that is selected by a left click, dragged on the grid and deleted with the
 * Delete key, with each move and deletion recorded for undo. Selection is shared with
 * objectSelectManager: a click makes this object the selected one and shows its transform box.
 * Update deselects the piece once another object takes the selection, and a left click on the pen
 * canvas also deselects it. A drag stores the state before the drag in prevRoadState, moves the
 * piece by the cursor's offset from the press point and records the move when it ends.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RoadScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    // The "before" snapshot (saveRoadData) for the next recordRoadEditAction.
    public string prevRoadState;
    public string code;
    public RoadTool.RoadShape shape;
    public Toolbar.RoadStyle style;
    public TransformBoxHandler TransformBox;

    private UIServiceHub app;
    private PenCanvas canvas;
    private bool selected, dragging;
    private Vector3 dragStartMouse, dragStartPosition;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    private void Start()
    {
        canvas = app.penCanvas;
        // Subscribed in Start, after Awake has found app. OnDestroy unsubscribes, so the canvas
        // event does not call a destroyed piece.
        canvas.OnPenCanvasLeftClickEvent += Deselect;
    }

    private void OnDestroy()
    {
        if (canvas != null) canvas.OnPenCanvasLeftClickEvent -= Deselect;
    }

    public void SetPiece(RoadTool.RoadShape roadShape, Toolbar.RoadStyle roadStyle, Sprite sprite)
    {
        shape = roadShape;
        style = roadStyle;
        GetComponent<Image>().sprite = sprite;
    }

    // Delete removes the piece only while it is the only one selected.
    private void Update()
    {
        if (!selected) return;
        if (app.objectSelectManager.Selected != gameObject) Deselect();
        else if (Input.GetKeyDown(KeyCode.Delete) && app.selectionManager.Selected.Count <= 1) DeleteRoad();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Right clicks, the click that ends a drag and clicks in edit mode are ignored.
        if (eventData.button != PointerEventData.InputButton.Left || eventData.dragging || app.interfaceManager.IsEditing) return;
        // Other selections are cleared first, so only this piece ends up selected.
        app.menuManager.DeselectAllObjects();
        app.shapeTool.DeselectShapes(null);
        app.objectSelectManager.Selected = gameObject;
        selected = true;
        TransformBox.gameObject.SetActive(true);
    }

    private void Deselect()
    {
        if (!selected) return;
        selected = false;
        TransformBox.gameObject.SetActive(false);
        if (app.objectSelectManager.Selected == gameObject) app.objectSelectManager.Selected = null;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left || app.interfaceManager.IsEditing) return;
        dragging = true;
        // Measured from the press, not from where the drag threshold was passed.
        dragStartMouse = Camera.main.ScreenToWorldPoint(eventData.pressPosition);
        dragStartMouse.z = 0f;
        dragStartPosition = transform.position;
        prevRoadState = saveRoadData();
        // OnEndDrag clears this mark only while it still holds this piece.
        app.panScript.InteractingObj = gameObject;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!dragging) return;
        // New position = start position + (cursor − press point), then snapped. E.g. a piece at
        // (10, 5) pressed at (12, 6), with the cursor now at (15, 6), goes to (13, 5) before
        // snapping.
        transform.position = app.gridManager.SnapToGrid(dragStartPosition + app.gridManager.GetMouseWorldPos(true) - dragStartMouse, true);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging) return;
        dragging = false;
        if (app.panScript.InteractingObj == gameObject) app.panScript.InteractingObj = null;
        recordRoadEditAction("[Road] Move");
    }

    public string saveRoadData()
    {
        // Only the z angle is kept for rotation, and sizeDelta for size; BuildRoad restores the
        // same three values through Place.
        var rect = (RectTransform)transform;
        return JsonUtility.ToJson(new RoadData
        {
            code = code,
            shape = shape,
            style = style,
            position = rect.localPosition,
            rotation = rect.localEulerAngles.z,
            size = rect.sizeDelta
        });
    }

    // The position is in the parent's space.
    [Serializable]
    public class RoadData
    {
        public string code;
        public RoadTool.RoadShape shape;
        public Toolbar.RoadStyle style;
        public Vector3 position;
        public float rotation;
        public Vector2 size;
    }

    // Nothing without a snapshot or a change; the snapshot then moves on to the current data.
    public void recordRoadEditAction(string label)
    {
        prevRoadState = ActionManager.RecordEdit(prevRoadState, saveRoadData(),
            string.IsNullOrEmpty(label) ? "[Road] Edit" : label, gameObject.tag);
    }

    public void DeleteRoad()
    {
        if (ActionManager.Instance != null)
        {
            ActionManager.Instance.AddAction("[Road] Delete Road", ActionManager.ActionType.Delete,
                saveRoadData(), gameObject.tag);
        }
        ActionManager.MarkUnsaved();
        Destroy(gameObject);
    }
}

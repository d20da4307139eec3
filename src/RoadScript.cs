using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A placed road piece ("Road"): a tile of one shape and surface style. A click selects it and
/// shows its transform box (resize and rotate), a drag moves it on the grid, Delete removes it;
/// each change records an undo snapshot of its save data.
/// </summary>
public class RoadScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>"Before" snapshot (saveRoadData) for the next recordRoadEditAction.</summary>
    public string prevRoadState;
    public string code;
    public RoadTool.RoadShape shape;
    public Toolbar.RoadStyle style;
    /// <summary>The piece's transform handles, shown while it is selected.</summary>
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
        canvas.OnPenCanvasLeftClickEvent += Deselect;
    }

    private void OnDestroy()
    {
        if (canvas != null) canvas.OnPenCanvasLeftClickEvent -= Deselect;
    }

    /// <summary>Makes this tile the given shape and style, with that sprite.</summary>
    public void SetPiece(RoadTool.RoadShape roadShape, Toolbar.RoadStyle roadStyle, Sprite sprite)
    {
        shape = roadShape;
        style = roadStyle;
        GetComponent<Image>().sprite = sprite;
    }

    /// <summary>Another selection deselects the piece; Delete removes it while it is the only one selected.</summary>
    private void Update()
    {
        if (!selected) return;
        if (app.objectSelectManager.Selected != gameObject) Deselect();
        else if (Input.GetKeyDown(KeyCode.Delete) && app.selectionManager.Selected.Count <= 1) DeleteRoad();
    }

    /// <summary>A click selects the piece alone and shows its transform box.</summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left || eventData.dragging || app.interfaceManager.IsEditing) return;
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
        app.panScript.InteractingObj = gameObject;
    }

    /// <summary>The piece follows the mouse, snapped to the grid.</summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (!dragging) return;
        transform.position = app.gridManager.SnapToGrid(dragStartPosition + app.gridManager.GetMouseWorldPos(true) - dragStartMouse, true);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging) return;
        dragging = false;
        if (app.panScript.InteractingObj == gameObject) app.panScript.InteractingObj = null;
        recordRoadEditAction("[Road] Move");
    }

    /// <summary>The road piece as JSON (used for undo snapshots and the drawing file).</summary>
    public string saveRoadData()
    {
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

    /// <summary>The save data of a road piece; the position is in its parent's space.</summary>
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

    /// <summary>
    /// Records an Edit from prevRoadState to the current data; nothing without a snapshot or when
    /// nothing changed. The snapshot then moves forward to the current data.
    /// </summary>
    public void recordRoadEditAction(string label)
    {
        prevRoadState = ActionManager.RecordEdit(prevRoadState, saveRoadData(),
            string.IsNullOrEmpty(label) ? "[Road] Edit" : label, gameObject.tag);
    }

    /// <summary>Deletes the road piece after recording a Delete action with its data.</summary>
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

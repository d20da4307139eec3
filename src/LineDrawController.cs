/*
 * Edits a free-drawn line made of point objects under it. Add mode appends a point at each canvas
 * click. RedrawLine turns the points into the renderer's curve, and RebuildLineButtons lays a
 * button along every straight segment for selecting and moving. The style setters change the
 * renderer directly and mark the drawing unsaved. Undo works by JSON snapshots: prevLineShapeData
 * holds the state before an edit, and RecordEditAction turns it and the current state into an edit
 * action. After the points change, call UpdateLRButtons, because AddPoint does not redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The renderer works in the line's local space, so the line follows a pan. A button along each
// segment selects the line on a click and moves it on a drag.
public class LineDrawController : MonoBehaviour
{
    // Saved in the drawing file and in undo snapshots; positions are local.
    [Serializable]
    public class LineShapeData
    {
        public string code;
        public string objTag;
        public Vector3 position;
        public List<Vector3> points = new List<Vector3>();
        public List<bool> curvePoints = new List<bool>();
        public bool islooped;
        public bool splineMode;
        public Color colour;
        public float width;
        public string lineType;
        public bool lineVisible;
        public int sortingOrder;
    }


    [Header("Identity")]
    public string code;
    public int sortingOrder;

    [Header("Geometry")]
    public List<GameObject> Points = new List<GameObject>();
    public LineRenderer lr;
    public bool islooped;
    // Curve points bend as Catmull-Rom splines instead of Bezier curves.
    public bool splineMode;
    public int curveSmoothness = 10;
    public bool addMode;
    public GameObject PointPrefab;
    /// <summary>
    /// Rebuilt from scratch by RebuildLineButtons, one button per segment in segment order.
    /// </summary>
    [SerializeField] private List<GameObject> lineButtons = new List<GameObject>();

    [Header("Segment buttons")]
    public Color buttonHighlight = new Color(0.16f, 0.46f, 0.84f, 0.35f);
    /// <summary>
    /// Buttons are never thinner than this, so a hairline stays clickable.
    /// </summary>
    public float minButtonWidth = 6f;

    [Header("Style")]
    public Color currentColor = Color.black;
    public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;
    [SerializeField] private string currentLineType = "Default";

    // The "before" snapshot (SaveLineShapeData) for the next RecordEditAction.
    [Header("Undo")]
    public string prevLineShapeData;

    private UIServiceHub app;
    /// <summary>
    /// Whether the buttons show their highlight; rebuilt buttons take this state over.
    /// </summary>
    private bool selected;
    /// <summary>
    /// Tracks whether add mode has already been entered, so Update runs its start and end steps
    /// once per change of addMode.
    /// </summary>
    private bool adding;
    /// <summary>
    /// Set only for a left-button drag outside draw mode; read by the drag and end-drag handlers.
    /// </summary>
    private bool moving;
    private Vector3 grabOffset;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (lr == null) lr = GetComponent<LineRenderer>();
    }

    private void Update()
    {
        // When add mode is switched off from outside, the preview and cursor are still torn down.
        if (!addMode)
        {
            if (adding) EndAddMode();
            return;
        }
        // First frame of add mode: the add cursor is set once.
        if (!adding)
        {
            adding = true;
            app.cursor.SetGridCursor(CursorManager.Mode.Add, 100, true, true, CursorManager.FollowMode.Snapped);
        }

        // The preview is redrawn every frame from the points and the cursor.
        LineCurveManager.GeneratePreviewLine(Points, true, app.cursor, app.shapeTool.previewLine, splineMode,
            curveSmoothness, true, IsCurve);
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
        {
            addMode = false;
            EndAddMode();
            return;
        }
        if (!app.shapeTool.CanvasClicked) return;

        // Each click appends one point at the mouse world position. The renderer and buttons are
        // rebuilt at once with no delay, and the change is recorded as an edit.
        AddPoint(app.gridManager.GetMouseWorldPos(false, true), splineMode);
        UpdateLRButtons(0f);
        SetAllPoints(true);
        RecordEditAction("[Line] Add Point");
    }

    private void EndAddMode()
    {
        adding = false;
        // Empties the shared preview line.
        app.shapeTool.previewLine.positionCount = 0;
        app.cursor.Default();
    }

    public static bool IsCurve(GameObject point)
    {
        LinePointScript script = point.GetComponent<LinePointScript>();
        // Points without a LinePointScript count as straight.
        return script != null && script.IsCurvePoint;
    }

    // The renderer is not redrawn.
    public LinePointScript AddPoint(Vector3 worldPosition, bool curve)
    {
        GameObject go = Instantiate(PointPrefab, transform);
        // Named by its index before it is added, so the first point is Point_0.
        go.name = "Point_" + Points.Count;
        go.transform.position = worldPosition;
        LinePointScript point = go.GetComponent<LinePointScript>();
        point.linedrawscript = this;
        point.IsCurvePoint = curve;
        // Always appended to the end of the line.
        Points.Add(go);
        return point;
    }

    public string GenerateRandomCode(string prefix, int length) => ShapeScript.RandomCode(prefix, length);

    public void ApplySorting(int order)
    {
        sortingOrder = order;
        if (lr != null) lr.sortingOrder = order;
    }

    // ====================== Style ======================

    public void SetColFromHex(string hex)
    {
        if (!ColorUtility.TryParseHtmlString(hex, out Color colour))
        {
            Debug.LogWarning($"[LineDrawController] Invalid colour '{hex}'.");
            return;
        }
        currentColor = colour;
        ApplyColour();
    }

    public void SetOpacity(float opacity)
    {
        // Only the alpha changes, and it is clamped: 1.5 becomes 1 and -0.2 becomes 0.
        currentColor.a = Mathf.Clamp01(opacity);
        ApplyColour();
    }

    private void ApplyColour()
    {
        if (lr != null)
        {
            lr.startColor = currentColor;
            lr.endColor = currentColor;
        }
        // Colour changes mark the drawing unsaved but record no undo step by themselves.
        ActionManager.MarkUnsaved();
    }

    public void SetOutlineThickness(float thickness)
    {
        if (lr != null)
        {
            // The width lives only on the renderer; SaveLineShapeData reads it back from there.
            lr.startWidth = thickness;
            lr.endWidth = thickness;
        }
        ActionManager.MarkUnsaved();
    }

    // "Default", "Dashed" or "Dotted".
    public string GetLineType()
    {
        return currentLineType;
    }

    public void SetLineType(string lineType)
    {
        Material material;
        switch (lineType)
        {
            case "Default": material = DefaultLine; break;
            case "Dashed": material = DashedLine; break;
            case "Dotted": material = DottedLine; break;
            // An unknown name changes nothing: the material, the colour and the stored type are
            // all kept.
            default:
                Debug.LogWarning($"[LineDrawController] Unknown line type '{lineType}'.");
                return;
        }

        // The stored name changes even when the matching material is unassigned; in that case the
        // current material stays.
        currentLineType = lineType;
        if (lr != null)
        {
            lr.enabled = true;
            if (material != null) lr.material = material;
            // The colours are set again after the material swap.
            lr.startColor = currentColor;
            lr.endColor = currentColor;
        }
        ActionManager.MarkUnsaved();
    }

    // ====================== Points and buttons ======================

    public void SetAllPoints(bool visible)
    {
        foreach (GameObject point in Points)
        {
            if (point != null) point.SetActive(visible);
        }
    }

    // Hidden buttons stay clickable, so a deselected line can be selected again.
    public void SetAllButtons(bool visible)
    {
        foreach (GameObject button in lineButtons)
        {
            if (button != null) button.GetComponent<Image>().color = visible ? buttonHighlight : Color.clear;
        }
    }

    // Call after cloning or loading, and when the points change.
    public void RebuildLineButtons()
    {
        foreach (GameObject button in lineButtons)
        {
            // Destroy takes effect at the end of the frame; the list is cleared now so no old
            // button is reused.
            if (button != null) Destroy(button);
        }
        lineButtons.Clear();

        // A looped line with three or more points gets a closing segment from the last point back
        // to the first through the modulo. Four points give four segments when looped and three
        // when open. With no points the count is -1 and nothing is built.
        int segments = islooped && Points.Count >= 3 ? Points.Count : Points.Count - 1;
        float width = Mathf.Max(lr != null ? lr.startWidth : 0f, minButtonWidth);
        for (int i = 0; i < segments; i++)
        {
            // The buttons follow the straight lines between control points, not the curve the
            // renderer draws.
            Vector3 a = transform.InverseTransformPoint(Points[i].transform.position);
            Vector3 b = transform.InverseTransformPoint(Points[(i + 1) % Points.Count].transform.position);
            var go = new GameObject("Segment_" + i, typeof(RectTransform), typeof(Image), typeof(EventTrigger));
            var rect = (RectTransform)go.transform;
            rect.SetParent(transform, false);
            // Moved to the front of the sibling order, so the points are drawn over the buttons
            // and receive the pointer first.
            rect.SetAsFirstSibling();
            rect.localPosition = (a + b) * 0.5f;
            // Sized to the segment's length by the line width, but never below minButtonWidth: a
            // width of 2 gives 6.
            rect.sizeDelta = new Vector2((b - a).magnitude, width);
            rect.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg);
            go.GetComponent<Image>().color = selected ? buttonHighlight : Color.clear;

            var trigger = go.GetComponent<EventTrigger>();
            AddTrigger(trigger, EventTriggerType.PointerClick, OnButtonClick);
            AddTrigger(trigger, EventTriggerType.BeginDrag, OnButtonBeginDrag);
            // While moving, the whole line follows the pointer, offset by where it was grabbed.
            AddTrigger(trigger, EventTriggerType.Drag, d => { if (moving) transform.position = app.shapeTool.MovePosition(grabOffset); });
            AddTrigger(trigger, EventTriggerType.EndDrag, OnButtonEndDrag);
            lineButtons.Add(go);
        }
    }

    private static void AddTrigger(EventTrigger trigger, EventTriggerType type, UnityEngine.Events.UnityAction<BaseEventData> call)
    {
        var entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(call);
        trigger.triggers.Add(entry);
    }

    public void setFirstButtonSelected()
    {
        Select(true);
    }

    public void UpdateLRButtons(float delay)
    {
        // Coroutines cannot run on an inactive object, so an inactive line is redrawn at once.
        if (delay > 0f && isActiveAndEnabled)
        {
            StartCoroutine(RedrawAfter(delay));
            return;
        }
        RedrawLine();
        RebuildLineButtons();
    }

    private IEnumerator RedrawAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        RedrawLine();
        RebuildLineButtons();
    }

    public void RedrawLine()
    {
        // The curve positions come back in world space and are turned into the line's local space
        // for the renderer.
        List<Vector3> positions = LineCurveManager.ProcessCurveLogic(Points, islooped, splineMode, curveSmoothness, IsCurve);
        lr.positionCount = positions.Count;
        for (int i = 0; i < positions.Count; i++)
            lr.SetPosition(i, transform.InverseTransformPoint(positions[i]));
    }

    // ====================== Selection and moving ======================

    public void Select(bool openEditor)
    {
        app.shapeTool.SelectObject(gameObject);
        selected = true;
        SetAllPoints(true);
        SetAllButtons(true);
        if (openEditor && app.ShapeEditor != null) app.ShapeEditor.SendShape(gameObject);
    }

    public void Deselect()
    {
        // Unity reports a destroyed component as null, so a call after destruction does nothing.
        if (this == null) return;
        selected = false;
        // The shared selection is cleared only if it still holds this line.
        if (app.objectSelectManager != null && app.objectSelectManager.Selected == gameObject) app.objectSelectManager.Selected = null;
        foreach (GameObject point in Points)
        {
            if (point != null) point.GetComponent<LinePointScript>().SetHighlight(false);
        }
        SetAllPoints(false);
        SetAllButtons(false);
        GameObject shown = app.ShapeEditor != null ? app.ShapeEditor.CurrentShape : null;
        // The editor is hidden when it shows this line or one of its children, such as a point.
        if (shown != null && (shown == gameObject || shown.transform.parent == transform)) app.ShapeEditor.HideShapeEditor();
    }

    private void OnButtonClick(BaseEventData data)
    {
        var pointer = (PointerEventData)data;
        // Right or middle clicks, the click that ends a drag, and clicks in draw mode do not
        // select.
        if (pointer.button != PointerEventData.InputButton.Left || pointer.dragging || app.shapeTool.DrawMode) return;
        Select(true);
    }

    private void OnButtonBeginDrag(BaseEventData data)
    {
        var pointer = (PointerEventData)data;
        moving = pointer.button == PointerEventData.InputButton.Left && !app.shapeTool.DrawMode;
        if (!moving) return;
        // A snapshot is taken before the move, so the end of the drag records the whole move as
        // one edit.
        prevLineShapeData = SaveLineShapeData();
        grabOffset = app.shapeTool.BeginMove(gameObject, pointer.pressPosition);
        if (app.ShapeEditor != null) app.ShapeEditor.HideShapeEditor();
    }

    private void OnButtonEndDrag(BaseEventData data)
    {
        if (!moving) return;
        moving = false;
        app.shapeTool.EndMove(gameObject);
        RecordEditAction("[Line] Move");
    }

    // ====================== Save data and undo ======================

    public string SaveLineShapeData()
    {
        var data = new LineShapeData
        {
            code = code,
            objTag = gameObject.tag,
            position = transform.localPosition,
            islooped = islooped,
            splineMode = splineMode,
            colour = currentColor,
            width = lr.startWidth,
            lineType = currentLineType,
            lineVisible = lr.enabled,
            sortingOrder = sortingOrder
        };
        foreach (GameObject point in Points)
        {
            // Point positions are local to the line, and curvePoints runs parallel to them by
            // index.
            data.points.Add(point.transform.localPosition);
            data.curvePoints.Add(IsCurve(point));
        }
        return JsonUtility.ToJson(data);
    }

    public void setupLineCreateAction()
    {
        // Without an action manager nothing is recorded, and the drawing is not marked unsaved
        // either.
        if (ActionManager.Instance == null) return;
        ActionManager.Instance.AddAction("[Line] Created", ActionManager.ActionType.Create,
            SaveLineShapeData(), gameObject.tag);
        ActionManager.MarkUnsaved();
    }

    // Nothing without a snapshot or a change; the snapshot then moves on to the current data.
    public void RecordEditAction(string label = null)
    {
        prevLineShapeData = ActionManager.RecordEdit(prevLineShapeData, SaveLineShapeData(),
            string.IsNullOrEmpty(label) ? "[Line] Edit" : label, gameObject.tag);
    }

    public void handleDelete()
    {
        if (ActionManager.Instance != null)
        {
            // Recorded before the destroy, so the snapshot still reads the line and its points.
            ActionManager.Instance.AddAction("[Line] Delete Line", ActionManager.ActionType.Delete,
                SaveLineShapeData(), gameObject.tag);
        }
        ActionManager.MarkUnsaved();
        Destroy(gameObject);
    }
}

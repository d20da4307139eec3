/*
 * Lets the user select, move, delete and inspect a chamber marker on the canvas, and separately
 * drag its linked point inside an optional area. A chamber drag starts in OnBeginDrag and follows
 * the mouse in both Update and OnDrag. It ends through EndDragInternal, called from OnEndDrag or
 * from a left-button release seen in Update; the Dragging guard turns whichever call comes second
 * into a no-op. A drag that really moved the marker is recorded as an undoable Move action holding
 * the old and new local positions. All shared services are reached through the UIServiceHub found
 * in Start, so its canvas references must be bound before a drag begins.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AcoScript : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    /// <summary>
    /// Hub located once in Start; every grid, cursor, help-text and pan call goes through it.
    /// </summary>
    UIServiceHub app;
    RectTransform recttransform;
    [Header("")]
    public GameObject transformBox;
    [Header("TransformScript")]
    public TransformBoxHandler transfromHandler;
    [Header("")]
    public ChamberProperties Point;
    [Header("graphic")]
    public UnityEngine.UI.Image graphic;

    [Header("")]
    public bool selected = false;
    public bool hovering;
    public bool Dragging = false;
    /// <summary>
    /// Local position captured when a drag starts and compared when it ends to decide whether an
    /// undo entry is written.
    /// </summary>
    Vector3 PreviousPosition;
    /// <summary>
    /// True only between PointBeginDrag and PointEndDrag; LateUpdate moves the point only while it
    /// is set.
    /// </summary>
    bool pointDragging = false;
    /// <summary>
    /// Point position minus mouse position at grab time, added back each frame so the point keeps
    /// its grab offset instead of jumping to the cursor.
    /// </summary>
    Vector3 pointOffset;
    RectTransform pointRect;
    RectTransform areaRectTransform;
    Rect pointBounds;
    Rect areaBounds;
    Vector3 mousePos;

    /// <summary>
    /// Optional; when assigned, the dragged point's position is clamped to this object's rectangle.
    /// </summary>
    public GameObject PointArea;

    // Start is called before the first frame update
    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        recttransform = GetComponent<RectTransform>();
        // The transform box stays hidden until Select shows it.
        transformBox.SetActive(false);
        PreviousPosition = transform.localPosition;
        // Falls back to a TransformBoxHandler on a child when none is assigned in the inspector.
        if (transfromHandler == null)
        {
            transfromHandler = GetComponentInChildren<TransformBoxHandler>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Delete acts only on a selected marker: the chamber's selection flag is cleared before it
        // is deleted, and then this marker object is destroyed.
        if (Input.GetKeyDown(KeyCode.Delete) && selected == true)
        {
            Point.isSelected = false;
            Point.DeleteChamber(true);
            Destroy(gameObject);
        }

        if (Dragging)
        {
            // Without a grid manager the raw camera conversion is used; z is zeroed so the marker
            // stays on the canvas plane.
            Vector3 mouseWorldPos = (app.gridManager != null)
      ? app.gridManager.GetMouseWorldPos(false, true)
      : Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouseWorldPos.z = 0f;
            transform.position = mouseWorldPos;
        }

        // Second way to end a drag, on left-button release.
        if (Dragging && Input.GetMouseButtonUp(0))
        {
            EndDragInternal(); // defined below, used by BOTH paths
        }
    }

    public void OnBeginDrag(PointerEventData e)
    {
        // Check if the current mode is Select
        if (app.selectionManager.currentMode != SelectionManager.Mode.Select) { return; } // Exit if not in Select mode
        // Dragging is also blocked while the shape tool is in draw mode or the toolbar's edit
        // prompt is open.
        if (app.shapeTool.DrawMode || app.tb.EditPrompt.activeSelf) { return; } // ← block if editing

        PreviousPosition = transform.localPosition;
        StartDragInternal();
    }

    public void OnDrag(PointerEventData e)
    {
        // Same mouse-follow as Update; nothing moves until StartDragInternal has set Dragging.
        if (Dragging)
        {
            Vector3 mouseWorldPos = (app.gridManager != null)
              ? app.gridManager.GetMouseWorldPos(false, true)
              : Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouseWorldPos.z = 0f;
            transform.position = mouseWorldPos;
        }
    }

    public void OnEndDrag(PointerEventData e)
    {
        EndDragInternal(); // defined below, used by BOTH paths
    }

    private void StartDragInternal()
    {
        // Square snapping and a snapped grid cursor are active only for the drag; EndDragInternal
        // restores the default snap mode and cursor.
        app.gridManager.SnapToSquareMode();
        app.cursor.SetGridCursor(CursorManager.Mode.None, 100f, true, true,
                         CursorManager.FollowMode.Snapped);

        // Claims the pan script's interacting object; EndDragInternal releases it only if it still
        // points at this object.
        app.panScript.InteractingObj = gameObject;
        PreviousPosition = transform.localPosition;


        // The selected box's handler is disabled for the drag and re-enabled in EndDragInternal.
        var boxHandler = Point.selectedBox?.GetComponent<TransformBoxHandler>();
        if (boxHandler != null) { boxHandler.enabled = false; }
        Dragging = true;
        // A centred pivot makes the position taken from the mouse place the marker's centre under
        // the cursor.
        recttransform.pivot = new Vector2(0.5f, 0.5f);
        app.helpText.ClearHelpTexts(true);
        // Overlays are cleared here and rebuilt by PopulateOverlays when the drag ends.
        Point.ClearOverlays();
        // Transform handler is hidden so it does not overlap with the interaction
        // and any visuals that may misinterprete the chamber / linestate
        transfromHandler?.gameObject.SetActive(false);
    }

    private void EndDragInternal()
    {
        // Makes repeated calls harmless, because both the Update release check and OnEndDrag can
        // reach this method.
        if (!Dragging) { return; }

        if (app.panScript.InteractingObj == gameObject) { app.panScript.InteractingObj = null; }

        Dragging = false;
        var boxHandler = Point.selectedBox?.GetComponent<TransformBoxHandler>();
        if (boxHandler != null) boxHandler.enabled = true;
        recttransform.pivot = new Vector2(0.5f, 0.5f);
        app.cursor.Default();
        app.gridManager.DefaultSnapMode();

        Point.PopulateOverlays();

        // ───────────────────────────────────────────────────────────────
        // UNDO / REDO TRACKING  –  record only if the move was real
        // ───────────────────────────────────────────────────────────────
        Vector3 newLocalPos = transform.localPosition;
        // The threshold is on the squared distance, so moves shorter than about 0.0316 units are
        // not recorded; for example a move of (0.02, 0.02) gives 0.0008 and is skipped.
        if ((PreviousPosition - newLocalPos).sqrMagnitude > 0.001f && Point != null)
        {
            // Payload
            var payload = new ActionManager.MovePayload
            {
                objectCode = Point.code,     // unique ID of the point
                prevPosition = PreviousPosition,
                newPosition = newLocalPos
            };

            // Record the action
            ActionManager.Instance.AddAction(
                "Move Chamber",                  // visible label in your Undo stack, context menu, etc.
                ActionManager.ActionType.Move,   // enum
                JsonUtility.ToJson(payload),   // serialised data for Undo / Redo
                "Aco"                // convenient source tag
            );
        }
    }


    public void OnPointerEnter(PointerEventData e)
    {
        hovering = true;
        // The select/move hint is added only when the marker is neither selected nor being
        // dragged.
        if (selected == false && Dragging == false)
        {
            app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Select] / [Move]"));
        }
    }

    public void OnPointerExit(PointerEventData e)
    {
        // Leaving the marker during a drag keeps hovering set and leaves the help text in place.
        if (Dragging) return;
        hovering = false;
        if (selected == false)
        {
            app.helpText.ClearHelpTexts(true);
        }
    }

    public void OnPointerClick(PointerEventData e)
    {
        // Clicks received while Dragging is set are ignored.
        if (Dragging)
        {
            return;
        }

        // Left click selects; right click opens the properties panel for this marker's chamber.
        if (e.button == PointerEventData.InputButton.Left)
        {
            Select();
        }

        if (e.button == PointerEventData.InputButton.Right)
        {
            app.chamberPropertiesManager.InitChamberProperties(Point);
        }
    }

    public void Select()
    {
        if (Dragging) return;
        // Selecting claims the pan script's interacting object, which Deselect releases only if it
        // still points here.
        app.panScript.InteractingObj = gameObject;
        selected = true;
        transformBox.SetActive(true);
        app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.DeleteKey, "[Delete Aco]"));
        Point.ChamberSelect();
    }

    public void Deselect()
    {
        // Calling Deselect on an unselected marker does nothing.
        if (!selected) { return; }
        // Check if InteractingObj is currently this object
        if (app.panScript.InteractingObj == gameObject)
        {
            app.panScript.InteractingObj = null;
        }

        transformBox.SetActive(false);
        selected = false;
        app.helpText.ClearHelpTexts(true);

    }

    void LateUpdate()
    {
        if (pointDragging)
        {
            // The mouse is converted to world space each frame; the stored offset preserves where
            // the point was grabbed.
            mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector3 newpos = mousePos + pointOffset;

            // The clamp uses areaBounds as measured at drag start, so later movement of the area
            // is not reflected during this drag.
            if (areaRectTransform)
            {
                // Clamp the position within the area bounds
                newpos.x = Mathf.Clamp(newpos.x, areaBounds.xMin, areaBounds.xMax);
                newpos.y = Mathf.Clamp(newpos.y, areaBounds.yMin, areaBounds.yMax);
            }

            pointRect.position = newpos;
        }
    }

    public void PointBeginDrag()
    {
        // A point drag cannot start while the whole chamber is being dragged.
        if (Dragging) return;       // chamber being dragged → ignore
        if (!Point) return;
        // The point's RectTransform is fetched once and then cached.
        if (!pointRect)
            pointRect = Point.GetComponent<RectTransform>();

        if (PointArea)
            areaRectTransform = PointArea.GetComponent<RectTransform>();

        // Calculate drag offset
        mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        pointOffset = pointRect.position - mousePos;

        // Calculate bounds in screen space
        CalculatePointBounds();
        // Overlays are cleared for the point drag and rebuilt in PointEndDrag.
        Point.ClearOverlays();
        pointDragging = true;
    }

    public void PointEndDrag()
    {
        // While a chamber drag is active, this returns without clearing pointDragging.
        if (Dragging) return;
        pointDragging = false;
        app.cursor.Default();
        Point.PopulateOverlays();
    }

    public void PointHoverEnter()
    {
        if (Dragging) return;
        app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Move Outfall Point]"));
        Point.ChamberHover();
    }

    public void PointHoverExit()
    {
        if (Dragging) return;
        // The help text is kept when the marker is selected, so its delete hint survives leaving
        // the point.
        if (!selected) { app.helpText.ClearHelpTexts(true); }
        Point.ChamberHoverExit();
    }

    void CalculatePointBounds()
    {
        // Without a cached point RectTransform, both stored bounds keep their previous values.
        if (!pointRect)
            return;

        // Calculate bounds in screen space using the RectTransform's corners
        pointBounds = GetWorldBounds(pointRect);

        // Calculate the area's screen bounds if areaRectTransform is set
        if (areaRectTransform)
            areaBounds = GetWorldBounds(areaRectTransform);
    }

    /// <summary>
    /// Converts the four world corners to screen points with a null camera and returns their
    /// axis-aligned min/max box. For example, corners at (10,20), (10,60), (50,60) and (50,20) give
    /// Rect(10, 20, 40, 40).
    /// </summary>
    Rect GetWorldBounds(RectTransform rectTransform)
    {
        // Get corners of the RectTransform in world space
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // Convert corners to screen space
        Vector2[] screenCorners = new Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            screenCorners[i] = RectTransformUtility.WorldToScreenPoint(null, corners[i]);
        }

        // Calculate min and max values in screen space
        float xMin = Mathf.Min(screenCorners[0].x, screenCorners[1].x, screenCorners[2].x, screenCorners[3].x);
        float yMin = Mathf.Min(screenCorners[0].y, screenCorners[1].y, screenCorners[2].y, screenCorners[3].y);
        float xMax = Mathf.Max(screenCorners[0].x, screenCorners[1].x, screenCorners[2].x, screenCorners[3].x);
        float yMax = Mathf.Max(screenCorners[0].y, screenCorners[1].y, screenCorners[2].y, screenCorners[3].y);

        // Return as screen space rectangle
        return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }
}

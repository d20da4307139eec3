/*
 * Handles selecting, dragging and adding points to the plot held by the LineGenerator on the same
 * object. It reads the mouse in Update instead of using UI pointer events. The local selected flag
 * follows objectSelectManager.Selected and drops as soon as another object becomes selected; a
 * left click on empty canvas outside the plot also deselects it. A drag saves prevPlotData when it
 * starts and sets the pan script's InteractingObj so the view does not pan. In add mode MeshClick
 * only arms the add, and the next press on the canvas places the point.
 */
using UnityEngine;

public class MeshClickHandler : MonoBehaviour
{
    public bool islocked;

    private UIServiceHub app;
    private LineGenerator plot;
    private PenCanvas canvas;
    private bool selected, dragging;
    private Vector3 dragStartMouse, dragStartPosition;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        plot = GetComponent<LineGenerator>();
    }

    private void Start()
    {
        canvas = app.penCanvas;
        // The canvas comes from the hub, so subscribing waits for Start; OnDestroy removes the
        // handler again.
        canvas.OnPenCanvasLeftClickEvent += OnCanvasClick;
    }

    private void OnDestroy()
    {
        if (canvas != null) canvas.OnPenCanvasLeftClickEvent -= OnCanvasClick;
    }

    // In add mode any press on the canvas adds a point instead. Other tools, chambers and chamber
    // labels keep the pointer.
    private void Update()
    {
        if (selected && app.objectSelectManager.Selected != gameObject) Deselect();
        if (dragging)
        {
            DragUpdate();
            return;
        }
        // Only presses made this frame while the pointer is over the pen canvas are handled.
        if (!Input.GetMouseButtonDown(0) || !app.penCanvas.ishovering) return;

        if (plot.addMode)
        {
            // addMode is cleared first, so each time add mode is armed exactly one point is added.
            plot.addMode = false;
            // The new point uses the mouse position read with false, while hit-testing and
            // dragging read it with true.
            plot.AddPoint(app.plotTool.PointPrefab, app.gridManager.GetMouseWorldPos(false), true).SetActive(true);
            plot.GenerateMesh();
            plot.RecordEditAction();
            app.cursor.Default();
            return;
        }

        Vector3 mouse = app.gridManager.GetMouseWorldPos(true);
        // The press is left alone while an edit is running, while the plot tool or a drainage node
        // has the pointer, or when it lands outside the plot's shape.
        if (app.interfaceManager.IsEditing || app.plotTool.PlotInteractOverride || app.drainageTool.NodeHovering || !plot.Contains(mouse)) return;

        MeshClick();
        // A locked plot can still be selected but is never dragged.
        if (islocked) return;
        dragging = true;
        dragStartMouse = mouse;
        dragStartPosition = transform.position;
        plot.prevPlotData = plot.SavePlotData();
        // While InteractingObj points here, PanScript neither starts a pan nor keeps one going.
        app.panScript.InteractingObj = gameObject;
    }

    private void DragUpdate()
    {
        if (Input.GetMouseButton(0))
        {
            Vector3 mouse = app.gridManager.GetMouseWorldPos(true);
            // The plot moves by the mouse's offset from the press, so it does not jump to the
            // cursor. Starting at (10,5) with the mouse gone from (0,0) to (3,-2) gives (13,3),
            // which is then snapped to the grid.
            transform.position = app.gridManager.SnapToGrid(dragStartPosition + mouse - dragStartMouse, true);
            return;
        }
        // On release InteractingObj is cleared only if it still points at this plot. The edit is
        // recorded against the snapshot from the press, even when the plot did not move.
        dragging = false;
        if (app.panScript.InteractingObj == gameObject) app.panScript.InteractingObj = null;
        plot.RecordEditAction();
    }

    public void MeshClick()
    {
        if (plot.addMode)
        {
            // The next press on the canvas adds the point (Update).
            plot.prevPlotData = plot.SavePlotData();
            app.cursor.AddMode();
            return;
        }

        // Everything else is deselected before this plot becomes the selection.
        app.menuManager.DeselectAllObjects();
        app.shapeTool.DeselectShapes(null);
        app.objectSelectManager.Selected = gameObject;
        selected = true;
        plot.SetPointsVisible(true);
        app.ShapeEditor.SendShape(gameObject);
        app.plotManager.SetLockPlotOptionVisibility();
    }

    private void OnCanvasClick()
    {
        // Clicks inside the plot, or made while add mode is armed, keep the selection.
        if (plot.addMode || plot.Contains(app.gridManager.GetMouseWorldPos(true))) return;
        Deselect();
    }

    private void Deselect()
    {
        // Returns early when not selected, so repeated calls do nothing.
        if (!selected) return;
        selected = false;
        plot.SetPointsVisible(false);
        if (app.objectSelectManager.Selected == gameObject) app.objectSelectManager.Selected = null;
        if (app.ShapeEditor.CurrentShape == gameObject) app.ShapeEditor.HideShapeEditor();
        app.plotManager.SetLockPlotOptionVisibility();
    }

    public void DeletePlotAction()
    {
        LineGenerator plot = GetComponent<LineGenerator>();
        if (plot != null && ActionManager.Instance != null)
        {
            // The plot's data and tag are saved as a delete action before Destroy, so the entry
            // still has them.
            ActionManager.Instance.AddAction("[Plot] Delete Plot", ActionManager.ActionType.Delete,
                plot.SavePlotData(), gameObject.tag);
        }

        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app != null && app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;

        Destroy(gameObject);
    }
}

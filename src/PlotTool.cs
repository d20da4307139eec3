/*
 * Lets the user draw a plot point by point on the pen canvas. While PlotCreate is set, Update
 * turns a left click into a new point and a right click into removing the last point, and Enter or
 * switching the tool off ends the plot. The first point creates the LineGenerator at the click,
 * and every change rebuilds its mesh. EndPlot either discards a plot of fewer than three points
 * with a prompt, or makes it clickable, hides its points, stores its data and records a create
 * action for undo.
 */
using UnityEngine;

public class PlotTool : MonoBehaviour
{
    /// <summary>
    /// Switched on from outside; Update clears it itself when Enter is pressed.
    /// </summary>
    public bool PlotCreate;
    // Set while another element (e.g. a chamber reference label) owns the pointer, so plots ignore clicks.
    public bool PlotInteractOverride;

    [Header("Prefabs")]
    public GameObject PlotPrefab;
    public GameObject PointPrefab;
    public Transform PlotParent;

    private UIServiceHub app;
    /// <summary>
    /// The plot being drawn; null between plots, so the next click starts a new one.
    /// </summary>
    private LineGenerator currentPlot;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    private void Update()
    {
        if (!PlotCreate)
        {
            // The tool was switched off with a plot still open.
            if (currentPlot != null) EndPlot();
            return;
        }

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (currentPlot != null) EndPlot();
            PlotCreate = false;
            app.interfaceManager.ExitEditMode();
            return;
        }

        // Clicks are read only while the pointer is over the pen canvas.
        if (PlotInteractOverride || !app.penCanvas.ishovering) return;
        if (Input.GetMouseButtonDown(0)) AddPoint(app.gridManager.GetMouseWorldPos(false));
        else if (Input.GetMouseButtonDown(1)) RemoveLastPoint();
    }

    private void AddPoint(Vector3 world)
    {
        if (currentPlot == null)
        {
            currentPlot = Instantiate(PlotPrefab, PlotParent).GetComponent<LineGenerator>();
            currentPlot.transform.position = world;
            currentPlot.code = currentPlot.GenerateRandomCode("Plot", 12);
            currentPlot.sortingOrder = app.sortingManager.GetNextSortingOrder();
            // The plot takes no pointer while it is drawn, so clicks on its points reach the canvas.
            currentPlot.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        currentPlot.AddPoint(PointPrefab, world, false);
        currentPlot.GenerateMesh();
    }

    private void RemoveLastPoint()
    {
        if (currentPlot == null) return;
        GameObject last = currentPlot.Points[currentPlot.Points.Count - 1];
        currentPlot.Points.Remove(last);
        Destroy(last);
        if (currentPlot.Points.Count == 0)
        {
            Destroy(currentPlot.gameObject);
            currentPlot = null;
            return;
        }
        currentPlot.GenerateMesh();
    }

    private void EndPlot()
    {
        // Cleared first, so the next click starts a new plot whichever branch returns.
        LineGenerator plot = currentPlot;
        currentPlot = null;
        if (plot.Points.Count < 3)
        {
            Destroy(plot.gameObject);
            app.prompt.SendPrompt("A plot needs at least 3 points.", true, true);
            return;
        }

        plot.GetComponent<CanvasGroup>().blocksRaycasts = true;
        plot.SetPointsVisible(false);
        plot.GenerateMesh();
        // The saved data is both the plot's prevPlotData baseline for later edits and the create
        // action's payload.
        plot.prevPlotData = plot.SavePlotData();
        if (ActionManager.Instance != null)
            ActionManager.Instance.AddAction("[Plot] Create", ActionManager.ActionType.Create, plot.prevPlotData, plot.tag);
        app.saveManager.hasUnsavedChanges = true;
    }
}

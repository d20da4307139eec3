using UnityEngine;

/// <summary>
/// The plot (boundary polygon) tool of a workspace. While PlotCreate is on, left clicks on the pen
/// canvas place points, right click removes the last one and Enter closes the plot.
/// </summary>
public class PlotTool : MonoBehaviour
{
    /// <summary>Plot creation is active (switched by the Toolbar).</summary>
    public bool PlotCreate;
    /// <summary>Set while another element (e.g. a chamber reference label) owns the pointer, so plots ignore clicks.</summary>
    public bool PlotInteractOverride;

    [Header("Prefabs")]
    public GameObject PlotPrefab;
    public GameObject PointPrefab;
    /// <summary>Parent of the plots.</summary>
    public Transform PlotParent;

    private UIServiceHub app;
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

        if (PlotInteractOverride || !app.penCanvas.ishovering) return;
        if (Input.GetMouseButtonDown(0)) AddPoint(app.gridManager.GetMouseWorldPos(false));
        else if (Input.GetMouseButtonDown(1)) RemoveLastPoint();
    }

    /// <summary>The first point starts a plot there; each point extends the outline.</summary>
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

    /// <summary>
    /// Closes the open plot and records its creation; with fewer than three points it is no
    /// boundary and is dropped with a prompt.
    /// </summary>
    private void EndPlot()
    {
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
        plot.prevPlotData = plot.SavePlotData();
        if (ActionManager.Instance != null)
            ActionManager.Instance.AddAction("[Plot] Create", ActionManager.ActionType.Create, plot.prevPlotData, plot.tag);
        app.saveManager.hasUnsavedChanges = true;
    }
}

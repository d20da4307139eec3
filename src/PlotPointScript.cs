using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A point of a plot (tag "PlotPoint"); its parent holds the plot's LineGenerator. Carries the
/// curve flag the mesh generation reads, opens the style editor on a click, moves with a drag
/// (snapped, with undo) and deletes itself from the plot.
/// </summary>
public class PlotPointScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public LineGenerator linegen;
    /// <summary>The plot outline bends through this point as a Bezier curve instead of a corner.</summary>
    public bool IsCurvePoint;

    private UIServiceHub app;
    private bool dragging;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (linegen == null && transform.parent != null)
            linegen = transform.parent.GetComponent<LineGenerator>();
    }

    /// <summary>Makes the point a curve point; the caller regenerates the mesh.</summary>
    public void SetBezierCurve()
    {
        IsCurvePoint = true;
    }

    /// <summary>Makes the point a plain corner again; the caller regenerates the mesh.</summary>
    public void RemoveBezierCurve()
    {
        IsCurvePoint = false;
    }

    /// <summary>
    /// False when the curve could not be kept on this point: a plot of fewer than three points has
    /// no corner to round, so the flag is cleared again and the editor closes.
    /// </summary>
    public bool setBezierCheck()
    {
        if (linegen != null && linegen.Points.Count >= 3) return true;
        IsCurvePoint = false;
        return false;
    }

    /// <summary>
    /// Removes the point from its plot (with undo) and regenerates the mesh. A plot left with fewer
    /// than three points is no longer a boundary, so the whole plot is deleted instead.
    /// </summary>
    public void DeletePoint()
    {
        if (linegen.Points.Count <= 3)
        {
            linegen.GetComponent<MeshClickHandler>().DeletePlotAction();
            return;
        }
        linegen.prevPlotData = linegen.SavePlotData();
        linegen.Points.Remove(gameObject);
        Destroy(gameObject);
        linegen.GenerateMeshWithDelay();
        linegen.RecordEditAction();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left || eventData.dragging) return;
        if (app.interfaceManager.IsEditing) return;
        app.ShapeEditor.SendShape(gameObject);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left || app.interfaceManager.IsEditing) return;
        dragging = true;
        linegen.prevPlotData = linegen.SavePlotData();
        app.panScript.InteractingObj = gameObject;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!dragging) return;
        transform.position = app.gridManager.GetMouseWorldPos(false);
        linegen.GenerateMesh();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging) return;
        dragging = false;
        if (app.panScript.InteractingObj == gameObject) app.panScript.InteractingObj = null;
        linegen.RecordEditAction();
    }
}

using UnityEngine;
using UnityEngine.EventSystems;

// Its parent holds the plot's LineGenerator.
public class PlotPointScript : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public LineGenerator linegen;
    public bool IsCurvePoint;

    private UIServiceHub app;
    private bool dragging;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (linegen == null && transform.parent != null)
            linegen = transform.parent.GetComponent<LineGenerator>();
    }

    // This and RemoveBezierCurve leave regenerating the mesh to the caller.
    public void SetBezierCurve()
    {
        IsCurvePoint = true;
    }

    public void RemoveBezierCurve()
    {
        IsCurvePoint = false;
    }

    // A plot of fewer than three points has no corner to round: the flag is cleared and false closes the editor.
    public bool setBezierCheck()
    {
        if (linegen != null && linegen.Points.Count >= 3) return true;
        IsCurvePoint = false;
        return false;
    }

    // A plot left with fewer than three points is deleted as a whole.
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

using System;
using UnityEngine;

/// <summary>
/// Pointer handling of a plot's fill mesh (on "Plot" objects, next to the LineGenerator): selecting
/// and dragging the plot unless it is locked, entering point-adding, and deleting the plot.
/// </summary>
public class MeshClickHandler : MonoBehaviour
{
    /// <summary>The plot's position is locked: it cannot be dragged.</summary>
    public bool islocked;

    private UIServiceHub app;

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>A click on the plot: selects it and, with the plot in add mode, starts adding points.</summary>
    public void MeshClick()
    {
        throw new NotImplementedException("MeshClickHandler.MeshClick is issue 11.");
    }

    /// <summary>Deletes the plot after recording a Delete action with its data.</summary>
    public void DeletePlotAction()
    {
        LineGenerator plot = GetComponent<LineGenerator>();
        if (plot != null && ActionManager.Instance != null)
        {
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

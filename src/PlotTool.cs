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
}

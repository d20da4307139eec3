using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The view-layers panel. Its drainage toggle shows or hides the drainage layer (chambers, pipe
/// runs and pipe labels of the active drawing).
/// </summary>
public class LayerScript : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("Drainage Layer")]
    public Toggle drainageToggle;

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        if (drainageToggle != null)
            drainageToggle.onValueChanged.AddListener(SetDrainageLayerVisible);
    }

    /// <summary>
    /// Turns the drainage layer back on, so whatever the drainage tool is about to place is
    /// visible.
    /// </summary>
    public void ResetDrainageToggle()
    {
        if (drainageToggle != null && !drainageToggle.isOn)
        {
            // The toggle's listener shows the layer.
            drainageToggle.isOn = true;
            return;
        }

        SetDrainageLayerVisible(true);
    }

    /// <summary>Shows or hides the drainage roots of the active drawing.</summary>
    public void SetDrainageLayerVisible(bool visible)
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        var tool = app != null ? app.drainageTool : null;
        if (tool == null)
            return;

        if (tool.dotparent != null) tool.dotparent.gameObject.SetActive(visible);
        if (tool.lineparent != null) tool.lineparent.gameObject.SetActive(visible);
        if (tool.DefectParent != null) tool.DefectParent.gameObject.SetActive(visible);
    }
}

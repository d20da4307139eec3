/*
 * Shows or hides the whole drainage layer, meaning the drainage tool's dots, lines and defects,
 * from a toggle wired up in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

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

    public void ResetDrainageToggle()
    {
        if (drainageToggle != null && !drainageToggle.isOn)
        {
            // The toggle's listener shows the layer.
            drainageToggle.isOn = true;
            // Returning here avoids showing the layer twice, once through the listener and once
            // below.
            return;
        }

        // Reached when the toggle is already on or missing, cases where setting isOn would fire no
        // change.
        SetDrainageLayerVisible(true);
    }

    public void SetDrainageLayerVisible(bool visible)
    {
        // Looked up again when Awake found no hub.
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

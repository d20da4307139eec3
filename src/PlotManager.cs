/*
 * Shows the lock-position option only while a plot is selected. LockPlot flips that plot's
 * MeshClickHandler.islocked, which stops it being dragged, updates the style editor's lock icon
 * and text, and marks the project as unsaved. The selected plot is taken from the selection
 * manager first and then from the style editor's current shape.
 */
using UnityEngine;

public class PlotManager : MonoBehaviour
{
    public GameObject LockPlotOption;

    [SerializeField] private UIServiceHub app;

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    public void SetLockPlotOptionVisibility()
    {
        if (LockPlotOption == null) return;
        // Must be called again whenever the selection changes, as MeshClickHandler does on select
        // and deselect.
        LockPlotOption.SetActive(GetSelectedPlot() != null);
    }

    // The style editor's lock button then shows the next action.
    public void LockPlot()
    {
        GameObject plot = GetSelectedPlot();
        if (plot == null)
        {
            Debug.LogWarning("[PlotManager] LockPlot: no plot is selected.");
            return;
        }

        MeshClickHandler handler = plot.GetComponent<MeshClickHandler>();
        if (handler == null)
        {
            Debug.LogWarning("[PlotManager] LockPlot: the selected plot has no MeshClickHandler.");
            return;
        }

        // Each call flips the lock, so calling it twice restores the original state.
        handler.islocked = !handler.islocked;

        ShapeEditorScript editor = app.ShapeEditor;
        if (editor != null)
        {
            if (editor.LockPosGraphic != null)
                editor.LockPosGraphic.sprite = handler.islocked ? editor.UnlockIcon : editor.LockIcon;
            if (editor.lockPlotText != null)
                editor.lockPlotText.text = handler.islocked ? "Unlock Pos" : "Lock Position";
        }

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
    }

    private GameObject GetSelectedPlot()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (app == null) return null;

        if (app.objectSelectManager != null)
        {
            GameObject selected = app.objectSelectManager.Selected;
            // Only objects tagged Plot count as plots.
            if (selected != null && selected.CompareTag("Plot")) return selected;
        }

        // The style editor's shape counts only while its panel is open.
        if (app.ShapeEditor != null && app.ShapeEditor.PropertiesEditor != null &&
            app.ShapeEditor.PropertiesEditor.activeInHierarchy)
        {
            GameObject current = app.ShapeEditor.CurrentShape;
            if (current != null && current.CompareTag("Plot")) return current;
        }
        // Null when neither source holds a plot, which hides the option and makes LockPlot only
        // log a warning.
        return null;
    }
}

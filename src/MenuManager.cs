using System;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The program's main menu: creating and opening drawings, leaving export mode, deselecting the
/// drawing's objects and ending the program after an update.
/// </summary>
public class MenuManager : MonoBehaviour
{
    [SerializeField] private UIServiceHub app;

    [Header("Drawing")]
    public TMP_InputField Drawingnametext;

    /// <summary>The canvas holding the export overlay (legend, title block) during a PDF export.</summary>
    [Header("Export")]
    public GameObject DrawingOverlay;
    /// <summary>File name of the last exported PDF.</summary>
    public string ExportName;

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    /// <summary>Creates a new drawing workspace and binds it to the hub.</summary>
    public void CreateDrawing()
    {
        throw new NotImplementedException("MenuManager.CreateDrawing: creating and binding a drawing workspace (issue 3).");
    }

    /// <summary>Opens the drawing saved at paths[0].</summary>
    public void LoadRecentDrawing(string[] paths)
    {
        throw new NotImplementedException("MenuManager.LoadRecentDrawing: opening a saved drawing into a workspace (issues 3 and 8).");
    }

    /// <summary>Leaves export mode and restores the drawing's overlay and UI.</summary>
    public void ExitExportMode()
    {
        throw new NotImplementedException("MenuManager.ExitExportMode: leaving export mode (issue 13).");
    }

    /// <summary>Ends the program after the delay (used once an update relaunch has started).</summary>
    public IEnumerator KillAfterDelay(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Application.Quit();
    }

    /// <summary>
    /// Deselects every selected chamber, Aco channel and pipe except keep (and the Aco that holds
    /// keep), so a right-click menu on one object does not leave others selected.
    /// </summary>
    public void DeselectObjectsExcept(GameObject keep)
    {
        foreach (var chamber in FindObjectsByType<ChamberProperties>(FindObjectsSortMode.None))
        {
            if (chamber != null && chamber.isSelected && chamber.gameObject != keep)
                chamber.Deselect();
        }

        foreach (var aco in FindObjectsByType<AcoScript>(FindObjectsSortMode.None))
        {
            if (aco == null)
                continue;
            if (keep != null && (aco.gameObject == keep || keep.transform.IsChildOf(aco.transform)))
                continue;
            aco.Deselect();
        }

        foreach (var overlay in FindObjectsByType<OverlayLine>(FindObjectsSortMode.None))
        {
            if (overlay != null && overlay.isSelected && overlay.gameObject != keep)
                overlay.Deselect();
        }
    }

    /// <summary>Deselects every object, including the single selection of the workspace.</summary>
    public void DeselectAllObjects()
    {
        DeselectObjectsExcept(null);

        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();

        if (app != null && app.objectSelectManager != null && app.objectSelectManager.Selected != null)
            app.objectSelectManager.Selected = null;
    }
}

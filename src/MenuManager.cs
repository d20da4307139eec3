using System;
using System.Collections;
using System.IO;
using SFB;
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

    /// <summary>The per-drawing tools and managers, a WorkspaceContext on its root; copied for each drawing.</summary>
    [Header("Workspace")]
    public GameObject workspaceTemplate;
    public Transform workspaceParent;
    public WorkspaceContext currentWorkspace;

    private void Awake()
    {
        if (app == null)
            app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }

    private IEnumerator Start()
    {
        // UpdateManager.Start stores a file passed on the command line; it is opened once every
        // Start has run.
        yield return null;
        if (!PlayerPrefs.HasKey("PendingFilePath"))
            yield break;
        string path = PlayerPrefs.GetString("PendingFilePath");
        PlayerPrefs.DeleteKey("PendingFilePath");
        PlayerPrefs.Save();
        LoadRecentDrawing(new string[] { path });
    }

    /// <summary>Creates a new "Untitled" drawing workspace, once the current drawing is backed up, and binds it to the hub.</summary>
    public void CreateDrawing()
    {
        if (currentWorkspace != null)
            app.autoSaveManager.CreateAutoSaveFile(false);
        OpenWorkspace("Untitled");
    }

    /// <summary>
    /// Opens the drawing saved at paths[0] into a new workspace. A file that cannot be read as a
    /// drawing (damaged) is reported and the current drawing is kept.
    /// </summary>
    public void LoadRecentDrawing(string[] paths)
    {
        if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
            return;

        string path = paths[0];
        if (!File.Exists(path))
        {
            app.prompt.SendPrompt($"Drawing not found: {path}");
            return;
        }

        if (!SaveManager.TryReadDrawing(path, out DataModels.DrawingInfo drawing))
        {
            app.prompt.SendPrompt($"'{Path.GetFileName(path)}' could not be opened: the file is damaged.", true, true);
            return;
        }

        var ctx = OpenWorkspace(string.IsNullOrEmpty(drawing.drawingName) ? Path.GetFileNameWithoutExtension(path) : drawing.drawingName);
        ctx.save.LoadDrawing(drawing, path);
    }

    /// <summary>
    /// The File menu's Open: asks for a drawing file and opens it, once the current drawing is
    /// backed up like before opening a recent drawing. A cancelled dialog opens nothing.
    /// </summary>
    public void OpenDrawing()
    {
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Open Drawing", "", "drainage", false);
        if (paths.Length == 0)
            return;
        if (currentWorkspace != null)
            app.autoSaveManager.CreateAutoSaveFile(false);
        LoadRecentDrawing(paths);
    }

    /// <summary>The File menu's Save (false) and Save As (true): saves the open drawing through its SaveManager.</summary>
    public void SaveDrawing(bool saveAs)
    {
        if (currentWorkspace == null)
            return;
        currentWorkspace.save.SaveDrawing(saveAs, false);
    }

    /// <summary>Replaces the current workspace with a copy of the template named drawingName and binds it.</summary>
    private WorkspaceContext OpenWorkspace(string drawingName)
    {
        // The start screen listens for Return until a drawing is open.
        var startScreen = FindFirstObjectByType<NewDrawingManager>();
        if (startScreen != null)
            startScreen.gameObject.SetActive(false);
        if (currentWorkspace != null)
        {
            // The backdrop and the legend belong to the drawing being replaced.
            app.overlayManager.RemoveReferenceImage();
            app.legendScript.ClearLegend();
            app.ClearCanvasScripts();
            // Inactive at once, so scene lookups this frame no longer find the old tools.
            currentWorkspace.gameObject.SetActive(false);
            Destroy(currentWorkspace.gameObject);
        }

        GameObject drawing = Instantiate(workspaceTemplate, workspaceParent);
        drawing.name = drawingName;
        currentWorkspace = drawing.GetComponent<WorkspaceContext>();
        app.BindCanvasScripts(currentWorkspace);

        currentWorkspace.drawingManager.Drawing = drawing;
        currentWorkspace.drawingManager.GetDrawingInfo();
        app.selectionManager.StartUpSequence();
        if (Drawingnametext != null)
            Drawingnametext.SetTextWithoutNotify(drawingName);
        return currentWorkspace;
    }

    /// <summary>The top bar's Export button: enters export mode, or leaves it (the button reads "Exit" then).</summary>
    public void ToggleExportMode()
    {
        if (app.exportManager.gameObject.activeSelf)
            ExitExportMode();
        else
            EnterExportMode();
    }

    /// <summary>
    /// Shows the export sheet over the drawing with the legend (built from the drawing unless the
    /// user already edited it) and the title block, and the context view in the top bar.
    /// </summary>
    public void EnterExportMode()
    {
        if (currentWorkspace == null)
            return;

        app.interfaceManager.ExitEditMode();
        app.interfaceManager.ExitMenu();
        app.exportManager.gameObject.SetActive(true);
        // The legend's OnEnable lays the overlay out on the sheet (ExportModeManager.RefreshOverlayLayout).
        DrawingOverlay.SetActive(true);
        app.legendScript.ConfigureLegend();
        app.interfaceManager.setContextView(true, "Export | Frame the drawing in the sheet");
    }

    /// <summary>Leaves export mode and restores the drawing's overlay and UI.</summary>
    public void ExitExportMode()
    {
        app.exportManager.RestoreOverlay();
        app.exportManager.gameObject.SetActive(false);
        DrawingOverlay.SetActive(false);
        app.interfaceManager.setContextView(false);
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

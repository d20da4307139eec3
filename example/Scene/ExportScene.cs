using System.Linq;
using SaveBuildManagerNamespace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The export group of the scene: the export sheet (ExportModeManager) and the drawing overlay canvas
/// with the legend and title block (ExportOverlay), the PDF export and tiled capture, the progress
/// bar, the recent drawings and autosave lists (opened from Shell's File menu), the save check and
/// "saved" prompts, the undo/redo buttons, the preview window, the reference-image viewer (OverlayManager),
/// the map controller and the SaveBuildManager singleton.
/// Dialogs sit in the centre and start hidden; the undo/redo buttons sit in the top bar at
/// x 1500..1620, y 1010..1070.
/// </summary>
public static class ExportScene
{
    public static void Build(SceneBuilder.SceneContext s)
    {
        Transform ui = s.UI;

        // ---------------------------------------------------------------- drawing overlay, legend, title block
        var overlay = ExportOverlay.Build(s);
        var menu = s.Scripts.OfType<MenuManager>().FirstOrDefault();
        if (menu != null) menu.DrawingOverlay = overlay.Root;

        // ---------------------------------------------------------------- export sheet (export mode)
        BuildExportSheet(s, ui, overlay);

        // ---------------------------------------------------------------- services without UI
        s.Add<PDFExporter>(Holder("PDFExporter", ui));
        s.Add<TileCaptureSystem>(Holder("TileCaptureSystem", ui));
        s.Add<GeoMapController>(Holder("GeoMapController", ui));
        s.Add<SaveBuildManager>(Holder("SaveBuildManager", ui));

        // ---------------------------------------------------------------- dialogs
        var progress = BuildProgressPrompt(s, ui);
        var pdf = s.Scripts.OfType<PDFExporter>().First();
        pdf.progressPrompt = (GameObject)Kit.Get(progress, "panel");
        pdf.progressText = (TextMeshProUGUI)Kit.Get(progress, "statusText");
        pdf.targetObject = overlay.Root;

        BuildSaveCheck(s, ui);
        BuildSavedPrompt(s, ui);
        BuildPreviewWindow(s, ui);
        BuildOverlayViewer(s, ui);

        // ---------------------------------------------------------------- undo / redo in the top bar
        var undoRedo = BuildUndoRedo(s, ui);

        // ---------------------------------------------------------------- file menu: recent drawings, autosaves
        BuildFileMenu(s, ui, undoRedo);
    }

    // ==================================================================== helpers
    /// <summary>An always-active object without graphics (so no raycast target) for a script.</summary>
    static GameObject Holder(string name, Transform parent)
    {
        var go = Kit.Obj(name, parent);
        Kit.Stretch(go);
        return go;
    }

    /// <summary>A centred dialog panel with a raycast-target background (modal while shown).</summary>
    internal static Image Panel(string name, Transform parent, float w, float h, bool active = false)
    {
        var img = Kit.Image(name, parent, true);
        img.color = new Color(0.95f, 0.95f, 0.95f, 1f);
        Kit.Place(img.gameObject, 0.5f, 0.5f, 0, 0, w, h);
        img.gameObject.SetActive(active);
        return img;
    }

    internal static TextMeshProUGUI Label(string name, Transform parent, string text, float ax, float ay, float x, float y, float w, float h, float size)
    {
        var t = Kit.Text(name, parent, text);
        Kit.Place(t.gameObject, ax, ay, x, y, w, h);
        t.fontSize = size;
        return t;
    }

    internal static Button Btn(string name, Transform parent, string label, float ax, float ay, float x, float y, float w, float h, float fontSize = 18)
    {
        var b = Kit.Button(name, parent, label);
        Kit.Place(b.gameObject, ax, ay, x, y, w, h);
        var text = b.GetComponentInChildren<TextMeshProUGUI>(true);
        if (text != null)
        {
            Kit.Stretch(text.gameObject);
            text.fontSize = fontSize;
            text.alignment = TextAlignmentOptions.Center;
        }
        return b;
    }

    /// <summary>A button (in a dialog) that hides the given object.</summary>
    static Button CloseButton(Transform parent, GameObject closes)
    {
        var b = Btn("CloseButton", parent, "X", 1f, 1f, -6, -6, 36, 36);
        b.onClick.AddPersistentListener(closes, "SetActive", false);
        return b;
    }

    // ==================================================================== export sheet
    static void BuildExportSheet(SceneBuilder.SceneContext s, Transform ui, ExportOverlay overlay)
    {
        var sheet = Kit.Obj("ExportSheet", ui);
        Kit.Stretch(sheet);
        sheet.SetActive(false); // export mode is entered on demand
        var export = s.Add<ExportModeManager>(sheet);
        export.legendGLG = overlay.Legend.grid;
        export.aspectRatio = ExportOverlay.Sheet;
        export.exportContainer = overlay.Container;

        // The paper frame on screen: the same rect as the overlay's export container
        // (InitExportModeNavigation keeps it there). The context view is InterfaceManager's, in the top bar.
        var frame = Kit.Image("SheetFrame", sheet.transform);
        frame.color = new Color(0, 0, 0, 0.15f);
        export.sheetFrame = Kit.Place(frame.gameObject, 0.5f, 0.5f, 0, 0, ExportOverlay.SheetPixels.x, ExportOverlay.SheetPixels.y);

        // The export navigation between the sheet (which ends at y 94) and the action bar (y 0..60).
        var nav = Kit.Obj("ExportNavigation", sheet.transform);
        export.navigation = Kit.Place(nav, 0.5f, 0f, 0, 62, 600, 30);
        nav.AddComponent<HorizontalLayoutGroup>();
        var pdf = Btn("ExportPDFButton", nav.transform, "Export PDF", 0.5f, 0.5f, 0, 0, 160, 30, 16);
        pdf.onClick.AddPersistentListener(export, "ExportPDF");

        // Shell's Export button in the top bar enters and leaves export mode ("Exit" while in it).
        var menu = s.Scripts.OfType<MenuManager>().First();
        s.Scripts.OfType<Toolbar>().First().ExportModeBttn.onClick.AddPersistentListener(menu, "ToggleExportMode");
    }

    // ==================================================================== progress prompt
    static ProgressPrompt BuildProgressPrompt(SceneBuilder.SceneContext s, Transform ui)
    {
        var holder = Holder("ProgressPrompt", ui);
        var prompt = s.Add<ProgressPrompt>(holder);

        var panel = Panel("ProgressPanel", holder.transform, 520, 150);
        var title = Label("Title", panel.transform, "", 0.5f, 1f, 0, -10, 480, 30, 22);
        title.alignment = TextAlignmentOptions.Center;
        var status = Label("Status", panel.transform, "", 0.5f, 0.5f, 0, 5, 480, 26, 16);
        status.alignment = TextAlignmentOptions.Center;
        var bar = Kit.Slider("ProgressBar", panel.transform, 0, 1, 0);
        Kit.Place(bar.gameObject, 0.5f, 0f, 0, 20, 460, 20);
        bar.interactable = false;

        Kit.Set(prompt, "panel", panel.gameObject);
        Kit.Set(prompt, "titleText", title);
        Kit.Set(prompt, "statusText", status);
        Kit.Set(prompt, "progressBar", bar);
        return prompt;
    }

    // ==================================================================== save check
    static void BuildSaveCheck(SceneBuilder.SceneContext s, Transform ui)
    {
        var holder = Holder("SaveCheck", ui);
        var check = s.Add<SaveCheckScript>(holder);

        var prompt = Panel("SaveCheckerPrompt", holder.transform, 560, 260);
        var title = Label("Title", prompt.transform, "Unsaved Changes Detected", 0.5f, 1f, 0, -14, 520, 34, 24);
        title.alignment = TextAlignmentOptions.Center;
        var main = Label("MainText", prompt.transform, "", 0.5f, 0.5f, 0, 15, 520, 110, 16);
        main.alignment = TextAlignmentOptions.Center;
        var save = Btn("SaveButton", prompt.transform, "Save", 0.5f, 0f, -175, 20, 150, 44);
        var dontSave = Btn("DontSaveButton", prompt.transform, "Don't Save", 0.5f, 0f, 0, 20, 150, 44);
        var cancel = Btn("CancelButton", prompt.transform, "Cancel", 0.5f, 0f, 175, 20, 150, 44);
        // The Inspector closes the prompt from every button; SetSaveChecker adds the answers.
        foreach (var b in new[] { save, dontSave, cancel })
            b.onClick.AddPersistentListener(prompt.gameObject, "SetActive", false);

        check.saveCheckerPrompt = prompt.gameObject;
        check.title = title;
        check.mainText = main;
        check.saveButton = save;
        check.dontSaveButton = dontSave;
        check.cancelButton = cancel;
    }

    // ==================================================================== "saved" notice
    static void BuildSavedPrompt(SceneBuilder.SceneContext s, Transform ui)
    {
        var holder = Holder("DrawingSavedPrompt", ui);
        var saved = s.Add<DrawingSavedPrompt>(holder);
        var prompt = Kit.Image("Prompt", holder.transform);
        prompt.color = new Color(0.2f, 0.6f, 0.2f, 0.9f);
        Kit.Place(prompt.gameObject, 0.5f, 0.5f, 0, 0, 460, 60);
        prompt.gameObject.SetActive(false);
        var text = Kit.Text("Text", prompt.transform, "");
        Kit.Stretch(text.gameObject);
        text.fontSize = 20;
        text.alignment = TextAlignmentOptions.Center;
        saved.Prompt = prompt.gameObject;
        saved.prompt_text = text;
    }

    // ==================================================================== preview window
    static void BuildPreviewWindow(SceneBuilder.SceneContext s, Transform ui)
    {
        var holder = Holder("PreviewWindowManager", ui);
        var preview = s.Add<PreviewWindowManager>(holder);

        var texture = new RenderTexture(320, 200, 24) { name = "PreviewTexture" };
        var window = Kit.Add<RawImage>("PreviewWindow", holder.transform);
        window.raycastTarget = false;
        window.texture = texture;
        Kit.Place(window.gameObject, 0.5f, 0.5f, 560, -300, 320, 200);
        window.gameObject.SetActive(false);

        // Its own camera (never the main one): StartPreviewWindow enables it, StopPreviewWindow disables it.
        var camGo = new GameObject("PreviewCamera");
        camGo.transform.SetParent(holder.transform, false);
        var cam = camGo.AddComponent<Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 60;
        cam.targetTexture = texture;
        cam.enabled = false;
        camGo.transform.position = new Vector3(0, 0, -10);

        preview.previewWindow = window.gameObject;
        preview.previewCamera = cam;
    }

    // ==================================================================== reference image viewer
    static void BuildOverlayViewer(SceneBuilder.SceneContext s, Transform ui)
    {
        // Always active: DrawingManager finds it with FindFirstObjectByType.
        var holder = Holder("OverlayManager", ui);
        var overlayManager = s.Add<OverlayManager>(holder);

        var viewer = Panel("OverlayViewer", holder.transform, 640, 150);
        Label("Title", viewer.transform, "Reference Image", 0.5f, 1f, 0, -8, 560, 28, 20).alignment = TextAlignmentOptions.Center;
        Label("ScaleLabel", viewer.transform, "Scale", 0f, 0.5f, 20, 10, 80, 24, 16);
        var slider = (CustomSlider)Kit.Slider("ImageScaleSlider", viewer.transform, 0.1f, 3f, 1f, typeof(CustomSlider));
        Kit.Place(slider.gameObject, 0f, 0.5f, 110, 10, 400, 20);
        Kit.Set(slider, "decimalPlaces", 2);
        Kit.Set(slider, "interval", 0.01f);
        overlayManager.ImageScaleSlider = slider;

        // The reference-image controls.
        var flipH = Btn("FlipHorizontalButton", viewer.transform, "Flip H", 0f, 0f, 20, 12, 110, 36, 16);
        flipH.onClick.AddPersistentListener(overlayManager, "Flip", true);
        var flipV = Btn("FlipVerticalButton", viewer.transform, "Flip V", 0f, 0f, 140, 12, 110, 36, 16);
        flipV.onClick.AddPersistentListener(overlayManager, "Flip", false);
        var reset = Btn("ResetButton", viewer.transform, "Reset", 0f, 0f, 260, 12, 110, 36, 16);
        reset.onClick.AddPersistentListener(overlayManager, "ResetImage");
        var remove = Btn("RemoveButton", viewer.transform, "Remove", 0f, 0f, 380, 12, 110, 36, 16);
        remove.onClick.AddPersistentListener(overlayManager, "RemoveReferenceImage");
        CloseButton(viewer.transform, viewer.gameObject);
        Kit.Set(overlayManager, "overlayViewer", viewer.gameObject);

        // Shell's Reference tab opens the viewer again once closed.
        foreach (var tab in s.Scripts.OfType<TabsHandler>().First().tabs.Where(t => t.type == TabsHandler.TabType.ReferenceMap))
            foreach (var button in new[] { tab.defaultTab, tab.compactTab })
                button.GetComponent<Button>().onClick.AddPersistentListener(viewer.gameObject, "SetActive", true);
    }

    // ==================================================================== undo / redo
    static UndoRedoButtonScript BuildUndoRedo(SceneBuilder.SceneContext s, Transform ui)
    {
        var holder = Kit.Obj("UndoRedo", ui);
        Kit.Place(holder, 0f, 0f, 1500, 1010, 120, 60);
        var undoRedo = s.Add<UndoRedoButtonScript>(holder);
        undoRedo.undoButton = Btn("UndoButton", holder.transform, "Undo", 0f, 0f, 2, 5, 55, 50, 14);
        undoRedo.redoButton = Btn("RedoButton", holder.transform, "Redo", 0f, 0f, 63, 5, 55, 50, 14);
        return undoRedo;
    }

    // ==================================================================== file menu
    /// <summary>
    /// The file menu's entries (Shell's File drop-down): undo/redo (UndoRedoButtonScript's "FileMenu
    /// buttons"), the recent drawings list and the autosave list. The lists are centred dialogs,
    /// hidden until opened (the recent one by its CanvasGroup, as it stays active); their scripts sit
    /// on an always-active holder, so the recent list loads and the autosave timer runs from the start
    /// (LogParent is a descendant of RecentDrawingScript).
    /// </summary>
    static void BuildFileMenu(SceneBuilder.SceneContext s, Transform ui, UndoRedoButtonScript undoRedo)
    {
        var holder = Holder("FileMenu", ui);
        var recent = s.Add<RecentDrawingScript>(holder);
        var autosave = s.Add<AutoSaveManager>(holder);

        // The recent list is refreshed (entry texts found by GetComponentInChildren, active objects
        // only) whenever a drawing is saved or opened, so the panel stays active.
        var recentPanel = ListPanel("RecentDrawingsPanel", holder.transform, "Recent Drawings", out var logParent, false);
        recentPanel.gameObject.SetActive(true);
        var recentGroup = recentPanel.gameObject.AddComponent<CanvasGroup>();
        recentGroup.alpha = 0f;
        recentGroup.interactable = recentGroup.blocksRaycasts = false;
        var clear = Btn("ClearRecentButton", recentPanel.transform, "Clear", 1f, 0f, -12, 12, 120, 36, 16);
        clear.onClick.AddPersistentListener(recent, "ClearRecentDrawings");
        ShowGroup(Btn("CloseButton", recentPanel.transform, "X", 1f, 1f, -6, -6, 36, 36).onClick, recentGroup, false);

        var autosavePanel = ListPanel("AutosaveMenu", holder.transform, "Autosaves", out var viewTable);
        var display = Label("DisplayText", autosavePanel.transform, "", 0.5f, 0.5f, 0, 0, 460, 40, 18);
        display.alignment = TextAlignmentOptions.Center;
        display.gameObject.SetActive(false);
        var refresh = Btn("RefreshButton", autosavePanel.transform, "Refresh", 1f, 0f, -12, 12, 120, 36, 16);
        refresh.onClick.AddPersistentListener(autosave, "GetAutoSaveList");
        var backup = Btn("BackupNowButton", autosavePanel.transform, "Back up now", 1f, 0f, -144, 12, 140, 36, 16);
        backup.onClick.AddPersistentListener(autosave, "CreateAutoSaveFile", false);
        backup.onClick.AddPersistentListener(autosave, "GetAutoSaveList");

        undoRedo.undoButton_1 = ShellScene.AddMenuItem(s, "File", "Undo", "Undo");
        undoRedo.redoButton_1 = ShellScene.AddMenuItem(s, "File", "Redo", "Redo");
        var recentItem = ShellScene.AddMenuItem(s, "File", "RecentDrawings", "Recent drawings...");
        recentItem.onClick.AddPersistentListener(autosavePanel.gameObject, "SetActive", false);
        ShowGroup(recentItem.onClick, recentGroup, true);
        var autosaveItem = ShellScene.AddMenuItem(s, "File", "AutoSaves", "Autosaves...");
        ShowGroup(autosaveItem.onClick, recentGroup, false);
        autosaveItem.onClick.AddPersistentListener(autosave, "OpenAutoSaves");

        recent.LogParent = logParent;
        recent.RDFieldPrefab = RecentFieldPrefab(s);
        autosave.viewTableParent = viewTable;
        autosave.AutosaveMenu = autosavePanel.gameObject;
        autosave.displayText = display;
        autosave.item_template = AutoSaveItemPrefab();
    }

    /// <summary>A centred list dialog (hidden) with its title, close button (unless told not to) and list parent.</summary>
    static Image ListPanel(string name, Transform parent, string title, out Transform list, bool closeButton = true)
    {
        var panel = Panel(name, parent, 520, 480);
        Label("Title", panel.transform, title, 0f, 1f, 12, -8, 400, 30, 20);
        if (closeButton) CloseButton(panel.transform, panel.gameObject);
        var content = Kit.Obj("Content", panel.transform);
        Kit.Place(content, 0.5f, 1f, 0, -46, 480, 370);
        var layout = content.AddComponent<VerticalLayoutGroup>();
        layout.spacing = 4;
        list = content.transform;
        return panel;
    }

    /// <summary>Shows (visible, taking the pointer) or hides a CanvasGroup from an event, through the Inspector's property setters.</summary>
    static void ShowGroup(UnityEngine.Events.UnityEvent e, CanvasGroup group, bool show)
    {
        e.AddPersistentListener(group, "set_alpha", show ? 1f : 0f);
        e.AddPersistentListener(group, "set_interactable", show);
        e.AddPersistentListener(group, "set_blocksRaycasts", show);
    }

    /// <summary>One entry of the recent drawings list: its Button opens the drawing (RDFieldBttn.LoadDrawing).</summary>
    static GameObject RecentFieldPrefab(SceneBuilder.SceneContext s)
    {
        var go = Kit.Prefab("RDField");
        Kit.Place(go, 0.5f, 1f, 0, 0, 480, 40);
        var img = go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.targetGraphic = img;
        var field = s.Add<RDFieldBttn>(go);
        button.onClick.AddPersistentListener(field, "LoadDrawing");
        var text = Kit.Text("Text", go.transform, "");
        Kit.Stretch(text.gameObject);
        text.fontSize = 18;
        return go;
    }

    /// <summary>One entry of the autosave list: AutoSaveManager sets its text and adds the click.</summary>
    static GameObject AutoSaveItemPrefab()
    {
        var go = Kit.Prefab("AutoSaveItem");
        Kit.Place(go, 0.5f, 1f, 0, 0, 480, 48);
        var img = go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        button.targetGraphic = img;
        var text = Kit.Text("Text", go.transform, "");
        Kit.Stretch(text.gameObject);
        text.fontSize = 16;
        return go;
    }
}

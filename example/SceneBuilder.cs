using System;
using System.Collections.Generic;
using System.Linq;
using DrainPlan;
using SaveBuildManagerNamespace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Does the host's part: creates in plain code the objects the main scene and its prefabs would
/// hold, as blank placeholders with just the components and children the scripts read. The scene's
/// roots are built inactive, their Inspector references filled, then activated together (Unity
/// deserialises a scene before any Awake).
/// </summary>
public static class SceneBuilder
{
    public static Camera MainCamera;
    public static Canvas UICanvas;
    public static UIServiceHub Hub;
    public static StyleLibrary Library;
    public static GameObject WorkspaceTemplate;

    /// <summary>The panels and managers the scene holds once, each on its own object under the canvas.</summary>
    static readonly Type[] SceneScripts =
    {
        typeof(AppManager), typeof(MenuManager), typeof(NewDrawingManager), typeof(UpdateManager),
        typeof(Toolbar), typeof(DrainsToolbar), typeof(InterfaceManager), typeof(SelectionManager),
        typeof(MessagePromptScript), typeof(HelperTextScript), typeof(QuickPromptScript),
        typeof(LayerScript), typeof(TabsHandler), typeof(MenuScript), typeof(GridSettings), typeof(ZoomSlider),
        typeof(ChamberPropertiesManager), typeof(LinePropertiesManager), typeof(LineTypeScript),
        typeof(ChamberStyleManager), typeof(ColorSelector), typeof(TextEditor), typeof(GlobalTextSettings),
        typeof(ShapeEditorScript), typeof(StyleEditor), typeof(PlotManager), typeof(SortingManager),
        typeof(OverlayManager), typeof(GeoMapController), typeof(PreviewWindowManager),
        typeof(RecentDrawingScript), typeof(AutoSaveManager), typeof(SaveCheckScript), typeof(DrawingSavedPrompt),
        typeof(TitleBlockScript), typeof(LegendScript), typeof(ExportModeManager), typeof(PDFExporter),
        typeof(TileCaptureSystem), typeof(ProgressPrompt), typeof(UndoRedoButtonScript),
        typeof(RunPresetEditorPanel), typeof(LineOptions), typeof(SaveBuildManager),
    };

    /// <summary>The per-drawing tools and managers, on the workspace template's root.</summary>
    static readonly Type[] WorkspaceScripts =
    {
        typeof(DrainageTool), typeof(DrainagePreviewHandler), typeof(ShapeTool), typeof(PlotTool),
        typeof(DimensionTool), typeof(AssetTool), typeof(DrainageFeature), typeof(RoadTool),
        typeof(PanScript), typeof(GridManager), typeof(CursorManager), typeof(RawImageInput),
        typeof(GoogleMapsScript), typeof(SaveManager), typeof(ActionManager), typeof(DrawingManager),
        typeof(ObjectSelectManager), typeof(ChambersManager),
    };

    /// <summary>Hub fields that BindCanvasScripts sets from the workspace.</summary>
    static readonly string[] HubWorkspaceFields =
    {
        "drainageTool", "drainagePreviewHandler", "shapeTool", "plotTool", "dimTool", "assetTool", "drainageFeature",
        "roadTool", "panScript", "gridManager", "penCanvas", "cursor", "rawImageHandler", "googleMapScript",
        "saveManager", "actionManager", "drawingManager", "objectSelectManager", "chambersManager",
    };

    public static void Build()
    {
        Engine.Reset();
        Kit.Reset();
        Screen.SetResolution(1920, 1080, false);
        Kit.WorkspaceTypes = new HashSet<Type>(WorkspaceScripts) { typeof(PenCanvas), typeof(WorkspaceContext) };
        Kit.Runtime = new HashSet<string>
        {
            "DrainageTool.currentRun", "DrainagePreviewHandler.ghostInstance", "DrainagePreviewHandler.arrowInstance",
            "DrainageFeature.Obj", "PanScript.InteractingObj", "ObjectSelectManager.selected",
        };

        var roots = new List<GameObject>();
        GameObject Root(string name, params Type[] types)
        {
            var go = new GameObject(name, types);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        var camGo = Root("Main Camera");
        camGo.tag = "MainCamera";
        MainCamera = camGo.AddComponent<Camera>();
        MainCamera.orthographic = true;
        MainCamera.orthographicSize = 500;
        camGo.transform.position = new Vector3(0, 0, -10);

        Root("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));

        Library = ScriptableObject.CreateInstance<StyleLibrary>();
        Library.name = "StyleLibrary";

        // The drawings live on a world-space canvas under the camera.
        var drawings = Root("Drawings", typeof(RectTransform));

        var canvasGo = Root("Canvas", typeof(RectTransform));
        UICanvas = canvasGo.AddComponent<Canvas>();
        UICanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvasGo.AddComponent<CanvasScaler>();
        canvasGo.AddComponent<GraphicRaycaster>();
        canvasGo.AddComponent<CanvasCameraWatcher>();

        Hub = Kit.Obj("UIServiceHub", canvasGo.transform).AddComponent<UIServiceHub>();
        var scripts = new List<Component> { Hub };
        var scene = new SceneContext { UI = canvasGo.transform, Hub = Hub, Library = Library, Camera = MainCamera, Scripts = scripts };
        ShellScene.Build(scene);
        DrainsScene.Build(scene);
        PanelsScene.Build(scene);
        ExportScene.Build(scene);

        // Whatever no group above placed sits on its own object, docked along the screen's top edge.
        int slot = 0;
        foreach (var t in SceneScripts.Where(t => !scripts.Any(c => c.GetType() == t)))
        {
            var go = Kit.Obj(t.Name, canvasGo.transform);
            Kit.Place(go, 0f, 1f, 20 + (slot % 40) * 47, -10 - (slot / 40) * 47, 40, 40);
            slot++;
            scripts.Add(go.AddComponent(t));
        }

        WorkspaceTemplate = BuildWorkspaceTemplate(scripts);
        var menu = Hub.GetComponentInChildren<MenuManager>(true) ?? Object.FindFirstObjectByType<MenuManager>(FindObjectsInactive.Include);
        menu.workspaceTemplate = WorkspaceTemplate;
        menu.workspaceParent = drawings.transform;

        foreach (var c in scripts) Assign(c);
        Kit.Fill(Hub, HubWorkspaceFields);
        foreach (var c in scripts.Where(c => c != Hub)) Kit.Fill(c);

        Hub.gameObject.AddComponent<PromptEcho>().prompt = scripts.OfType<MessagePromptScript>().First();
        foreach (var r in roots) r.SetActive(true);
    }

    /// <summary>What the Inspector would hold that a blank placeholder cannot stand for.</summary>
    static void Assign(Component c)
    {
        switch (c)
        {
            case DrainageTool t: t.styleLibrary = Library; break;
            case DrainsToolbar t: t.styleLibrary = Library; break;
            case LegendScript t: Kit.Set(t, "styleLibrary", Library); break;
        }
    }

    /// <summary>What each group of the scene is built with.</summary>
    public sealed class SceneContext
    {
        /// <summary>The screen-space overlay canvas holding the program's UI.</summary>
        public Transform UI;
        public UIServiceHub Hub;
        public StyleLibrary Library;
        public Camera Camera;
        /// <summary>Every program script placed in the scene or a prefab: Fill runs over them once all exist.</summary>
        public List<Component> Scripts;

        /// <summary>Adds a program script to an object and registers it.</summary>
        public T Add<T>(GameObject go) where T : Component
        {
            var c = go.AddComponent<T>();
            Scripts.Add(c);
            return c;
        }
    }

    static GameObject BuildWorkspaceTemplate(List<Component> scripts)
    {
        // One drawing: a world-space canvas (DrainageTool needs the Canvas on its own object) holding
        // the per-drawing tools and managers. PanScript moves this root to pan; GridManager snaps
        // relative to it.
        var root = Kit.Prefab("Workspace");
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.worldCamera = MainCamera;
        root.AddComponent<GraphicRaycaster>();
        Kit.Place(root, 0.5f, 0.5f, 0, 0, 5000, 5000);
        var ctx = root.AddComponent<WorkspaceContext>();
        foreach (var t in WorkspaceScripts) scripts.Add(root.AddComponent(t));

        var pen = Kit.Image("PenCanvas", root.transform, true);
        Kit.Stretch(pen.gameObject);
        pen.color = Color.white;
        scripts.Add(pen.gameObject.AddComponent<PenCanvas>());

        var grid = root.GetComponent<GridManager>();
        var sheet = Kit.Obj("DrawingArea", root.transform);
        Kit.Place(sheet, 0.5f, 0.5f, 0, 0, grid.SquareSize * grid.SquaresX, grid.SquareSize * grid.SquaresY);
        grid.gridVisual = Kit.Image("Grid", sheet.transform).gameObject;
        Kit.Stretch(grid.gridVisual);
        // The background only holds the sprite; the adjustable picture (fitted to the sheet) shows it.
        var background = Kit.Image("Background", sheet.transform);
        background.color = Color.clear;
        background.gameObject.SetActive(false);
        grid.overlayImage = background;
        var overlay = Kit.Add<RawImage>("OverlayImage", sheet.transform);
        overlay.raycastTarget = false;
        overlay.gameObject.SetActive(false);
        root.GetComponent<DrawingManager>().overlayImage = overlay;
        root.GetComponent<DrawingManager>().Drawing = root;

        var pan = root.GetComponent<PanScript>();
        pan.canvasArea = pen.rectTransform;
        pan.drawingArea = (RectTransform)sheet.transform;
        pan.zoomSelect = Kit.Image("ZoomSelect", root.transform).gameObject;
        pan.zoomSelect.SetActive(false);

        var tool = root.GetComponent<DrainageTool>();
        tool.dotparent = Kit.Obj("Dots", root.transform).transform;
        tool.lineparent = Kit.Obj("Lines", root.transform).transform;
        tool.DefectParent = Kit.Obj("Labels", root.transform).transform;
        var save = root.GetComponent<SaveManager>();
        save.DotParent = tool.dotparent;
        save.LineParent = tool.lineparent;

        var cursor = root.GetComponent<CursorManager>();
        cursor.cursorImage = Kit.Image("WorldCursor", root.transform);
        cursor.worldCursor = cursor.cursorImage.rectTransform;
        scripts.Add(cursor.cursorImage.gameObject.AddComponent<MouseScaler>());

        var scene = new SceneContext { UI = UICanvas.transform, Hub = Hub, Library = Library, Camera = MainCamera, Scripts = scripts };
        DrawingScene.Build(scene, root);
        ShapesScene.Build(scene, root);
        PlotsScene.Build(scene, root);

        foreach (var f in typeof(WorkspaceContext).GetFields())
            f.SetValue(ctx, root.GetComponentInChildren(f.FieldType, true));
        return root;
    }
}

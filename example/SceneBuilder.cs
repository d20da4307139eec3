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
        int slot = 0;
        foreach (var t in SceneScripts)
        {
            var go = Kit.Obj(t.Name, canvasGo.transform);
            // Panels dock along the screen's top edge, clear of the drawing.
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

    static GameObject BuildWorkspaceTemplate(List<Component> scripts)
    {
        var root = Kit.Prefab("Workspace");
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        canvas.worldCamera = MainCamera;
        root.AddComponent<GraphicRaycaster>();
        Kit.Place(root, 0.5f, 0.5f, 0, 0, 10000, 10000);
        var ctx = root.AddComponent<WorkspaceContext>();
        foreach (var t in WorkspaceScripts) scripts.Add(root.AddComponent(t));

        var pen = Kit.Image("PenCanvas", root.transform, true);
        Kit.Stretch(pen.gameObject);
        pen.color = Color.white;
        scripts.Add(pen.gameObject.AddComponent<PenCanvas>());

        foreach (var f in typeof(WorkspaceContext).GetFields())
            f.SetValue(ctx, root.GetComponentInChildren(f.FieldType, true));
        return root;
    }
}

/*
 * Central registry that UI scripts use to reach panels, tools, utilities and managers. Panel
 * fields are set in the inspector and stay fixed, while the canvas fields are copied from a
 * WorkspaceContext by BindCanvasScripts and reset to null by ClearCanvasScripts. Each successful
 * bind raises OnReady and then calls GlobalRefs.Initialise with this hub. HasContext reports
 * whether any canvas reference is currently a live object.
 */
using System;
using UnityEngine;

public class UIServiceHub : MonoBehaviour
{
    [Header("Local Scripts")]
    public Toolbar tb;
    public OverlayManager overlayManager;
    public InterfaceManager interfaceManager;
    public MessagePromptScript prompt;
    public LayerScript layerscript;
    public SelectionManager selectionManager;
    public GeoMapController mapManager;
    public RecentDrawingScript recentDrawingManager;
    public GlobalTextSettings globalTextEditor;
    public TextEditor textEditor;
    public ShapeEditorScript ShapeEditor;
    public PDFExporter PDFExporterScript;
    public AutoSaveManager autoSaveManager;
    public TitleBlockScript titleBlockScript;
    public LegendScript legendScript;
    public SaveCheckScript saveCheckScript;
    public ExportModeManager exportManager;
    public GeoMapController geoMapController;
    public HelperTextScript helpText;
    public StyleEditor styleEditor;
    public MenuManager menuManager;
    public DrainsToolbar drainToolbar;
    public QuickPromptScript quickPromptScript;
    public LinePropertiesManager linePropertiesManager;
    public ChamberPropertiesManager chamberPropertiesManager;
    public PlotManager plotManager;
    public LineTypeScript lineTypeScript;
    public GridSettings gridController;
    public TabsHandler tabsHandler;
    public ChamberStyleManager chamberStyleManager;
    public ZoomSlider zoomSlider;
    public PreviewWindowManager previewWindowManager;
    public UpdateManager updateManager;
    public UndoRedoButtonScript undoRedoButtonScript;
    public MenuScript menuScript;
    public SortingManager sortingManager;

    [Header("Tools")]
    public DrainageTool drainageTool;
    public DrainagePreviewHandler drainagePreviewHandler;
    public ShapeTool shapeTool;
    public PlotTool plotTool;
    public DimensionTool dimTool;
    public AssetTool assetTool;
    public DrainageFeature drainageFeature;
    public RoadTool roadTool;

    [Header("Utilities")]
    public PanScript panScript;
    public GridManager gridManager;
    public PenCanvas penCanvas;
    public CursorManager cursor;
    public RawImageInput rawImageHandler;
    public GoogleMapsScript googleMapScript;



    [Header("Managers")]
    public SaveManager saveManager;
    public ActionManager actionManager;
    public DrawingManager drawingManager;
    public ObjectSelectManager objectSelectManager;
    public ChambersManager chambersManager;

    /// <summary>
    /// Raised with this hub after every successful bind; clearing does not raise it.
    /// </summary>
    public event Action<UIServiceHub> OnReady;

    /// <summary>
    /// Nulls exactly the 19 fields that BindCanvasScripts assigns and HasContext checks; panel
    /// fields such as tb and helpText are untouched.
    /// </summary>
    public void ClearCanvasScripts()
    {
        drainageTool = null;
        shapeTool = null;
        plotTool = null;
        dimTool = null;
        assetTool = null;
        drainageFeature = null;

        // utilities
        panScript = null;
        gridManager = null;
        penCanvas = null;

        // managers
        saveManager = null;
        actionManager = null;
        drawingManager = null;
        objectSelectManager = null;
        cursor = null;
        roadTool = null;
        rawImageHandler = null;
        googleMapScript = null;
        drainagePreviewHandler = null;
        chambersManager = null;
    }

    public void BindCanvasScripts(WorkspaceContext ctx)
    {
        // Unity's null check also treats a destroyed context as null; in that case the previous
        // bindings stay unchanged and no event fires.
        if (!ctx)
        {
            Debug.LogError("[UIServiceHub] Bind failed: WorkspaceContext is null.");
            return;
        }

        // ---- TOOLS ----
        drainageTool = ctx.drainageTool;
        drainagePreviewHandler = ctx.drainPreviewHandler;
        shapeTool = ctx.shape;
        plotTool = ctx.plotTool;
        dimTool = ctx.dimTool;
        assetTool = ctx.assetTool;
        drainageFeature = ctx.drainageFeature;
        roadTool = ctx.roadTool;

        // ---- UTILITIES ----
        panScript = ctx.pan;
        gridManager = ctx.grid;
        penCanvas = ctx.pen;
        cursor = ctx.cursor;
        rawImageHandler = ctx.rawImageHandler;
        googleMapScript = ctx.googleMapScript;

        // ---- MANAGERS ----
        saveManager = ctx.save;
        actionManager = ctx.actionManager;
        drawingManager = ctx.drawingManager;
        objectSelectManager = ctx.objectSelectManager;
        chambersManager = ctx.chambersManager;

        // notify listeners (UI, SelectionManager, etc.)
        OnReady?.Invoke(this);
        GlobalRefs.Initialise(this);
    }


    /// <summary>
    /// Uses Unity's implicit bool conversion, so destroyed objects count as missing; it is true if
    /// at least one of the 19 canvas references is live and false right after ClearCanvasScripts.
    /// </summary>
    public bool HasContext =>
        drainageTool || shapeTool || plotTool || dimTool || assetTool || drainageFeature ||
        panScript || gridManager || penCanvas ||
        saveManager || actionManager || drawingManager || objectSelectManager || cursor || roadTool || rawImageHandler || googleMapScript || drainagePreviewHandler || chambersManager;
}

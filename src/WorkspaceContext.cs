/*
 * Holds one canvas's tools, utilities and managers as inspector references.
 * UIServiceHub.BindCanvasScripts copies each field into the hub, where several have different
 * names, for example shape becomes shapeTool, pan becomes panScript and grid becomes gridManager.
 */
using UnityEngine;

public class WorkspaceContext : MonoBehaviour
{
    [Header("Tols")]
    public DrainageTool drainageTool;
    public ShapeTool shape;
    public PlotTool plotTool;
    public DimensionTool dimTool;
    public AssetTool assetTool;
    public DrainageFeature drainageFeature;
    public RoadTool roadTool;

    [Header("Utilties")]
    public PanScript pan;
    public GridManager grid;
    public PenCanvas pen;
    public CursorManager cursor;
    public DrainagePreviewHandler drainPreviewHandler;
    public RawImageInput rawImageHandler;
    public GoogleMapsScript googleMapScript;

    [Header("Managers")]
    public SaveManager save;
    public ActionManager actionManager;
    public DrawingManager drawingManager;
    public ObjectSelectManager objectSelectManager;
    public ChambersManager chambersManager;
}

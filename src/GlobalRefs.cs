/*
 * Gives static access to scene services: Initialise copies each reference out of a UIServiceHub so
 * other code can read them without a lookup. IsReady becomes true at the end of Initialise, and
 * this class never resets it. A later call overwrites every field.
 */
using UnityEngine;

public static class GlobalRefs
{
    public static bool IsReady { get; private set; }
    public static UIServiceHub App;
    public static CursorManager Cursor;
    public static TextEditor TextEditor;
    public static DrainageTool DrainageTool;
    public static PanScript PanScript;
    public static PenCanvas PenCanvas;
    public static ChamberPropertiesManager ChamberPropertiesManager;
    public static HelperTextScript HelperTextScript;
    public static PlotTool PlotTool;
    public static SelectionManager SelectionManager;
    public static ChamberStyleManager ChamberStyleManager;
    public static RoadTool RoadTool;
    public static ActionManager ActionManager;
    public static SortingManager SortingManager;
    public static InterfaceManager InterfaceManager;
    public static void Initialise(UIServiceHub app)
    {
        App = app;
        Cursor = app.cursor;
        TextEditor = app.textEditor;
        DrainageTool = app.drainageTool;
        PanScript = app.panScript;
        PenCanvas = app.penCanvas;
        ChamberPropertiesManager = app.chamberPropertiesManager;
        HelperTextScript = app.helpText;
        PlotTool = app.plotTool;
        SelectionManager = app.selectionManager;
        ChamberStyleManager = app.chamberStyleManager;
        // RoadTool is not taken from the hub but searched for across the scene, and only when the
        // hub has a drainageTool. Otherwise it stays null.
        RoadTool = app.drainageTool != null ? FindFromApp<RoadTool>() : null;
        ActionManager = app.actionManager;
        SortingManager = app.sortingManager;
        InterfaceManager = app.interfaceManager;
        IsReady = true;
    }

    /// <summary>
    /// Searches loaded scene objects for the first object of type T, and the app is not consulted.
    /// </summary>
    private static T FindFromApp<T>() where T : Object
    {
        return Object.FindFirstObjectByType<T>();
    }
}

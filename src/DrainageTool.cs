/*
 * Lets a user draw drainage networks on a Unity UI canvas. While a placement mode is active,
 * Update reads the keyboard and mouse each frame and sends the input to node placement, line
 * creation, hotkey style cycling, combine mode and preview rotation. A run begins with
 * StartPlacement or StartBranchRun, which copy a RunPreset into the current* fields, falling back
 * to StyleLibrary values. PlaceNode then builds chambers through CreateNode and links each new one
 * to previousNode through CreateLineSegment, so previousNode carries the chain forward.
 * EndCurrentRun clears all of this shared state and the UI services reached through app. Line mode
 * and combine mode each swap out the current style and restore it from their own saved
 * DrainConfig.
 */
using System.Collections.Generic;
using DrainPlan;
using Nobi.UiRoundedCorners;
using SaveBuildManagerNamespace;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Start assigns its camera to a Canvas fetched from this same GameObject, so the component must
/// sit on a GameObject that has a Canvas.
/// </summary>
public class DrainageTool : MonoBehaviour
{
    /// <summary>
    /// Maps each DrainStyle to its size, colour, sewer type and placement type. Hotkey selection
    /// and run start-up read it, and most of them refuse to work when it is unassigned.
    /// </summary>
    [Header("Style Library Reference")]
    public StyleLibrary styleLibrary;

    // Hotkey to StyleEnum arrays
    static readonly Dictionary<KeyCode, DrainStyle[]> HotkeyStyles = new()
    {
      { KeyCode.M, new[] { DrainStyle.MH_Square_Filled, DrainStyle.MH_Circle_Filled, DrainStyle.MH_Triangle_Filled, DrainStyle.MH_Square_Outline, DrainStyle.MH_Circle_Outline, DrainStyle.MH_Triangle_Outline } },
      { KeyCode.I, new[] { DrainStyle.IC_Square_Filled, DrainStyle.IC_Circle_Filled, DrainStyle.IC_Rect_Filled, DrainStyle.IC_Square_Outline, DrainStyle.IC_Circle_Outline, DrainStyle.IC_Rect_Outline } },
      { KeyCode.G, new[] { DrainStyle.SinkGully, DrainStyle.Gully } },
      { KeyCode.A, new[] { DrainStyle.Aco } },
      { KeyCode.S, new[] { DrainStyle.SVP, DrainStyle.RWP } },
      { KeyCode.T, new[] { DrainStyle.SepticTank, DrainStyle.Soakaway } },
      { KeyCode.C, new[] { DrainStyle.HydroBrake, DrainStyle.Interceptor } },
      { KeyCode.R, new[] { DrainStyle.RoddingEye } },
      { KeyCode.O, new[] { DrainStyle.Outfall } },
      { KeyCode.P, new[] { DrainStyle.Point } },
    };

    #region Reference Systems
    /// <summary>
    /// Every UI service (cursor, grid, preview, prompts, help text, interface) is reached through
    /// this hub. Start replaces any Inspector value with the first UIServiceHub found in the scene.
    /// </summary>
    public UIServiceHub app;

    /// <summary>
    /// Start fills cam and sets it as the canvas world camera. Mouse-to-world conversion in
    /// GetMousePosition uses Camera.main instead.
    /// </summary>
    Camera cam;
    Canvas canvas;

    #endregion

    #region Core Settings

    /// <summary>
    /// While this is PlacementType.None, Update returns at once, so no hotkey, mouse or rotation
    /// input is handled.
    /// </summary>
    [Header("Current Drain")]
    public PlacementType placementType;
    /// <summary>
    /// Copied into every node and line that is created. It also decides which hotkey variants come
    /// first in GetOrderedStyles and forms part of each run root's name.
    /// </summary>
    public SewerType currentSewerType;
    /// <summary>
    /// DrainStyle.None here yields an unstyled node, which line mode, right-click bends and combine
    /// points rely on.
    /// </summary>
    public DrainStyle currentDrainStyle = DrainStyle.None;
    /// <summary>
    /// Passed as styleSizeMM in every DrainConfig built from the current state. Line mode and
    /// right-click force 250x250, and combine mode forces 150x150.
    /// </summary>
    public Vector2 currentNodeSize = Vector2.zero;
    /// <summary>
    /// An alpha of zero produces an invisible node. A preset colour with alpha zero is treated as
    /// unset and replaced by the library colour.
    /// </summary>
    public Color currentNodeCol = new Color(0f, 0f, 0f, 1f);

    /// <summary>
    /// Parent GameObject that groups all segments of one run under lineparent. It is created lazily
    /// by the first segment and set back to null by EndCurrentRun, so the next run gets a new root.
    /// </summary>
    [Header("Current Line")]
    public GameObject currentRun;
    /// <summary>
    /// The segment most recently made by PlaceNode. When it has fewer than two dots, EnterKeyDown
    /// removes it, and EndCurrentRun also removes it for a branch run.
    /// </summary>
    public lineController CurrentLine;   // reference lineController
    public Color currentLineColor = new Color(0f, 0f, 0f, 1f);
    public LineType currentLineType = LineType.Default;
    /// <summary>
    /// StartPlacement and StartBranchRun clamp this to at least 0.1, so a preset thickness of 0
    /// becomes 0.1.
    /// </summary>
    public float currentLineThickness = 1.5f;
    public int currentLineCount = 1;
    /// <summary>
    /// Space toggles between Upstream and Downstream. From None, the first toggle gives Upstream.
    /// </summary>
    public Direction currentDirection = Direction.None;

    /// <summary>
    /// Supplies arrow type, count and size to CreateLineSegment, which uses Default, 1 and 7.5 when
    /// this is null. It also overrides node size when the selected hotkey style equals the preset's
    /// style.
    /// </summary>
    [Header("Current Preset")]
    public RunPreset activePreset;

    /// <summary>
    /// Read together with NodeHovering as the chamber under the pointer, for attaching, combining
    /// and tank detection.
    /// </summary>
    [Header("Current Chamber")]
    public ChamberProperties currentNode;
    /// <summary>
    /// Start point for the next segment. While it is null, the next placed node begins the run and
    /// no line is drawn.
    /// </summary>
    public ChamberProperties previousNode;
    /// <summary>
    /// Parent chamber of a branch run. It stays highlighted until EndCurrentRun turns the highlight
    /// off.
    /// </summary>
    public ChamberProperties branchedNode;

    #endregion

    #region Status Toggles

    /// <summary>
    /// Marks a run started by StartBranchRun, which lets EndCurrentRun delete a branch line that
    /// never got a second dot.
    /// </summary>
    [Header("Status:")]
    public bool Branch = false;
    /// <summary>
    /// While set, left-click release placement and right-click bend placement are both skipped.
    /// </summary>
    public bool isoverlayhover = false;
    /// <summary>
    /// When false, each PlaceNode ends the run after one node, except for tanks and branch runs.
    /// </summary>
    public bool createLine = true;
    /// <summary>
    /// Only decides whether Feature styles switch the grid into square snapping.
    /// </summary>
    public bool snapToSquare = true;
    public bool NodeHovering = false;
    public bool ChamberMoving = false;
    public bool BranchArrow = false;
    public bool ContinueLine = false;
    public bool ChamberIsSelect = false;
    /// <summary>
    /// Consumed by the first PlaceNode of a branch, which adds a hidden connection node on the
    /// tank's rectangle. It also stops HandleCombineNode from acting while the parent tank is
    /// hovered.
    /// </summary>
    public bool isBranchingFromTank = false;
    /// <summary>
    /// Cleared when the left button is held longer than 0.5 s while panning, so the release that
    /// ends the pan places nothing.
    /// </summary>
    bool canPlace = true;

    #endregion

    #region Toggles
    [Header("Toggles")]
    public bool continuePlaceMode;
    /// <summary>
    /// Per-hotkey index into the ordered style list. It is cleared when a different hotkey is
    /// pressed and when a run ends.
    /// </summary>
    private Dictionary<KeyCode, int> variantIndex = new();
    /// <summary>
    /// The three feature fields are recorded when PlaceNode runs in Feature mode. EndCurrentRun
    /// reads them to decide whether to restart the feature, then resets them.
    /// </summary>
    SewerType prevFeatureSewerType;
    DrainStyle prevFeatureStyle;
    bool isFeatureRun;
    #endregion

    #region colors
    /// <summary>
    /// SetLineColours overwrites these with the colours held by LineOptions at Start.
    /// </summary>
    [Header("Colors")]
    public Color FoulColour;
    public Color StormColour;
    public Color CombinedColour;
    #endregion


    #region References

    /// <summary>
    /// The Aco prefab must carry an AcoScript whose Point child serves as the node's
    /// ChamberProperties. The chamber prefab needs a ChamberProperties somewhere in its hierarchy.
    /// </summary>
    [Header("Chamber")]
    [SerializeField] GameObject ChamberPrefab, AcoPrefab;
    /// <summary>
    /// Parent for every node that CreateNode instantiates.
    /// </summary>
    public Transform dotparent;

    /// <summary>
    /// lineprefab must carry a lineController on its root, because CreateLineSegment reads it with
    /// GetComponent.
    /// </summary>
    [Header("Lines")]
    [SerializeField] GameObject lineprefab;
    /// <summary>
    /// Run root GameObjects are parented here with local XY kept and z set to 0.
    /// </summary>
    public Transform lineparent;
    public Transform DefectParent;
    #endregion

    #region Debug

    [Header("Debug refs")]
    public lineController TempLineController;
    public lineController CoreLine;
    public OverlayLine FocusedOverlay;
    [HideInInspector] public Vector3 BlindPointPOS;

    /// <summary>
    /// Seconds the left button has been held, reset on every press and release.
    /// </summary>
    float holdTimer = 0f;
    /// <summary>
    /// Set by StartBranchRun so that a branch draws its segments even when createLine is off.
    /// EndCurrentRun clears it.
    /// </summary>
    bool _ignoreCreateLineForThisRun = false;

    #endregion


    #region BlindPoint

    /// <summary>
    /// Indices of the two consecutive line-renderer positions that bound the segment FindClosest
    /// chose. MoveDot projects onto the segment between them.
    /// </summary>
    int nearestPointIndex1, nearestPointIndex2;

    LineOptions LineOptions;

    /// <summary>
    /// Line renderer whose positions bound the path a blind dot may slide along during MoveDot.
    /// </summary>
    LineRenderer BlindPointLine;
    GameObject blinddot;

    #endregion

    /// <summary>
    /// Counter only ever incremented, giving segments the names line:1, line:2 and so on across all
    /// runs.
    /// </summary>
    int segmentIndex = 0;

    /// <summary>
    /// Tells HandleHotkeyInput whether a key press should cycle variants (same key) or reset every
    /// index (different key).
    /// </summary>
    KeyCode lastHotkeyPressed = KeyCode.None;
    /// <summary>
    /// Set by CreateBlindConnection so that the next left-button release only clears state and
    /// places nothing.
    /// </summary>
    bool justCreatedBlindThisFrame = false;


    // Runtime placement state
    private DrainConfig prevDrainConfig;
    // Combine mode keeps its own, so entering it in line mode leaves what line mode restores.
    private DrainConfig prevCombineConfig;

    /// <summary>
    /// Degrees applied per press: Q rotates the preview by +15 and E by -15, and the angles add up
    /// until the next placement.
    /// </summary>
    private const float rotationStep = 15f;


    /// <summary>
    /// Returns the variants for a hotkey, with those whose library sewer type equals
    /// currentSewerType (or the preset's, if that is None) moved ahead of the rest. For example, if
    /// only the second of two styles matches, the result is [second, first]. Lists whose first
    /// style places as a Chamber keep their table order.
    /// </summary>
    DrainStyle[] GetOrderedStyles(KeyCode key)
    {
        // For a key missing from HotkeyStyles, fullList is null and null is returned. When only
        // the library is missing, the list comes back unsorted.
        if (!HotkeyStyles.TryGetValue(key, out var fullList) || styleLibrary == null)
        {
            Debug.LogWarning($"[GetOrderedStyles] No styles for {key} or styleLibrary missing.");
            return fullList;
        }

        if (fullList.Length > 0)
        {
            var firstCfg = styleLibrary.GetStyle(fullList[0]);
            if (firstCfg != null && firstCfg.placementType == PlacementType.Chamber)
                return fullList;
        }

        // A run with no sewer type set yet still gets ordering from the active preset.
        var prioritySewer = currentSewerType;
        if (prioritySewer == SewerType.None && activePreset != null)
            prioritySewer = activePreset.sewerType;

        var combined = new List<(DrainStyle style, SewerType sewer)>(fullList.Length);
        foreach (var style in fullList)
        {
            var cfg = styleLibrary.GetStyle(style);
            var sewerOf = cfg != null ? cfg.sewerType : SewerType.None;
            combined.Add((style, sewerOf));

            // A style missing from the library is ranked as SewerType.None, so it comes first only
            // when the priority sewer is also None.
            if (cfg == null)
                Debug.LogWarning($"[GetOrderedStyles] Style '{style}' not found in StyleLibrary.");
        }

        // The comparer only separates matching from non-matching entries. Matching entries compare
        // as smaller, so they move to the front.
        combined.Sort((a, b) =>
        {
            bool aMatch = a.sewer == prioritySewer;
            bool bMatch = b.sewer == prioritySewer;

            if (aMatch == bMatch)
                return 0;
            if (aMatch)
                return -1;
            return 1;
        });

        var ordered = new DrainStyle[combined.Count];
        for (int i = 0; i < combined.Count; i++)
            ordered[i] = combined[i].style;
        return ordered;
    }

    /// <summary>
    /// Looks up the scene services this tool depends on and puts the toggles back to their
    /// defaults. continuePlaceMode is always turned off here.
    /// </summary>
    public void Start()
    {
        cam = FindFirstObjectByType<Camera>();
        canvas = GetComponent<Canvas>();
        canvas.worldCamera = cam;

        app = FindFirstObjectByType<UIServiceHub>();

        LineOptions = FindFirstObjectByType<LineOptions>();

        continuePlaceMode = false;
        createLine = true;
        snapToSquare = true;
        SetLineColours();
    }

    /// <summary>
    /// Order matters. Combine handling runs first and reads the mouse itself, so in Combine mode
    /// the early return below keeps left clicks away from OnLeftMouseUp and stops hotkeys from
    /// switching style mid-combine.
    /// </summary>
    public void Update()
    {
        if (placementType == PlacementType.None) return;

        HandleCombineNode();

        if (Input.GetKeyDown(KeyCode.Space))
            HandleDirectionChange();

        // Return and Escape both end the run through EnterKeyDown, which first removes a dangling
        // one-dot line.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape))
            EnterKeyDown();

        if (placementType == PlacementType.Combine)
            return;     // reserve inputs for combineNode options

        // Blind placement shows the Add cursor while the pointer is over the drawing canvas. Blind
        // points themselves are created through overlays, not by clicks.
        if (placementType == PlacementType.Blind
          && app.cursor.currentMode != CursorManager.Mode.Add && app.penCanvas.ishovering)
        {
            app.cursor.AddMode();
        }

        HandleHotkeyInput();

        if (Input.GetMouseButtonDown(0)) OnLeftMouseDown();
        if (Input.GetMouseButton(0)) OnLeftMouseHold();
        if (Input.GetMouseButtonUp(0)) OnLeftMouseUp();
        if (Input.GetMouseButtonDown(1)) OnRightMouseDown();

        if (Input.GetKeyDown(KeyCode.Q)) RotatePreview(rotationStep);
        if (Input.GetKeyDown(KeyCode.E)) RotatePreview(-rotationStep);
    }

    #region RunLifecycle

    /// <summary>
    /// Puts all run state back to idle. It deletes a branch line that never reached a second dot,
    /// resets hotkey labels and UI services, and, if a feature was placed with continuePlaceMode
    /// on, schedules the same feature to start again.
    /// </summary>
    public void EndCurrentRun()
    {
        // Only a line with exactly one dot passes this test. Its first renderer position is pinned
        // back onto that dot.
        if (CurrentLine != null && CurrentLine.dots.Count > 0 && CurrentLine.dots.Count < 2)
            if (CurrentLine.dots[0] != null)
                CurrentLine.lineRenderer.SetPosition(0, CurrentLine.dots[0].transform.position);

        // A branch that ended with at most one dot is removed from currentNode's line list and
        // destroyed, so no stray line object remains.
        if (Branch && CurrentLine != null && CurrentLine.dots.Count <= 1)
        {
            if (currentNode != null)
                currentNode.GetComponent<ChamberProperties>()?.LineControllers.Remove(CurrentLine);

            Destroy(CurrentLine.gameObject);
        }

        if (Branch && branchedNode != null)
            branchedNode.SetDrainHighlight(false);

        // From here the run's state is reset field by field. previousNode is set to null so that
        // the next PlaceNode starts a new run.
        branchedNode = null;
        CurrentLine = null;

        previousNode = null;
        placementType = PlacementType.None;
        currentSewerType = SewerType.None;
        currentDrainStyle = DrainStyle.None;
        activePreset = null;

        currentRun = null;
        currentLineColor = Color.black;
        currentDirection = Direction.None;
        currentLineCount = 1;
        currentLineType = LineType.Default;

        _ignoreCreateLineForThisRun = false;

        Branch = BranchArrow = isoverlayhover = ContinueLine = false;

        app.interfaceManager?.ClearAllHotkeyHighlights();
        app.previewWindowManager.StopPreviewWindow();

        // Each hotkey label is reset to its stored variant shown 1-based, or to 1 if none is
        // stored. For example, a stored 2 for M shows as 3 of 6. This has to happen before
        // variantIndex is cleared below.
        foreach (var kvp in HotkeyStyles)
        {
            int count = kvp.Value.Length;
            int current = variantIndex.ContainsKey(kvp.Key) ? variantIndex[kvp.Key] + 1 : 1;

            app.interfaceManager?.UpdateHotkeyVariant(kvp.Key, current, count, false);
        }

        // Edit mode stays open only when a feature chain is about to restart.
        if (!isFeatureRun || !continuePlaceMode)
            app.interfaceManager.ExitEditMode();

        app.helpText.active = true;

        app.helpText?.ClearHelpTexts();

        app.gridManager.DefaultSnapMode();
        app.cursor.Default();
        app.drainagePreviewHandler.EndPreview();
        app.drainagePreviewHandler.ResetPreviewState();

        app.prompt.ClearPrompt();

        variantIndex.Clear();
        lastHotkeyPressed = KeyCode.None;

        // The style goes into the coroutine as an argument because prevFeatureStyle is overwritten
        // on the next lines, before the coroutine resumes.
        if (isFeatureRun && continuePlaceMode)
        {
            StartCoroutine(startNewFeatureNextFrame(prevFeatureStyle));
        }

        isFeatureRun = false;
        prevFeatureStyle = DrainStyle.Node;
        prevFeatureSewerType = SewerType.None;
    }

    /// <summary>
    /// Waits until the end of the frame before asking the toolbar to restart the feature, so the
    /// restart sees the fully reset state.
    /// </summary>
    System.Collections.IEnumerator startNewFeatureNextFrame(DrainStyle style)
    {
        yield return new WaitForEndOfFrame();   // runs next frame after this destruction
        app.drainToolbar.StartFeature(style);
    }

    #endregion

    #region Placement Logic

    /// <summary>
    /// Begins a new run from a preset. Its category becomes the placement type, preset values take
    /// priority and library values fill the gaps. previousNode is not touched here, so a clean
    /// start relies on EndCurrentRun having cleared it.
    /// </summary>
    public void StartPlacement(RunPreset preset)
    {
        if (preset == null)
        {
            Debug.LogWarning("[DrainageTool] StartPlacement called with null preset.");
            return;
        }

        if (styleLibrary == null)
        {
            Debug.LogError("[DrainageTool] No StyleLibrary assigned!");
            return;
        }

        // close menu + reset aux state
        app.interfaceManager.ExitMenu();
        currentRun = null;
        CurrentLine = null;
        activePreset = preset;
        placementType = preset.category;
        app.cursor.SetGridCursor(CursorManager.Mode.None, 100f, true, true,
                                CursorManager.FollowMode.Snapped);

        // fallback defaults
        var styleCfg = styleLibrary.GetStyle(preset.selectedStyle);
        // If the preset's style is not in the library, the fallbacks are DrainStyle.None, 600x600
        // and black.
        var drainStyle = DrainStyle.None;
        var styleSize = new Vector2(600, 600);
        var styleColor = Color.black;

        if (styleCfg != null)
        {
            drainStyle = styleCfg.drainStyle;
            styleSize = styleCfg.styleSizeMM;
            styleColor = styleCfg.styleColor;
        }
        else
            Debug.LogWarning($"[DrainageTool] Style {preset.selectedStyle} not found in library. Using fallback.");

        // ----- read from preset NOT styleCfg -----
        currentSewerType = preset.sewerType;
        currentDrainStyle = drainStyle;
        // A zero preset size means "use the library size". For example, preset (0,0) with library
        // (1200,1200) gives 1200x1200.
        currentNodeSize = preset.chamberSizeMM != Vector2.zero ? preset.chamberSizeMM : styleSize;
        // A preset colour with zero alpha is treated as unset, so the library colour is used.
        currentNodeCol = preset.chamberColor.a > 0f ? preset.chamberColor : styleColor;
        currentDirection = preset.lineConfig.direction;
        currentLineColor = preset.lineConfig.lineColor;
        currentLineType = preset.lineConfig.lineType;
        currentLineThickness = Mathf.Max(0.1f, preset.lineConfig.lineThickness);
        currentLineCount = preset.lineConfig.numberOfPipes;

        // -----------------------------------------
        var previewConfig = new DrainConfig
        {
            sewerType = currentSewerType,
            drainStyle = currentDrainStyle,
            styleColor = currentNodeCol,
            styleSizeMM = currentNodeSize
        };


        // The preview receives the preset's full lineConfig, arrow settings included. Later
        // UpdatePreview calls build a LineConfig without arrows.
        app.drainagePreviewHandler.StartPreview(previewConfig, preset.lineConfig);

        // default(KeyValuePair) is (KeyCode.None, 0). HotkeyStyles has no None key, so a real
        // match never equals it, and equality here means the style has no hotkey.
        var foundKey = GetHotkeyForStyle(currentDrainStyle);
        if (!foundKey.Equals(default(KeyValuePair<KeyCode, int>)))
        {
            KeyCode key = foundKey.Key;
            int variantIdx = foundKey.Value;

            // Seeding the index and lastHotkeyPressed makes the next press of this key cycle on
            // from this variant. The stored index is the style's position in HotkeyStyles, not in
            // the reordered list.
            variantIndex[key] = variantIdx;
            app.interfaceManager?.HighlightHotkey(key.ToString());
            app.interfaceManager?.UpdateHotkeyVariant(key, variantIdx + 1, HotkeyStyles[key].Length);
            lastHotkeyPressed = key;
        }
    }

    /// <summary>
    /// Starts a run from an existing chamber. EndCurrentRun runs first, then the Branch fields are
    /// set so the first placed node connects back to fromChamber. When the parent is a septic tank
    /// or soakaway, the connection starts at the tank's edge.
    /// </summary>
    public void StartBranchRun(ChamberProperties fromChamber, RunPreset preset)
    {
        if (fromChamber == null || preset == null) return;

        if (styleLibrary == null)
        {
            Debug.LogError("[DrainageTool] No StyleLibrary assigned!");
            return;
        }

        EndCurrentRun();   // safe reset

        // Branch segments are drawn even when createLine is off.
        _ignoreCreateLineForThisRun = true;

        Branch = true;
        branchedNode = fromChamber;
        isBranchingFromTank = fromChamber.drainStyle == DrainStyle.SepticTank
                   || fromChamber.drainStyle == DrainStyle.Soakaway;

        activePreset = preset;               // remember so overlay picks up arrows etc.

        // A branch always places chambers, whatever category the preset has.
        placementType = PlacementType.Chamber;
        app.cursor.SetGridCursor(CursorManager.Mode.None, 100f, true, true,
                                 CursorManager.FollowMode.Snapped);

        // ----- read from preset first, fall back to library -----
        Vector2 chamberSize = preset.chamberSizeMM;
        Color chamberColor = preset.chamberColor;
        var styleCfg = styleLibrary.GetStyle(preset.selectedStyle);
        if (styleCfg != null)                       // fallback only
        {
            if (chamberSize == Vector2.zero) chamberSize = styleCfg.styleSizeMM;
            if (chamberColor.a <= 0f) chamberColor = styleCfg.styleColor;
        }
        // ---------------------------------------------------------

        currentSewerType = branchedNode.sewerType;
        currentDrainStyle = preset.selectedStyle;
        currentNodeSize = chamberSize;
        currentNodeCol = chamberColor;
        // Branch lines always start with Upstream arrows.
        currentDirection = Direction.Upstream;

        currentLineColor = preset.lineConfig.lineColor;
        currentLineType = preset.lineConfig.lineType;
        currentLineThickness = Mathf.Max(0.1f, preset.lineConfig.lineThickness);
        currentLineCount = preset.lineConfig.numberOfPipes;

        CurrentLine = null;               // will create manually
        // With the parent as previousNode, the first placed node gets a line straight from it.
        previousNode = fromChamber;           // start run from parent
        fromChamber.SetDrainHighlight(true);
        UpdatePreview(PreviewUpdateType.Full);
        var foundKey = GetHotkeyForStyle(currentDrainStyle);
        if (!foundKey.Equals(default(KeyValuePair<KeyCode, int>)))
        {
            KeyCode key = foundKey.Key;
            int variantIdx = foundKey.Value;

            variantIndex[key] = variantIdx;
            app.interfaceManager?.HighlightHotkey(key.ToString());
            app.interfaceManager?.UpdateHotkeyVariant(key, variantIdx + 1, HotkeyStyles[key].Length);
            lastHotkeyPressed = key;
        }
    }

    #region PlaceNode
    /// <summary>
    /// Core placement step. It optionally adds a tank-edge connection point, creates a node unless
    /// one is provided, draws a segment from previousNode, ends the run on an Outfall, advances
    /// previousNode, switches into line mode for features and tanks, and ends single-node runs.
    /// useSnap false reads the raw, unsnapped pointer position.
    /// </summary>
    public void PlaceNode(ChamberProperties providedNode = null, bool useSnap = true)
    {
        ChamberProperties placedNode = providedNode;
        // Recorded before previousNode changes, so an Outfall placed as the very first node does
        // not end the run.
        bool justStarted = previousNode == null;

        if (currentRun == null)
            app.drainToolbar.DrainageHelpPrompts();

        // Runs once per tank branch. A hidden 300x300 connection node is made at the point given
        // by GetTankPerimeterPoint and becomes previousNode, so the segment starts at the tank's
        // rectangle rather than its centre.
        if (Branch && isBranchingFromTank && previousNode != null)
        {
            Vector3 mouseWorld = app.gridManager.GetMouseWorldPos(!useSnap);
            Vector3 tankEdgePoint = GetTankPerimeterPoint(previousNode, mouseWorld);

            var config = new DrainConfig
            {
                drainStyle = DrainStyle.None,
                sewerType = previousNode.sewerType,
                styleColor = Color.black,
                styleSizeMM = new Vector2(300, 300),
            };

            var cp = CreateNode(tankEdgePoint, config);
            MakeNodeConnectionPoint(cp);
            previousNode = cp;

            isBranchingFromTank = false;
        }

        if (placedNode == null)
        {
            Vector3 pos = app.gridManager.GetMouseWorldPos(!useSnap);
            pos.z = 0;

            var config = new DrainConfig
            {
                drainStyle = currentDrainStyle,
                sewerType = currentSewerType,
                styleColor = currentNodeCol,
                styleSizeMM = currentNodeSize,
            };

            // May return null when the chamber prefab lacks ChamberProperties. Everything below
            // checks placedNode before using it.
            placedNode = CreateNode(pos, config);

            // apply rotation to the actual placed object
            if (app?.drainagePreviewHandler?.ghostInstance != null && placedNode != null)
            {
                if (config.drainStyle == DrainStyle.Aco)
                {
                    placedNode.transform.parent.transform.rotation =
                        app.drainagePreviewHandler.ghostInstance.transform.rotation;
                }
                else
                {
                    placedNode.transform.rotation =
                        app.drainagePreviewHandler.ghostInstance.transform.rotation;
                }
            }
        }


        // ✅ Create any line to draw BEFORE previousNode is replaced
        bool lineShouldBeDrawn = createLine || _ignoreCreateLineForThisRun;
        // Tanks never get a segment from this call, even with createLine on.
        if (placementType == PlacementType.Tank)
            lineShouldBeDrawn = false;

        // The segment has to be made before previousNode is replaced below, because previousNode
        // is its start.
        if (lineShouldBeDrawn && placedNode != null && previousNode != null)
        {
            CurrentLine = CreateLineSegment(previousNode, placedNode);
        }

        // Placing an Outfall after the first node closes the run right after its segment is drawn.
        if (placedNode != null && placedNode.drainStyle == DrainStyle.Outfall && !justStarted)
        {
            EndCurrentRun();
            return;
        }

        // ✅ Advance the run only if we actually want to continue
        if (placedNode != null && placementType != PlacementType.Tank)
            previousNode = placedNode;

        // Feature behavior
        if (placementType == PlacementType.Feature && previousNode != null)
        {
            isFeatureRun = true;
            prevFeatureStyle = currentDrainStyle;
            prevFeatureSewerType = currentSewerType;

            if (lineShouldBeDrawn)
            {
                SetLineMode(true);
            }
        }

        if (placementType == PlacementType.Line)
        {
            app.helpText.HighlightPrompt(app.helpText.LKey);
        }

        // End conditions
        if (!lineShouldBeDrawn)
        {
            bool isOrphanTank = placementType == PlacementType.Tank && previousNode == null;
            if (placementType != PlacementType.Tank || isOrphanTank)
            {
                EndCurrentRun();
                return;
            }
            else if (placementType == PlacementType.Tank && previousNode != null)
            {
                SetLineMode(true);
            }
        }

        // Each placement starts the next preview at zero rotation, clearing any Q/E rotation
        // applied so far.
        ResetPreviewRotation();
    }
    #endregion

    /// <summary>
    /// Connects the run to an existing chamber instead of creating a new one. It refuses a missing,
    /// repeated or same-line target, and the run ends unless Shift is held.
    /// </summary>
    private void AttachToNode(ChamberProperties targetNode)
    {
        if (targetNode == null)
        {
            Debug.LogWarning("[Connect] targetNode is null");
            return;
        }

        if (previousNode == null)
        {
            Debug.LogWarning("[Connect] previousNode is null");
            return;
        }

        if (targetNode == previousNode)
        {
            Debug.LogWarning("[Connect] Same node selected");
            return;
        }

        if (targetNode.line != null && previousNode.line != null && targetNode.line == previousNode.line)
        {
            Debug.LogWarning("[Connect] Nodes belong to same line");
            return;
        }

        // With a provided node, PlaceNode creates nothing. It draws the segment to targetNode and
        // makes targetNode the new previousNode.
        PlaceNode(targetNode);

        if (!(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
            EndCurrentRun();
    }

    /// <summary>
    /// Inserts an invisible blind node into an existing line at blindPos, joins previousNode to it
    /// with a new line marked as blind, ends the run and records an undoable "Add Blind" action.
    /// </summary>
    public void CreateBlindConnection(OverlayLine overlay, Vector3 blindPos)
    {
        // With nothing to connect, the placement and preview are dropped without calling
        // EndCurrentRun.
        if (overlay == null || previousNode == null)
        {
            Debug.LogWarning("[Blind] Cannot create blind connection — missing overlay or previousNode");
            placementType = PlacementType.None;
            app.drainagePreviewHandler.EndPreview();
            return;
        }

        lineController lineCtrl = overlay.GetComponentInParent<lineController>();
        ChamberProperties from = previousNode;

        // The blind node is transparent, 400x400 and unstyled.
        var config = new DrainConfig
        {
            drainStyle = DrainStyle.None,
            sewerType = currentSewerType,
            styleColor = new Color(0, 0, 0, 0),
            styleSizeMM = new Vector2(400, 400),
        };

        // With isBlind, CreateNode returns before naming, marking unsaved changes or recording an
        // action. This method records its own action below instead.
        var blindNode = CreateNode(blindPos, config, isBlind: true);
        blindNode.line = lineCtrl;

        var nearbyDotA = lineCtrl.FindNearByDotsByPoint(blindNode.gameObject, 0);
        var nearbyDotB = lineCtrl.FindNearByDotsByPoint(blindNode.gameObject, 1);

        // The node goes just after the lower of the two dot indices. For example, dots at 3 and 4
        // put it at index 4. The renderer positions are then rebuilt from every dot. If either dot
        // lookup fails, the node is not added to the line's dots.
        if (nearbyDotA != null && nearbyDotB != null)
        {
            int idxA = lineCtrl.dots.IndexOf(nearbyDotA.GetComponent<ChamberProperties>());
            int idxB = lineCtrl.dots.IndexOf(nearbyDotB.GetComponent<ChamberProperties>());
            int insertIndex = Mathf.Min(idxA, idxB) + 1;

            lineCtrl.dots.Insert(insertIndex, blindNode);
            lineCtrl.lineRenderer.positionCount = lineCtrl.dots.Count;
            for (int i = 0; i < lineCtrl.dots.Count; i++)
                lineCtrl.lineRenderer.SetPosition(i, lineCtrl.dots[i].transform.position);

            lineCtrl.RebuildOverlays();
        }

        lineController newLine = CreateLineSegment(from, blindNode);

        if (newLine != null)
        {
            // Each side is registered with the other's controllers. The Contains checks keep the
            // lists free of duplicates.
            newLine.blindline = true;
            from.IslastbfBlind = true;

            if (!blindNode.LineControllers.Contains(lineCtrl))
                blindNode.LineControllers.Add(lineCtrl);

            if (!blindNode.LineControllers.Contains(newLine))
                blindNode.LineControllers.Add(newLine);

            // Records the new line's random code on the blind node.
            blindNode.blindlinecode = newLine.code;

            if (!from.LineControllers.Contains(newLine))
                from.LineControllers.Add(newLine);
        }

        EndCurrentRun();
        app.drainagePreviewHandler.EndPreview();

        // The mouse release that follows this frame is swallowed by OnLeftMouseUp.
        justCreatedBlindThisFrame = true;

        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.DotWithLinePayload
            {
                dotJson = SaveBuildManager.Instance.SaveDotToJson(blindNode.gameObject, false)
            };

            ActionManager.Instance.AddAction("Add Blind", ActionManager.ActionType.Create, JsonUtility.ToJson(payload), blindNode.gameObject.tag);
        }
    }

    #endregion

    #region Input Handling

    void HandleHotkeyInput()
    {
        foreach (var kvp in HotkeyStyles)
        {
            if (Input.GetKeyDown(kvp.Key))
            {
                // If we're in a line placement then exit out
                if (placementType == PlacementType.Line)
                {
                    SetLineMode(false);
                }

                var styles = GetOrderedStyles(kvp.Key);
                if (styles != null)
                {
                    int currentVariant = variantIndex.GetValueOrDefault(kvp.Key, 0);

                    if (lastHotkeyPressed != KeyCode.None && lastHotkeyPressed != kvp.Key)
                    {
                        variantIndex.Clear();            // 👈 reset shared counter
                        currentVariant = 0;
                    }
                    else if (lastHotkeyPressed == kvp.Key)
                    {
                        // Second press → cycle
                        currentVariant = (currentVariant + 1) % styles.Length;
                    }
                    else
                    {
                        // First press → check if style was selected from UI
                        var foundKey = GetHotkeyForStyle(currentDrainStyle);
                        // If the currently selected style belongs to this key, cycling starts from
                        // its place in the ordered list. styles holds the same entries as the
                        // key's table list, so the index is always found.
                        if (!foundKey.Equals(default(KeyValuePair<KeyCode, int>)) && foundKey.Key == kvp.Key)
                        {
                            // sync to UI-selected variant, at its place in the ordered list
                            currentVariant = System.Array.IndexOf(styles, currentDrainStyle);
                        }
                        else
                        {
                            currentVariant = 0;
                        }
                    }

                    variantIndex[kvp.Key] = currentVariant;
                    currentDrainStyle = styles[currentVariant];
                    lastHotkeyPressed = kvp.Key;

                    // The library entry also sets placementType, so a hotkey can switch between
                    // chamber, feature and other modes.
                    var cfg = styleLibrary.GetStyle(currentDrainStyle);
                    if (cfg != null)
                    {
                        currentNodeSize = cfg.styleSizeMM;
                        currentNodeCol = cfg.styleColor;
                        placementType = cfg.placementType;
                    }

                    // Feature styles use square snapping when snapToSquare is on. Otherwise, any
                    // square snapping left over is switched back to the default.
                    if (cfg != null && cfg.placementType == PlacementType.Feature && snapToSquare)
                    {
                        app.gridManager.SnapToSquareMode();   // will use feature snapping scheme
                    }
                    else if (app.gridManager.SnapToSquare)
                    {
                        app.gridManager.DefaultSnapMode();
                    }

                    // Only override size if we have a size
                    if (currentDrainStyle == activePreset?.selectedStyle &&
                        activePreset.chamberSizeMM != Vector2.zero)
                    {
                        // The preset's custom size is used only when the chosen variant is the
                        // preset's own style.
                        currentNodeSize = activePreset.chamberSizeMM;
                    }


                    UpdatePreview();
                    app.interfaceManager?.HighlightHotkey(kvp.Key.ToString());
                    app.interfaceManager?.UpdateHotkeyVariant(kvp.Key, currentVariant + 1, styles.Length);
                    // Stops after the first matching key, so pressing two hotkeys in the same
                    // frame acts on only one of them.
                    break;
                }
            }
        }

        // Keyboard 1-4
        if (Input.GetKeyDown(KeyCode.Alpha1)) SetLineType(LineType.Default);
        else if (Input.GetKeyDown(KeyCode.Alpha2)) SetLineType(LineType.Dashed);
        else if (Input.GetKeyDown(KeyCode.Alpha3)) SetLineType(LineType.Dotted);
        else if (Input.GetKeyDown(KeyCode.Alpha4)) SetLineType(LineType.Hybrid);

        // Numpad 1-4
        if (Input.GetKeyDown(KeyCode.Keypad1)) SetLineType(LineType.Default);
        else if (Input.GetKeyDown(KeyCode.Keypad2)) SetLineType(LineType.Dashed);
        else if (Input.GetKeyDown(KeyCode.Keypad3)) SetLineType(LineType.Dotted);
        else if (Input.GetKeyDown(KeyCode.Keypad4)) SetLineType(LineType.Hybrid);

        // L toggles line mode. The help prompt follows the new state.
        if (Input.GetKeyDown(KeyCode.L))
        {
            bool newMode = placementType != PlacementType.Line;
            SetLineMode(newMode);

            if (newMode)
                app.helpText.HighlightPrompt(app.helpText.LKey);
            else
                app.helpText.UnHighlightAll();
        }
    }

    /// <summary>
    /// Does nothing when the type is unchanged. Otherwise it refreshes only the line part of the
    /// preview and the edit bar, and clears the key highlight 0.2 s later.
    /// </summary>
    void SetLineType(LineType type)
    {
        if (currentLineType == type)
            return;

        currentLineType = type;

        UpdatePreview(PreviewUpdateType.LineOnly);
        app.interfaceManager.UpdateEditModeDrainageBar();
        app.interfaceManager.HighlightLineType(type);


        StartCoroutine(clearKeyHighlightAfterDelay());
    }

    // Called by UI when player selects a style
    public void HandleHotkeyFromUI(KeyCode key)
    {
        // Keys with no styles are ignored. Otherwise this follows the keyboard path in
        // HandleHotkeyInput, and it also returns when the ordered list is empty.
        if (!HotkeyStyles.ContainsKey(key))
            return;

        // Exit line mode if needed
        if (placementType == PlacementType.Line)
            SetLineMode(false);

        var styles = GetOrderedStyles(key);
        if (styles == null || styles.Length == 0)
            return;

        int currentVariant = variantIndex.GetValueOrDefault(key, 0);

        // Same trap-catch logic as keyboard HandleHotkeyInput
        if (lastHotkeyPressed != KeyCode.None && lastHotkeyPressed != key)
        {
            variantIndex.Clear();
            currentVariant = 0;
        }
        else if (lastHotkeyPressed == key)
        {
            // Second consecutive press of same style → cycle to next variant
            currentVariant = (currentVariant + 1) % styles.Length;
        }
        else
        {
            // First press — check if directly clicking a style already selected
            var foundKey = GetHotkeyForStyle(currentDrainStyle);
            // A style just picked in the UI is kept on this first press rather than cycled past.
            if (!foundKey.Equals(default(KeyValuePair<KeyCode, int>)) && foundKey.Key == key)
            {
                // just picked from UI, don't cycle yet; its place in the ordered list
                currentVariant = System.Array.IndexOf(styles, currentDrainStyle);
            }
            else
            {
                currentVariant = 0;
            }
        }

        variantIndex[key] = currentVariant;
        currentDrainStyle = styles[currentVariant];
        lastHotkeyPressed = key;

        var cfg = styleLibrary.GetStyle(currentDrainStyle);
        if (cfg != null)
        {
            currentNodeSize = cfg.styleSizeMM;
            currentNodeCol = cfg.styleColor;
            placementType = cfg.placementType;
        }

        if (cfg != null && cfg.placementType == PlacementType.Feature && snapToSquare)
            app.gridManager.SnapToSquareMode();
        else if (app.gridManager.SnapToSquare)
            app.gridManager.DefaultSnapMode();

        if (currentDrainStyle == activePreset?.selectedStyle &&
            activePreset.chamberSizeMM != Vector2.zero)
        {
            currentNodeSize = activePreset.chamberSizeMM;
        }

        UpdatePreview();
        app.interfaceManager?.HighlightHotkey(key.ToString());
        app.interfaceManager?.UpdateHotkeyVariant(key, currentVariant + 1, styles.Length);
    }

    /// <summary>
    /// Line mode places unstyled, transparent 250x250 nodes that act only as bend points. Turning
    /// it on saves the current state and turning it off restores it. Repeated calls in the same
    /// direction do nothing, so the saved state is never overwritten by line-mode values.
    /// </summary>
    void SetLineMode(bool active)
    {
        if (active)
        {
            if (placementType == PlacementType.Line) return;

            // Saved in prevDrainConfig, which combine mode never touches.
            prevDrainConfig = new DrainConfig
            {
                sewerType = currentSewerType,
                placementType = placementType,
                drainStyle = currentDrainStyle,
                styleColor = currentNodeCol,
                styleSizeMM = currentNodeSize,
            };

            placementType = PlacementType.Line;
            currentDrainStyle = DrainStyle.None;

            var tc = Color.black;
            tc.a = 0f;
            currentNodeCol = tc;

            currentNodeSize = new Vector2(250, 250);

            app.interfaceManager.ClearAllHotkeyHighlights();
            app.prompt.SendPrompt("<b>Line Mode</b> | Enabled");
        }
        else
        {
            if (placementType != PlacementType.Line) return;
            // A saved placement type of None falls back to Chamber, so leaving line mode never
            // turns placement off.
            placementType = prevDrainConfig.placementType != PlacementType.None
                ? prevDrainConfig.placementType
                : PlacementType.Chamber;

            currentDrainStyle = prevDrainConfig.drainStyle;
            currentNodeSize = prevDrainConfig.styleSizeMM;
            currentNodeCol = prevDrainConfig.styleColor;

            // Re-highlights the restored style's hotkey. lastHotkeyPressed is left unchanged.
            var foundKey = GetHotkeyForStyle(currentDrainStyle);
            if (!foundKey.Equals(default(KeyValuePair<KeyCode, int>)))
            {
                KeyCode key = foundKey.Key;
                int variantIdx = foundKey.Value;

                variantIndex[key] = variantIdx;
                app.interfaceManager?.HighlightHotkey(key.ToString());
                app.interfaceManager?.UpdateHotkeyVariant(key, variantIdx + 1, HotkeyStyles[key].Length);
            }

            app.prompt.SendPrompt("<b>Line Mode</b> | Disabled");
        }

        UpdatePreview();
    }
    /// <summary>
    /// Clears all hotkey highlights 0.2 s after a line type change.
    /// </summary>
    System.Collections.IEnumerator clearKeyHighlightAfterDelay()
    {
        yield return new WaitForSeconds(0.2f);
        app.interfaceManager.ClearAllHotkeyHighlights();
    }
    /// <summary>
    /// Linear search for the first hotkey whose list contains the style, returning that key and the
    /// style's index in the table list. When nothing matches it returns default, which is
    /// (KeyCode.None, 0).
    /// </summary>
    KeyValuePair<KeyCode, int> GetHotkeyForStyle(DrainStyle style)
    {
        foreach (var kvp in HotkeyStyles)
        {
            var styles = kvp.Value;
            for (int i = 0; i < styles.Length; i++)
            {
                if (styles[i] == style)
                    return new KeyValuePair<KeyCode, int>(kvp.Key, i); // return key + index
            }
        }
        return default; // none found
    }
    #endregion

    #region Factories

    /// <summary>
    /// Creates a node under dotparent at pos with z forced to 0, using the Aco prefab for Aco and
    /// the chamber prefab otherwise. It names the node, marks unsaved changes and optionally
    /// records an undo action. A chamber prefab without ChamberProperties gives null. Blind nodes
    /// are returned unnamed and unrecorded.
    /// </summary>
    public ChamberProperties CreateNode(Vector3 pos, DrainConfig config, bool isBlind = false ,bool recordAction = true)
    {
        bool isAco = config.drainStyle == DrainStyle.Aco;
        GameObject Prefab = ChamberPrefab; // default

        if (isAco)
            Prefab = AcoPrefab;   // override

        pos.z = 0;

        GameObject go = Instantiate(Prefab, pos, Quaternion.identity, dotparent);

        // Drop the local z offset
        var flatLocalPos = (Vector2)go.transform.localPosition;
        go.transform.localPosition = flatLocalPos;

        ChamberProperties cp = go.GetComponentInChildren<ChamberProperties>();

        if (isAco)
        {
            // For Aco, the Point child becomes the node. It is styled as a 300x300 Point in the
            // caller's colour, then resized to the requested size, and its chamberColor is taken
            // from the Aco graphic. If AcoScript is missing, cp stays as found by
            // GetComponentInChildren and is not styled.
            var aco = go.GetComponent<AcoScript>();
            if (aco != null)
            {
                aco.Point.gameObject.SetActive(true);
                cp = aco.Point;

                var pointConfig = new DrainConfig
                {
                    drainStyle = DrainStyle.Point,   // exact tag
                    sewerType = config.sewerType,
                                  styleColor = config.styleColor,              // use caller color
                    styleSizeMM = new Vector2(300, 300) // force square fit
                };

                cp.SetChamberStyle(pointConfig);
                cp.ApplyChamberSize(config.styleSizeMM);

                cp.chamberColor = aco.graphic.color;
            }
        }
        else
        {
            if (cp == null)
            {
                Debug.LogWarning($"[DrainageTool] ChamberProperties missing on prefab '{Prefab.name}'!");
                return null;
            }

            if (isBlind)
                cp.ChamberBlind = true;

            cp.SetChamberStyle(config);
        }

        // Applied after styling, so an Aco node reports DrainStyle.Aco even though it was drawn as
        // a Point.
        cp.sewerType = config.sewerType;
        cp.drainStyle = config.drainStyle;

        // In combine mode every new node becomes a hidden connection point, which also resets its
        // drainStyle to None.
        if (placementType == PlacementType.Combine)
            MakeNodeConnectionPoint(cp);

        // The chambers manager chooses the name from the node's drainStyle.
        if (!isBlind)
            cp.gameObject.name = app.chambersManager.GetNextNodeName(cp.drainStyle);
        else
            return cp;

        app.saveManager.hasUnsavedChanges = true;

        if (ActionManager.Instance != null && recordAction)
        {
            var payload = new ActionManager.DotWithLinePayload
            {
                dotJson = SaveBuildManager.Instance.SaveDotToJson(cp.gameObject, false)
            };
            ActionManager.Instance.AddAction("Add Node", ActionManager.ActionType.Create, JsonUtility.ToJson(payload),cp.gameObject.tag);
        }
        return cp;
    }

    //Line

    lineController CreateLineSegment(ChamberProperties from, ChamberProperties to)
    {
        // Returns null if either end is missing. The first segment of a run creates its root:
        // runIndex goes from 6 to 7, for example, giving Run_<sewer>_007, placed at the start
        // node's XY.
        if (from == null || to == null) return null;

        // First time? Create the run parent
        if (currentRun == null)
        {
            runIndex++;
            string runName = $"Run_{currentSewerType}_{runIndex:D3}";
            currentRun = new GameObject(runName);
            currentRun.transform.SetParent(lineparent, false);
            currentRun.transform.position = new Vector3(from.transform.position.x, from.transform.position.y, 0);
        }

        // Instantiated under the current run root at the start node's position.
        GameObject go = Instantiate(lineprefab, from.transform.position, Quaternion.identity, currentRun.transform);
        lineController lc = go.GetComponent<lineController>();
        // A random code identifies the segment. CreateBlindConnection stores it on the blind node.
        lc.code = lc.GenerateRandomString();

        // Line settings come from the current fields, and arrow settings come from the active
        // preset.
        lc.ApplyLineConfig(currentSewerType, new LineConfig
        {
            lineType = currentLineType,
            lineColor = currentLineColor,
            lineThickness = currentLineThickness,
            numberOfPipes = currentLineCount,
            direction = currentDirection,
            arrowType = activePreset != null ? activePreset.lineConfig.arrowType : ArrowType.Default,
            arrowCount = activePreset != null ? activePreset.lineConfig.arrowCount : 1,
            arrowSize = activePreset != null ? activePreset.lineConfig.arrowSize : 7.5f
        });

        segmentIndex++;
        lc.name = $"line:{segmentIndex}";
        // The segment is already a child of currentRun, so re-parenting keeps its local position
        // and only flattens z.
        RegisterNewSegment(lc);

        // Both end nodes are added before the overlays are rebuilt, so the overlays cover the
        // finished segment.
        lc.AddDotToLine(from);
        lc.AddDotToLine(to);
        lc.RebuildOverlays();
        return lc;
    }

    /// <summary>
    /// Builds the chamber and line configs from the current fields. Full restarts the preview with
    /// them, and any other type asks the handler to refresh just that part. No arrow settings are
    /// passed here.
    /// </summary>
    void UpdatePreview(PreviewUpdateType type = PreviewUpdateType.Full)
    {
        var chamberConfig = new DrainConfig
        {
            drainStyle = currentDrainStyle,
            sewerType = currentSewerType,
            styleColor = currentNodeCol,
            styleSizeMM = currentNodeSize,
        };

        var lineConfig = new LineConfig
        {
            lineType = currentLineType,
            lineColor = currentLineColor,
            direction = currentDirection,
            lineThickness = currentLineThickness,
            numberOfPipes = currentLineCount
        };


        if (type == PreviewUpdateType.Full)
            app.drainagePreviewHandler.StartPreview(chamberConfig, lineConfig);
        else
            app.drainagePreviewHandler.UpdatePreview(type);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Creates the run root if none exists, placed at local zero here (unlike CreateLineSegment),
    /// puts the segment under it with z flattened, and records the root on the segment. The Unity
    /// null check also treats a destroyed root as missing.
    /// </summary>
    public void RegisterNewSegment(lineController lc)
    {
        if (!lc) return;

        // First segment in this run? Make the run root now.
        if (!currentRun)
        {
            currentRun = new GameObject($"Run_{currentSewerType}_{++runIndex:D3}");
            currentRun.transform.SetParent(lineparent, false);
            currentRun.transform.localPosition = Vector3.zero;
        }

        // Reparent the segment under the CURRENT run root (keep UI scale if you ever have canvases)
        lc.transform.SetParent(currentRun.transform, false);
        lc.transform.localPosition = new Vector3(lc.transform.localPosition.x, lc.transform.localPosition.y, 0);

        // Keep the run root aligned in XY only
        currentRun.transform.localPosition = new Vector3(currentRun.transform.localPosition.x, currentRun.transform.localPosition.y, 0);

        // Track which segment is the current one we can extend
        lc.runContainer = currentRun;
    }

    /// <summary>
    /// Tank-specific rules (no line, no advance of previousNode) are applied inside PlaceNode based
    /// on placementType.
    /// </summary>
    void HandleTankPlacement()
    {
        PlaceNode();
    }

    #endregion

    #region Blind_ Stuff

    /// <summary>
    /// Works only in Select mode. A normal node jumps to the world cursor and pushes the
    /// neighbouring blind points along its lines. A blind node is instead slid along its line,
    /// clamped between the nearest segment's end points.
    /// </summary>
    public void MoveDot(ChamberProperties dot)
    {
        if (app.selectionManager.currentMode != SelectionManager.Mode.Select) return;

        if (!dot.ChamberBlind)
        {
            dot.transform.position = app.cursor.worldCursor.transform.position;
            app.interfaceManager.ExitMenu();

            //Only nearby Neighbour Blind points
            AdjustNeighborBlindPoints(dot);
            return;
        }

        // Set the primary line
        if (dot != null && dot.line != null)
            dot.SetPrimaryLine();

        if (dot != null && dot.line != null)
            BlindPointLine = dot.line.lineRenderer;

        blinddot = dot.gameObject;

        // Fallback to the secondary line on middle hops
        if (dot.line.blindline && dot.LineControllers.Count > 0 && !dot.LineControllers[0].blindline)
        {
            BlindPointLine = dot.LineControllers[0].lineRenderer;
        }

        // FindClosest picks the segment, sets the indices and places the dot. The projection below
        // is then taken onto that same segment.
        FindClosest();

        Vector3 pointA = BlindPointLine.GetPosition(nearestPointIndex1);
        Vector3 pointB = BlindPointLine.GetPosition(nearestPointIndex2);
        // For example, A(0,0), B(10,0) and mouse (12,3) give a projection of 12, clamped to 10, so
        // the dot lands at (10,0).
        Vector3 segmentDirection = (pointB - pointA).normalized;
        float projectionDistance = Vector3.Dot(GetMousePosition() - pointA, segmentDirection);
        float lineLength = Vector3.Distance(pointA, pointB);
        float clampedProjection = Mathf.Clamp(projectionDistance, 0f, lineLength);
        Vector3 targetPosition = pointA + segmentDirection * clampedProjection;
        blinddot.transform.position = targetPosition;

        // Flattens local z after the world-space move.
        Vector3 localPos = blinddot.transform.localPosition;
        localPos.z = 0f;
        blinddot.transform.localPosition = localPos;
    }

    /// <summary>
    /// On every line through movedDot, walks outward in both directions over consecutive blind
    /// dots. Each one is moved onto the segment from movedDot to the dot one step beyond it, kept
    /// apart from other blind dots, and then processed recursively. The walk stops at the first
    /// non-blind or already visited dot. The shared visited set prevents endless recursion.
    /// </summary>
    void AdjustNeighborBlindPoints(ChamberProperties movedDot, HashSet<ChamberProperties> visitedDots = null, float minSpacing = 5f)
    {
        if (visitedDots == null)
            visitedDots = new HashSet<ChamberProperties>();

        if (visitedDots.Contains(movedDot))
            return; // Already processed, prevent recursion loop

        visitedDots.Add(movedDot);

        foreach (var lc in movedDot.LineControllers)
        {
            if (lc == null) continue;

            int movedIndex = lc.dots.IndexOf(movedDot);
            if (movedIndex == -1)
            {
                Debug.LogWarning($"[AdjustNeighborBlindPoints] Moved dot not found in line: {movedDot.gameObject.name}");
                continue;
            }

            // direction takes the values -1 and then +1, covering both sides of the moved dot.
            for (int direction = -1; direction <= 1; direction += 2)
            {
                int current = movedIndex + direction;

                while (current >= 0 && current < lc.dots.Count)
                {
                    var neighbor = lc.dots[current];
                    if (!neighbor.ChamberBlind || visitedDots.Contains(neighbor))
                        break;

                    Vector3 moveStart = movedDot.transform.position;
                    // The end point is the next dot past the neighbour, clamped to the line's
                    // ends, so at the last dot it is the neighbour itself.
                    Vector3 moveEnd = lc.dots[Mathf.Clamp(current + direction, 0, lc.dots.Count - 1)].transform.position;
                    Vector3 direction_vector = (moveEnd - moveStart).normalized;
                    float totalLength = Vector3.Distance(moveStart, moveEnd);

                    // Normalized progress
                    float progress = Vector3.Dot(neighbor.transform.position - moveStart, direction_vector) / totalLength;
                    progress = Mathf.Clamp01(progress);

                    float adjusted = progress;
                    // The spacing is turned into a fraction: 5 units on a length of 10 gives 0.5.
                    float minGap = minSpacing / totalLength;

                    // Check against other blind dots on this line
                    for (int i = 0; i < lc.dots.Count; i++)
                    {
                        var otherDot = lc.dots[i];
                        if (otherDot == neighbor || !otherDot.ChamberBlind) continue;

                        float otherProgress = Vector3.Dot(otherDot.transform.position - moveStart, direction_vector) / totalLength;
                        if (Mathf.Abs(adjusted - otherProgress) < minGap)
                        {
                            // A dot too close to another blind dot is pushed by one gap toward the
                            // middle, forward when it is below 0.5 and back otherwise. For
                            // example, 0.4 with a gap of 0.1 becomes 0.5.
                            adjusted += (progress < 0.5f ? minGap : -minGap);
                            adjusted = Mathf.Clamp01(adjusted);
                        }
                    }

                    // Apply final position
                    neighbor.transform.position = moveStart + direction_vector * (adjusted * totalLength);

                    // Recursively adjust neighbors of this neighbor
                    AdjustNeighborBlindPoints(neighbor, visitedDots, minSpacing);

                    // Move to next dot in this direction
                    current += direction;
                }
            }
        }
    }

    /// <summary>
    /// Scans each consecutive pair of BlindPointLine positions for the segment nearest the mouse
    /// (on a tie, the first one wins because of the strict less-than), snaps blinddot onto it and
    /// stores the pair's indices. BlindPointLine and blinddot must already be set, as MoveDot does.
    /// </summary>
    public void FindClosest()
    {
        var mousePos = GetMousePosition();

        float shortestDistance = float.MaxValue;
        int bestSegment = 0;
        for (int i = 0; i < BlindPointLine.positionCount - 1; i++)
        {
            Vector3 a = BlindPointLine.GetPosition(i);
            Vector3 b = BlindPointLine.GetPosition(i + 1);
            float d = DistanceToLineSegment(mousePos, a, b);
            if (d < shortestDistance) { shortestDistance = d; bestSegment = i; }
        }

        // Segment endpoints
        Vector3 pointA = BlindPointLine.GetPosition(bestSegment);
        Vector3 pointB = BlindPointLine.GetPosition(bestSegment + 1);

        // Direction
        Vector3 segmentDirection = (pointB - pointA).normalized;

        // Fixed projection: distance travelled along the line
        float projectionDistance = Vector3.Dot(mousePos - pointA, segmentDirection);
        float lineLength = Vector3.Distance(pointA, pointB);
        float clampedProjection = Mathf.Clamp(projectionDistance, 0f, lineLength);

        // Compute target position
        Vector3 targetPosition = pointA + segmentDirection * clampedProjection;
        blinddot.transform.position = targetPosition;

        Vector3 localPos = blinddot.transform.localPosition;
        localPos.z = 0f;
        blinddot.transform.localPosition = localPos;


        nearestPointIndex1 = bestSegment;
        nearestPointIndex2 = bestSegment + 1;
    }
    #endregion

    /// <summary>
    /// Copies the three sewer colours from LineOptions. When none is found it logs a warning and
    /// keeps the current colours.
    /// </summary>
    void SetLineColours()
    {
        if (LineOptions != null)
        {
            LineOptions = FindFirstObjectByType<LineOptions>();
        }
        if (!LineOptions)
        {
            Debug.LogWarning("Unable to find Line options Script!");
            return;
        }
        FoulColour = LineOptions.FoulLine;
        StormColour = LineOptions.StormLine;
        CombinedColour = LineOptions.CombinedLine;
    }

    /// <summary>
    /// Distance from a point to a segment, with the projection clamped to the ends. For example,
    /// (5,3) against (0,0)-(10,0) gives 3, and (-2,0) gives 2, measured to the start.
    /// </summary>
    float DistanceToLineSegment(Vector3 point, Vector3 linePoint1, Vector3 linePoint2)
    {
        Vector3 line = linePoint2 - linePoint1;
        float lineLength = line.magnitude;
        Vector3 lineDirection = line / lineLength;

        float projection = Vector3.Dot(point - linePoint1, lineDirection);
        if (projection <= 0)
            return Vector3.Distance(point, linePoint1); // Closest to start point
        if (projection >= lineLength)
            return Vector3.Distance(point, linePoint2); // Closest to end point

        Vector3 closestPoint = linePoint1 + projection * lineDirection;
        return Vector3.Distance(point, closestPoint); // Closest to a point within the line segment
    }

    Vector3 GetMousePosition()
    {
        // Uses Camera.main rather than cam, and flattens z so results compare in the drawing
        // plane.
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePosition.z = 0;
        return mousePosition;
    }

    #region Mouse/Key Handlers
    void OnLeftMouseDown()
    {
        // Each press resets the hold timer and re-enables placement. Placement itself happens on
        // release.
        holdTimer = 0f;
        canPlace = true;

        app.panScript.AllowPanOverride = true;

        if (app.penCanvas.ishovering)
            app.helpText.HighlightPrompt(app.helpText.LeftMouseButton, true);
    }

    void OnLeftMouseHold()
    {
        holdTimer += Time.deltaTime;

        // For example, a drag held for 0.6 s while panning cancels the placement on release.
        if (holdTimer > 0.5f && app.panScript.isPanning)
        {
            canPlace = false;
        }
    }

    /// <summary>
    /// Placement happens on button release, so a press that turns into a pan can still be
    /// cancelled.
    /// </summary>
    void OnLeftMouseUp()
    {
        // Reset flag after first cleanup frame
        if (justCreatedBlindThisFrame)
        {
            justCreatedBlindThisFrame = false;

            app.panScript.AllowPanOverride = false;
            holdTimer = 0f;
            canPlace = true;
            return;
        }

        // Placement needs no pan, no cancelled hold, an active mode, no overlay under the pointer
        // and the pointer over the drawing canvas.
        if (!app.panScript.isPanning && canPlace && placementType != PlacementType.None && !isoverlayhover)
        {
            if (app.penCanvas.ishovering)
            {
                // Handle special case first: Tank
                if (placementType == PlacementType.Tank)
                {
                    HandleTankPlacement();
                }
                else if (placementType == PlacementType.Blind)
                {
                    // Blind points are placed via overlays - do not place
                    return;
                }
                else if (NodeHovering && currentNode != null)
                {
                    AttachToNode(currentNode);
                }
                else
                {
                    PlaceNode(); // just place new node
                }
            }
        }
        // The pan override, timer and flag are reset after every release that reaches here.
        app.panScript.AllowPanOverride = false;

        holdTimer = 0f;
        canPlace = true;
    }

    /// <summary>
    /// Ignored over nodes, over overlays or off the canvas. While placing, it drops a one-off
    /// invisible 250x250 bend node and then restores the current style. With no placement active,
    /// it just makes sure the preview is ended.
    /// </summary>
    void OnRightMouseDown()
    {
        if (NodeHovering || isoverlayhover) return;
        if (!app.penCanvas.ishovering) return;

        app.helpText.HighlightPrompt(app.helpText.RightMouseButton, true);

        if (placementType != PlacementType.None && app.penCanvas.ishovering)
        {
            app.drainagePreviewHandler.FlashPointPreview();

            // Snapshot of the placing state, restored after the bend is placed.
            var prevConfig = new DrainConfig
            {
                sewerType = currentSewerType,
                placementType = placementType,
                drainStyle = currentDrainStyle,
                styleColor = currentNodeCol,
                styleSizeMM = currentNodeSize,
            };

            currentDrainStyle = DrainStyle.None;
            currentNodeSize = new Vector2(250, 250);
            currentNodeCol = new Color(0, 0, 0, 0);

            PlaceNode();
            // The placement ended the run: there is no placing state to restore.
            if (placementType == PlacementType.None)
                return;

            // Restoring these fields changes only the chamber preview.
            currentSewerType = prevConfig.sewerType;
            placementType = prevConfig.placementType;
            currentDrainStyle = prevConfig.drainStyle;
            currentNodeCol = prevConfig.styleColor;
            currentNodeSize = prevConfig.styleSizeMM;

            UpdatePreview(PreviewUpdateType.ChamberOnly);
        }
        else
        {
            // Reached only when placementType is already None.
            placementType = PlacementType.None;
            app.drainagePreviewHandler?.EndPreview();
            app.helpText.UnHighlightAll();
        }
    }
    #endregion

    #region Combine Nodes

    // Combine Node
    void HandleCombineNode()
    {
        // Runs every frame before any other input. Holding Shift, or hovering a septic tank or
        // soakaway, while placing over a node enters combine mode. A click then places a hidden
        // joining node at the raw pointer position, shrinks the arrows on both lines, and either
        // stays in combine mode (Shift held) or leaves it. Dropping onto a tank without Shift also
        // ends the run.
        bool HoldCombine = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool TankHover = NodeHovering && currentNode != null && (currentNode.drainStyle == DrainStyle.SepticTank || currentNode.drainStyle == DrainStyle.Soakaway);

        // While branching from a tank, hovering that same tank never starts combine mode.
        if (isBranchingFromTank && NodeHovering && currentNode != null && currentNode == branchedNode)
        {
            return; // prevent placing on same tank node during branching
        }

        if ((HoldCombine || TankHover) && placementType != PlacementType.Combine && placementType != PlacementType.None && NodeHovering)
        {
            StartCombineNodeMode();
        }

        if (placementType != PlacementType.Combine) return;

        if (Input.GetMouseButtonDown(0) && NodeHovering)
        {
            // Captured before PlaceNode, whose node creation can change what is hovered.
            var prevNode = currentNode;

            // place new joining node
            PlaceNode(null, false);

            // Both the new segment and the hovered node's line are drawn with smaller 4.5 arrows.
            const float combinedArrow = 4.5f;
            if (CurrentLine != null)
            {
                CurrentLine.arrowlinerenderer.arrowSize = combinedArrow;
                CurrentLine.arrowlinerenderer.UpdateArrows();
            }
            // Turn Off chamber preview
            app.drainagePreviewHandler.ToggleChamberPreview(false);

            // Restore highlights on source chamber & line
            if (prevNode != null)
            {
                prevNode.SetDrainHighlight(false);
                var line = prevNode.line;
                if (line != null)
                {
                    line.arrowlinerenderer.arrowSize = combinedArrow;
                    line.arrowlinerenderer.UpdateArrows();
                }
            }

            // End or continue combine mode?
            if (TankHover && !HoldCombine)
            {
                // Dropping onto a tank without Shift finishes the whole run as well as combine
                // mode.
                EndCombineNodeMode();
                EndCurrentRun();
                return;
            }
            else if (!HoldCombine)
            {
                EndCombineNodeMode();
            }
        }

        // Exit automatically if no key and not on a tank hover
        if (!HoldCombine && !TankHover && placementType == PlacementType.Combine)
        {
            // Letting go of Shift away from a tank leaves combine mode even without a click.
            EndCombineNodeMode();
        }
    }

    /// <summary>
    /// Saves the current style in prevCombineConfig, hides the style hotkeys, switches to unstyled
    /// 150x150 combine nodes, saves and disables help text, and highlights the hovered node.
    /// Without a hovered node it returns after the mode has already switched.
    /// </summary>
    void StartCombineNodeMode()
    {
        prevCombineConfig = new DrainConfig
        {
            sewerType = currentSewerType,
            placementType = placementType,
            drainStyle = currentDrainStyle,
            styleColor = currentNodeCol,
            styleSizeMM = currentNodeSize,
        };

        app.interfaceManager.styleHotkeyPanel.SetActive(false);

        placementType = PlacementType.Combine;
        currentDrainStyle = DrainStyle.None;
        currentNodeSize = new Vector2(150, 150);

        app.helpText.SaveCurrentHelpState();
        app.prompt.SendPrompt("Entered Combine Node Mode");
        app.helpText.HighlightPrompt(app.helpText.Shift);

        app.helpText.active = false;

        var go = currentNode?.gameObject;
        if (go == null)
        {
            Debug.LogWarning("[DrainageTool] currentNode is null.");
            return;
        }
        // Deselects everything except the hovered node before highlighting it.
        app.menuManager.DeselectObjectsExcept(go);



        go.GetComponent<ChamberProperties>().SetDrainHighlight(true);

        app.previewWindowManager.StartPreviewWindow(null);
        app.cursor.ShowVisual(CursorManager.Mode.Add, true, 100, null);
    }

    /// <summary>
    /// Does nothing outside combine mode. Otherwise it restores the style saved in
    /// StartCombineNodeMode, shows the hotkeys again and removes highlights. Help text is restored
    /// if a node is still hovered; if not, the prompts are rebuilt and the chamber preview, hidden
    /// after a combine click, is turned back on.
    /// </summary>
    void EndCombineNodeMode()
    {
        if (placementType != PlacementType.Combine) return;

        placementType = prevCombineConfig.placementType;
        currentDrainStyle = prevCombineConfig.drainStyle;
        currentNodeSize = prevCombineConfig.styleSizeMM;
        currentNodeCol = prevCombineConfig.styleColor;

        app.interfaceManager.styleHotkeyPanel.SetActive(true);

        app.prompt.SendPrompt("Exited Combine Node Mode");

        app.previewWindowManager.StopPreviewWindow();

        app.cursor.Default();

        currentNode?.SetDrainHighlight(false);
        previousNode?.GetComponent<ChamberProperties>().SetDrainHighlight(false);

        app.helpText.active = true;

        // Restore textbox to what it was before combine mode
        if (NodeHovering)
        {
            app.helpText.RestorePreviousHelpPrompts();
        }
        else
        {
            app.drainToolbar.DrainageHelpPrompts();
            app.drainagePreviewHandler.ToggleChamberPreview(true);
        }

        app.cursor.SetGridCursor(CursorManager.Mode.None, 100f, true, true, CursorManager.FollowMode.Snapped);
    }
    #endregion

    #region Rotation

    /// <summary>
    /// Rotates the preview ghost about z. PlaceNode copies that rotation to the placed node and
    /// then resets it.
    /// </summary>
    private void RotatePreview(float angle)
    {
        if (app?.drainagePreviewHandler == null) return;
        app.helpText.HighlightPrompt(app?.helpText.RotateKey);
        app.drainagePreviewHandler.ghostInstance?.transform.Rotate(Vector3.forward, angle);
    }

    /// <summary>
    /// Resets the preview ghost to zero rotation.
    /// </summary>
    private void ResetPreviewRotation()
    {
        if (app?.drainagePreviewHandler?.ghostInstance == null) return;

        app.drainagePreviewHandler.ghostInstance.transform.localEulerAngles = Vector3.zero;
    }

    #endregion

    #region Helper Functions

    /// <summary>
    /// Upstream becomes Downstream, and anything else becomes Upstream. The new direction is
    /// applied to the current segment and to the arrow preview.
    /// </summary>
    void HandleDirectionChange()
    {
        currentDirection = currentDirection == Direction.Upstream ? Direction.Downstream : Direction.Upstream;

        if (CurrentLine != null)
        {
            CurrentLine.SetLineDirection(currentDirection);
        }
        app.drainagePreviewHandler.UpdatePreview(PreviewUpdateType.ArrowOnly);
        app.helpText.HighlightPrompt(app.helpText.SpaceBar);
    }

    // Enter or Esc to End a line at each node
    public void EnterKeyDown()
    {
        // Falls back to a scene lookup if the hub has no help text.
        if (app.helpText == null)
        {
            app.helpText = FindFirstObjectByType<HelperTextScript>();
        }
        app.helpText.active = true;
        app.helpText.HighlightPrompt(app.helpText.EnterKey);
        app.panScript.panelOffset = Vector2.zero;

        // A current segment with at most one dot is removed. It is first detached from its lone
        // dot, both as the dot's primary line and from the dot's controller list, so the dot keeps
        // no reference to the destroyed line.
        if (CurrentLine?.dots != null &&
            CurrentLine.dots.Count <= 1)
        {
            var loneDot = CurrentLine.dots[0];
            if (loneDot != null && loneDot.line == CurrentLine)
            {

                loneDot.line = null;                // prevent target from referencing dead line

                var list = loneDot.LineControllers;
                if (list != null)
                {
                    // clean from end to start so RemoveAt doesn't shift
                    for (int i = list.Count - 1; i >= 0; i--)
                    {
                        if (list[i] == CurrentLine)
                            list.RemoveAt(i);
                    }
                }

                Destroy(CurrentLine.gameObject);
                Debug.Log("Line Removed - Not enought connections!");
            }
        }

        // Always ends the run, whether or not a dangling line was removed.
        EndCurrentRun();
    }

    /// <summary>
    /// Clamps the cursor into the tank's rectangle, inset 10 units on each side, and returns that
    /// point in world space. For example, rect -100..100 and a local cursor (250,30) give (90,30).
    /// Without a RectTransform, the tank's own position is returned.
    /// </summary>
    public Vector3 GetTankPerimeterPoint(ChamberProperties tank, Vector3 cursorWorld)
    {
        RectTransform rt = tank.GetComponent<RectTransform>();
        if (rt == null)
        {
            Debug.Log("No rect on tank");
            return tank.transform.position;
        }

        Vector3 localPoint = rt.InverseTransformPoint(cursorWorld);
        Vector3 min = new Vector3(rt.rect.xMin, rt.rect.yMin, 0);
        Vector3 max = new Vector3(rt.rect.xMax, rt.rect.yMax, 0);
        float innerMarginX = 10f; // adjust as needed
        float innerMarginY = 10f;

        float x = Mathf.Clamp(localPoint.x, min.x + innerMarginX, max.x - innerMarginX);
        float y = Mathf.Clamp(localPoint.y, min.y + innerMarginY, max.y - innerMarginY);

        return rt.TransformPoint(new Vector3(x, y, 0));
    }

    /// <summary>
    /// Incremented before use, so the first run root is numbered 001.
    /// </summary>
    public int runIndex = 0;

    /// <summary>
    /// Same septic tank or soakaway hover test as TankHover in HandleCombineNode.
    /// </summary>
    private bool IsHoveringTank()
    {
        return NodeHovering && currentNode != null && (currentNode.drainStyle == DrainStyle.SepticTank || currentNode.drainStyle == DrainStyle.Soakaway);
    }

    /// <summary>
    /// Turns a node into an invisible joint. It is flagged as a combine node, set to
    /// DrainStyle.None, and has its images hidden and non-raycast and its event trigger disabled,
    /// so it cannot be seen, hovered or clicked. A null node is ignored.
    /// </summary>
    public void MakeNodeConnectionPoint(ChamberProperties cp)
    {
        if (cp == null) return;
        cp.isCombineNode = true;
        cp.drainStyle = DrainStyle.None;
        if (cp.ChamberImage != null)
        {
            cp.ChamberImage.raycastTarget = false;
            cp.ChamberImage.enabled = false;
        }
        if (cp.shapeRenderer != null)
        {
            cp.shapeRenderer.raycastTarget = false;
            cp.shapeRenderer.enabled = false;
        }
        if (cp.eventTrigger != null)
        {
            cp.eventTrigger.enabled = false;
        }
    }

    #endregion
}

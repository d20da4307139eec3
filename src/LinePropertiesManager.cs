/*
 * Drives the floating properties panel for one drainage line: it opens the panel for a clicked
 * overlay segment, places it on screen, and routes edits back to the line's controller, its
 * reference label and its arrow renderer. InitLineProperties is the entry point. It stores the
 * selected overlay, its line controller and the bound reference segment in shared fields that
 * every later handler reads, so handlers that run before it return early or log a warning. Text
 * fields write through to the ReferenceScript. Advanced-option inputs and buttons clamp and step
 * their values before calling the controller, then refresh the line preview. Update polls every
 * frame for label placement, Tab cycling between the three text fields and live colour picking.
 */
using System;
using System.Collections.Generic;
using SaveBuildManagerNamespace;
using UnityEngine;
using UnityEngine.UI;
using Nobi.UiRoundedCorners;

public class LinePropertiesManager : MonoBehaviour
{
    /// <summary>
    /// Hub for the other managers and tools this panel calls into, such as the chamber panel, drain
    /// toolbar, save manager, help text and line type preview.
    /// </summary>
    [SerializeField] private UIServiceHub app;

    [Header("Current")]

    public GameObject CurrentOverlay;

    /// <summary>
    /// Reference segment bound to the current overlay; its ReferenceScript receives the size,
    /// material and length edits.
    /// </summary>
    public GameObject CurrentRefSegment;

    /// <summary>
    /// Controller of the line that owns the current overlay, found by searching up from the
    /// overlay; null before the first open and after DeleteLine.
    /// </summary>
    public lineController currentLC;

    [Header("Line Properties")]

    public GameObject LineProperiesUI;

    public Button LineColorButton;

    public ColorSelector colorSelector;
    /// <summary>
    /// Arrow image in the panel. It is rotated 0 or 180 degrees to mirror the arrow direction and
    /// hidden while arrows are switched off.
    /// </summary>
    public GameObject arrowPreview;


    [Header("Toggle Arrow")]
    public Image arrowIcon;

    /// <summary>
    /// Shown while arrows are visible. ToggleArrows reads arrowIcon.sprite as the on/off state, so
    /// the sprite must always match the arrow renderer.
    /// </summary>
    public Sprite hideArrowIcon;

    /// <summary>
    /// Shown while arrows are hidden; the counterpart of hideArrowIcon in the sprite-as-state
    /// check.
    /// </summary>
    public Sprite showArrowIcon;

    [Header("Text References")]
    public TMPro.TMP_InputField SizeField;
    /// <summary>
    /// Together with SizeField and LengthField, it forms the Tab cycle handled in
    /// HandleTabNavigation.
    /// </summary>
    public TMPro.TMP_InputField MaterialField;
    public TMPro.TMP_InputField LengthField;


    [Header("Advanced Options")]
    public CustomToggle moreAdvancedOptionsToggle;
    /// <summary>
    /// Shown and hidden together with the panel height change in showAdvancedOptions and
    /// hideAdvancedOptions.
    /// </summary>
    public RectTransform advancedOptionsContainer;

    // Thickness
    [Space(10)]
    public TMPro.TMP_InputField thicknessInput;
    public Button thicknessUpButton;
    public Button thicknessDownButton;

    // Line Count
    [Space(5)]
    public TMPro.TMP_InputField lineCountInput;
    public Button lineCountUpButton;
    public Button lineCountDownButton;

    // Arrow Style (direction)
    [Space(5)]
    public Image arrowStyleIcon;
    public Button arrowCycle_L;
    public Button arrowCycle_R;

    // Arrow Count
    [Space(5)]
    public TMPro.TMP_InputField arrowCountInput;
    public Button arrowCountUpButton;
    public Button arrowCountDownButton;

    // Arrow Size
    [Space(5)]
    public TMPro.TMP_InputField arrowSizeInput;
    public Button arrowSizeUpButton;
    public Button arrowSizeDownButton;

    // The three arrow sprites
    [Header("arrow Sprites")]
    public Sprite defaultArrow;
    public Sprite doubleArrow;
    public Sprite solidArrow;

    [Header("")]
    public GameObject DefectPrefab;

    /// <summary>
    /// Label instance that follows the line while defectactive is true. A click places it and
    /// Return destroys it.
    /// </summary>
    public GameObject CurrentDefect;

    /// <summary>
    /// Parent for new labels, taken from the drainage tool only when a line and an overlay are
    /// selected; otherwise it keeps whatever value it last had.
    /// </summary>
    Transform DefectParent;

    public bool defectactive = false;

    /// <summary>
    /// Indices of the two line positions that bound the segment nearest the mouse. FindClosest
    /// writes them and UpdateDefectPlacement reads them in the same frame; the second is always the
    /// first plus one.
    /// </summary>
    int nearestPointIndex1, nearestPointIndex2;

    /// <summary>
    /// While true and the picker is visible, UpdateLineColor copies the picker colour to the line
    /// every frame.
    /// </summary>
    public bool linecolorMode;

    /// <summary>
    /// Raised around programmatic writes to the reference fields, so their value-changed listeners
    /// do not push the loaded values back into the ReferenceScript.
    /// </summary>
    bool suppressReferenceEvents = false;

    /// <summary>
    /// Cached copies of the line's settings. SyncAdvancedOptions refreshes them from the controller
    /// each time the panel opens, so the defaults only apply before the first open.
    /// </summary>
    private float lineThickness = 1f;          // Default thickness
    private int lineCount = 1;               // Default number of lines (1–5)
    private int arrowCount = 1;              // Default number of arrows (1–9)
    /// <summary>
    /// Arrow size is kept in [2, 25] and snapped to multiples of 0.5.
    /// </summary>
    private float arrowSizeValue = 7.5f;              // Default arrow size percentage
    private float minArrowSize = 2f;
    private float maxArrowSize = 25f;
    private float arrowSizeInterval = 0.5f;
    /// <summary>
    /// Thickness snaps to multiples of 0.1 within [0.5, 10]; e.g. 3.14 stays in range and rounds to
    /// 3.1.
    /// </summary>
    const float lineThicknessInterval = 0.1f;
    const float minThickness = 0.5f;
    const float maxThickness = 10.0f;

    /// <summary>
    /// Style shown in the panel; CycleArrowStyle steps through the enum's declared order from here.
    /// </summary>
    private DrainPlan.ArrowType currentArrowType = DrainPlan.ArrowType.Default;

    /// <summary>
    /// Read by CalculateColorPickerPosition: Right opens the picker to the right of the panel, and
    /// any other value opens it to the left.
    /// </summary>
    ChamberPropertiesManager.PropertiesPanelSide currentPanelSide;


    /// <summary>
    /// Hides the panel and wires every listener once. The advanced section is collapsed here so the
    /// panel opens at its short height.
    /// </summary>
    public void Start()
    {

        LineProperiesUI.SetActive(false);

        InitReferenceInputListeners();

        InitAdvancedOptionsToggle();
        InitAdvancedOptionsControls();

    }

    /// <summary>
    /// Three independent per-frame checks; each returns at once unless its mode is active: label
    /// placement, a Tab press, or line colour mode.
    /// </summary>
    public void Update()
    {
        UpdateDefectPlacement();
        HandleTabNavigation();
        UpdateLineColor();
    }

    /// <summary>
    /// Value-changed listeners push each keystroke to the reference, while end-edit listeners let
    /// the ReferenceScript finalise once the user leaves a field.
    /// </summary>
    private void InitReferenceInputListeners()
    {

        SizeField.onValueChanged.AddListener(OnSizeChange);
        MaterialField.onValueChanged.AddListener(OnMaterialChange);
        LengthField.onValueChanged.AddListener(OnLengthChange);

        SizeField.onEndEdit.AddListener(onInputFieldEndEdit);
        MaterialField.onEndEdit.AddListener(onInputFieldEndEdit);
        LengthField.onEndEdit.AddListener(onInputFieldEndEdit);


    }

    /// <summary>
    /// Collapses the advanced section and unticks its toggle without firing its event, so
    /// toggleAdvancedOptions does not run during setup.
    /// </summary>
    private void InitAdvancedOptionsToggle()
    {
        hideAdvancedOptions();

        if (moreAdvancedOptionsToggle != null)
        {
            moreAdvancedOptionsToggle.SetIsOnWithoutNotify(false);
        }
    }

    /// <summary>
    /// Initializes the advanced options listeners
    /// </summary>
    private void InitAdvancedOptionsControls()
    {
        // Thickness 
        if (thicknessInput != null)
        {
            // Typed values are applied only on end edit, not per keystroke, so partial input such
            // as "2." is never clamped mid-typing.
            thicknessInput.onEndEdit.AddListener(OnThicknessInputChanged);
        }
        if (thicknessUpButton != null)
        {
            // The buttons step thickness by minThickness (0.5) rather than by the 0.1 snap
            // interval; e.g. a press from 1 gives 1.5, while typed values can land on any 0.1
            // step.
            thicknessUpButton.onClick.AddListener(() => ChangeThickness(minThickness));
        }

        if (thicknessDownButton != null)
        {
            thicknessDownButton.onClick.AddListener(() => ChangeThickness(-minThickness));
        }

        // Line count
        if (lineCountInput != null)
        {
            lineCountInput.onEndEdit.AddListener(OnLineCountInputChanged);
        }
        if (lineCountUpButton != null)
        {
            lineCountUpButton.onClick.AddListener(() => ChangeLineCount(1));
        }

        if (lineCountDownButton != null)
        {
            lineCountDownButton.onClick.AddListener(() => ChangeLineCount(-1));
        }

        // Arrow style
        if (arrowCycle_L != null)
        {
            // The left button adds 1 and the right button subtracts 1 from the style index; both
            // wrap at the ends of the enum.
            arrowCycle_L.onClick.AddListener(() => CycleArrowStyle(1));

        }
        if (arrowCycle_R != null)
        {
            arrowCycle_R.onClick.AddListener(() => CycleArrowStyle(-1));

        }

        // Arrow count
        if (arrowCountInput != null)
        {
            arrowCountInput.onEndEdit.AddListener(OnArrowCountInputChanged);
        }
        if (arrowCountUpButton != null)
        {
            arrowCountUpButton.onClick.AddListener(() => ChangeArrowCount(1));
        }

        if (arrowCountDownButton != null)
        {
            arrowCountDownButton.onClick.AddListener(() => ChangeArrowCount(-1));
        }

        // Arrow size
        if (arrowSizeInput != null)
        {
            arrowSizeInput.onEndEdit.AddListener(OnArrowSizeInputChanged);
        }
        if (arrowSizeUpButton != null)
        {
            // Arrow size buttons step by 0.5, the same interval used for snapping, so button
            // presses always land on a snapped value.
            arrowSizeUpButton.onClick.AddListener(() => ChangeArrowSize(arrowSizeInterval));
        }
        if (arrowSizeDownButton != null)
        {
            arrowSizeDownButton.onClick.AddListener(() => ChangeArrowSize(-arrowSizeInterval));
        }
    }

    //-----------------------------------------------------------------------------

    public void InitLineProperties(OverlayLine overlay)
    {
        // Only one properties panel is shown at a time: an open chamber panel is closed first, and
        // any colour picker left from a previous line is hidden before the new line is recorded.
        if (app.chamberPropertiesManager != null && app.chamberPropertiesManager.ChamberPropertiesUI.activeSelf)
        {
            app.chamberPropertiesManager.CloseChamberProperties();
        }
        if (colorSelector != null)
        {
            colorSelector.gameObject.SetActive(false);
        }
        currentLC = overlay.transform.GetComponentInParent<lineController>();
        CurrentOverlay = overlay.gameObject;

        // Computed before the panel is activated, from the panel's current rect size and the
        // overlay's screen position.
        Vector3 panelWorldPos = CalculatePanelPosition(overlay);

        // Same component as the parameter; it supplies the bound reference and the highlight.
        OverlayLine Currentoverlay = overlay.GetComponent<OverlayLine>();

        // The bound reference becomes the target of the size, material and length fields for as
        // long as this panel stays on this overlay.
        CurrentRefSegment = Currentoverlay.BindedRef.gameObject;
        CurrentOverlay = overlay.gameObject;
        Currentoverlay.SetHighlighted();

        LineProperiesUI.SetActive(true);

        LineProperiesUI.transform.position = panelWorldPos;

        // The fields load first, then the colour button and arrow preview, the line type preview,
        // and finally the advanced options. The advanced options set the arrow preview's rotation
        // and visibility again from the arrow renderer.
        SetReferenceFields();
        SetupLineColorButton();
        ConfigureLineType();
        SyncAdvancedOptions(currentLC.lineRenderer);

        // When no length is stored, the measured length appears only as placeholder text, so the
        // reference keeps an empty length; e.g. 12.345 m shows as "12.35m".
        if (string.IsNullOrEmpty(LengthField.text))
        {
            float distanceMeters = currentLC.CalculateLineDistanceInMeters();

            if (distanceMeters > 0f)
            {
                // Show as placeholder text
                var placeholderText = LengthField.placeholder as TMPro.TMP_Text;

                if (placeholderText != null)
                {
                    placeholderText.text = distanceMeters.ToString("F2") + "m";
                }
            }
        }

        if (app.lineTypeScript != null && currentLC != null)
            app.lineTypeScript.UpdateLinePreview(currentLC);
    }

    /// <summary>
    /// Screen-space data shared by CalculatePanelPosition and its helpers: clamp bounds for the
    /// panel centre, the panel size and half-size in pixels, the padded rect around the reference
    /// label, and the camera and overlay used to project the line. It is passed by ref to avoid
    /// copying.
    /// </summary>
    private struct PanelPlacement
    {
        public float minX, maxX, minY, maxY;
        public RectTransform refRT;
        public float halfW, halfH, panelW, panelH;
        public Rect forbidRect;
        public Camera worldCam;
        public OverlayLine overlay;
    }
    /// <summary>
    /// Reused corner buffer for GetScreenRect, so projecting a rect does not allocate an array on
    /// each call.
    /// </summary>
    static readonly Vector3[] fourCornersTemp = new Vector3[4];
    /// <summary>
    /// Chooses the panel's world position. It builds candidate screen points around the overlay and
    /// clamps each into the area left free by the toolbars. It returns the first candidate whose
    /// panel rect overlaps neither the padded reference label nor the line's end-to-end box. If
    /// none fits, it returns the clamped above point, or the clamped below point when above hits
    /// the line.
    /// </summary>
    private Vector3 CalculatePanelPosition(OverlayLine overlay)
    {
        //  Setup  ═══════════════════════════════════════════════════════════════
        var c = new PanelPlacement();
        // The overlay and the main camera are stored for OverlapsLine, which projects the line's
        // end points itself.
        c.overlay = overlay;
        c.worldCam = Camera.main;

        RectTransform panelRT = LineProperiesUI.GetComponent<RectTransform>();
        Canvas canvas = panelRT.GetComponentInParent<Canvas>();
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();
        Camera uiCam = canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null;

        // Panel size in screen pixels, taken from the bottom-left (corner 0) and top-right (corner
        // 2) world corners, so canvas scaling is already included.
        panelRT.GetWorldCorners(WorldToUIPositioner.Corners);
        Vector2 pBl = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[0]);
        Vector2 pTr = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[2]);
        c.panelW = Mathf.Abs(pTr.x - pBl.x);
        c.panelH = Mathf.Abs(pTr.y - pBl.y);
        c.halfW = c.panelW * 0.5f;
        c.halfH = c.panelH * 0.5f;

        // Pixel margins: the gap between the overlay and the panel edge, and the screen-edge bars
        // the panel must not cover.
        const float edgeGap = 60f;
        const float bottomBarPx = 150f;
        const float topBarPx = 150f;
        const float rightBarPx = 50f;

        // The left bar width follows the toolbar layout: the compact tab width plus 110, or the
        // default tab width plus 180 pixels.
        float leftBarPx = app.drainToolbar.isCompact ? app.drainToolbar.compactDrainTab.GetComponent<RectTransform>().sizeDelta.x + 110f : app.drainToolbar.defaultDrainTab.GetComponent<RectTransform>().sizeDelta.x + 180f;

        // Bounds apply to the panel centre, so half sizes are added. E.g. on a 1920x1080 screen
        // with a 300x160 panel and a 200 px left bar, x stays in [350, 1720] and y in [230, 850].
        c.minX = leftBarPx + c.halfW;
        c.maxX = Screen.width - rightBarPx - c.halfW;
        c.minY = topBarPx + c.halfH;
        c.maxY = Screen.height - bottomBarPx - c.halfH;

        //  Overlay screen position
        Vector2 anchorScreen = c.worldCam.WorldToScreenPoint(overlay.transform.position);

        //  Forbid zone — reference RECT + margin
        const float forbidMargin = 30f;
        // The forbid rect stays empty with refRT null when no reference is bound, and
        // OverlapsReference then always reports no overlap.
        c.forbidRect = Rect.zero;
        c.refRT = null;

        if (overlay.BindedRef != null)
        {
            // The first child's rect is used as the visible label. Its screen rect is grown by 30
            // px on every side.
            c.refRT = overlay.BindedRef.transform.GetChild(0).GetComponent<RectTransform>();
            c.refRT.GetWorldCorners(WorldToUIPositioner.Corners);
            Vector2 rBl = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[0]);
            Vector2 rTr = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[2]);
            c.forbidRect = new Rect(
                rBl.x - forbidMargin,
                rBl.y - forbidMargin,
                rTr.x - rBl.x + forbidMargin * 2f,
                rTr.y - rBl.y + forbidMargin * 2f);
        }

        //  Which axis is most aligned?
        string refDir = "none";
        // Classifies where the label lies from the overlay by comparing the absolute vertical and
        // horizontal screen offsets; e.g. dx 40 and dy -120 give "down". With no reference the
        // value stays "none".
        if (c.refRT != null)
        {
            Vector2 refScr = c.worldCam.WorldToScreenPoint(c.refRT.position);
            if (Mathf.Abs(refScr.y - anchorScreen.y) > Mathf.Abs(refScr.x - anchorScreen.x))
                refDir = refScr.y > anchorScreen.y ? "up" : "down";
            else
                refDir = refScr.x > anchorScreen.x ? "right" : "left";
        }

        //  Build candidates
        Vector2 above = new Vector2(anchorScreen.x, anchorScreen.y - (edgeGap + c.halfH));
        // Each basic candidate sits the gap plus the panel half-size from the anchor along one
        // axis, leaving a 60 px gap to the overlay. aboveRef and belowRef are instead measured
        // from the forbid rect's top and bottom edges.
        Vector2 below = new Vector2(anchorScreen.x, anchorScreen.y + (edgeGap + c.halfH));
        Vector2 lft = new Vector2(anchorScreen.x - (edgeGap + c.halfW), anchorScreen.y);
        Vector2 rgt = new Vector2(anchorScreen.x + (edgeGap + c.halfW), anchorScreen.y);
        Vector2 aboveRef = new Vector2(anchorScreen.x, c.forbidRect.yMax + edgeGap + c.halfH);
        Vector2 belowRef = new Vector2(anchorScreen.x, c.forbidRect.yMin - edgeGap - c.halfH);

        // List order is the preference. "up" gives above, left, right, aboveRef, below; "down"
        // mirrors this with below first. Left, right or no reference give above, below, left,
        // right.
        var candidates = new List<Vector2>();
        if (refDir == "up")
        {
            candidates.Add(above); candidates.Add(lft); candidates.Add(rgt);
            candidates.Add(aboveRef); candidates.Add(below);
        }
        else if (refDir == "down")
        {
            candidates.Add(below); candidates.Add(lft); candidates.Add(rgt);
            candidates.Add(belowRef); candidates.Add(above);
        }
        else
        {
            candidates.Add(above); candidates.Add(below);
            candidates.Add(lft); candidates.Add(rgt);
        }

        //  First fully-clear candidate wins
        foreach (var raw in candidates)
        {
            // Clamping runs before the overlap tests, so a point pushed inward by the screen
            // bounds is tested where it will actually be shown.
            Vector2 cl = ClampToBounds(raw, ref c);
            if (!OverlapsReference(cl, ref c) && !OverlapsLine(cl, ref c))
            {
                // Converts the chosen screen point to a world point on the canvas plane through
                // the UI camera, which is null for overlay canvases.
                RectTransformUtility.ScreenPointToWorldPointInRectangle(canvasRect, cl, uiCam, out Vector3 wP);
                return wP;
            }
        }

        //  Fallback — try above/below with clamp, else forced above
        Vector2 fallback = ClampToBounds(above, ref c);
        // The fallback checks only the line, not the reference label, so it can land on top of the
        // label.
        if (OverlapsLine(fallback, ref c)) fallback = ClampToBounds(below, ref c);

        RectTransformUtility.ScreenPointToWorldPointInRectangle(canvasRect, fallback, uiCam, out Vector3 final);

        return final;
    }
    /// <summary>
    /// Clamps each axis independently into the centre bounds stored in the placement data.
    /// </summary>
    static Vector2 ClampToBounds(Vector2 s, ref PanelPlacement a) => new Vector2(Mathf.Clamp(s.x, a.minX, a.maxX), Mathf.Clamp(s.y, a.minY, a.maxY));

    /// <summary>
    /// Returns false when no reference is bound, so only the line test applies.
    /// </summary>
    static bool OverlapsReference(Vector2 centerScreen, ref PanelPlacement a)
    {
        if (!a.refRT) return false;
        return new Rect(centerScreen.x - a.halfW, centerScreen.y - a.halfH, a.panelW, a.panelH).Overlaps(a.forbidRect);
    }

    /// <summary>
    /// Tests against the axis-aligned screen box spanning only the line's first and last positions.
    /// E.g. a line from (100,100) via (100,500) to (400,500) gives the box (100,100)–(400,500), so
    /// inner bends never widen it.
    /// </summary>
    static bool OverlapsLine(Vector2 centerScreen, ref PanelPlacement a)
    {
        Vector2 p1 = a.worldCam.WorldToScreenPoint(a.overlay.Line.GetPosition(0));
        Vector2 p2 = a.worldCam.WorldToScreenPoint(a.overlay.Line.GetPosition(a.overlay.Line.positionCount - 1));
        float minX = Mathf.Min(p1.x, p2.x), maxX = Mathf.Max(p1.x, p2.x);
        float minY = Mathf.Min(p1.y, p2.y), maxY = Mathf.Max(p1.y, p2.y);
        Rect lineRect = new Rect(minX, minY, maxX - minX, maxY - minY);

        return new Rect(centerScreen.x - a.halfW, centerScreen.y - a.halfH, a.panelW, a.panelH).Overlaps(lineRect);
    }


    /// <summary>
    /// Ends colour mode, unhighlights the overlay and hides the picker and the panel.
    /// CurrentOverlay and currentLC stay set, so later calls still act on the last line.
    /// </summary>
    public void CloseLineProperties()
    {
        linecolorMode = false;

        if (CurrentOverlay != null)
        {
            OverlayLine ol = CurrentOverlay.GetComponent<OverlayLine>();

            if (ol != null)
            {
                ol.Unhighlight();
            }
            if (colorSelector != null && colorSelector.gameObject.activeSelf)
            {
                colorSelector.gameObject.SetActive(false);
            }
        }

        LineProperiesUI.SetActive(false);
    }

    /// <summary>
    /// Single entry point for closing everything this manager owns; at present that is just the
    /// line panel.
    /// </summary>
    public void CloseAll()
    {
        CloseLineProperties();
    }

    // ======================= Reference Fields ================================

    private void SetReferenceFields()
    {
        // Nothing loads when no reference is bound or it has no ReferenceScript in itself or its
        // children; the fields then keep their previous text.
        if (CurrentRefSegment == null)
        {
            return;
        }
        ReferenceScript RefScript = CurrentRefSegment.GetComponentInChildren<ReferenceScript>();

        if (RefScript == null)
        {
            return;
        }
        // apply global text size

        if (string.IsNullOrWhiteSpace(RefScript.PipeReference.text))
        {
            // An empty label first takes the global text style, but only when the global font size
            // string parses as a number once "px" is removed.
            if (app.textEditor != null && app.textEditor.globalSettings != null)
            {
                if (float.TryParse(
                        app.textEditor.globalSettings.GlobalFontSize.Replace("px", ""),
                        out float wantedSize))
                {
                    RefScript.ApplyGlobalTextStyle(app.globalTextEditor);
                }
            }
        }

        // Listener suppression covers the three SetTextWithoutNotify calls and the snapshot.
        suppressReferenceEvents = true;
        // Points the text editor at this reference's label, so text styling acts on the line being
        // edited.
        app.textEditor.currentInputField = RefScript.PipeReference;
        RefScript.SnapshotPrevValuesOnce();

        // Size is shown with a trailing Ø, e.g. a stored 150 shows as "150Ø". An empty value stays
        // empty rather than showing a lone symbol.
        SizeField.SetTextWithoutNotify(
            string.IsNullOrEmpty(RefScript.Size) ? "" : RefScript.Size + "Ø");
        MaterialField.SetTextWithoutNotify(
            string.IsNullOrEmpty(RefScript.Material) ? "" : RefScript.Material);
        LengthField.SetTextWithoutNotify(
            string.IsNullOrEmpty(RefScript.Length) ? "" : RefScript.Length);

        suppressReferenceEvents = false;

        // Focus lands on the size field, which is the start of the Tab cycle.
        SizeField.ActivateInputField();
    }

    private void OnSizeChange(string value)
    {
        if (suppressReferenceEvents)
        {
            return;
        }

        // Strips both cases of the Ø symbol and surrounding spaces, re-adds a single Ø and stores
        // only the digits. E.g. typing 5 after "150Ø" yields "150Ø5", which becomes "1505Ø" with
        // 1505 stored.
        string numericPart = value.Replace("Ø", "").Replace("ø", "").Trim();
        SizeField.SetTextWithoutNotify(string.IsNullOrEmpty(numericPart) ? "" : numericPart + "Ø");
        UpdateSizeReference(numericPart);
    }

    private void OnMaterialChange(string material)
    {
        if (suppressReferenceEvents)
        {
            return;
        }
        // Writing the same text back without notify leaves the field unchanged and does not
        // re-enter this listener.
        MaterialField.SetTextWithoutNotify(material);
        UpdateMaterialReference(material);
    }

    private void OnLengthChange(string length)
    {
        if (suppressReferenceEvents)
        {
            return;
        }
        LengthField.SetTextWithoutNotify(length);
        UpdateLengthReference(length);
    }


    /// <summary>
    /// Public so other code can set the value directly. It does nothing when no reference is
    /// selected or it has no ReferenceScript in itself or its children. UpdateReferences runs after
    /// each single change.
    /// </summary>
    public void UpdateSizeReference(string size)
    {
        if (CurrentRefSegment == null)
        {
            return;
        }
        ReferenceScript RefScript = CurrentRefSegment.GetComponentInChildren<ReferenceScript>();

        if (RefScript == null)
        {
            return;
        }

        RefScript.Size = size;
        RefScript.UpdateReferences(forceHardEdge: false);
    }

    public void UpdateMaterialReference(string material)
    {
        if (CurrentRefSegment == null)
        {
            return;
        }
        ReferenceScript RefScript = CurrentRefSegment.GetComponentInChildren<ReferenceScript>();

        if (RefScript == null)
        {
            return;
        }

        RefScript.Material = material;
        RefScript.UpdateReferences(forceHardEdge: false);
    }

    public void UpdateLengthReference(string length)
    {
        if (CurrentRefSegment == null)
        {
            return;
        }
        ReferenceScript RefScript = CurrentRefSegment.GetComponentInChildren<ReferenceScript>();
        if (RefScript == null)
        {
            return;
        }

        RefScript.Length = length;
        RefScript.UpdateReferences(forceHardEdge: false);
    }

    /// <summary>
    /// Lets the reference finalise its text when any of the three fields loses focus.
    /// </summary>
    private void onInputFieldEndEdit(string value)
    {
        if (CurrentRefSegment == null)
        {
            return;
        }
        ReferenceScript RefScript = CurrentRefSegment.gameObject.GetComponent<ReferenceScript>();

        if (RefScript != null)
        {
            RefScript.OnInputFieldEndEdit(forceHardEdge: false);
        }
    }


    // ======================= Adding Label ==================================

    public void AddLineDefect()
    {
        // Starts label placement. The panel is hidden, then the prefab is spawned at the mouse and
        // linked to the current line. UpdateDefectPlacement moves it along the line each frame
        // until a click or Return.
        LineProperiesUI.SetActive(false);

        if (currentLC != null && CurrentOverlay != null)
            DefectParent = app.drainageTool.DefectParent.transform;

        if (DefectParent != null)
        {
            // Spawned at the mouse first; the next Update snaps it onto the nearest line segment.
            var defect = Instantiate(DefectPrefab, GetMousePosition(), Quaternion.identity, DefectParent.transform);
            CurrentDefect = defect;

            DefectScript defectScript = defect.gameObject.GetComponent<DefectScript>();

            if (defectScript != null)
            {
                defectScript.SetDrainLC(currentLC);
                // The contains check keeps a label from appearing twice in the line's list.
                if (!currentLC.defects.Contains(defectScript))
                    currentLC.defects.Add(defectScript);

                defectScript.setPlaceHolderSizeToGlobal(app.globalTextEditor.GetGlobalFontSize());
            }
        }

        // Turns on per-frame placement in UpdateDefectPlacement and marks the plan as changed.
        defectactive = true;
        app.interfaceManager.EnterEditMode("Creating Label");

        app.helpText.AddHelpText(new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "[Place Label]"),
                            new KeyValuePair<Sprite, string>(app.helpText.EnterKey, "[Finish / Cancel]"));

        app.saveManager.hasUnsavedChanges = true;
    }

    //------------------------ Changing Line Direction -------------------------
    public void ChangeLineDirection()
    {
        // Flips Downstream to Upstream and any other value to Downstream. It rotates the preview
        // arrow to match (180 degrees for Upstream) and shows the preview together with the hide
        // icon.
        if (currentLC == null)
        {
            return;
        }
        arrowPreview.SetActive(true);
        arrowIcon.sprite = hideArrowIcon;

        if (currentLC.direction == DrainPlan.Direction.Downstream)
        {
            currentLC.SetLineDirection(DrainPlan.Direction.Upstream);

            //reverse arrow image
            arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 180);

        }
        else
        {
            currentLC.SetLineDirection(DrainPlan.Direction.Downstream);

            arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
        // Called after SetLineDirection, so the rebuilt overlays use the new direction.
        currentLC.RebuildOverlays();

        app.saveManager.hasUnsavedChanges = true;
    }
    //------------------------ Changing Line Color -------------------------
    public void ChangeLineColor()
    {
        // Opens the picker beside the panel, seeded with the line's start colour, and turns on
        // linecolorMode. From then on, UpdateLineColor copies the picker colour to the line every
        // frame.
        if (colorSelector == null || currentLC == null)
            return;

        Vector3 panelPos = CalculateColorPickerPosition();
        // Depth is flattened so the picker sits on the canvas plane.
        panelPos.z = 0;
        colorSelector.OpenColorPicker(panelPos, currentLC.lineRenderer.startColor, overridePos: false);
        ApplyButtonColors(LineColorButton, currentLC.lineRenderer.startColor);

        linecolorMode = true;
        app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Places the picker centre beyond the panel's right or left edge, leaving a gap of 20% of the
    /// panel's screen width. The picker is centred vertically on the panel, and only y is clamped
    /// on screen. E.g. a panel spanning x 800–1100 gives a gap of 60, and a 200-wide picker on the
    /// Right side centres at x 1260.
    /// </summary>
    private Vector3 CalculateColorPickerPosition()
    {
        RectTransform propPanelRT = LineProperiesUI.GetComponent<RectTransform>();
        RectTransform colorPickerRT = colorSelector.GetComponent<RectTransform>();

        Canvas canvas = propPanelRT.GetComponentInParent<Canvas>();
        Camera uiCam = canvas.renderMode == RenderMode.ScreenSpaceCamera
                       ? canvas.worldCamera : null;
        RectTransform canvasRT = canvas.GetComponent<RectTransform>();

        Rect propScreenRect = GetScreenRect(propPanelRT, uiCam);

        float pickerW = colorPickerRT.rect.width;
        float pickerH = colorPickerRT.rect.height;
        float screenW = Screen.width;
        float screenH = Screen.height;

        float gap = propScreenRect.width * 0.2f;

        float posX = currentPanelSide == ChamberPropertiesManager.PropertiesPanelSide.Right
            ? propScreenRect.xMax + gap + pickerW * 0.5f
            : propScreenRect.xMin - gap - pickerW * 0.5f;

        float posY = propScreenRect.center.y;
        posY = Mathf.Clamp(posY, pickerH * 0.5f, screenH - pickerH * 0.5f);

        Vector2 screenPos = new Vector2(posX, posY);
        RectTransformUtility.ScreenPointToWorldPointInRectangle(canvasRT, screenPos, uiCam, out Vector3 worldPos);
        return worldPos;
    }

    /// <summary>
    /// Projects all four world corners and takes their minimum and maximum, so the rect stays
    /// correct for rotated or scaled panels.
    /// </summary>
    private static Rect GetScreenRect(RectTransform rt, Camera cam)
    {
        rt.GetWorldCorners(fourCornersTemp);

        float minX = float.MaxValue, minY = float.MaxValue;
        float maxX = float.MinValue, maxY = float.MinValue;

        for (int i = 0; i < 4; i++)
        {
            Vector2 sp = RectTransformUtility.WorldToScreenPoint(cam, fourCornersTemp[i]);
            minX = Mathf.Min(minX, sp.x); minY = Mathf.Min(minY, sp.y);
            maxX = Mathf.Max(maxX, sp.x); maxY = Mathf.Max(maxY, sp.y);
        }

        return Rect.MinMaxRect(minX, minY, maxX, maxY);
    }
    //------------------------ Delete Line  -------------------------
    public void DeleteLine()
    {
        // Commits the reference text first, while the reference still exists. It then clears the
        // EventSystem selection and hides the panel before the overlay deletes its line. Both
        // references are dropped afterwards, so later handlers return early.
        if (CurrentOverlay == null || currentLC == null)
            return;

        // ── Bake text before deletion ──
        if (CurrentRefSegment != null)
        {
            var refScript = CurrentRefSegment.GetComponent<ReferenceScript>();
            if (refScript != null)
                refScript.CommitReferenceBeforeDelete();
        }

        UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(null);

        LineProperiesUI.gameObject.SetActive(false);
        CurrentOverlay.GetComponent<OverlayLine>().DeleteLine();

        currentLC = null;
        CurrentOverlay = null;
    }

    // ======================= Line Type ================================

    private void ConfigureLineType()
    {
        // Matches the type preview colour to the line, loads the line's type into the selector and
        // hides the selector's scroll list, so the panel opens with the list collapsed.
        if (app.lineTypeScript == null || currentLC == null)
        {
            return;
        }

        app.lineTypeScript.CurrentLinePreviewGraphic.color = currentLC.lineRenderer.startColor;

        app.lineTypeScript.GetLineType(currentLC);

        ScrollRect itemList = app.lineTypeScript.GetComponentInChildren<ScrollRect>();

        if (itemList != null)
            itemList.gameObject.SetActive(false);
    }

    /// <summary>
    /// Forwards the chosen type to the current controller, passing the controller itself as the
    /// target line.
    /// </summary>
    public void ChangeLineSegmentType(DrainPlan.LineType lineType)
    {

        if (currentLC == null)
        {
            Debug.LogWarning("No Line renderer available...");
            return;
        }


        currentLC.SetLineType(lineType, currentLC);
    }

    //======================= Chainage Label & guide ================================
    public void PlaceDefect()
    {

        // Records a Create action named "Created Line Label", with the label serialised to JSON
        // and tagged "LineLabel". Placement then ends in every case, and the label stays in the
        // scene.
        if (app.actionManager != null && CurrentDefect != null)
        {

            DefectScript currentDefectScript = CurrentDefect.GetComponent<DefectScript>();

            if (currentDefectScript == null)
            {
                Debug.LogWarning("Unable to find defectScript - no action created...");
            }

            app.actionManager.AddAction(
                "Created Line Label",
                ActionManager.ActionType.Create,
                SaveBuildManager.Instance.SaveDefectToJson(currentDefectScript), "LineLabel");

        }
        CurrentDefect = null;
        defectactive = false;
    }

    /// <summary>
    /// Uses the button sprite as the state. With the hide icon showing, arrows are on, so creation
    /// is stopped and the arrows are cleared. Otherwise creation is re-enabled and the arrows are
    /// rebuilt. The preview and the icon flip together.
    /// </summary>
    public void ToggleArrows()
    {

        if (currentLC == null)
        {
            return;
        }
        if (currentLC == null || currentLC.arrowlinerenderer == null)
            return;


        if (arrowIcon.sprite == hideArrowIcon)
        {

            currentLC.arrowlinerenderer.isCreate = false;
            currentLC.arrowlinerenderer.ClearArrows();

            arrowIcon.sprite = showArrowIcon;
            arrowPreview.SetActive(false);

        }

        else
        {

            currentLC.arrowlinerenderer.isCreate = true;
            currentLC.arrowlinerenderer.UpdateArrows();
            arrowIcon.sprite = hideArrowIcon;
            arrowPreview.SetActive(true);

        }

        app.saveManager.hasUnsavedChanges = true;

    }

    //============================ AVANCED OPTIONS ================================

    public void toggleAdvancedOptions()
    {
        // Hooked to the toggle; it shows or hides the section from the toggle's current isOn
        // value.
        if (moreAdvancedOptionsToggle == null)
        {
            return;
        }

        // hide / show advanced options

        if (moreAdvancedOptionsToggle.isOn)
        {
            showAdvancedOptions();
            return;
        }

        hideAdvancedOptions();
    }

    /// <summary>
    /// show advanced options - increase panel height
    /// </summary>
    private void showAdvancedOptions()
    {

        // Expands the panel to 230 units high, sets two of the toggle's corner radii (z and w) to
        // 0 and keeps x and y at 5.
        RectTransform panelRect = LineProperiesUI.gameObject
            .GetComponent<RectTransform>();

        ImageWithIndependentRoundedCorners RCImg = moreAdvancedOptionsToggle.gameObject
            .GetComponent<ImageWithIndependentRoundedCorners>();

        panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, 230);
        advancedOptionsContainer.gameObject.SetActive(true);

        if (RCImg != null)
        {
            RCImg.r.x = 5;
            RCImg.r.y = 5;

            RCImg.r.z = 0;
            RCImg.r.w = 0;
        }
    }

    /// <summary>
    /// Hide advanced options - decrease panel height
    /// </summary>
    private void hideAdvancedOptions()
    {
        // Collapses the panel to 160 units high and restores all four corner radii to 5.
        RectTransform panelRect = LineProperiesUI.gameObject
            .GetComponent<RectTransform>();

        ImageWithIndependentRoundedCorners RCImg = moreAdvancedOptionsToggle.gameObject
            .GetComponent<ImageWithIndependentRoundedCorners>();

        advancedOptionsContainer.gameObject.SetActive(false);
        panelRect.sizeDelta = new Vector2(panelRect.sizeDelta.x, 160);

        if (RCImg != null)
        {
            RCImg.r.x = 5;
            RCImg.r.y = 5;

            RCImg.r.z = 5;
            RCImg.r.w = 5;
        }
    }

    /// <summary>
    /// Validate thickness input
    /// </summary>
    /// <param name="value"></param>
    private void OnThicknessInputChanged(string value)
    {
        // Unparseable text restores the last valid thickness. A valid value is clamped to [0.5,
        // 10] and rounded to 0.1, e.g. 12 becomes 10 and 2.46 becomes 2.5, before it is shown and
        // applied.
        if (!float.TryParse(value, out float input))
        {
            thicknessInput.text = lineThickness.ToString("0.##"); // fallback
            return;
        }

        // clamp
        input = Mathf.Clamp(input, minThickness, maxThickness);

        // round to nearest step
        input = Mathf.Round(input / lineThicknessInterval) * lineThicknessInterval;

        // Setting text rather than SetTextWithoutNotify is harmless here, because this handler
        // listens to end edit, not to value changes.
        lineThickness = input;
        thicknessInput.text = lineThickness.ToString("0.##");

        ApplyPipeThickness(lineThickness);
    }

    /// <summary>
    /// increase line thickness
    /// </summary>
    private void ChangeThickness(float delta)
    {
        // Steps, then clamps, then snaps; e.g. 9.8 + 0.5 clamps to 10, and 0.7 - 0.5 clamps up to
        // 0.5.
        lineThickness += delta;
        lineThickness = Mathf.Clamp(lineThickness, minThickness, maxThickness);
        lineThickness = Mathf.Round(lineThickness / lineThicknessInterval) * lineThicknessInterval;

        thicknessInput.text = lineThickness.ToString("0.##");

        ApplyPipeThickness(lineThickness);
    }

    /// <summary>
    /// Update Pipe Thickness
    /// </summary>
    /// <param name="thickness"></param>
    private void ApplyPipeThickness(float thickness)
    {
        // Applies the thickness and refreshes the type preview; it logs and does nothing when no
        // line is selected.
        if (currentLC == null)
        {
            Debug.LogWarning("[Line Properties] current line Controller not found...");
            return;
        }

        currentLC.SetLineThickness(thickness);

        // Update preview
        if (app.lineTypeScript != null)
        {
            app.lineTypeScript.UpdateLinePreview(currentLC);
        }
    }

    /// <summary>
    /// Validate Line Count input
    /// </summary>
    /// <param name="value"></param>
    private void OnLineCountInputChanged(string value)
    {
        // Invalid text is ignored and left in the field. A valid value is clamped to 1–5, e.g. 8
        // becomes 5.
        if (!int.TryParse(value, out int input))
        {
            return; // Ignore invalid
        }

        input = Mathf.Clamp(input, 1, 5);
        lineCount = input;


        if (lineCountInput != null)
        {
            lineCountInput.SetTextWithoutNotify(lineCount.ToString());
        }

        ApplyLineCount(input);
    }

    /// <summary>
    /// Change line count
    /// </summary>
    /// <param name="count"></param>
    private void ChangeLineCount(int count)
    {
        // The count is clamped after stepping, so repeated presses stay within 1–5.
        lineCount += count;
        lineCount = Mathf.Clamp(lineCount, 1, 5);

        if (lineCountInput != null)
        {
            lineCountInput.SetTextWithoutNotify(lineCount.ToString());
        }



        ApplyLineCount(lineCount);
    }

    /// <summary>
    ///  Update line count
    /// </summary>
    /// <param name="count"></param>
    private void ApplyLineCount(int count)
    {
        // After the count is set, the arrow size is reset. With more than one line it becomes the
        // controller's line thickness plus 1; otherwise it returns to the 7.5 default. Both paths
        // go through ChangeArrowSize, which clamps, snaps and pushes the size, e.g. thickness 3
        // with 2 lines gives 4, and thickness 0.5 gives 2.
        if (currentLC == null)
        {
            Debug.LogWarning("[Line Properties] lineController not found...");
            return;
        }

        currentLC.SetLineCount(count);

        if (count > 1)
        {
            arrowSizeValue = currentLC.lineThickness;
            ChangeArrowSize(1);
        }
        else
        {
            arrowSizeValue = 7.5f;
            ChangeArrowSize(0);
        }

        // The type preview is refreshed last, after both the count and the arrow size are applied.
        app.lineTypeScript.UpdateLinePreview(currentLC);
    }

    // ======================= Arrow ================================

    /// <summary>
    /// Change arrow type/direction
    /// </summary>
    /// <param name="direction"></param>
    private void CycleArrowStyle(int direction)
    {
        // Finds the current style in the enum's declared order, steps by direction and wraps; e.g.
        // with three values, +1 from the last gives the first.
        DrainPlan.ArrowType[] allTypes = (DrainPlan.ArrowType[])Enum.GetValues(typeof(DrainPlan.ArrowType));
        int typeIndex = Array.IndexOf(allTypes, currentArrowType);

        typeIndex += direction;

        if (typeIndex < 0)
        {
            typeIndex = allTypes.Length - 1;
        }

        if (typeIndex >= allTypes.Length)
        {
            typeIndex = 0;
        }

        currentArrowType = allTypes[typeIndex];

        setArrowType(currentArrowType);
    }

    /// <summary>
    /// Update arrow type
    /// </summary>
    /// <param name="type"></param>
    private void setArrowType(DrainPlan.ArrowType type)
    {
        // Any type other than Double or Solid maps to the default sprite. The style icon and the
        // preview image are updated even when no line is selected.
        Sprite newIcon = defaultArrow;

        switch (type)
        {
            case DrainPlan.ArrowType.Default:

                newIcon = defaultArrow;
                break;

            case DrainPlan.ArrowType.Double:

                newIcon = doubleArrow;
                break;

            case DrainPlan.ArrowType.Solid:

                newIcon = solidArrow;
                break;
        }

        if (arrowStyleIcon != null)
        {
            arrowStyleIcon.sprite = newIcon;
        }

        if (arrowPreview != null)
        {
            Image previewImg = arrowPreview.GetComponent<Image>();

            if (previewImg != null)
            {
                previewImg.sprite = newIcon;
            }
        }

        // The type reaches the renderer only when a line with an arrow renderer is selected.
        if (currentLC != null)
        {
            if (currentLC.arrowlinerenderer == null)
                return;


            currentLC.arrowlinerenderer.SetArrowType(type);
        }
    }

    /// <summary>
    /// Validate arrow count input
    /// </summary>
    /// <param name="value"></param>
    private void OnArrowCountInputChanged(string value)
    {
        // Invalid text is ignored. A valid value is clamped to 1–9, e.g. 0 becomes 1.
        if (!int.TryParse(value, out int input))
        {
            return; // Ignore invalid
        }

        input = Mathf.Clamp(input, 1, 9);
        arrowCount = input;

        if (arrowCountInput != null)
        {
            arrowCountInput.SetTextWithoutNotify(arrowCount.ToString());
        }

        ApplyArrowCount(input);
    }

    /// <summary>
    /// Change arrow count
    /// </summary>
    /// <param name="count"></param>
    private void ChangeArrowCount(int count)
    {
        // The count is clamped after stepping, so repeated presses stay within 1–9.
        arrowCount += count;
        arrowCount = Mathf.Clamp(arrowCount, 1, 9);

        if (arrowCountInput != null)
        {
            arrowCountInput.SetTextWithoutNotify(arrowCount.ToString());
        }

        ApplyArrowCount(arrowCount);
    }

    /// <summary>
    /// Update arrow count
    /// </summary>
    /// <param name="count"></param>
    private void ApplyArrowCount(int count)
    {
        // Sets the count on the arrow renderer when there is one and always refreshes the preview.
        if (currentLC == null)
        {
            Debug.LogWarning("[Line Properties] lineController not found...");
            return;
        }

        if (currentLC.arrowlinerenderer != null)
        {
            currentLC.arrowlinerenderer.SetArrowCount(count);
        }

        app.lineTypeScript.UpdateLinePreview(currentLC);
    }

    /// <summary>
    /// Validate arrow size input
    /// </summary>
    /// <param name="value"></param>
    private void OnArrowSizeInputChanged(string value)
    {
        // Unparseable text restores the last valid size. A valid value is clamped to [2, 25] and
        // snapped to 0.5, e.g. 7.3 becomes 7.5 and 30 becomes 25.
        if (!float.TryParse(value, out float input))
        {
            arrowSizeInput.SetTextWithoutNotify(arrowSizeValue.ToString("0.##"));
            return;
        }

        // clamp
        input = Mathf.Clamp(input, minArrowSize, maxArrowSize);

        // round to nearest step
        input = Mathf.Round(input / arrowSizeInterval) * arrowSizeInterval;

        arrowSizeValue = input;
        arrowSizeInput.SetTextWithoutNotify(arrowSizeValue.ToString("0.##"));

        ApplyArrowSize(arrowSizeValue);
    }

    /// <summary>
    /// increase/decrease arrow size
    /// </summary>
    /// <param name="delta"></param>
    private void ChangeArrowSize(float delta)
    {
        // Also called by ApplyLineCount with a delta of 0 or 1 to reset the size. The result is
        // always written to arrowSizeInput.
        arrowSizeValue += delta;
        arrowSizeValue = Mathf.Clamp(arrowSizeValue, minArrowSize, maxArrowSize);
        arrowSizeValue = Mathf.Round(arrowSizeValue / arrowSizeInterval) * arrowSizeInterval;
        arrowSizeInput.SetTextWithoutNotify(arrowSizeValue.ToString("0.##"));

        ApplyArrowSize(arrowSizeValue);
    }

    /// <summary>
    /// change scale of arrow 
    /// </summary>
    /// <param name="size"></param>
    private void ApplyArrowSize(float size)
    {
        // Sets the size on the arrow renderer when there is one and always refreshes the preview.
        if (currentLC == null)
        {
            Debug.LogWarning("[Line Properties] lineController not found...");
            return;
        }

        if (currentLC.arrowlinerenderer != null)
        {
            currentLC.arrowlinerenderer.SetArrowSize(size);
        }

        app.lineTypeScript.UpdateLinePreview(currentLC);
    }

    /// <summary>
    /// Sync the advanced options with the current lie renderer
    /// </summary>
    /// <param name="lr"></param>
    private void SyncAdvancedOptions(LineRenderer lr)
    {
        // Copies the line's stored settings into the cached values and fields without firing
        // listeners, so opening the panel does not edit the line. The one exception is the arrow
        // type, which is re-applied to the renderer with its own current value.
        if (lr == null)
        {
            return;
        }

        lineController LC = lr.GetComponent<lineController>();

        if (LC == null)
        {
            return;
        }

        // thickness
        if (thicknessInput != null)
        {
            // A stored thickness of zero or less falls back to the renderer's start width.
            lineThickness = (LC.lineThickness > 0) ? LC.lineThickness : lr.startWidth;

            thicknessInput.SetTextWithoutNotify(lineThickness.ToString("0.##"));
        }

        // line count
        if (lineCountInput != null)
        {
            // A stored count of zero or less shows as 1, and the same fallback applies to the
            // arrow count below.
            lineCount = (LC.lineCount > 0) ? LC.lineCount : 1;

            lineCountInput.SetTextWithoutNotify(lineCount.ToString());
        }

        // arrow properties
        if (LC.arrowlinerenderer != null)
        {
            currentArrowType = LC.arrowlinerenderer.currentArrowType;

            setArrowType(currentArrowType);

            if (LC.arrowlinerenderer.arrowDirection == DrainPlan.Direction.Upstream)
            {
                arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 180);
            }

            else
            {
                arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 0);
            }

            // Brings the toggle icon back in step with the renderer, so ToggleArrows reads the
            // right state.
            if (LC.arrowlinerenderer.isCreate)
            {

                arrowIcon.sprite = hideArrowIcon;
                arrowPreview.SetActive(true);
            }

            else
            {
                arrowIcon.sprite = showArrowIcon;
                arrowPreview.SetActive(false);
            }
        }

        // arrow count
        if (arrowCountInput != null && LC.arrowlinerenderer != null)
        {
            arrowCount = (LC.arrowlinerenderer.arrowCount > 0) ? LC.arrowlinerenderer.arrowCount : 1;

            arrowCountInput.SetTextWithoutNotify(arrowCount.ToString());
        }

        // arrow size
        if (arrowSizeInput != null && LC.arrowlinerenderer != null)
        {
            // The arrow size is copied unclamped, so a stored value outside [2, 25] shows as is
            // until the next edit.
            arrowSizeValue = LC.arrowlinerenderer.arrowSize;

            arrowSizeInput.SetTextWithoutNotify(arrowSizeValue.ToString("0.##"));
        }
    }

    // ======================= Raycasting ================================

    private Vector3 GetMousePosition()
    {
        // Mouse position converted through the main camera, with z forced to 0.
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = 0f;
        return mousePos;
    }

    /// <summary>
    /// Scans each consecutive pair of line positions for the segment nearest the mouse, keeping the
    /// first one on ties. It projects the mouse onto that segment and moves the current label
    /// there, then stores the segment's end indices.
    /// </summary>
    public void FindClosest()
    {

        float closestDistance = float.MaxValue;
        int closestPointIndex = 0;

        for (int i = 0; i < currentLC.lineRenderer.positionCount - 1; i++)
        {

            Vector3 linePoint1 = currentLC.lineRenderer.GetPosition(i);
            Vector3 linePoint2 = currentLC.lineRenderer.GetPosition(i + 1);

            float distanceToLineSegment = DistanceToLineSegment(GetMousePosition(), linePoint1, linePoint2);

            if (distanceToLineSegment < closestDistance)
            {
                closestDistance = distanceToLineSegment;
                closestPointIndex = i;
            }

        }

        Vector3 closestLinePoint1 = currentLC.lineRenderer.GetPosition(closestPointIndex);
        Vector3 closestLinePoint2 = currentLC.lineRenderer.GetPosition(closestPointIndex + 1);


        Vector3 lineDirection = (closestLinePoint2 - closestLinePoint1).normalized;
        // The projection is clamped to the segment; e.g. on (0,0)–(10,0) with the mouse at (12,3),
        // the projection 12 clamps to 10, giving the point (10,0).
        float distanceToStart = Vector3.Dot(GetMousePosition() - closestLinePoint1, lineDirection);
        float lineLength = Vector3.Distance(closestLinePoint1, closestLinePoint2);
        float clampedDistance = Mathf.Clamp(distanceToStart, 0f, lineLength);

        Vector3 closestPointOnLine = closestLinePoint1 + lineDirection * clampedDistance;


        if (CurrentDefect != null) CurrentDefect.transform.position = closestPointOnLine;


        nearestPointIndex1 = closestPointIndex;
        nearestPointIndex2 = closestPointIndex + 1;
    }

    /// <summary>
    /// Distance from the point to the nearest point of the segment: the nearer end when the
    /// projection falls outside it, otherwise the perpendicular foot. E.g. on (0,0)–(10,0), the
    /// point (5,3) gives 3 and (-4,3) gives 5.
    /// </summary>
    float DistanceToLineSegment(Vector3 point, Vector3 linePoint1, Vector3 linePoint2)
    {

        Vector3 lineDirection = linePoint2 - linePoint1;
        float lineMag = lineDirection.magnitude;
        Vector3 normalized = lineDirection / lineMag;
        float projection = Vector3.Dot(point - linePoint1, normalized);

        if (projection <= 0)
        {
            return Vector3.Distance(point, linePoint1);
        }
        else if (projection >= lineMag)
        {
            return Vector3.Distance(point, linePoint2);
        }
        else
        {
            Vector3 projectedPoint = linePoint1 + projection * normalized;
            return Vector3.Distance(point, projectedPoint);
        }
    }

    /// <summary>
    /// Tints the colour button with the line's start colour, then sets the arrow preview rotation
    /// and visibility from the arrow renderer. Without an arrow renderer, only the button changes.
    /// </summary>
    private void SetupLineColorButton()
    {

        if (currentLC == null)
        {
            return;
        }

        Color startColor = currentLC.lineRenderer.startColor;

        ApplyButtonColors(LineColorButton, startColor);

        lineController LC = currentLC.lineRenderer.gameObject.GetComponent<lineController>();

        if (LC == null || LC.arrowlinerenderer == null)
        {
            return;
        }

        if (LC.arrowlinerenderer.arrowDirection == DrainPlan.Direction.Upstream)
        {
            arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 180);
        }

        else
        {
            arrowPreview.transform.rotation = Quaternion.Euler(0, 0, 0);
        }

        if (LC.arrowlinerenderer.isCreate)
        {
            arrowIcon.sprite = hideArrowIcon;
            arrowPreview.SetActive(true);
        }

        else
        {
            arrowIcon.sprite = showArrowIcon;
            arrowPreview.SetActive(false);
        }
    }


    /// <summary>
    /// applys a base color to a button & adjust the colors to look better
    /// </summary>
    /// <param name="button"></param>
    /// <param name="baseColor"></param>
    private void ApplyButtonColors(Button button, Color baseColor)
    {
        // Builds every button state from one base colour by changing only alpha: normal keeps it,
        // highlighted uses 0.8, pressed and selected are opaque, and disabled uses 0.3. ColorBlock
        // is a struct, so the copy is edited and assigned back.
        if (button == null)
        {
            return;
        }

        ColorBlock colors = button.colors;

        Color normal = baseColor;
        Color hightlight = baseColor;
        hightlight.a = 0.8f;
        Color pressed = baseColor;
        pressed.a = 1f;
        Color selected = pressed;
        Color disabled = baseColor;
        disabled.a = 0.3f;
        colors.normalColor = normal;
        colors.highlightedColor = hightlight;
        colors.pressedColor = pressed;
        colors.selectedColor = selected;
        colors.disabledColor = disabled;
        button.colors = colors;
    }

    /// <summary>
    /// During placement, the label is snapped to the nearest point on the line each frame. A left
    /// click places it unless the view is panning, and Return destroys it.
    /// </summary>
    private void UpdateDefectPlacement()
    {
        if (!defectactive || CurrentDefect == null || currentLC == null)
            return;

        FindClosest();

        // closest segment between nearestPointIndex1 -> nearestPointIndex2
        Vector3 p1 = currentLC.lineRenderer.GetPosition(nearestPointIndex1);
        // Recomputes the same clamped projection that FindClosest just made, using the stored
        // segment indices.
        Vector3 p2 = currentLC.lineRenderer.GetPosition(nearestPointIndex2);

        Vector3 lineDir = (p2 - p1).normalized;

        float dist = Vector3.Dot(GetMousePosition() - p1, lineDir);
        float segLength = Vector3.Distance(p1, p2);
        float clampedDist = Mathf.Clamp(dist, 0f, segLength);

        Vector3 closestPoint = p1 + lineDir * clampedDist;

        CurrentDefect.transform.position = closestPoint;

        // A click records the action, leaves edit mode and clears the help text in one frame.
        if (Input.GetMouseButtonDown(0) && !app.panScript.isPanning)
        {

            PlaceDefect();
            app.interfaceManager.ExitEditMode();
            app.helpText.ClearHelpTexts(true);
        }

        // GetKey fires on every frame the key is held, so Return cancels as soon as it is down
        // during placement.
        if (Input.GetKey(KeyCode.Return))
        {
            defectactive = false;
            Destroy(CurrentDefect);
            app.interfaceManager.ExitEditMode();
            app.helpText.ClearHelpTexts(true);
        }

    }



    /// <summary>
    /// Cycles focus Size → Material → Length → Size on Tab and in reverse while Left Shift is held.
    /// Nothing happens when none of the three fields has focus.
    /// </summary>
    private void HandleTabNavigation()
    {
        if (!Input.GetKeyDown(KeyCode.Tab)) { return; }

        if (Input.GetKey(KeyCode.LeftShift))
        {
            if (SizeField.isFocused)
            {
                SizeField.DeactivateInputField();
                LengthField.ActivateInputField();
            }
            else if (MaterialField.isFocused)
            {
                MaterialField.DeactivateInputField();
                SizeField.ActivateInputField();

            }
            else if (LengthField.isFocused)
            {
                LengthField.DeactivateInputField();
                MaterialField.ActivateInputField();
            }
        }
        else
        {
            if (SizeField.isFocused)
            {
                SizeField.DeactivateInputField();
                MaterialField.ActivateInputField();

            }
            else if (MaterialField.isFocused)
            {
                MaterialField.DeactivateInputField();
                LengthField.ActivateInputField();

            }
            else if (LengthField.isFocused)
            {
                LengthField.DeactivateInputField();
                SizeField.ActivateInputField();
            }
        }
    }

    /// <summary>
    /// Runs only while colour mode is on and the picker is visible. Hiding the panel ends colour
    /// mode, so a picker left open no longer recolours the line.
    /// </summary>
    private void UpdateLineColor()
    {

        if (colorSelector == null || !colorSelector.gameObject.activeSelf || !linecolorMode) { return; }

        if (currentLC == null) { return; }

        if (!LineProperiesUI.gameObject.activeSelf)
        {

            linecolorMode = false;
            return;
        }

        // The picker's colour goes to the preview graphic, the colour button and the line in every
        // frame, so the change is seen live.
        Color newCol = colorSelector.selectedCol;

        if (app.lineTypeScript.CurrentLinePreviewGraphic != null)
        {
            app.lineTypeScript.CurrentLinePreviewGraphic.color = newCol;
        }

        ApplyButtonColors(LineColorButton, newCol);

        currentLC.SetColor(newCol);
    }
}

/*
 * Drives a style and properties panel for the selected scene object and picks its behaviour by the
 * object's tag: Plot (LineGenerator), Shape (ShapeScript), LineShape (LineDrawController), and the
 * point tags LineShapePoint and PlotPoint. SendShape is the entry point. It resets the panel,
 * stores the target in CurrentShape, fills the controls from the target's current state, then
 * re-stacks the panel and places it beside the target on screen. Most button handlers save a
 * prev...Data snapshot on the target, change it, call its RecordEditAction and raise the save
 * manager's unsaved flag. Colour edits are live: SetOutLineColour or SetInfilColour opens the
 * picker and sets a mode flag, and Update copies the picker colour onto the target every frame.
 */
using System.Collections;
using Ookii.Dialogs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShapeEditorScript : MonoBehaviour
{
    /// <summary>
    /// Scratch buffer for GetWorldCorners in PositionEditorBesideTarget. It is filled first with
    /// the target's corners and then overwritten with the panel's corners, so the target's bounds
    /// must be read out of it before the second call.
    /// </summary>
    private static readonly Vector3[] fourCornersTemp = new Vector3[4];
    /// <summary>
    /// Scratch buffer used only by PositionEditorFromPoints for the panel's corners, so that method
    /// does not allocate on each call.
    /// </summary>
    private static readonly Vector3[] panelCornersTemp = new Vector3[4];
    /// <summary>
    /// Colour given to the label and icons of an unselected option button. Selected options use
    /// white instead (see SetLineTypeOptionCol).
    /// </summary>
    private static readonly Color DefaultGrey = new Color32(111, 111, 111, 255);

    [SerializeField] private UIServiceHub app;

    /// <summary>
    /// The object being edited. SendShape sets it before running the per-tag handlers, and
    /// Activate_Transform_Tab reads its tag, so it must be assigned first.
    /// </summary>
    [Header("")] public GameObject CurrentShape;

    /// <summary>
    /// Button normal colours for a highlighted option and a plain option, applied by
    /// SetLineTypeOptionCol.
    /// </summary>
    [Header("Colour Presets")] public Color SelectedColour;
    public Color Deselected;

    [Header("Style_Content")] public ColorSelector ColourPicker;
    public GameObject InfilColourField;
    public GameObject OutlineColField;
    public GameObject LineTypeField;
    public GameObject LineWeightField;
    public GameObject PropertiesEditor;

    [Header("DropDown_Options")] public GameObject LineType_Options;
    public GameObject LineWeight_Options;

    [Header("Text")] public TextMeshProUGUI Tab_Text;
    public TextMeshProUGUI NoLineText;
    public TextMeshProUGUI line_thickness_Prev;
    public TextMeshProUGUI SetLoopedText;

    [Header("LineType Icons")] public Image DefaultLineImage;
    public Image DashedImage;
    public Image DottedImage;

    [Header("Line Materials")] public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;

    [Header("LineTypeOptions")] public GameObject no_Line_type;
    public GameObject default_line_type;
    public GameObject dashed_line_type;
    public GameObject dotted_line_type;

    [Header("")] public Transform lineThicknessOptions;

    [Header("Line Loop Option")] public Image LoopIcon;
    public Sprite LoopOn;
    public Sprite LoopOff;

    [Header("Tabs")] public GameObject TransformTab;
    public Transform Point_properties;
    public RectTransform shapeStylesTab;

    [Header("Transform tab options")] public GameObject AddPointBttn;
    public GameObject loopButton;

    [Header("")] public Image OutLineColour;
    public Image InfilColour;

    [Header("Point_Properties")] public CustomToggle NoneCurveToggle;
    public CustomToggle BezierCurveToggle;

    [Header("Lock Position")] public Button LockPositionButton;
    public Image LockPosGraphic;
    public TextMeshProUGUI lockPlotText;
    public Sprite UnlockIcon;
    public Sprite LockIcon;

    /// <summary>
    /// Canvas-space rectangle that PositionEditorFromPoints keeps the panel inside. If it is left
    /// unassigned, no clamping happens.
    /// </summary>
    [Header("Editor Clamp Area")] [SerializeField]
    private RectTransform Area;

    /// <summary>
    /// Colour the target had when the picker was opened. RevertColor writes it back to whichever
    /// channel the mode flags select.
    /// </summary>
    private Color prevcol;
    /// <summary>
    /// Targets cached by the handlers and by the colour or line setters. Update and RevertColor act
    /// on these fields, not on components looked up again from CurrentShape.
    /// </summary>
    private LineDrawController linedrawcontrol;
    private LineGenerator linegen;
    private ShapeScript shapeScript;
    /// <summary>
    /// Picker mode flags. In this class at most one is true at a time: each colour opener clears
    /// the other, and HideColorPicker clears both.
    /// </summary>
    private bool isSetOutline, isSetInfil;
    /// <summary>
    /// Material of the plot's child MeshRenderer, captured in HandlePlot. Update and RevertColor
    /// write the infill colour to it.
    /// </summary>
    private Material currentMaterial;

    /// <summary>
    /// Starts with the picker and both dropdown lists hidden and the style editor exited, so
    /// nothing shows until SendShape is called.
    /// </summary>
    public void Start()
    {
        ColourPicker.transform.gameObject.SetActive(false);
        LineWeight_Options.SetActive(false);
        LineType_Options.SetActive(false);
        app.styleEditor.ExitStyleEditor();
    }


    /// <summary>
    /// Applies the picker colour to the target every frame while the picker is open. The mode flags
    /// decide whether the outline or the infill is written, and the matching swatch is updated too.
    /// The Shape branch needs the shapeScript field, which only the colour, line and thickness
    /// setters assign. HandleShape uses a local variable instead, so the field is null until one of
    /// those setters runs.
    /// </summary>
    public void Update()
    {
        if (ColourPicker.transform.gameObject.activeSelf && CurrentShape != null)
        {
            var col = ColourPicker.selectedCol;

            if (CurrentShape.gameObject.tag == "Plot")
                if (linegen != null)
                {
                    if (isSetOutline)
                    {
                        linegen.LR.startColor = col;
                        linegen.LR.endColor = col;
                        OutLineColour.color = col;
                    }

                    if (isSetInfil)
                    {
                        currentMaterial.color = col;
                        InfilColour.color = col;
                    }
                }

            if (CurrentShape.gameObject.tag == "Shape" && shapeScript != null)
            {
                if (isSetOutline)
                {
                    shapeScript.SetOutLineColour(col);
                    OutLineColour.color = col;
                }

                if (isSetInfil)
                {
                    shapeScript.SetInfilColor(col);
                    InfilColour.color = col;
                }
            }

            // Line shapes take their colour as a "#RRGGBBAA" string, and opacity is passed
            // separately from the alpha channel. Only the outline mode applies here, because line
            // shapes have no infill.
            if (CurrentShape.gameObject.tag == "LineShape" && isSetOutline)
            {
                linedrawcontrol.SetColFromHex("#" + ColorUtility.ToHtmlStringRGBA(col));
                linedrawcontrol.SetOpacity(col.a);
                OutLineColour.color = col;
            }
        }
    }

    /// <summary>
    /// Null targets are ignored. The steps run in this order for a reason. ResetUI and
    /// ShowAllFields restore whatever a previous target's handler hid. CurrentShape is set before
    /// the switch because the handlers read it. Layout and positioning run last, because the
    /// handlers change which fields are active and the stacking only counts active fields. A tag
    /// that matches no case still gets the default fields, layout and placement.
    /// </summary>
    public void SendShape(GameObject shape)
    {
        if (shape == null) return;
        if (ColourPicker != null) ColourPicker.currentTarget = shape;
        ResetUI();
        ShowShapeEditor();
        CurrentShape = shape;
        Tab_Text.text = "Style Editor";

        ShowAllFields();
        SetLineTypeButtonStates();

        switch (shape.tag)
        {
            case "Plot":
                HandlePlot(shape);
                break;
            case "Shape":
                HandleShape(shape);
                break;
            case "LineShape":
                HandleLineShape(shape);
                break;
            case "LineShapePoint":
                HandleLinePoint(shape);
                break;
            case "PlotPoint":
                HandlePlotPoint(shape);
                break;
        }

        RescaleShapeStyleTab();
        AdjustPropertiesEditorHeight();
        PositionEditorBesideTarget(shape.transform);
    }

    /// <summary>
    /// Fills the panel for a plot. The outline swatch comes from the LineRenderer start colour and
    /// the infill swatch from the mesh material. currentMaterial only changes when a MeshRenderer
    /// is found, so otherwise it keeps the value from an earlier target.
    /// </summary>
    private void HandlePlot(GameObject shape)
    {
        Tab_Text.text = "Edit Plot";
        Activate_Transform_Tab();

        linegen = shape.GetComponent<LineGenerator>();
        var meshRenderer = linegen?.GetComponentInChildren<MeshRenderer>();
        if (meshRenderer != null) currentMaterial = meshRenderer.material;

        // Shows the dashed and dotted choices again, because HandleShape hides their option
        // objects for shapes.
        DashedImage.transform.parent.gameObject.SetActive(true);
        DottedImage.transform.parent.gameObject.SetActive(true);

        if (linegen != null)
        {
            OutLineColour.color = linegen.LR.startColor;
            InfilColour.color = currentMaterial.color;
            SetupPlotLockIcon(shape);
            SetLineThicknessInfo(linegen.LR.startWidth);
            SetLineTypeFromOutline(linegen);
        }
    }

    /// <summary>
    /// Shapes offer only "no line" or the default line. The dashed and dotted options are hidden,
    /// and the highlighted option follows IsOutLine(). The outline thickness is shown only when an
    /// outline is present.
    /// </summary>
    private void HandleShape(GameObject shape)
    {
        Tab_Text.text = "Edit Shape";
        Activate_Transform_Tab();
        dotted_line_type.SetActive(false);
        dashed_line_type.SetActive(false);

        var shapeScript = shape.GetComponent<ShapeScript>();
        if (shapeScript == null) return;

        OutLineColour.color = shapeScript.GetOutLineColor();
        InfilColour.color = shapeScript.GetInfilColour();
        SetupShapeLockIcon(shapeScript);

        if (shapeScript.IsOutLine())
        {
            SetLineThicknessInfo(shapeScript.GetOutlineThickness());
            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
        }
        else
        {
            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
        }
    }

    /// <summary>
    /// Fills the panel for a freehand line. Line shapes have no infill or "no line" choice, so both
    /// are hidden after the controls are filled. If the LineDrawController is missing, the method
    /// returns early and both stay visible.
    /// </summary>
    private void HandleLineShape(GameObject shape)
    {
        Tab_Text.text = "Edit Line";
        Activate_Transform_Tab();
        DashedImage.transform.parent.gameObject.SetActive(true);
        DottedImage.transform.parent.gameObject.SetActive(true);
        linedrawcontrol = shape.GetComponent<LineDrawController>();
        if (linedrawcontrol == null) return;
        SetupLoopIcon(linedrawcontrol);
        SetLineColor(linedrawcontrol);
        SetLineThicknessInfo(linedrawcontrol.lr.startWidth);
        SetLineTypeFromLineDraw(linedrawcontrol);

        InfilColourField.SetActive(false);
        no_Line_type.SetActive(false);
    }

    /// <summary>
    /// Point targets swap the style and transform content for the curve-type panel.
    /// SetIsOnWithoutNotify keeps SetPointCurve_On and SetPointCurve_None from firing and changing
    /// the point just because it was displayed.
    /// </summary>
    private void HandleLinePoint(GameObject shape)
    {
        Tab_Text.text = "Edit Point";
        TransformTab.SetActive(false);
        app.styleEditor.Style_Content.SetActive(false);
        Point_properties.gameObject.SetActive(true);
        Point_properties.transform.localPosition = Vector3.zero;

        var point = shape.GetComponent<LinePointScript>();
        if (point == null) return;
        NoneCurveToggle.SetIsOnWithoutNotify(!point.IsCurvePoint);
        BezierCurveToggle.SetIsOnWithoutNotify(point.IsCurvePoint);
    }

    /// <summary>
    /// Same as HandleLinePoint, but reads the curve state from a PlotPointScript.
    /// </summary>
    private void HandlePlotPoint(GameObject shape)
    {
        Tab_Text.text = "Edit Point";
        TransformTab.SetActive(false);
        app.styleEditor.Style_Content.SetActive(false);
        Point_properties.gameObject.SetActive(true);
        Point_properties.transform.localPosition = Vector3.zero;

        var point = shape.GetComponent<PlotPointScript>();
        if (point == null) return;
        NoneCurveToggle.SetIsOnWithoutNotify(!point.IsCurvePoint);
        BezierCurveToggle.SetIsOnWithoutNotify(point.IsCurvePoint);
    }

    /// <summary>
    /// Clears all four line-type highlights, then marks one. A disabled LineRenderer maps to "no
    /// line". Otherwise the first true flag wins, checked in the order default, dashed, dotted. If
    /// no flag is set, nothing stays highlighted.
    /// </summary>
    private void SetLineTypeFromOutline(LineGenerator linegen)
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (linegen == null || linegen.LR == null) return;

        if (!linegen.LR.enabled)
        {
            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
            return;
        }

        if (linegen.isDefaultOutline)
            SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
        else if (linegen.isDashedOutline)
            SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), true);
        else if (linegen.isDottedOutline)
            SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), true);
    }

    /// <summary>
    /// Same as SetLineTypeFromOutline, but the line type comes from the controller as a string. Any
    /// value other than "Default", "Dashed" or "Dotted" leaves every option unhighlighted.
    /// </summary>
    private void SetLineTypeFromLineDraw(LineDrawController ldc)
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (!ldc.lr.enabled)
        {
            SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
            return;
        }

        switch (ldc.GetLineType())
        {
            case "Default":
                SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
                break;
            case "Dashed":
                SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), true);
                break;
            case "Dotted":
                SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), true);
                break;
        }
    }

    private void SetLineColor(LineDrawController ldc)
    {
        OutLineColour.color = ldc.currentColor;
    }

    /// <summary>
    /// The label and icon name the action the button will perform, not the current state. A looped
    /// line shows "Loop Off" with the LoopOff sprite.
    /// </summary>
    private void SetupLoopIcon(LineDrawController ldc)
    {
        var isLooped = ldc.islooped;
        SetLoopedText.text = isLooped ? "Loop Off" : "Loop On";
        LoopIcon.sprite = isLooped ? LoopOff : LoopOn;
    }

    /// <summary>
    /// Like the loop button, these show the next action: a locked plot shows the unlock icon and
    /// "Unlock Pos". A plot without a MeshClickHandler leaves the previous icon and text as they
    /// were.
    /// </summary>
    private void SetupPlotLockIcon(GameObject shape)
    {
        var meshClick = shape.GetComponent<MeshClickHandler>();
        if (meshClick == null) return;
        LockPosGraphic.sprite = meshClick.islocked ? UnlockIcon : LockIcon;
        lockPlotText.text = meshClick.islocked ? "Unlock Pos" : "Lock Position";
    }

    private void SetupShapeLockIcon(ShapeScript shapeScript)
    {
        LockPosGraphic.sprite = shapeScript.isLocked ? UnlockIcon : LockIcon;
        lockPlotText.text = shapeScript.isLocked ? "Unlock Pos" : "Lock Position";
    }

    /// <summary>
    /// Makes all four line-type options visible and unhighlighted. Each per-tag handler then hides
    /// options and highlights the current one.
    /// </summary>
    private void SetLineTypeButtonStates()
    {
        no_Line_type.SetActive(true);
        default_line_type.SetActive(true);
        dashed_line_type.SetActive(true);
        dotted_line_type.SetActive(true);

        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
    }

    /// <summary>
    /// Sizes the preset that is showing, and the panel around it, to fit its active children.
    /// ShapePreset is used if active, otherwise RoadPreset. For example, active children 60 and 40
    /// high plus an inactive one 30 high give a preset 100 high and a PropertiesEditor 120 high,
    /// with the 20-unit padding added.
    /// </summary>
    private void AdjustPropertiesEditorHeight()
    {
        var activePreset = app.styleEditor.ShapePreset.activeSelf
            ? app.styleEditor.ShapePreset
            : app.styleEditor.RoadPreset;

        if (activePreset == null) return;

        float totalHeight = 0;
        foreach (Transform child in activePreset.transform)
            if (child.gameObject.activeSelf)
            {
                var rect = child.GetComponent<RectTransform>();
                if (rect != null) totalHeight += rect.rect.height;
            }

        var rt = activePreset.GetComponent<RectTransform>();
        if (rt != null) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
        var extraPadding = 20f;
        var hubTabRT = PropertiesEditor.GetComponent<RectTransform>();
        if (hubTabRT != null) hubTabRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight + extraPadding);
    }

    /// <summary>
    /// Places the panel next to the target. Plots and line shapes go through
    /// PositionEditorFromPoints, which uses their control points. Any other target is measured by
    /// its RectTransform, or by its world position when it has none.
    /// </summary>
    private void PositionEditorBesideTarget(Transform targetObject)
    {
        if (targetObject == null || PropertiesEditor == null) return;

        if (targetObject.CompareTag("Plot"))
        {
            var plotRoot = targetObject;
            var lineGen = plotRoot.GetComponent<LineGenerator>();

            PositionEditorFromPoints(lineGen != null ? lineGen.Points : null, plotRoot);
            return;
        }

        if (targetObject.CompareTag("LineShape"))
        {
            var lineRoot = targetObject;
            var drawController = lineRoot.GetComponent<LineDrawController>();

            PositionEditorFromPoints(drawController != null ? drawController.Points : null, lineRoot);
            return;
        }

        var panelTransform = PropertiesEditor.GetComponent<RectTransform>();
        if (!panelTransform) return;

        var parentCanvas = panelTransform.GetComponentInParent<Canvas>();
        if (!parentCanvas) return;

        // For a ScreenSpaceCamera canvas, screen and canvas conversions need that canvas's camera.
        // For an overlay canvas, RectTransformUtility takes a null camera.
        var uiCamera = parentCanvas.renderMode == RenderMode.ScreenSpaceCamera
            ? parentCanvas.worldCamera
            : null;

        var canvasRect = parentCanvas.GetComponent<RectTransform>();
        var targetRect = targetObject.GetComponent<RectTransform>();

        // Fallback for a target without a RectTransform: its world position is projected to the
        // screen and clamped to a margin. On a 1920x1080 screen, x stays in 200..1720 and y in
        // 200..680. Unlike PositionEditorFromPoints, this result is not clamped to Area.
        if (!targetRect)
        {
            var fallback = Camera.main.WorldToScreenPoint(targetObject.position);
            fallback.x = Mathf.Clamp(fallback.x, 200f, Screen.width - 200);
            fallback.y = Mathf.Clamp(fallback.y, 200f, Screen.height - 400);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect,
                fallback,
                uiCamera,
                out var fallbackPosition);

            panelTransform.anchoredPosition = fallbackPosition;
            return;
        }

        // Converts the four corners to screen space and records their extremes and their average
        // centre. The panel is then set beside that box.
        targetRect.GetWorldCorners(fourCornersTemp);

        var minX = float.MaxValue;
        var maxX = float.MinValue;
        var minY = float.MaxValue;
        var maxY = float.MinValue;
        var centerSum = Vector2.zero;

        for (var i = 0; i < 4; i++)
        {
            Vector2 screenCorner = Camera.main.WorldToScreenPoint(fourCornersTemp[i]);

            centerSum += screenCorner;

            minX = Mathf.Min(minX, screenCorner.x);
            maxX = Mathf.Max(maxX, screenCorner.x);
            minY = Mathf.Min(minY, screenCorner.y);
            maxY = Mathf.Max(maxY, screenCorner.y);
        }

        var screenCenter = centerSum / 4f;

        panelTransform.GetWorldCorners(fourCornersTemp);

        // GetWorldCorners returns bottom-left, top-left, top-right, bottom-right, so indices 0 and
        // 2 give the panel's on-screen size.
        Vector2 panelBL = RectTransformUtility.WorldToScreenPoint(uiCamera, fourCornersTemp[0]);
        Vector2 panelTR = RectTransformUtility.WorldToScreenPoint(uiCamera, fourCornersTemp[2]);

        var panelWidthPx = Mathf.Abs(panelTR.x - panelBL.x);
        var panelHeightPx = Mathf.Abs(panelTR.y - panelBL.y);

        var panelHalfWidth = panelWidthPx * 0.5f;
        var panelHalfHeight = panelHeightPx * 0.5f;

        var screenTargetPosition = Vector2.zero;

        // Prefers the right side when the panel fits there with a 120-pixel gap and an 80-pixel
        // edge margin. Example: maxX 1200 and a 400-wide panel need 1200+120+400+80 = 1800 ≤ 1920,
        // so the panel centre goes to 1200+120+200 = 1520. Otherwise the panel goes left of the
        // target, but its centre stays at least 80+halfWidth from the left edge.
        var rightSpace =
            maxX + 120f + panelHalfWidth + panelHalfWidth + 80f <= Screen.width;

        if (rightSpace)
            screenTargetPosition.x = maxX + 120f + panelHalfWidth;
        else
            screenTargetPosition.x = Mathf.Max(
                minX - 120f - panelHalfWidth,
                80f + panelHalfWidth);

        // Vertically, the panel centre follows the target centre but keeps 180 pixels plus half
        // the panel height from the top and bottom edges.
        screenTargetPosition.y = Mathf.Clamp(
            screenCenter.y,
            180f + panelHalfHeight,
            Screen.height - 180f - panelHalfHeight);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvasRect,
            screenTargetPosition,
            uiCamera,
            out var localTargetPosition);

        panelTransform.anchoredPosition = localTargetPosition;
    }

    /// <summary>
    /// Places the panel beside the screen-space box around a shape's control points. Null points,
    /// and points behind the camera (negative z from WorldToScreenPoint), are skipped. If no point
    /// remains, the panel sits at the root's screen position, without side selection or Area
    /// clamping.
    /// </summary>
    private void PositionEditorFromPoints(
    System.Collections.Generic.List<GameObject> points,
    Transform fallbackRoot)
    {
        if (PropertiesEditor == null || fallbackRoot == null)
            return;

        var panelTransform = PropertiesEditor.GetComponent<RectTransform>();
        if (panelTransform == null)
            return;

        var parentCanvas = panelTransform.GetComponentInParent<Canvas>();
        if (parentCanvas == null)
            return;

        var canvasRect = parentCanvas.GetComponent<RectTransform>();
        if (canvasRect == null)
            return;

        var uiCamera = parentCanvas.renderMode == RenderMode.ScreenSpaceCamera
            ? parentCanvas.worldCamera
            : null;

        var worldCamera = Camera.main;

        // The first usable point seeds a zero-size Bounds and later points expand it. Starting
        // from default would wrongly include the screen origin.
        Bounds screenBounds = default;
        bool first = true;

        if (points != null && points.Count > 0)
        {
            for (int i = 0; i < points.Count; i++)
            {
                var point = points[i];
                if (point == null)
                    continue;

                Vector3 screenPos = worldCamera.WorldToScreenPoint(point.transform.position);

                if (screenPos.z < 0)
                    continue;

                if (first)
                {
                    screenBounds = new Bounds(screenPos, Vector3.zero);
                    first = false;
                }
                else
                {
                    screenBounds.Encapsulate(screenPos);
                }
            }
        }

        if (first)
        {
            Vector3 fallbackScreen = worldCamera.WorldToScreenPoint(fallbackRoot.position);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvasRect,
                fallbackScreen,
                uiCamera,
                out var fallbackPosition);

            panelTransform.anchoredPosition = fallbackPosition;
            return;
        }

        Vector2 center = screenBounds.center;

        float minX = screenBounds.min.x;
        float maxX = screenBounds.max.x;
        float maxY = screenBounds.max.y;
        float minY = screenBounds.min.y;

        panelTransform.GetWorldCorners(panelCornersTemp);

        Vector2 panelBL = RectTransformUtility.WorldToScreenPoint(uiCamera, panelCornersTemp[0]);
        Vector2 panelTR = RectTransformUtility.WorldToScreenPoint(uiCamera, panelCornersTemp[2]);

        float panelWidthPx = Mathf.Abs(panelTR.x - panelBL.x);
        float panelHeightPx = Mathf.Abs(panelTR.y - panelBL.y);

        float panelHalfWidth = panelWidthPx * 0.5f;
        float panelHalfHeight = panelHeightPx * 0.5f;

        Vector2 screenTargetPosition = Vector2.zero;

        // Try right side first
        if (maxX + 140f + panelWidthPx + 90f <= Screen.width)
        {
            screenTargetPosition.x = maxX + 140f + panelHalfWidth;
            screenTargetPosition.y = Mathf.Clamp(
                center.y,
                160f + panelHalfHeight,
                Screen.height - 160f - panelHalfHeight);
        }
        // Then left side
        else if (minX - 140f - panelWidthPx - 90f >= 0f)
        {
            screenTargetPosition.x = minX - 140f - panelHalfWidth;
            screenTargetPosition.y = Mathf.Clamp(
                center.y,
                160f + panelHalfHeight,
                Screen.height - 160f - panelHalfHeight);
        }
        // Then top
        else if (maxY + 140f + panelHeightPx + 90f <= Screen.height)
        {
            screenTargetPosition.y = maxY + 140f + panelHalfHeight;
            screenTargetPosition.x = Mathf.Clamp(
                center.x,
                90f + panelHalfWidth,
                Screen.width - 90f - panelHalfWidth);
        }
        // Otherwise bottom
        else
        {
            screenTargetPosition.y = minY - 140f - panelHalfHeight;
            screenTargetPosition.x = Mathf.Clamp(
                center.x,
                90f + panelHalfWidth,
                Screen.width - 90f - panelHalfWidth);
        }

        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvasRect,
            screenTargetPosition,
            uiCamera,
            out var localPosition);

        // The Area clamp is applied in canvas-local coordinates, after the screen point has been
        // converted.
        if (Area != null)
            localPosition = ClampToArea(localPosition, panelTransform, Area);

        panelTransform.anchoredPosition = localPosition;
    }

    /// <summary>
    /// Limits a centre position so the whole panel stays within the area's local corner rectangle.
    /// Example: area corners (-800,-450) and (800,450) with a 400x300 panel allow x in -600..600
    /// and y in -300..300. If either rect is null, the position is returned unchanged.
    /// </summary>
    private Vector2 ClampToArea(
    Vector2 desiredPos,
    RectTransform panel,
    RectTransform area)
    {
        if (panel == null || area == null)
            return desiredPos;

        float panelWidth = panel.rect.width;
        float panelHeight = panel.rect.height;

        float halfPanelWidth = panelWidth * 0.5f;
        float halfPanelHeight = panelHeight * 0.5f;

        Vector3[] areaCorners = new Vector3[4];
        area.GetLocalCorners(areaCorners);

        float minX = areaCorners[0].x + halfPanelWidth;
        float maxX = areaCorners[2].x - halfPanelWidth;

        float minY = areaCorners[0].y + halfPanelHeight;
        float maxY = areaCorners[2].y - halfPanelHeight;

        desiredPos.x = Mathf.Clamp(desiredPos.x, minX, maxX);
        desiredPos.y = Mathf.Clamp(desiredPos.y, minY, maxY);

        return desiredPos;
    }




    /// <summary>
    /// Restores the default layout before a new target is shown: the style tab is visible, and the
    /// point panel, transform tab and add-point button are hidden until a handler turns on what its
    /// tag needs.
    /// </summary>
    public void ResetUI()
    {
        shapeStylesTab.transform.parent.gameObject.SetActive(true);
        Point_properties.gameObject.SetActive(false);
        TransformTab.SetActive(false);
        AddPointBttn.SetActive(false);
    }

    /// <summary>
    /// Turns every style field and line-type option back on. The handlers then hide the ones that
    /// do not apply, such as the infill for line shapes.
    /// </summary>
    private void ShowAllFields()
    {
        InfilColourField.SetActive(true);
        OutlineColField.SetActive(true);
        LineTypeField.SetActive(true);
        LineWeightField.SetActive(true);
        no_Line_type.SetActive(true);
        default_line_type.SetActive(true);
        dashed_line_type.SetActive(true);
        dotted_line_type.SetActive(true);
    }

    /// <summary>
    /// Stacks the active style fields from the top down. Each field is placed at -totalHeight, and
    /// then its height is added. A field whose CustomToggle is on also adds the heights of its
    /// expanded, active options, and such a field must carry a StackSorter. Example: fields 50 high
    /// with the line-type list open (four options of 40) put line weight at -310 and give a
    /// 360-high tab, with the TransformTab moved to -360. Nothing changes while the tab's parent is
    /// inactive.
    /// </summary>
    public void RescaleShapeStyleTab()
    {
        float totalHeight = 0;
        var width = shapeStylesTab.sizeDelta.x;

        if (shapeStylesTab.transform.parent.gameObject.activeSelf)
        {
            var fields = new[] { InfilColourField, OutlineColField, LineTypeField, LineWeightField };
            foreach (var field in fields)
                if (field.activeSelf)
                {
                    field.transform.localPosition = new Vector3(0f, -totalHeight, 0f);
                    totalHeight += field.GetComponent<RectTransform>().sizeDelta.y;

                    var toggle = field.GetComponent<CustomToggle>();
                    if (toggle != null && toggle.isOn)
                    {
                        var stackSorter = toggle.GetComponent<StackSorter>();
                        foreach (Transform child in stackSorter.ContentParent.transform)
                            if (child.gameObject.activeSelf)
                                totalHeight +=
                                    child.GetComponent<RectTransform>().sizeDelta.y;
                    }
                }

            shapeStylesTab.sizeDelta = new Vector2(width, totalHeight);

            TransformTab.transform.localPosition = new Vector3(0f, -totalHeight, 0f);
        }
    }

    /// <summary>
    /// Shows the thickness with one decimal (2 gives "2.0", using the current culture's separator)
    /// and highlights the option whose object name parses to exactly this value. Child names must
    /// be invariant-culture numbers such as "2.5", or float.Parse throws. A width that is not
    /// exactly equal to any option highlights none.
    /// </summary>
    private void SetLineThicknessInfo(float thickness)
    {
        line_thickness_Prev.text = thickness.ToString("F1");
        foreach (Transform child in lineThicknessOptions.transform)
        {
            var optionThickness = float.Parse(child.gameObject.name, System.Globalization.CultureInfo.InvariantCulture);
            var isSelected = false;
            if (optionThickness == thickness) isSelected = true;
            SetLineTypeOptionCol(child.GetComponent<Button>(), isSelected);
        }
    }

    /// <summary>
    /// Button.colors is a struct copy, so it is changed and then assigned back. The label and every
    /// child image, inactive ones included, are tinted white or grey. The button's own target
    /// graphic is skipped so its ColorBlock tint stays in control.
    /// </summary>
    private void SetLineTypeOptionCol(Button bttn, bool isSelected)
    {
        var colors = bttn.colors;
        colors.normalColor = isSelected ? SelectedColour : Deselected;
        bttn.colors = colors;

        var col = isSelected ? Color.white : DefaultGrey;

        var bttnLabel = bttn.GetComponentInChildren<TextMeshProUGUI>(true);
        if (bttnLabel != null) bttnLabel.color = col;

        foreach (var img in bttn.GetComponentsInChildren<Image>(true))
            if (img.gameObject != bttn.targetGraphic?.gameObject)
                img.color = col;
    }

    /// <summary>
    /// Does nothing while the text tool's edit prompt is open. Otherwise it closes the text editor,
    /// optionally starts the shape styles view, and hides the picker.
    /// </summary>
    public void ShowShapeEditor(bool initiateShapeStyles = true)
    {
        if (!app.tb.EditPrompt.activeSelf)
        {
            app.textEditor.CloseEditor();
            if (initiateShapeStyles) app.styleEditor.InitiateShapeStyles();
            ColourPicker.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The early return avoids StartCoroutine on an inactive object, which Unity refuses. The
    /// picker is hidden at once, which stops Update from applying colours, and the mode flags are
    /// cleared by the coroutine 0.1 seconds later.
    /// </summary>
    public void HideShapeEditor()
    {
        if (!gameObject.activeInHierarchy) return;
        if (PropertiesEditor.gameObject.activeSelf)
        {
            StartCoroutine(HideColorPicker());
            ColourPicker.gameObject.SetActive(false);
            LineWeight_Options.SetActive(false);
            LineType_Options.SetActive(false);

            app.styleEditor.ExitStyleEditor();
        }
    }

    /// <summary>
    /// Hides the picker again after the delay and clears the mode flags. Until then, RevertColor
    /// still sees the mode that was active.
    /// </summary>
    private IEnumerator HideColorPicker()
    {
        yield return new WaitForSeconds(0.1f);
        ColourPicker.transform.gameObject.SetActive(false);
        isSetOutline = false;
        isSetInfil = false;
    }

    /// <summary>
    /// The line-type and line-weight lists are mutually exclusive. Opening one closes the other and
    /// turns its parent toggle off silently, then refreshes that toggle's arrow so the header
    /// matches.
    /// </summary>
    public void LineTypeToggle(Toggle toggle)
    {
        if (toggle.isOn)
        {
            LineType_Options.SetActive(true);
            LineWeight_Options.SetActive(false);

            var weight_Toggle = LineWeight_Options.gameObject.transform.parent.GetComponent<CustomToggle>();
            weight_Toggle.SetIsOnWithoutNotify(false);
            weight_Toggle.UpdateArrowRotation();
        }
        else
        {
            LineType_Options.SetActive(false);
        }
    }

    /// <summary>
    /// Mirror of LineTypeToggle for the weight list.
    /// </summary>
    public void WeightOptionToggle(Toggle toggle)
    {
        if (toggle.isOn)
        {
            LineWeight_Options.SetActive(true);
            LineType_Options.SetActive(false);

            var LineType_Option_Toggle = LineType_Options.gameObject.transform.parent.GetComponent<CustomToggle>();
            LineType_Option_Toggle.SetIsOnWithoutNotify(false);
            LineType_Option_Toggle.UpdateArrowRotation();
        }
        else
        {
            LineWeight_Options.SetActive(false);
        }
    }

    /// <summary>
    /// Puts the picker into outline mode for the current target. A prev...Data snapshot and prevcol
    /// are taken before the picker opens, so later edits and RevertColor have the original state.
    /// The picker opens at the target's screen position with z set to 0, starting from the current
    /// outline colour. Targets with other tags only get the flags set.
    /// </summary>
    public void SetOutLineColour()
    {
        if (CurrentShape != null)
        {
            isSetInfil = false;
            isSetOutline = true;

            if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    linegen.prevPlotData = linegen.SavePlotData();
                    prevcol = linegen.LR.startColor;
                    Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    position.z = 0;
                    ColourPicker.OpenColorPicker(position, linegen.LR.startColor);
                }
            }

            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                {
                    shapeScript.prevShapeData = shapeScript.SaveShapeData();
                    prevcol = shapeScript.GetOutLineColor();
                    Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    position.z = 0;
                    ColourPicker.OpenColorPicker(position, shapeScript.GetOutLineColor());
                }
            }

            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    var currentLineColour = linedrawcontrol.currentColor;
                    prevcol = currentLineColour;
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();
                    Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    position.z = 0;
                    ColourPicker.OpenColorPicker(position, currentLineColour);
                }
            }
        }
    }

    /// <summary>
    /// Infill version of SetOutLineColour, for plots and shapes. Unlike the outline version it has
    /// no null check, so CurrentShape must be set. KeepMeshColour is set on the plot before the
    /// picker opens. A plot without a LineGenerator clears both flags so Update applies nothing.
    /// </summary>
    public void SetInfilColour()
    {
        isSetOutline = false;
        isSetInfil = true;

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

        if (CurrentShape.gameObject.tag == "Plot")
        {
            linegen = CurrentShape.GetComponent<LineGenerator>();
            if (linegen != null)
            {
                linegen.prevPlotData = linegen.SavePlotData();
                linegen.KeepMeshColour = true;
                var meshRenderer = CurrentShape.GetComponentInChildren<MeshRenderer>();
                if (meshRenderer != null)
                {
                    // prevcol is read from the first child MeshRenderer found under CurrentShape,
                    // while Update writes to currentMaterial, which HandlePlot captured.
                    prevcol = meshRenderer.material.color;
                    Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                    position.z = 0;
                    ColourPicker.OpenColorPicker(position, meshRenderer.material.color);
                }
            }
            else
            {
                isSetInfil = false;
                isSetOutline = false;
            }
        }

        if (CurrentShape.gameObject.tag == "Shape")
        {
            shapeScript = CurrentShape.GetComponent<ShapeScript>();
            if (shapeScript != null)
            {
                shapeScript.prevShapeData = shapeScript.SaveShapeData();
                prevcol = shapeScript.GetInfilColour();
                Vector3 position = Camera.main.WorldToScreenPoint(CurrentShape.transform.position);
                position.z = 0;
                ColourPicker.OpenColorPicker(position, shapeScript.GetInfilColour());
            }
        }
    }

    /// <summary>
    /// Highlights "no line" first, then hides the outline on the target. Plots and line shapes
    /// disable their LineRenderer. Shapes disable their root Image and either call
    /// SetOutLine(false), when an outline object exists, or disable the Outline component on Infil.
    /// Each change is preceded by a snapshot and followed by RecordEditAction.
    /// </summary>
    public void SetNoLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), true);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    linegen.prevPlotData = linegen.SavePlotData();
                    linegen.LR.enabled = false;
                    linegen.RecordEditAction();
                }
            }

            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                {
                    shapeScript.prevShapeData = shapeScript.SaveShapeData();
                    if (shapeScript.gameObject.GetComponent<Image>() != null)
                        shapeScript.gameObject.GetComponent<Image>().enabled = false;

                    if (shapeScript.outline != null)
                        shapeScript.SetOutLine(false);
                    else
                        shapeScript.Infil.GetComponent<Outline>().enabled = false;
                    shapeScript.RecordShapeEditAction();
                }
            }

            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();
                    linedrawcontrol.lr.enabled = false;
                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Turns the outline back on as a solid default line. For shapes this re-enables the root Image
    /// and the outline, through the same two routes SetNoLine uses to disable them.
    /// </summary>
    public void SetDefaultLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    linegen.prevPlotData = linegen.SavePlotData();
                    // The LineGenerator is fetched a second time after the snapshot, and then the
                    // renderer is enabled and restyled.
                    linegen = CurrentShape.GetComponent<LineGenerator>();
                    if (linegen != null)
                    {
                        linegen.LR.enabled = true;
                        linegen.SetDefaultOutline();
                        linegen.RecordEditAction();
                    }
                }
            }

            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                {
                    shapeScript.prevShapeData = shapeScript.SaveShapeData();
                    if (shapeScript.gameObject.GetComponent<Image>()) shapeScript.gameObject.GetComponent<Image>().enabled = true;

                    if (shapeScript.outline != null)
                        shapeScript.SetOutLine(true);
                    else
                        shapeScript.Infil.GetComponent<Outline>().enabled = true;
                    shapeScript.RecordShapeEditAction();
                }
            }

            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();
                    linedrawcontrol.lr.enabled = true;
                    linedrawcontrol.SetLineType("Default");
                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Handles only plots and line shapes. Shapes have no dashed style, and HandleShape hides that
    /// option for them. The LineRenderer is re-enabled in case "no line" had disabled it.
    /// </summary>
    public void SetDashedLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), true);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    linegen.prevPlotData = linegen.SavePlotData();
                    linegen.LR.enabled = true;
                    linegen.SetDashedOutline();
                    linegen.RecordEditAction();
                }
            }

            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();
                    linedrawcontrol.lr.enabled = true;
                    linedrawcontrol.SetLineType("Dashed");
                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }
    /// <summary>
    /// Same as SetDashedLine, for the dotted style.
    /// </summary>
    public void SetDottedLine()
    {
        SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
        SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), true);

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen = CurrentShape.GetComponent<LineGenerator>();
                if (linegen != null)
                {
                    linegen.prevPlotData = linegen.SavePlotData();
                    linegen.LR.enabled = true;
                    linegen.SetDottedOutline();
                    linegen.RecordEditAction();
                }
            }

            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();
                    linedrawcontrol.lr.enabled = true;
                    linedrawcontrol.SetLineType("Dotted");
                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Writes prevcol back to the channel chosen by the mode flags, using the cached targets rather
    /// than fresh lookups. The line-shape path sends the hex string with alpha included and does
    /// not call SetOpacity.
    /// </summary>
    public void RevertColor()
    {
        var col = prevcol;
        if (CurrentShape != null)
        {
            if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
            if (CurrentShape.gameObject.tag == "Plot" && linegen != null)
            {
                if (isSetOutline)
                {
                    linegen.LR.startColor = col;
                    linegen.LR.endColor = col;
                    OutLineColour.color = col;
                }

                if (isSetInfil)
                {
                    currentMaterial.color = col;
                    InfilColour.color = col;
                }
            }

            if (CurrentShape.gameObject.tag == "Shape" && shapeScript != null)
            {
                if (isSetOutline)
                {
                    shapeScript.SetOutLineColour(col);
                    OutLineColour.color = col;
                }

                if (isSetInfil)
                {
                    shapeScript.SetInfilColor(col);
                    InfilColour.color = col;
                }
            }

            if (CurrentShape.gameObject.tag == "LineShape" && isSetOutline)
            {
                linedrawcontrol.SetColFromHex("#" + ColorUtility.ToHtmlStringRGBA(col));
                OutLineColour.color = col;
            }
        }
    }

    /// <summary>
    /// Updates the thickness preview first, then applies the width. The plot branch snapshots
    /// through the cached linegen field before fetching it again, so the field must already point
    /// at the plot. That branch also re-enables the LineRenderer and highlights the default line
    /// type. The shape branch assumes a ShapeScript is present.
    /// </summary>
    public void SetOutLineThickness(float value)
    {
        SetLineThicknessInfo(value);
        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                linegen.prevPlotData = linegen.SavePlotData();
                linegen = CurrentShape.GetComponent<LineGenerator>();
                linegen.LR.enabled = true;
                linegen.LR.startWidth = value;
                linegen.LR.endWidth = value;
                linegen.RecordEditAction();

                SetLineTypeOptionCol(NoLineText.transform.parent.GetComponent<Button>(), false);
                SetLineTypeOptionCol(DefaultLineImage.transform.parent.GetComponent<Button>(), true);
                SetLineTypeOptionCol(DashedImage.transform.parent.GetComponent<Button>(), false);
                SetLineTypeOptionCol(DottedImage.transform.parent.GetComponent<Button>(), false);
            }

            if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                shapeScript.prevShapeData = shapeScript.SaveShapeData();
                shapeScript.SetOutlineThickness(value);
                shapeScript.RecordShapeEditAction();
            }

            if (CurrentShape.gameObject.tag == "LineShape")
            {
                linedrawcontrol = CurrentShape.GetComponent<LineDrawController>();
                if (linedrawcontrol != null)
                {
                    linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();
                    linedrawcontrol.SetOutlineThickness(value);
                    linedrawcontrol.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Runs only when the Bezier toggle is on, and silently clears the None toggle so exactly one
    /// is on. Plot points find their LineGenerator on the parent and regenerate the mesh with a
    /// delay. If setBezierCheck() returns false after the curve is applied, the editor is hidden.
    /// The edit is recorded either way.
    /// </summary>
    public void SetPointCurve_On()
    {
        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

        if (BezierCurveToggle.isOn && CurrentShape != null)
        {
            NoneCurveToggle.SetIsOnWithoutNotify(false);

            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                var point = CurrentShape.gameObject.GetComponent<PlotPointScript>();
                linegen = point.gameObject.transform.parent.GetComponent<LineGenerator>();

                if (linegen == null)
                {
                    Debug.LogError("Line GEN NULL!");
                }

                if (point != null && linegen != null)
                {
                    linegen.prevPlotData = linegen.SavePlotData();
                    point.SetBezierCurve();
                    point.linegen.GenerateMeshWithDelay();
                    if (!point.setBezierCheck())
                    {
                        HideShapeEditor();
                    }
                    linegen.RecordEditAction();
                }
            }
            else if (CurrentShape.gameObject.tag == "LineShapePoint")
            {
                // Line points snapshot through their linedrawscript only when it exists, and
                // record the edit only in that case.
                var point = CurrentShape.gameObject.GetComponent<LinePointScript>();
                if (point != null)
                {
                    LineDrawController ldc = null;
                    if (point.linedrawscript != null)
                    {
                        ldc = point.linedrawscript;
                        ldc.prevLineShapeData = ldc.SaveLineShapeData();
                    }

                    point.SetBezierCurve();

                    if (!point.setBezierCheck())
                    {
                        HideShapeEditor();
                    }

                    if (ldc != null)
                        ldc.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Mirror of SetPointCurve_On: runs only when the None toggle is on, clears the Bezier toggle
    /// silently, and removes the curve without any follow-up check.
    /// </summary>
    public void SetPointCurve_None()
    {
        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;

        if (NoneCurveToggle.isOn && CurrentShape != null)
        {
            BezierCurveToggle.SetIsOnWithoutNotify(false);

            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                var point = CurrentShape.gameObject.GetComponent<PlotPointScript>();
                linegen = point.gameObject.transform.parent.GetComponent<LineGenerator>();
                if (point != null && linegen != null)
                {
                    linegen.prevPlotData = linegen.SavePlotData();
                    point.RemoveBezierCurve();
                    point.linegen.GenerateMeshWithDelay();
                    linegen.RecordEditAction();
                }
            }
            else if (CurrentShape.gameObject.tag == "LineShapePoint")
            {
                var point = CurrentShape.gameObject.GetComponent<LinePointScript>();
                if (point != null)
                {
                    LineDrawController ldc = null;
                    if (point.linedrawscript != null)
                    {
                        ldc = point.linedrawscript;
                        ldc.prevLineShapeData = ldc.SaveLineShapeData();
                    }

                    point.RemoveBezierCurve();

                    if (ldc != null)
                        ldc.RecordEditAction();
                }
            }
        }
    }

    /// <summary>
    /// Deletes the selected point through its own script, then marks the document changed and
    /// closes the editor. The plot-point branch does not check that the PlotPointScript exists.
    /// </summary>
    public void DeleteLinePoint()
    {
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "PlotPoint")
            {
                var point = CurrentShape.gameObject.GetComponent<PlotPointScript>();
                point.DeletePoint();
            }
            else if (CurrentShape.gameObject.tag == "LineShapePoint")
            {
                var point = CurrentShape.gameObject.GetComponent<LinePointScript>();
                if (point != null)
                    point.DeletePoint();
            }

            if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
            HideShapeEditor();
        }
    }

    /// <summary>
    /// Flips the loop flag on the current line and sets the button to show the next action.
    /// UpdateLRButtons is called on the cached field, which HandleLineShape set for the same line,
    /// not on the local lookup.
    /// </summary>
    public void SetLooped_LineShape()
    {
        if (CurrentShape != null)
        {
            var linedrawcontrol = CurrentShape.gameObject.GetComponent<LineDrawController>();
            if (linedrawcontrol != null)
            {
                linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();
                if (linedrawcontrol.islooped)
                {
                    linedrawcontrol.islooped = false;
                    SetLoopedText.text = "Loop On";
                    LoopIcon.sprite = LoopOn;
                    this.linedrawcontrol.UpdateLRButtons(0.1f);
                }
                else
                {
                    linedrawcontrol.islooped = true;
                    SetLoopedText.text = "Loop Off";
                    LoopIcon.sprite = LoopOff;
                    this.linedrawcontrol.UpdateLRButtons(0.1f);
                }

                linedrawcontrol.RecordEditAction();
            }

            if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
        }
    }

    /// <summary>
    /// The guard checks CurrentShape for a LineDrawController, but handleDelete runs on the cached
    /// field. The unsaved flag is raised even when nothing was deleted.
    /// </summary>
    public void DeleteLine_LineShape()
    {
        if (CurrentShape != null && CurrentShape.gameObject.GetComponent<LineDrawController>() != null)
        {
            linedrawcontrol.handleDelete();
            HideShapeEditor();
        }

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Plots delegate locking to the plot manager, and this panel's icon is not refreshed here.
    /// Shapes flip their lock, and the icon and text change to show the next action, the same way
    /// SetupShapeLockIcon does.
    /// </summary>
    public void ToggleLockPosition()
    {
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                if (app.plotManager != null)
                    app.plotManager.LockPlot();
            }

            else if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();
                if (shapeScript != null)
                    if (shapeScript.isLocked)
                    {
                        LockPosGraphic.sprite = LockIcon;
                        lockPlotText.text = "Lock Position";
                        shapeScript.UnlockShape();
                    }
                    else
                    {
                        LockPosGraphic.sprite = UnlockIcon;
                        lockPlotText.text = "Unlock Pos";
                        shapeScript.LockShape();
                    }
            }

            if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
        }
    }


    /// <summary>
    /// Duplication happens in the object select manager. The unsaved flag is raised even when no
    /// target is set.
    /// </summary>
    public void DuplicateShape()
    {
        if (CurrentShape != null && app.objectSelectManager != null)
            app.objectSelectManager.DuplicateObject();

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Plots are deleted by their MeshClickHandler. Shapes record a Delete action with their
    /// serialized data before Destroy, because that data must still be readable when the action is
    /// added. Only the shape branch closes the editor here.
    /// </summary>
    public void DeleteShape()
    {
        if (CurrentShape != null)
        {
            if (CurrentShape.gameObject.tag == "Plot")
            {
                var meshClickHandler = CurrentShape.GetComponent<MeshClickHandler>();
                if (meshClickHandler != null)
                    meshClickHandler.DeletePlotAction();
            }
            else if (CurrentShape.gameObject.tag == "Shape")
            {
                shapeScript = CurrentShape.GetComponent<ShapeScript>();

                if (shapeScript != null && ActionManager.Instance != null)
                    ActionManager.Instance.AddAction("[Shape] Delete Shape", ActionManager.ActionType.Delete,
                        shapeScript.SaveShapeData(), "Shape");
                Destroy(CurrentShape.gameObject);
                HideShapeEditor();
            }
        }

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Puts the target into point-adding mode. Plots also regenerate their mesh and run their click
    /// handler. Line shapes take a snapshot first so the added points can be recorded against it.
    /// The editor is always hidden afterwards, even when no target is set.
    /// </summary>
    public void AddPoint()
    {
        if (CurrentShape != null)
            switch (CurrentShape.gameObject.tag)
            {
                case "Plot":
                    linegen = CurrentShape.gameObject.GetComponent<LineGenerator>();
                    var meshClick = CurrentShape.gameObject.GetComponent<MeshClickHandler>();

                    if (linegen != null && meshClick != null)
                    {
                        linegen.addMode = true;
                        linegen.GenerateMeshWithDelay();
                        meshClick.MeshClick();
                    }

                    break;
                case "LineShape":
                    var linedrawcontrol = CurrentShape.gameObject.GetComponent<LineDrawController>();
                    if (linedrawcontrol != null)
                    {
                        linedrawcontrol.prevLineShapeData = linedrawcontrol.SaveLineShapeData();
                        linedrawcontrol.addMode = true;
                    }

                    break;
            }

        HideShapeEditor();

        if (app.saveManager != null) app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Maps 0 to front, 1 to up, 2 to down and 3 to back in the sorting manager. Other values do
    /// nothing.
    /// </summary>
    public void SetArrange(int arrangeValue)
    {
        if (CurrentShape == null) return;
        if (app.sortingManager == null) return;

        switch (arrangeValue)
        {
            case 0:
                app.sortingManager.MoveToFront(CurrentShape);
                break;
            case 1:
                app.sortingManager.MoveUp(CurrentShape);
                break;
            case 2:
                app.sortingManager.MoveDown(CurrentShape);
                break;
            case 3:
                app.sortingManager.MoveToBack(CurrentShape);
                break;
        }
    }

    /// <summary>
    /// Shows the transform tab with only the buttons the tag supports. Plots get add-point and
    /// lock, line shapes get add-point and loop, shapes get lock. The tab height is then the sum of
    /// its active children plus 20, so two 50-high buttons give 120. CurrentShape must be set
    /// before this is called.
    /// </summary>
    private void Activate_Transform_Tab()
    {
        TransformTab.SetActive(true);

        AddPointBttn.SetActive(false);
        LockPositionButton.gameObject.SetActive(false);
        loopButton.gameObject.SetActive(false);
        switch (CurrentShape.gameObject.tag)
        {
            case "Plot":
                AddPointBttn.SetActive(true);
                LockPositionButton.gameObject.SetActive(true);
                break;
            case "LineShape":
                AddPointBttn.SetActive(true);
                loopButton.gameObject.SetActive(true);
                break;
            case "Shape":
                LockPositionButton.gameObject.SetActive(true);
                break;
        }

        float totalHeight = 0;
        foreach (Transform child in TransformTab.transform)
            if (child.gameObject.activeSelf)
            {
                var rect = child.GetComponent<RectTransform>();
                if (rect != null) totalHeight += rect.rect.height;
            }

        totalHeight += 20f;

        var transformTabRect = TransformTab.GetComponent<RectTransform>();
        transformTabRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
    }
}

/*
 * Runs a floating formatting panel for the selected TMP input field, covering font size, bold,
 * italic, underline, text colour and highlight colour. SendInputField is the usual entry point: it
 * stores the field, picks a screen spot near the text box with CalculateToScreenPos, opens the
 * panel and points an arrow at the box. It then either applies the global defaults to an empty
 * field or loads the field's current style into the controls. Each button handler may first save
 * the owning object's previous state, then updates the style flags and rebuilds the field's style.
 * UpdateRelatedComponents then resizes the owning object and records the edit, choosing the owner
 * by the field's tag. Colour editing goes through one shared ColorSelector: a click sets a mode
 * flag, Update copies the picker colour into the field every frame, and RevertColor restores the
 * colour saved when the picker opened.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextEditor : MonoBehaviour
{
    /// <summary>
    /// Other UI parts are reached through this hub. An active tb.EditPrompt blocks the editor,
    /// drainToolbar.isCompact sets the left placement limit, panScript's zoom range scales the
    /// placement offsets, and saveManager is flagged when the UI reloads.
    /// </summary>
    [Header("Dependencies")]
    [SerializeField]
    UIServiceHub app;

    /// <summary>
    /// Defaults written into fields that arrive empty. If this is null, ApplyGlobalSettingsToInput
    /// returns without touching anything.
    /// </summary>
    public GlobalTextSettings globalSettings;
 
    [Header("UI Elements")]
    public GameObject editorPanel;
    /// <summary>
    /// One picker serves both text colour and highlight colour. The two mode flags below decide
    /// which of them Update writes to.
    /// </summary>
    [SerializeField] private ColorSelector colorPicker;
    /// <summary>
    /// Shows the size as text with a "px" suffix. SetTextSize, IncreaseSize and DecreaseSize strip
    /// the suffix before parsing, so it is optional when typing.
    /// </summary>
    [SerializeField] private TMP_InputField textSizeInput;
    [SerializeField] private TextMeshProUGUI boldOption;
    [SerializeField] private TextMeshProUGUI italicOption;
    [SerializeField] private TextMeshProUGUI underlineOption;
    [SerializeField] private TextMeshProUGUI highlightOption;
    [SerializeField] private Image textColorPreview;
    [SerializeField] private GameObject highlightColorPanel;
    [SerializeField] private Image highlightColorPreview;

    /// <summary>
    /// Only one arrow is visible at a time. The bottom arrow is used when the panel sits above the
    /// target, and the top arrow when it sits below.
    /// </summary>
    [Header("Arrows")]
    public GameObject topArrowIndicator;
    public GameObject bottomArrowIndicator;

    /// <summary>
    /// Each arrow slides horizontally inside its container. AlignArrowToTargetNow keeps it 20 units
    /// inside the container's left and right edges.
    /// </summary>
    public RectTransform topArrowContainer;
    public RectTransform bottomArrowContainer;

    public RectTransform topArrowRect;
    public RectTransform bottomArrowRect;


    [Header("Text Settings")]
    public TMP_InputField currentInputField;
    /// <summary>
    /// Mirrors the field's font size in display units. For ChamberText fields the stored size is
    /// ten times the shown value.
    /// </summary>
    public float fontSize = 10f;
    /// <summary>
    /// Colour captured when a picker mode starts, restored by RevertColor. For text mode it is the
    /// field's text colour; for highlight mode it is highlightColor.
    /// </summary>
    private Color previousColor;
    public Color textColor = Color.black;
    public Color highlightColor = Color.yellow;
    public bool isBold = false;
    public bool isItalic = false;
    public bool isUnderline = false;
    public bool isHighlight = false;
    /// <summary>
    /// Picker mode flags. Each colour click sets one flag and clears the other, so at most one is
    /// true. CloseEditor and RevertColor clear them, which stops Update from writing picker
    /// colours.
    /// </summary>
    private bool isTextColorActive = false;
    private bool isHighlightColorActive = false;

    /// <summary>
    /// Gate checked by OpenEditor and SendInputField; when false, both return without opening.
    /// </summary>
    public bool isEditorReady = true;

    /// <summary>
    /// Bounds for the value in the size box. For ChamberText the stored font size can reach 6000
    /// after the ×10 scaling.
    /// </summary>
    private const int MinFontSize = 4;
    private const int MaxFontSize = 600;

    void Start()
    {
        InitializeUI();
    }

    /// <summary>
    /// Polls the picker every frame while it is visible. Text colour goes straight into the field's
    /// text component. Highlight colour goes through ApplyHighlightColor with recordAction false,
    /// so no edit action is recorded for each frame's colour.
    /// </summary>
    void Update()
    {
        if (isTextColorActive && colorPicker.gameObject.activeSelf)
        {
            textColor = colorPicker.selectedCol;
            textColorPreview.color = textColor;
            if (currentInputField != null)
                currentInputField.textComponent.color = textColor;
        }

        if (isHighlightColorActive && colorPicker.gameObject.activeSelf)
        {
            highlightColor = colorPicker.selectedCol;
            highlightColorPreview.color = highlightColor;
            if (currentInputField != null)
                ApplyHighlightColor(highlightColor, false);
        }
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    #region UI Initialization

    /// <summary>
    /// The picker and the panel both start hidden.
    /// </summary>
    void InitializeUI()
    {
        colorPicker.gameObject.SetActive(false);
        editorPanel.SetActive(false);
        isEditorReady = true;
    }

    #endregion

    #region Editor Control
    /// <summary>
    /// Clearing the field first makes Update's writes and UpdateUIFromCurrentInput skip the field,
    /// then the panel and picker close.
    /// </summary>
    public void OnDeselect()
    {
        if (currentInputField != null)
        {
            currentInputField = null;
        }

        CloseEditor();
    }

    /// <summary>
    /// Opens with Vector2.zero, which OpenEditor treats as "no position": the panel stays where it
    /// last was and a warning is logged.
    /// </summary>
    public void ToggleTextEditor()
    {
        if (editorPanel.activeSelf)
        {
            CloseEditor();
        }
        else
        {
            OpenEditor(Vector2.zero);
        }
    }

    /// <summary>
    /// Refuses to open while tb.EditPrompt is active or isEditorReady is false. targetPos is
    /// written directly to transform.position as a screen point; zero means keep the current
    /// position. It ends by loading the current field's style into the controls.
    /// </summary>
    public void OpenEditor(Vector2 targetPos)
    {
        if (app.tb.EditPrompt.activeSelf || !isEditorReady)
        {
            return;
        }

        StopAllCoroutines();
        editorPanel.SetActive(true);

        if (app.ShapeEditor != null)
        {
            app.ShapeEditor.HideShapeEditor();
        }

        editorPanel.SetActive(true);

        if (targetPos != Vector2.zero)
        {
            editorPanel.transform.position = targetPos;
        }
        else
        {
            Debug.LogWarning("[Text Editor] Target position not set...");
        }

        UpdateUIFromCurrentInput();
    }



    /// <summary>
    /// Returns early when the panel is already hidden, so in that case the picker and mode flags
    /// are left as they are.
    /// </summary>
    public void CloseEditor()
    {
        if (!editorPanel.activeSelf)
        {
            return;
        }

        colorPicker.gameObject.SetActive(false);
        isTextColorActive = false;
        isHighlightColorActive = false;
        editorPanel.SetActive(false);
    }

    /// <summary>
    /// The field is stored before placement because CalculateToScreenPos reads its tag. The
    /// placement uses the panel's size before it opens; the layout rebuild after OpenEditor gives
    /// AlignArrowToTargetNow up-to-date container widths.
    /// </summary>
    public void SendInputField(
        TMP_InputField inputField, 
        RectTransform textBoxRect, 
        List<RectTransform> obstacles = null,
        Vector2? customPos = null)
    {
        if (app.tb.EditPrompt.activeSelf || !isEditorReady) return;

        currentInputField = inputField;
        // The picker gets the same field so it edits the same target.
        colorPicker.currentInputField = inputField;

        // Placement is always computed. When customPos is given, the result and fitsAbove are
        // discarded and both arrows are hidden.
        Vector2 targetPos =
            CalculateToScreenPos(textBoxRect, out bool fitsAbove, obstacles);

        bool useCustomPos =
            false;

        // Only override if passed in
        if (customPos.HasValue)
        {
            targetPos = customPos.Value;
            useCustomPos = true;
        }

        OpenEditor(targetPos);

        // Rebuild layout to get updated size
        LayoutRebuilder.ForceRebuildLayoutImmediate(editorPanel.GetComponent<RectTransform>());

        //align arrow
        if (useCustomPos)
        {
            // A caller-chosen position is not tied to the box, so no arrow is shown.
            AlignArrowToCenter();
        }
        else
        {
            AlignArrowToTargetNow(textBoxRect, fitsAbove);
        }

        // Blank or whitespace-only fields take the global defaults, which also refresh the
        // controls; fields with text keep their own style and only refresh the controls.
        if (string.IsNullOrWhiteSpace(currentInputField.text))
        {
            ApplyGlobalSettingsToInput(currentInputField);
        }
        else
        {
            UpdateUIFromCurrentInput();
        }
    }


    // finds nearest pos to target rectTransform
    Vector2 CalculateToScreenPos(
        RectTransform target, 
        out bool fitsAbove,
        List<RectTransform> obstacles = null)
    {
        // The target's pivot in screen pixels through Camera.main is the reference point for all
        // candidate offsets.
        Vector2 targetScreenPos =
            RectTransformUtility.WorldToScreenPoint(Camera.main, target.position);

        RectTransform editorRect =
            editorPanel.GetComponent<RectTransform>();

        // Panel size in screen pixels: a 300×60 rect at lossy scale 1.5 gives 450×90.
        Vector2 editorSize =
            editorRect.rect.size * (Vector2)editorRect.lossyScale;

        float screenW = Screen.width;
        float screenH = Screen.height;

        // Left limit leaves room for the toolbar: 100 px when compact, 240 px otherwise.
        float toolbarLeft =
            app.drainToolbar.isCompact ? 100f : 240f;

        float screenMargin = 15f;
        float screenMarginTop = 100f;

        float verticalMargin = 40f;
        float horizontalMargin = 15f;


        //text offset
        
        float textLength = 40f;

        if (currentInputField != null && currentInputField.CompareTag("TextBox") || currentInputField.CompareTag("DefectLabel"))
        {
            textLength = 50f;
        }

        float currentZoom = app.panScript.CurrentZoom;

        // InverseLerp clamps, so zoomT runs from 0 at minZoom to 1 at maxZoom. The offset is
        // textLength × (0.5 + 1.1 × (1 − zoomT)). With textLength 40 that is 64 px at minZoom and
        // 20 px at maxZoom; the diagonal offset is 1.5 times that, so 96 px and 30 px.
        float zoomT =
            Mathf.InverseLerp(app.panScript.minZoom,
                              app.panScript.maxZoom,
                              currentZoom);

        float distanceFactor = 1f - zoomT;

        float horizontalOffset =
            textLength * (0.5f + distanceFactor * 1.1f);

        float diagonalOffset = horizontalOffset * 1.5f;


        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so [1] and [0]
        // give the box's left edge top and bottom. The array is reused for the obstacles below.
        Vector3[] corners = new Vector3[4];
        target.GetWorldCorners(corners);

        Vector2 targetScreenTop =
            RectTransformUtility.WorldToScreenPoint(Camera.main, corners[1]);

        Vector2 targetScreenBottom =
            RectTransformUtility.WorldToScreenPoint(Camera.main, corners[0]);

        float targetHeight =
            Mathf.Abs(targetScreenTop.y - targetScreenBottom.y);

        // Vertical distance is at least the horizontal offset, or 0.6 of the box's screen height
        // if larger. A 200 px tall box with a 64 px offset gives 120 px.
        float verticalOffset =
            Mathf.Max(horizontalOffset,
                      targetHeight * 0.6f);


        // obstacle cache
        List<Rect> obstacleRects = new List<Rect>();

        // Each obstacle becomes a screen rect from its bottom-left corner [0] to its top-right
        // corner [2]. Destroyed or null entries fail the Unity bool test and are skipped.
        if (obstacles != null)
        {
            foreach (var obs in obstacles)
            {
                if (!obs) continue;

                obs.GetWorldCorners(corners);

                Vector2 bl =
                    RectTransformUtility.WorldToScreenPoint(Camera.main, corners[0]);

                Vector2 tr =
                    RectTransformUtility.WorldToScreenPoint(Camera.main, corners[2]);

                obstacleRects.Add(new Rect(bl, tr - bl));
            }
        }

        // Candidates are tried in this order and the first one that passes wins: straight above,
        // straight below at 1.2 times the distance, then the near diagonals and the far diagonals
        // (twice as wide). In each pair, right comes before left, and above comes before below.
        Vector2[] offsets =
        {
            new Vector2(0, verticalOffset),
            new Vector2(0, -verticalOffset * 1.2f),

            new Vector2(diagonalOffset, verticalOffset),
            new Vector2(-diagonalOffset, verticalOffset),

            new Vector2(diagonalOffset, -verticalOffset),
            new Vector2(-diagonalOffset, -verticalOffset),

            new Vector2(diagonalOffset * 2, verticalOffset),
            new Vector2(-diagonalOffset * 2, verticalOffset),

            new Vector2(diagonalOffset * 2, -verticalOffset),
            new Vector2(-diagonalOffset * 2, -verticalOffset)
        };


        foreach (var offset in offsets)
        {
            Vector2 pos = targetScreenPos + offset;

            // The candidate rect is centred on pos with the panel's screen size.
            Rect rect =
                new Rect(pos - editorSize * 0.5f, editorSize);


            // screen bounds
            if (rect.xMin < toolbarLeft ||
                rect.xMax > screenW - screenMargin ||
                rect.yMin < verticalMargin ||
                rect.yMax > screenH - screenMarginTop)
                continue;

            // prevent directly stacking above/below center
            if (Mathf.Abs(pos.y - targetScreenPos.y) < verticalOffset * 0.6f)
                continue;

            bool blocked = false;

            // obstacle separation tolerance
            float minGap = 10f;

            // An obstacle blocks a candidate when the rects overlap, or when one lies entirely
            // above or below the other with less than 10 px between them. Rects that sit side by
            // side without overlapping never block. Overlaps is strict, so rects sharing an edge
            // do not overlap but fail the gap test with a gap of 0.
            foreach (var obs in obstacleRects)
            {
                if (rect.Overlaps(obs))
                {
                    blocked = true;
                    break;
                }

                // vertical gap check
                bool aboveObs = rect.yMax <= obs.yMin;
                bool belowObs = rect.yMin >= obs.yMax;

                if (aboveObs || belowObs)
                {
                    float gap =
                        aboveObs
                            ? obs.yMin - rect.yMax
                            : rect.yMin - obs.yMax;

                    if (gap < minGap)
                    {
                        blocked = true;
                        break;
                    }
                }
            }

            if (!blocked)
            {
                // None of the offsets has y = 0, so fitsAbove is true exactly for the upward
                // candidates.
                fitsAbove = offset.y >= 0;

                // The centre is clamped to x in [toolbarLeft + 15, width − 30] and y in [55,
                // height − 115].
                return new Vector2(

                    Mathf.Clamp(
                        pos.x,
                        toolbarLeft + horizontalMargin,
                        screenW - screenMargin - horizontalMargin
                    ),

                    Mathf.Clamp(
                        pos.y,
                        screenMargin + verticalMargin,
                        screenH - screenMarginTop - horizontalMargin
                    )
                );
            }
        }

        // Fallback puts the panel centre on the target itself and reports fitsAbove, so the bottom
        // arrow is shown.
        fitsAbove = true;

        Debug.LogWarning(
            "No valid placement found, " +
            "falling back to center"
        );

        return targetScreenPos;
    }

    /// <summary>
    /// Moves the visible arrow horizontally under or over the box's pivot. The pivot is converted
    /// to screen space with Camera.main, then into the container's local space with a null camera,
    /// which Unity uses for Screen Space Overlay canvases. Only the arrow's x changes. For a
    /// 300-wide container the range is [−130, 130], so a local x of 200 ends at 130.
    /// </summary>
    private void AlignArrowToTargetNow(RectTransform textBoxRect, bool fitsAbove)
    {
        Vector2 targetScreenPos = Camera.main.WorldToScreenPoint(textBoxRect.position);

        RectTransform containerToUse = fitsAbove ? bottomArrowContainer : topArrowContainer;
        RectTransform arrowRect = fitsAbove ? bottomArrowRect : topArrowRect;
        GameObject activeArrow = fitsAbove ? bottomArrowIndicator : topArrowIndicator;
        GameObject inactiveArrow = fitsAbove ? topArrowIndicator : bottomArrowIndicator;

        // Only the container and arrow rect are checked; the indicator objects are used as
        // assigned.
        if (containerToUse == null || arrowRect == null)
        {
            Debug.LogWarning("[ArrowAlign] Missing arrow container or rect.");
            return;
        }

        activeArrow.SetActive(true);
        inactiveArrow.SetActive(false);

        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                containerToUse,
                targetScreenPos,
                null,
                out Vector2 localPoint))
        {
            float padLeft = 20f;
            float padRight = 20f;

            float containerHalf = containerToUse.rect.width / 2f;

            float minX =
                -containerHalf + padLeft;

            float maxX =
                containerHalf - padRight;

            float clampedX =
                Mathf.Clamp(localPoint.x, minX, maxX);


            arrowRect.localPosition =
                new Vector3(
                    clampedX,
                    arrowRect.localPosition.y,
                    arrowRect.localPosition.z);
        }
        else
        {
            Debug.LogWarning("[ArrowAlign] Failed to convert screen point.");
        }
    }

    private void AlignArrowToCenter()
    {
        topArrowIndicator.SetActive(false);
        bottomArrowIndicator.SetActive(false);
    }

    #endregion

    #region UI Update

    /// <summary>
    /// Loads the field's size, style flags (tested bit by bit on fontStyle) and text colour into
    /// the controls, and loads highlight state through UpdateHighlightColor.
    /// </summary>
    private void UpdateUIFromCurrentInput()
    {
        if (currentInputField == null) return;

        fontSize = currentInputField.textComponent.fontSize;
        isBold = (currentInputField.textComponent.fontStyle & FontStyles.Bold) == FontStyles.Bold;
        isItalic = (currentInputField.textComponent.fontStyle & FontStyles.Italic) == FontStyles.Italic;
        isUnderline = (currentInputField.textComponent.fontStyle & FontStyles.Underline) == FontStyles.Underline;
        textColor = currentInputField.textComponent.color;

        UpdateHighlightColor();
        textColorPreview.color = textColor;
        colorPicker.SetColor(textColor, true);

        UpdateBoldOption();
        UpdateItalicOption();
        UpdateUnderlineOption();
        SetOption(isHighlight, highlightOption.gameObject);

        // DefectLabel fields always count as highlighted, so the next HighlightClick toggles them
        // off.
        if (currentInputField.CompareTag("DefectLabel"))
        {
            isHighlight = true;
        }
        string sizeText;

        // ChamberText sizes are stored ten times larger, so a stored 120 shows as 12.
        if (currentInputField.CompareTag("ChamberText"))
        {
            fontSize = fontSize / 10f;
        }


        // The shown value is limited to 1–999. Whole numbers show without decimals ("12px");
        // others show one decimal, so 12.46 shows as "12.5px".
        float clampedSize = Mathf.Clamp(fontSize, 1f, 999f);

        sizeText = clampedSize % 1f == 0
            ? $"{clampedSize:F0}px"
            : $"{clampedSize:F1}px";

        textSizeInput.text = sizeText;

        // Marks unsaved changes on every refresh, including when the panel is merely opened on a
        // field.
        if (app.saveManager != null)
            app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// For ChamberText, the highlight is the Selected object of the PropertiesScript two levels up:
    /// when it is active, its Image colour is the highlight. For other fields, the field's own
    /// Image counts as a highlight when its alpha is above 0.01. When no highlight is found,
    /// highlightColor keeps its previous value, and a field without an Image leaves isHighlight
    /// unchanged.
    /// </summary>
    private void UpdateHighlightColor()
    {
        if (currentInputField == null) return;

        if (currentInputField.CompareTag("ChamberText"))
        {
            var props = currentInputField.transform.parent?.parent?.GetComponent<PropertiesScript>();
            if (props != null && props.Selected.activeSelf)
            {
                isHighlight = true;
                highlightColor = props.Selected.GetComponent<Image>().color;
                highlightColorPreview.color = highlightColor;
            }
            else
            {
                isHighlight = false;
            }
        }
        else
        {
            Image image = currentInputField.GetComponent<Image>();
            if (image != null)
            {
                isHighlight = image.color.a > 0.01f;

                if (isHighlight)
                {
                    highlightColor = image.color;
                    highlightColorPreview.color = highlightColor;
                }
            }
        }

    }

    /// <summary>
    /// The bold button's own glyph turns bold while the style is on.
    /// </summary>
    private void UpdateBoldOption()
    {
        boldOption.fontStyle = isBold ? FontStyles.Bold : FontStyles.Normal;
        SetOption(isBold, boldOption.gameObject);
    }

    private void UpdateItalicOption()
    {
        // This resets the label to "/" on every load; UpdateFormattingUI switches it between "/"
        // and "I" after a toggle.
        italicOption.text = "/"; // Italic symbol always present
        SetOption(isItalic, italicOption.gameObject);
    }

    private void UpdateUnderlineOption()
    {
        underlineOption.fontStyle = FontStyles.Underline;
        SetOption(isUnderline, underlineOption.gameObject);
    }

    #endregion

    #region Size Controls

    /// <summary>
    /// Saves the owner's previous state before changing anything: TextBoxScript or DefectScript
    /// from the parents, DimensionScript from the children. The owner is looked up from
    /// currentInputField, which every caller in this class passes as input.
    /// </summary>
    public void SetTextSize(TMP_InputField input, bool recordAction = true)
    {
        if (input == null) return;

        switch (currentInputField.tag)
        {
            case "TextBox":
                var TextBox = currentInputField.GetComponentInParent<TextBoxScript>();
                if (TextBox != null) TextBox.prevStateData = TextBox.saveTextBoxData();
                break;
            case "DefectLabel":
                var defectLabel = currentInputField.GetComponentInParent<DefectScript>();
                if (defectLabel != null) defectLabel.prevLabelData = defectLabel.SaveLabelData();
                break;
            case "Dimension":
                var dimension = currentInputField.GetComponentInChildren<DimensionScript>();
                if (dimension != null) dimension.prevData = dimension.SaveDimension();
                break;
        }

        // Strips and re-appends the suffix. If parsing fails, the box keeps the typed text with
        // "px" added and the field is not changed.
        string sizeText = textSizeInput.text.Replace("px", "").Trim();
        textSizeInput.text = sizeText + "px";

        if (!float.TryParse(sizeText, out float newSize))
        {
            Debug.LogError("Failed to parse font size.");
            return;
        }

        // Clamped to 4–600 and written back, so typing "700" becomes "600px".
        newSize = Mathf.Clamp(newSize, MinFontSize, MaxFontSize);
        textSizeInput.text = $"{newSize}px";

        // A ChamberText field under a PropertiesScript stores ten times the shown size, so 12
        // becomes 120.
        if (input.CompareTag("ChamberText") && input.transform.parent.parent.GetComponent<PropertiesScript>() != null)
        {
            newSize *= 10;
        }

        input.textComponent.fontSize = newSize;



        // With recordAction false, nothing is resized here. ApplyGlobalSettingsToInput resizes
        // later through ApplyStyles.
        if (recordAction)
        {
            UpdateRelatedComponents(input, recordAction);
        }

    }

    //just set text size to immediately update this
    private void UpdateRelatedComponents(TMP_InputField input, bool recordAction)
    {
        if (input.CompareTag("TextBox"))
        {
            TextBoxScript boxScript = input.transform.parent.GetComponent<TextBoxScript>();
            if (boxScript != null)
            {
                boxScript.UpdateSize();

                if (recordAction)
                    boxScript.RecordEditAction(null);
            }
        }
        // chamber text
        else if (input.CompareTag("ChamberText"))
        {
            PropertiesScript ps = input
                .transform
                .parent
                .parent
                .GetComponent<PropertiesScript>();

            if (ps != null)
            {
                ps.ResizeRectTransform();

                if (recordAction)
                    ps.recordChamberRefStyleAction(input);
            }
        }
        else if (input.CompareTag("LineText"))
        {
            ReferenceScript rfs = input.transform.parent.GetComponent<ReferenceScript>();
            if (rfs != null)
            {
                rfs.UpdateOverlay();

                if (recordAction)
                    rfs.recordReferenceStyleAction();
            }

        }
        else if (input.CompareTag("DefectLabel"))
        {
            DefectScript defectScr = input.transform.parent.GetComponent<DefectScript>();
            if (defectScr != null)
            {
                defectScr.UpdateSize();

                if (recordAction)
                    defectScr.RecordLabelEditAction("[LineLabel] Reference Edit");
            }
        }
        else if (input.CompareTag("Dimension"))
        {
            TextInputScript input_script = input.GetComponent<TextInputScript>();
            input_script?.UpdateSize();

            DimensionScript ds = input_script.GetComponentInParent<DimensionScript>();
            if (recordAction && ds != null)
            {
                ds.RecordEditAction("[Dimension] Edit Reference");
            }
        }

    }

    /// <summary>
    /// Applies the typed size and records the change.
    /// </summary>
    public void OnSizeTextInputDone()
    {
        if (currentInputField != null)
        {
            SetTextSize(currentInputField);
        }

    }

    /// <summary>
    /// Rounds the current value, adds 2 and snaps the result to an even number. "13px" → 15 → 16;
    /// "600px" → 602 → 600 after clamping.
    /// </summary>
    public void IncreaseSize()
    {
        if (string.IsNullOrWhiteSpace(textSizeInput.text))
        {
            return;
        }

        if (!float.TryParse(textSizeInput.text.Replace("px", "").Trim(), out float currentSize)) return;
        int newSize = RoundToEven(Mathf.Round(currentSize) + 2);
        newSize = Mathf.Clamp(newSize, MinFontSize, MaxFontSize);

        textSizeInput.text = $"{newSize}px";

        if (currentInputField != null)
        {
            SetTextSize(currentInputField, true);
        }
    }

    /// <summary>
    /// Same steps with −2. Odd results move up to the next even number, so "13px" → 11 → 12.
    /// </summary>
    public void DecreaseSize()
    {
        if (string.IsNullOrWhiteSpace(textSizeInput.text))
        {
            return;
        }

        if (!float.TryParse(textSizeInput.text.Replace("px", "").Trim(), out float currentSize)) return;
        int newSize = RoundToEven(Mathf.Round(currentSize) - 2);
        newSize = Mathf.Clamp(newSize, MinFontSize, MaxFontSize);

        textSizeInput.text = $"{newSize}px";

        if (currentInputField != null)
        {
            SetTextSize(currentInputField, true);
        }
    }

    /// <summary>
    /// Moves an odd rounded value one step toward the input: 12.8 → 13 → 12, and 13.2 → 13 → 14.
    /// For whole-number input, odd values always go up by one.
    /// </summary>
    private int RoundToEven(float value)
    {
        int roundedValue = Mathf.RoundToInt(value);
        if (roundedValue % 2 != 0)
        {
            roundedValue += (roundedValue > value) ? -1 : 1;
        }
        return roundedValue;
    }

    #endregion

    #region Color, Font Style Controls

    /// <summary>
    /// Switches the picker to text-colour mode and saves the current text colour, falling back to
    /// the preview colour when no field is selected. Before the change, only TextBox and
    /// DefectLabel owners save their previous state.
    /// </summary>
    public void TextColorClick()
    {
        isHighlightColorActive = false;
        isTextColorActive = true;

        // Store the previous color for reverting later if needed
        previousColor = currentInputField?.textComponent.color ?? textColorPreview.color;

        // Save current state for undo (if applicable)
        if (currentInputField != null)
        {
            switch (currentInputField.tag)
            {
                case "TextBox":
                    var TextBox = currentInputField.GetComponentInParent<TextBoxScript>();
                    if (TextBox != null) TextBox.prevStateData = TextBox.saveTextBoxData();
                    break;
                case "DefectLabel":
                    var defectLabel = currentInputField.GetComponentInParent<DefectScript>();
                    if (defectLabel != null) defectLabel.prevLabelData = defectLabel.SaveLabelData();
                    break;
            }
        }

        // Get editor panel RectTransform and world corners
        RectTransform editorPanelRect = editorPanel.GetComponent<RectTransform>();
        RectTransform colorPickerRect = colorPicker.GetComponent<RectTransform>();

        Vector3[] worldCorners = new Vector3[4];
        // Corners [0] and [3] are the panel's bottom-left and bottom-right, converted with a null
        // camera to overlay screen pixels.
        editorPanelRect.GetWorldCorners(worldCorners);

        // Calculate screen positions of the panel's bottom corners
        Vector2 rightSideScreenPos =
            RectTransformUtility.WorldToScreenPoint(null, worldCorners[3]);

        Vector2 leftSideScreenPos =
            RectTransformUtility.WorldToScreenPoint(null, worldCorners[0]);

        // Get ColorPicker width (scaled)
        float colorPickerWidth =
            colorPickerRect.rect.width *
            colorPickerRect.lossyScale.x;

        float gap = 10f; // small gap from panel edge

        // Check if there is enough space on the right
        bool fitsOnRight =
            rightSideScreenPos.x +
            colorPickerWidth +
            gap <= Screen.width;

        Vector2 targetScreenPos;

        if (fitsOnRight)
        {
            // Place to the right
            targetScreenPos = new Vector2(
                rightSideScreenPos.x +
                colorPickerWidth * 0.5f +
                gap,
                rightSideScreenPos.y
            );
        }
        else
        {
            // Otherwise place to the left
            targetScreenPos = new Vector2(
                leftSideScreenPos.x -
                colorPickerWidth * 0.5f -
                gap,
                leftSideScreenPos.y
            );
        }

        // The picker records the label's style change when it closes.
        colorPicker.currentInputField = currentInputField;
        colorPicker.OpenColorPicker(
            targetScreenPos,
            textColor,
            false
        );
    }

    /// <summary>
    /// Switches the picker to highlight mode, saving the current highlightColor for RevertColor.
    /// The picker opens over the field's screen position through Camera.main, or over the highlight
    /// button when no field is selected.
    /// </summary>
    public void HighlightColorClick()
    {
        isTextColorActive = false;
        isHighlightColorActive = true;

        previousColor = highlightColor;

        Vector3 targetScreenPos;

        if (currentInputField != null)
        {
            switch (currentInputField.tag)
            {
                case "TextBox":
                    var TextBox = currentInputField.GetComponentInParent<TextBoxScript>();
                    if (TextBox != null)
                        TextBox.prevStateData = TextBox.saveTextBoxData();
                    break;

                case "DefectLabel":
                    var defectLabel = currentInputField.GetComponentInParent<DefectScript>();
                    if (defectLabel != null)
                        defectLabel.prevLabelData = defectLabel.SaveLabelData();
                    break;
            }

            // Correct screen point using Camera.main
            targetScreenPos = Camera.main.WorldToScreenPoint(currentInputField.transform.position);

        }
        else
        {
            // No input field → use highlight option's screen position
            targetScreenPos = RectTransformUtility.WorldToScreenPoint(null, highlightOption.transform.position);
        }

        colorPicker.currentInputField = currentInputField;
        colorPicker.OpenColorPicker(targetScreenPos, highlightColor, false);
    }

    /// <summary>
    /// Restores previousColor for whichever mode is active and ends that mode; the picker itself
    /// stays open. In highlight mode, a ChamberText field gets its Selected object shown with the
    /// old colour; other fields get the old colour on their own Image.
    /// </summary>
    public void RevertColor()
    {
        if (isTextColorActive)
        {
            isTextColorActive = false;

            if (currentInputField != null)
            {
                currentInputField.textComponent.color = previousColor;
            }

            textColor = previousColor;
            textColorPreview.color = previousColor;
        }
        else if (isHighlightColorActive)
        {
            isHighlightColorActive = false;

            if (currentInputField != null)
            {
                if (currentInputField.CompareTag("ChamberText"))
                {
                    var props = currentInputField.transform.parent.parent.GetComponent<PropertiesScript>();
                    if (props != null)
                    {
                        props.Selected.SetActive(true);
                        props.Selected.GetComponent<Image>().color = previousColor;
                    }
                }
                else
                {
                    currentInputField.GetComponent<Image>().color = previousColor;
                }
            }

            highlightColorPreview.color = previousColor;
        }
    }

    /// <summary>
    /// Writes a highlight colour to the Image that belongs to the field's owner: Selected for
    /// ChamberText, the field's own Image for TextBox, TextBoxFill for DefectLabel, and the Text
    /// object's Image for Dimension (never recorded). Any other tag uses the field's Image
    /// directly.
    /// </summary>
    private void ApplyHighlightColor(Color color, bool recordAction)
    {
        if (currentInputField == null)
            return;

        switch (currentInputField.tag)
        {
            case "ChamberText":
                PropertiesScript ps =
                    currentInputField.transform.parent.parent.GetComponent<PropertiesScript>();

                if (ps != null)
                {
                    ps.Selected.SetActive(true);
                    ps.Selected
                      .GetComponent<Image>()
                      .color = color;

                    if (recordAction)
                        ps.recordChamberRefStyleAction(currentInputField);
                }
                break;

            case "TextBox":
                TextBoxScript tbx =
                    currentInputField.transform.parent.GetComponent<TextBoxScript>();

                if (tbx != null)
                {
                    currentInputField
                        .GetComponent<Image>()
                        .color = color;

                    if (recordAction)
                        tbx.RecordEditAction("[TextBox] Highlight Color Change");
                }
                break;

            case "DefectLabel":
                DefectScript defectScr =
                    currentInputField.transform.parent.GetComponent<DefectScript>();

                if (defectScr != null)
                {
                    defectScr.TextBoxFill
                         .GetComponent<Image>()
                         .color = color;

                    if (recordAction)
                        defectScr.RecordLabelEditAction(
                            "[LineLabel] Highlight Color change");
                }
                break;

            case "Dimension":
                DimensionScript DimScript =
                    currentInputField.GetComponentInParent<DimensionScript>();

                if (DimScript != null)
                {
                    DimScript.Text
                        .GetComponent<Image>()
                        .color = color;
                }
                break;

            default:
                currentInputField.GetComponent<Image>().color = color;
                break;
        }
    }

    /// <summary>
    /// Saves the owner's previous state for TextBox or DefectLabel, then flips bold. With no
    /// selected field nothing happens. ItalicClick and UnderlineClick below follow the same steps.
    /// </summary>
    public void BoldClick()
    {
        if (currentInputField != null)
        {
            switch (currentInputField.tag)
            {
                case "TextBox":
                    var TextBox = currentInputField.GetComponentInParent<TextBoxScript>();
                    if (TextBox != null) TextBox.prevStateData = TextBox.saveTextBoxData();
                    break;
                case "DefectLabel":
                    var defectLabel = currentInputField.GetComponentInParent<DefectScript>();
                    if (defectLabel != null) defectLabel.prevLabelData = defectLabel.SaveLabelData();
                    break;
            }

            ToggleStyle(ref isBold, boldOption.gameObject, SetBold, UnsetBold);
        }
    }

    public void ItalicClick()
    {
        if (currentInputField != null)
        {
            switch (currentInputField.tag)
            {
                case "TextBox":
                    var TextBox = currentInputField.GetComponentInParent<TextBoxScript>();
                    if (TextBox != null) TextBox.prevStateData = TextBox.saveTextBoxData();
                    break;
                case "DefectLabel":
                    var defectLabel = currentInputField.GetComponentInParent<DefectScript>();
                    if (defectLabel != null) defectLabel.prevLabelData = defectLabel.SaveLabelData();
                    break;
            }

            ToggleStyle(ref isItalic, italicOption.gameObject, SetItalic, UnsetItalic);
        }
    }

    public void UnderlineClick()
    {
        if (currentInputField != null)
        {
            switch (currentInputField.tag)
            {
                case "TextBox":
                    var TextBox = currentInputField.GetComponentInParent<TextBoxScript>();
                    if (TextBox != null) TextBox.prevStateData = TextBox.saveTextBoxData();
                    break;
                case "DefectLabel":
                    var defectLabel = currentInputField.GetComponentInParent<DefectScript>();
                    if (defectLabel != null) defectLabel.prevLabelData = defectLabel.SaveLabelData();
                    break;
            }

            ToggleStyle(ref isUnderline, underlineOption.gameObject, SetUnderline, UnsetUnderline);
        }
    }

    /// <summary>
    /// The preview is refreshed before the toggle, so the highlight panel shows the colour that
    /// will be applied.
    /// </summary>
    public void HighlightClick()
    {
        if (currentInputField != null)
        {
            switch (currentInputField.tag)
            {
                case "TextBox":
                    var TextBox = currentInputField.GetComponentInParent<TextBoxScript>();
                    if (TextBox != null)
                        TextBox.prevStateData = TextBox.saveTextBoxData();
                    break;
                case "DefectLabel":
                    var defectLabel = currentInputField.GetComponentInParent<DefectScript>();
                    if (defectLabel != null)
                        defectLabel.prevLabelData = defectLabel.SaveLabelData();
                    break;
            }

            highlightColorPreview.color = highlightColor;
            ToggleStyle(ref isHighlight, highlightOption.gameObject, SetHighlight, UnsetHighlight);
        }
    }

    /// <summary>
    /// Flips the flag, runs the matching apply or remove action, then sets the button's selected
    /// look. The Set/Unset helpers write the same flag value again before rebuilding the style.
    /// </summary>
    private void ToggleStyle(ref bool styleFlag, GameObject option, Action applyStyle, Action removeStyle)
    {
        styleFlag = !styleFlag; // Toggle the flag
        if (styleFlag)
        {
            applyStyle();
            SetOption(true, option);
        }
        else
        {
            removeStyle();
            SetOption(false, option);
        }
    }


    private void SetBold()
    {
        SetFontStyle(ref isBold, FontStyles.Bold);
    }

    private void UnsetBold()
    {
        UnsetFontStyle(ref isBold, FontStyles.Bold);
    }

    private void SetItalic()
    {
        SetFontStyle(ref isItalic, FontStyles.Italic);
    }

    private void UnsetItalic()
    {
        UnsetFontStyle(ref isItalic, FontStyles.Italic);
    }

    private void SetUnderline()
    {
        SetFontStyle(ref isUnderline, FontStyles.Underline);
    }

    private void UnsetUnderline()
    {
        UnsetFontStyle(ref isUnderline, FontStyles.Underline);
    }

    private void SetHighlight()
    {
        SetHighlightStyle(true, currentInputField);
    }

    private void UnsetHighlight()
    {
        SetHighlightStyle(false, currentInputField);
    }

    /// <summary>
    /// Both helpers rebuild the whole style from the three flags and record the change.
    /// </summary>
    private void SetFontStyle(ref bool styleFlag, FontStyles style)
    {
        styleFlag = true;
        ApplyStyles(currentInputField, true);

    }

    private void UnsetFontStyle(ref bool styleFlag, FontStyles style)
    {
        styleFlag = false;
        ApplyStyles(currentInputField, true);

    }

    /// <summary>
    /// isHighlight is set even when no field is given. A fully transparent highlightColor is
    /// replaced with yellow before use. Turning the highlight off hides Selected for ChamberText;
    /// other fields keep their colour's RGB with alpha 0, which UpdateHighlightColor reads as
    /// "off". The final ApplyStyles resizes the owner and records the change if asked.
    /// </summary>
    private void SetHighlightStyle(
        bool active,
        TMP_InputField input,
        bool recordAction = true)
    {
        isHighlight = active;

        if (input == null)
            return;

        if (highlightColor.a <= 0f)
            highlightColor = Color.yellow;

        Image image =
            input.GetComponent<Image>();

        if (active)
        {
            if (input.CompareTag("ChamberText"))
            {
                PropertiesScript ps =
                    input.transform.parent?.parent?.GetComponent<PropertiesScript>();

                if (ps != null)
                {
                    ps.Selected.SetActive(true);
                    ps.Selected.GetComponent<Image>().color =
                        highlightColor;
                }
            }
            else
            {
                image.enabled = true;
                image.color = highlightColor;
            }
        }
        else
        {
            if (input.CompareTag("ChamberText"))
            {
                PropertiesScript ps =
                    input.transform.parent?.parent?
                    .GetComponent<PropertiesScript>();

                if (ps != null)
                    ps.Selected.SetActive(false);
            }
            else
            {
                Color color = image.color;
                color.a = 0f;
                image.color = color;
            }
        }

        ApplyStyles(input, recordAction);
    }

    /// <summary>
    /// fontStyle is rebuilt only from the bold, italic and underline flags, so any other style bits
    /// already on the text component are dropped.
    /// </summary>
    private void ApplyStyles(TMP_InputField input, bool recordAction)
    {
        if (input == null) return;

        FontStyles style = FontStyles.Normal;
        style |= isBold ? FontStyles.Bold : FontStyles.Normal;
        style |= isItalic ? FontStyles.Italic : FontStyles.Normal;
        style |= isUnderline ? FontStyles.Underline : FontStyles.Normal;
        input.textComponent.fontStyle = style;
        UpdateFormattingUI();
        UpdateRelatedComponents(input, recordAction);

    }

    private void UpdateFormattingUI()
    {
        boldOption.fontStyle = isBold ? FontStyles.Bold : FontStyles.Normal;
        // The italic button shows "/" while italic is on and "I" while it is off.
        italicOption.text = isItalic ? "/" : "I";
        underlineOption.fontStyle = isUnderline ? FontStyles.Underline : FontStyles.Normal;
    }
    #endregion

    #region Global Preference Application
    /// <summary>
    /// Makes inputField current and writes the global defaults into it and into the controls.
    /// TextBox fields keep their size; other fields get the global size through the size box
    /// without recording. Both ApplyStyles and SetHighlightStyle run with recordAction false, so
    /// the owner is resized but no edit action is recorded.
    /// </summary>
    public void ApplyGlobalSettingsToInput(TMP_InputField inputField)
    {

        if (inputField == null || globalSettings == null) return;

        currentInputField = inputField;
        if (!inputField.CompareTag("TextBox"))
        {
            textSizeInput.text = globalSettings.GlobalFontSize;
            SetTextSize(inputField, recordAction: false);

        }
        // Apply text color
        textColor = globalSettings.GlobalTextColor;
        textColorPreview.color = textColor;
        inputField.textComponent.color = textColor;

        // Apply font styles
        isBold = globalSettings.GlobalIsBold;
        isItalic = globalSettings.GlobalIsItalic;
        isUnderline = globalSettings.GlobalIsUnderline;
        isHighlight = globalSettings.GlobalIsHighlight;

        // Apply highlight color
        highlightColor = globalSettings.GlobalHighlightColor;
        // The highlight preview is updated only when a highlight colour panel is assigned.
        if (highlightColorPanel != null)
            highlightColorPreview.color = highlightColor;

        ApplyStyles(inputField, false);
        SetHighlightStyle(isHighlight, inputField, false);

    }
    #endregion

    #region UI Option Management
    /// <summary>
    /// Styles the button on the option's parent to show on or off. On: normal and selected dark
    /// grey (0.2), hover the same at half alpha, white label, and the highlight colour panel shown
    /// for the highlight option. Off: transparent normal, 80% white hover, black label, panel
    /// hidden.
    /// </summary>
    private void SetOption(bool isSelected, GameObject option)
    {
        if (option == null)
        {
            Debug.LogError("Option GameObject is null");
            return;
        }

        var button = option.transform.parent.GetComponent<Button>();
        if (button == null)
        {
            Debug.LogError("Button component not found in parent of option GameObject");
            return;
        }

        var colors = button.colors;
        var optionText = option.GetComponentInChildren<TextMeshProUGUI>();

        if (isSelected)
        {
            Color highlightedColor = new Color(0.2f, 0.2f, 0.2f, 1f);
            colors.normalColor = highlightedColor;
            colors.selectedColor = highlightedColor;
            highlightedColor.a *= 0.5f;
            colors.highlightedColor = highlightedColor;
            if (optionText != null)
            {
                optionText.color = Color.white;
            }

            if (option == highlightOption.gameObject && highlightColorPanel != null)
                highlightColorPanel.SetActive(true);
        }
        else
        {
            Color normalColor = new Color(1f, 1f, 1f, 0f);
            Color hoverColor = new Color(1f, 1f, 1f, 0.8f);
            colors.normalColor = normalColor;
            colors.selectedColor = normalColor;
            colors.highlightedColor = hoverColor;
            if (optionText != null)
            {
                optionText.color = Color.black;
            }

            if (option == highlightOption.gameObject && highlightColorPanel != null)
                highlightColorPanel.SetActive(false);

        }

        // ColorBlock is a struct, so the edited copy only takes effect once it is assigned back to
        // the button.
        button.colors = colors;
    }
    #endregion
}

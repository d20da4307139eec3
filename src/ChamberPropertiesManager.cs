/*
 * Runs the chamber properties panel of a drainage plan editor. It opens for one ChamberProperties
 * node, shows that node's reference and IL text, colour, style, size and sewer type, and writes
 * edits back to it. CurrentChamber is the state every handler shares, so InitChamberProperties has
 * to run before the rest, and CloseChamberProperties ends the session. Style editing works as a
 * session: editChamberStyle takes a snapshot, SetChamberStyle applies presets (swapping in a new
 * node when moving into or out of ACO), and ApplyStyleChanges commits while ExitEditStyle rolls
 * back. A separate connections mode zooms onto the chamber, colours and labels the nodes inside
 * its bounds, and lets the user delete them or branch from them, while placement helpers convert
 * between world, screen and canvas space.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DrainPlan;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Start wires the listeners once and Update polls the keyboard every frame; the other public
/// methods are entry points that act on CurrentChamber.
/// </summary>
public class ChamberPropertiesManager : MonoBehaviour
{
    /// <summary>
    /// Hub through which the other editor subsystems are reached: line panel, text editor, drainage
    /// tool, toolbar, save manager, pan and zoom, prompts and action manager.
    /// </summary>
    [SerializeField] private UIServiceHub app;

    /// <summary>
    /// The node being edited. InitChamberProperties sets it, and SetChamberStyle replaces it when
    /// an ACO swap creates a new node, so any reference held from before a style change has to be
    /// read again afterwards.
    /// </summary>
    [Header("Current")] public ChamberProperties CurrentChamber;


    /// <summary>
    /// True from InitChamberProperties until CloseChamberProperties or DeleteChamber clears it.
    /// </summary>
    [Header("Flags")] public bool ishovering_Chamberproperties;

    /// <summary>
    /// Decides whether MH_ and IC_ style buttons resolve to their _Outline or _Filled enum member.
    /// It is derived again from the chamber's style name whenever a style is selected or loaded.
    /// </summary>
    private bool isOutlineMode = false;
    /// <summary>
    /// Set for the length of InitChamberProperties so that UpdateVariantVisuals only refreshes
    /// visuals and does not apply a style to the chamber while the fields are being filled.
    /// </summary>
    private bool isInitializing = false;

    /// <summary>
    /// Last size in mm that was shown or applied. SetChamberSize falls back to it for a side whose
    /// input is empty, not a number, or not above zero.
    /// </summary>
    private Vector2 currentChamberSize = new Vector2(675, 675);

    /// <summary>
    /// While true and the colour picker is visible, Update pushes the picker's colour onto the
    /// chamber every frame. ChangeChamberColor sets it and CloseChamberProperties clears it.
    /// </summary>
    public bool chamberColorMode;

    /// <summary>
    /// Nodes found inside the chamber's bounds for the current connections session.
    /// setupConnectionsTab rebuilds it, and it is cleared on entering and leaving the mode.
    /// </summary>
    private List<ChamberProperties> chambersWithin = new List<ChamberProperties>();
    /// <summary>
    /// Highlight colour each inner node had before connections mode recoloured it, keyed by node,
    /// so exitEditConnectionMode can restore it. setupConnectionsTab only adds nodes whose style is
    /// None.
    /// </summary>
    private Dictionary<ChamberProperties, Color> prevChamberColors = new Dictionary<ChamberProperties, Color>();

    /// <summary>
    /// Label objects created for the connections tab, destroyed and cleared on entering and leaving
    /// the mode. Labels that deleteConnectionPoint destroys one at a time stay in the list as
    /// destroyed objects.
    /// </summary>
    private readonly List<GameObject> activeConnectionLabels = new List<GameObject>();

    /// <summary>
    /// Set while an ACO node swap is in progress, and cleared by applyStyleNextFrame or by a plain
    /// style change. While it is set, CloseChamberProperties skips ApplyStyleChanges and
    /// ExitEditStyle keeps the session baseline, so the deferred coroutine is the one that records
    /// the edit.
    /// </summary>
    private bool suppressStyleApplyOnClose;

    [Header("Chamber Properties")] public GameObject ChamberPropertiesUI;
    public TMP_InputField ReferenceField;
    public TMP_InputField ILField;
    public Image chamberStylePreview;
    public TextMeshProUGUI styleTextPreview;


    [Header("Edit style button")] public Button editStyleBttn;
    public TextMeshProUGUI editStyleText;

    /// <summary>
    /// Shown in the style preview for ACO in place of the sprite that chamberStyleManager returns.
    /// </summary>
    [Header("sprites")] public Sprite acoSprite;

    [Header("Colour")] public Button ChamberColorButton;
    public ColorSelector colorSelector;

    [Header("HiddenToggle")] public Image VisibilityIcon;
    public Sprite HiddenIcon;
    public Sprite ShowIcon;

    /// <summary>
    /// Buttons named after DrainStyle members, with MH_ and IC_ names written without their variant
    /// suffix. onStyleClick, HighlightCurrentStyle and both hover handlers all work by matching on
    /// these names.
    /// </summary>
    [Header("Style Buttons")] public List<Button> styleButtons;

    [Header("Variant Toggles Per Category")]
    public Button MH_FilledButton;

    public Button MH_OutlineButton;
    public Button IC_FilledButton;
    public Button IC_OutlineButton;

    [Header("Style Categories")] public GameObject ManholeStyleOptions;
    public GameObject InspectionChamberStyleOptions;
    public GameObject FeaturesStyleOptions;
    public GameObject TanksStyleOptions;
    public GameObject UtilityStyleOptions;

    [Header("Dropdown Elements")] public CustomToggle CategoryDropdown;
    public List<GameObject> categoryIndicators;

    [Header("Dropdown Label")] public TextMeshProUGUI CategoryLabel;

    [Header("Size")] public TextMeshProUGUI SizeField;
    public TMP_InputField lengthInput;
    public TMP_InputField widthInput;

    /// <summary>
    /// Set around the commit calls in RefEndEdit and ILEndEdit so the value-changed handlers ignore
    /// any notification raised during the commit.
    /// </summary>
    private bool suppressEdit = false;

    [Space(10)] // ~10px gap above this section
    public RectTransform styleSizePrevContainer;
    public Image styleSizePreviewImage;

    [Header("Panel Title")] public TextMeshProUGUI panelTitle;


    [Header("Style tab")] public GameObject stylePanel;

    public GameObject sizeFieldPanel;
    public RectTransform sizeFieldInputBtn;

    /// <summary>
    /// Scratch buffer that CalculatePanelPosition and GetScreenRect share for GetWorldCorners. Each
    /// caller fills and reads it within one call, so no result may be kept across calls.
    /// </summary>
    private static readonly Vector3[] fourCornersTemp = new Vector3[4];

    public enum PropertiesPanelSide { Left, Right }

    /// <summary>
    /// Side of the chamber on which CalculatePanelPosition last placed the panel.
    /// CalculateColorPickerPosition puts the picker on that same side, further out from the panel.
    /// </summary>
    private PropertiesPanelSide currentPanelSide = PropertiesPanelSide.Right; // default

    /// <summary>
    /// Field text captured on select. The end-edit handlers compare against it to skip unchanged
    /// edits, and store it as the undo entry's previous text.
    /// </summary>
    private string refEditStart;
    private string ilEditStart;

    /// <summary>
    /// Chamber state captured by editChamberStyle. ExitEditStyle restores style, colour, size and
    /// sewer type from it when a style edit is cancelled.
    /// </summary>
    private DrainPlan.DrainConfig prevConfig;
    /// <summary>
    /// World position of the ACO container when the style session began. It is used only when
    /// cancelling back to ACO recreates the container, and is ignored while it equals Vector3.zero.
    /// </summary>
    private Vector3 prevAcoPos;


    [Header("Connections Tab")] public Button editConnectionsButton;
    [SerializeField] private GameObject connectionLabelPrefab;
    [SerializeField] private Transform mainConnectionParent;

    public GameObject connectionsPanel;

    [Header("Delete Connection Panel")] public GameObject deleteConnectionCheckUI;
    public TextMeshProUGUI connectionNameLabel;

    /// <summary>
    /// Code of the node waiting for deletion. deleteConnectionCheck sets it and the end of
    /// deleteConnectionPoint clears it.
    /// </summary>
    private string deleteCode;

    /// <summary>
    /// Zoom and minimum zoom saved on entering connections mode. A value of 0 means nothing was
    /// saved, and exitEditConnectionMode then uses 1000 and 25.
    /// </summary>
    private float prevZoom = 0;
    private float prevMinZoom = 0;

    /// <summary>
    /// While true, CloseChamberProperties does nothing and Return in Update leaves connections
    /// mode.
    /// </summary>
    private bool isEdittingConnections = false;

    [Header("Sewer Type DropDown")] public Outline sewerTypeDDOutline;
    public TextMeshProUGUI sewerTypeLabel;


    public Button nextButton;
    public Button prevButton;

    /// <summary>
    /// Alpha range and speed of the delete-confirmation flash. At speed 2 the alpha runs from 0.5
    /// to 1 and back once per second.
    /// </summary>
    private float flashMin = 0.5f;
    private float flashMax = 1f;
    private float flashSpeed = 2f;

    /// <summary>
    /// The running flash coroutine and the button it fades. StartFlash stops any previous coroutine
    /// before starting a new one, so only one routine runs at a time.
    /// </summary>
    private Coroutine flashRoutine;
    private Button flashTargetButton;

    /// <summary>
    /// Wires the field, style-button and variant listeners once, then hides the panel and its style
    /// and connections sub-panels.
    /// </summary>
    public void Start()
    {
        ChamberPropertiesUI.SetActive(false);
        ishovering_Chamberproperties = false;

        ReferenceField.onValueChanged.AddListener(onRefFieldChange);
        ILField.onValueChanged.AddListener(OnILFieldChange);

        ReferenceField.onSelect.AddListener(referenceSelect);
        ILField.onSelect.AddListener(ILSelect);

        // End edit listeners (helpers handle history suppression too)
        ReferenceField.onEndEdit.AddListener(RefEndEdit);
        ILField.onEndEdit.AddListener(ILEndEdit);

        // Style button hookups
        foreach (Button btn in styleButtons)
        {
            // The lambdas capture the foreach variable, and C# gives each iteration its own copy,
            // so every handler refers to its own button.
            btn.onClick.AddListener(() => onStyleClick(btn.gameObject));

            var trigger = btn.GetComponent<EventTrigger>();
            if (trigger == null)
                trigger = btn.gameObject.AddComponent<EventTrigger>();

            // Existing trigger entries on a style button are removed before the hover enter and
            // exit entries are added, so these two are the only ones left.
            trigger.triggers.Clear();

            var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            entry.callback.AddListener((_) => onStyleOptionHover(btn.gameObject));
            trigger.triggers.Add(entry);

            var exitEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            exitEntry.callback.AddListener((_) => onStyleOptionHoverExit(btn.gameObject));
            trigger.triggers.Add(exitEntry);
        }

        // Both category rows write the same isOutlineMode flag, so choosing Filled or Outline in
        // either row sets the variant for both.
        MH_FilledButton.onClick.AddListener(() => SetVariantMode(false));
        MH_OutlineButton.onClick.AddListener(() => SetVariantMode(true));
        IC_FilledButton.onClick.AddListener(() => SetVariantMode(false));
        IC_OutlineButton.onClick.AddListener(() => SetVariantMode(true));

        stylePanel.SetActive(false);
        connectionsPanel.SetActive(false);
    }


    /// <summary>
    /// The live colour preview runs before the panel-visibility check; all the key handling after
    /// it needs the panel to be open.
    /// </summary>
    public void Update()
    {
        // Applies the picker's current colour to the swatch and the chamber on every frame the
        // picker is open, so the chamber follows the picker as it changes. No undo entry is
        // recorded here.
        if (colorSelector.gameObject.activeSelf && chamberColorMode && CurrentChamber != null)
        {
            Color newCol = colorSelector.selectedCol;
            SetColourButton(newCol);
            SetColour(CurrentChamber, newCol);
        }

        if (!ChamberPropertiesUI.activeSelf) return;

        // Tab hops fields & length/width
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Tab swaps between the reference and IL fields and tells the chamber's textProperties
            // which field now has focus.
            if (ReferenceField.isFocused)
            {
                ILField.ActivateInputField();
                ReferenceField.DeactivateInputField();
                if (CurrentChamber != null)
                {
                    var p = CurrentChamber.textProperties;
                    if (p != null) p.NotifyFieldIntent(p.ILInputField, true);
                }
            }
            else if (ILField.isFocused)
            {
                ReferenceField.ActivateInputField();
                ILField.DeactivateInputField();
                if (CurrentChamber != null)
                {
                    var p = CurrentChamber.textProperties;
                    if (p != null) p.NotifyFieldIntent(p.RefInputField, true);
                }
            }

            // Otherwise Tab moves focus between length and width; when none of the four is
            // focused, length is focused.
            else if (lengthInput.isFocused)
            {
                widthInput.ActivateInputField();
                lengthInput.DeactivateInputField();
            }
            else
            {
                lengthInput.ActivateInputField();
                widthInput.DeactivateInputField();
            }
        }

        // Return applies the typed length and width only while the size panel is open;
        // SetChamberSize also closes that panel.
        if (sizeFieldPanel != null && sizeFieldPanel.activeSelf && Input.GetKeyDown(KeyCode.Return))
            SetChamberSize();

        // Checked after the size step, so when both are active a single Return applies the size
        // and also leaves connections mode.
        if (isEdittingConnections && Input.GetKeyDown(KeyCode.Return))
            exitEditConnectionMode();
    }

    /// <summary>
    /// Opens the panel for chamber, or refreshes it if already open, and closes the line panel
    /// first. The panel is placed beside the chamber only when it was hidden, so selecting another
    /// node while it is open keeps its position. isInitializing wraps the field setup so the
    /// variant refresh inside setupChamberStyleFields cannot apply a style. A null chamber is
    /// ignored.
    /// </summary>
    public void InitChamberProperties(ChamberProperties chamber)
    {
        
        if (chamber == null) return;
        
        isInitializing = true;

        if (app.linePropertiesManager != null && app.linePropertiesManager.LineProperiesUI.activeSelf)
            app.linePropertiesManager.CloseLineProperties();

        CurrentChamber = chamber;
        var chamberScript = chamber.GetComponent<ChamberProperties>();
        if (chamberScript == null) return;

        // Sub-panels left from a previous selection are closed, so each selection starts on the
        // main view.
        sizeFieldPanel.SetActive(false);
        connectionsPanel.SetActive(false);
        deleteConnectionCheckUI.SetActive(false);

        ishovering_Chamberproperties = true;

        if (!ChamberPropertiesUI.activeSelf)
        {
            ChamberPropertiesUI.SetActive(true);
            ChamberPropertiesUI.GetComponent<RectTransform>().position = CalculatePanelPosition(chamber);
            colorSelector.gameObject.SetActive(false);
        }

        // The panel fields copy the chamber's own reference and IL text, and the reference
        // placeholder too.
        ReferenceField.text = chamberScript.ReferenceInputField.text;
        ILField.text = chamberScript.ILInputField.text;

        ReferenceField.placeholder.GetComponent<TextMeshProUGUI>().text =
            chamberScript.ReferenceInputField.placeholder.GetComponent<TextMeshProUGUI>().text;

        // The reference field gets focus after a 0.1 s delay, through ActivateRefInput.
        StartCoroutine(ActivateRefInput());

        SetColourButton(chamberScript.chamberColor);

        setupChamberStyleFields(chamberScript);

        // Style None is shown with the hidden icon; any other style gets its drain highlight
        // switched on.
        VisibilityIcon.sprite = chamberScript.drainStyle == DrainStyle.None ? HiddenIcon : ShowIcon;

        if (chamberScript.drainStyle != DrainStyle.None)
            chamberScript.SetDrainHighlight(true);

        // Connections cannot be edited for ACO nodes, which matches the refusal in
        // onEditConnections.
        if (chamberScript.drainStyle == DrainStyle.Aco && editConnectionsButton != null)
            editConnectionsButton.interactable = false;
        else
            editConnectionsButton.interactable = true;

        isInitializing = false;
    }

    /// <summary>
    /// Closes the panel, except while connections mode is active, where exitEditConnectionMode has
    /// to run first. An open style panel counts as accepted: ApplyStyleChanges records the edit
    /// unless an ACO swap is still pending, in which case applyStyleNextFrame records it.
    /// CurrentChamber stays set, and AddBranchFromChamber uses it after closing.
    /// </summary>
    public void CloseChamberProperties()
    {
        if (isEdittingConnections) return;

        chamberColorMode = false;
        // If the IL field is blank, its focus is dropped and the reference field is notified, with
        // false so the text editor is not moved.
        CollapseILEmptyIfNeeded(false);

        if (stylePanel != null && stylePanel.gameObject.activeSelf)
        {
            if (!suppressStyleApplyOnClose)
                ApplyStyleChanges();

            stylePanel.SetActive(false);
        }

        ishovering_Chamberproperties = false;

        if (colorSelector.gameObject.activeSelf)
            colorSelector.gameObject.SetActive(false);

        ChamberPropertiesUI.SetActive(false);
    }


    /// <summary>
    /// Returns the canvas world position for the panel beside the chamber and records which side
    /// was used. The chamber, or its ACO container when it has one, is projected with Camera.main;
    /// the panel is projected with the canvas camera, which is null for an overlay canvas. The
    /// right side is preferred: with chamberMaxX at 800 and a panel 300 px wide, rightPos is 800 +
    /// 120 + 150 = 1070, accepted when 1070 + 150 + 80 = 1300 fits within the screen width.
    /// </summary>
    Vector3 CalculatePanelPosition(ChamberProperties chamber)
    {
        var cam = Camera.main;

        RectTransform chamberRect = chamber.GetComponent<RectTransform>();
        var acoScript = chamber.GetComponentInParent<AcoScript>();
        if (acoScript != null)
            chamberRect = acoScript.GetComponent<RectTransform>();

        RectTransform panelRect = ChamberPropertiesUI.GetComponent<RectTransform>();
        if (!chamberRect || !panelRect)
            return panelRect.position;

        Canvas canvas = panelRect.GetComponentInParent<Canvas>();
        if (!canvas) return panelRect.position;

        Camera cameraForCanvas = (canvas.renderMode == RenderMode.ScreenSpaceCamera) ? canvas.worldCamera : null;
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();

        float screenW = Screen.width;
        float screenH = Screen.height;

        // --- Chamber screen bounds
        chamberRect.GetWorldCorners(fourCornersTemp);

        // Screen-space bounding box and average of the four projected corners, which also covers
        // rotated chambers.
        float minX = float.MaxValue, maxX = float.MinValue;
        float minY = float.MaxValue, maxY = float.MinValue;
        Vector2 center = Vector2.zero;

        for (int i = 0; i < 4; i++)
        {
            Vector2 sp = cam.WorldToScreenPoint(fourCornersTemp[i]);
            center += sp;

            minX = Mathf.Min(minX, sp.x);
            maxX = Mathf.Max(maxX, sp.x);
            minY = Mathf.Min(minY, sp.y);
            maxY = Mathf.Max(maxY, sp.y);
        }

        center /= 4f;

        float chamberMinX = minX;
        float chamberMaxX = maxX;

        // --- Panel bounds
        panelRect.GetWorldCorners(WorldToUIPositioner.Corners);

        Vector2 panelBL =
            RectTransformUtility.WorldToScreenPoint(cameraForCanvas, WorldToUIPositioner.Corners[0]);
        Vector2 panelTR =
            RectTransformUtility.WorldToScreenPoint(cameraForCanvas, WorldToUIPositioner.Corners[2]);

        // Panel size is measured on screen from its bottom-left and top-right corners, so canvas
        // scaling is included. panelHalfH also sets the vertical clamp below: on a 1080 px screen,
        // a 400 px tall panel keeps its centre between 450 and 630.
        float panelWidth = Mathf.Abs(panelTR.x - panelBL.x);
        float panelHeight = Mathf.Abs(panelTR.y - panelBL.y);
        float panelHalfW = panelWidth * 0.5f;
        float panelHalfH = panelHeight * 0.5f;

        // --- Horizontal: right first, actual panel width
        Vector2 targetScreenPos = Vector2.zero;
        float rightPos = chamberMaxX + 120f + panelHalfW;
        bool placeRight = (rightPos + panelHalfW + 80f) <= screenW;

        if (placeRight)
        {
            targetScreenPos.x = rightPos;
            currentPanelSide = PropertiesPanelSide.Right;
        }
        else
        {
            // On the left, the panel sits 120 px left of the chamber but never closer than 80 px
            // plus half its width to the screen's left edge. For example, chamberMinX 1000 with a
            // 150 px half-width gives 730.
            float leftPos = chamberMinX - 120f - panelHalfW;
            targetScreenPos.x = Mathf.Max(leftPos, 80f + panelHalfW);
            currentPanelSide = PropertiesPanelSide.Left;
        }

        // --- Vertical: match chamber center, clamped
        targetScreenPos.y = Mathf.Clamp(center.y, 250f + panelHalfH, screenH - 250f - panelHalfH);

        // --- Convert to canvas world
        RectTransformUtility.ScreenPointToWorldPointInRectangle(
            canvasRect,
            targetScreenPos,
            cameraForCanvas,
            out Vector3 worldPos);

        return worldPos;
    }

    /// <summary>
    /// Places the colour picker further out from the panel on currentPanelSide, with a gap of 20%
    /// of the panel's screen width. A panel 300 px wide whose right edge is at 1200 puts the picker
    /// centre at 1200 + 60 + half the picker width. Vertically the picker centres on the panel and
    /// is clamped so it stays on screen.
    /// </summary>
    Vector3 CalculateColorPickerPosition()
    {
        RectTransform panelRect = ChamberPropertiesUI.GetComponent<RectTransform>();
        RectTransform pickerRect = colorSelector.GetComponent<RectTransform>();

        Canvas canvas = panelRect.GetComponentInParent<Canvas>();
        Camera cameraForCanvas = (canvas.renderMode == RenderMode.ScreenSpaceCamera) ? canvas.worldCamera : null;
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();

        // Panel screen bounds
        Rect panelScreenRect = GetScreenRect(panelRect, cameraForCanvas);

        float pickerWidth = pickerRect.rect.width;
        float pickerHeight = pickerRect.rect.height;
        float screenW = Screen.width;
        float screenH = Screen.height;

        // --- Compute horizontal offset (20% of panel width)
        float horizontalOffset = panelScreenRect.width * 0.2f;

        float xPos = (currentPanelSide == PropertiesPanelSide.Right)
            ? panelScreenRect.xMax + horizontalOffset + pickerWidth * 0.5f
            : panelScreenRect.xMin - horizontalOffset - pickerWidth * 0.5f;

        // --- Vertical: align with panel center
        float yPos = panelScreenRect.center.y;

        // Clamp vertically to screen
        yPos = Mathf.Clamp(yPos, pickerHeight * 0.5f, screenH - pickerHeight * 0.5f);

        Vector2 targetScreenPos = new Vector2(xPos, yPos);

        RectTransformUtility.ScreenPointToWorldPointInRectangle(
            canvasRect,
            targetScreenPos,
            cameraForCanvas,
            out Vector3 worldPos);

        return worldPos;
    }

    // Helper for screen rect
    static Rect GetScreenRect(RectTransform rt, Camera cam)
    {
        rt.GetWorldCorners(fourCornersTemp);
        Vector2 bl = float.MaxValue * Vector2.one, tr = float.MinValue * Vector2.one;
        for (int i = 0; i < 4; i++)
        {
            Vector2 sp = RectTransformUtility.WorldToScreenPoint(cam, fourCornersTemp[i]);
            bl = Vector2.Min(bl, sp);
            tr = Vector2.Max(tr, sp);
        }

        return Rect.MinMaxRect(bl.x, bl.y, tr.x, tr.y);
    }


    /// <summary>
    /// Clicking the panel background closes the shared text editor.
    /// </summary>
    public void onChamberPropertiesPanelClick()
    {
        app.textEditor.CloseEditor();
    }

    // --- Field selection/editing
    void referenceSelect(string value)
    {
        if (CurrentChamber == null) return;
        refEditStart = ReferenceField.text;
        showTextEditor(CurrentChamber, true);
        var ps = CurrentChamber.GetComponent<PropertiesScript>();
        if (ps != null) ps.NotifyFieldIntent(ps.RefInputField, true);
    }

    void ILSelect(string value)
    {
        if (CurrentChamber == null) return;
        ilEditStart = ILField.text;
        showTextEditor(CurrentChamber, false);
        var ps = CurrentChamber.GetComponent<PropertiesScript>();
        if (ps != null) ps.NotifyFieldIntent(ps.ILInputField, true);
    }

    // Text editor mirrors the panel's values while typing
    void onRefFieldChange(string value)
    {
        if (suppressEdit) return; // prevent double-firing during helper path
        ReferenceField.text = value;
        if (app.drainageTool.currentNode != null)
            Updatereference(value, app.drainageTool.currentNode.gameObject);
        if (CurrentChamber != null)
            showTextEditor(CurrentChamber, true);
    }

    /// <summary>
    /// Same flow as onRefFieldChange, for the IL field.
    /// </summary>
    void OnILFieldChange(string value)
    {
        if (suppressEdit) return; // prevent double-firing during helper path
        ILField.text = value;
        if (app.drainageTool.currentNode != null)
            UpdateIL(value, app.drainageTool.currentNode.gameObject);
        if (CurrentChamber != null)
            showTextEditor(CurrentChamber, false);
    }


    /// <summary>
    /// Records one undo action per finished edit, using the text captured on select as prevText. If
    /// value equals that text nothing is recorded, so typing and then deleting back to the original
    /// leaves no entry. After the commit, refEditStart becomes value, so a second end-edit with the
    /// same text adds nothing.
    /// </summary>
    void RefEndEdit(string value)
    {
        if (CurrentChamber == null) return;
        if (value == refEditStart)
            return;

        ActionManager.TextPayload payload = new ActionManager.TextPayload
        {
            objectCode = CurrentChamber.code,
            prevText = refEditStart,
            newText = value,
            fieldType = "Reference"
        };

        ActionManager.Instance.AddAction(
            "Edit Chamber Reference",
            ActionManager.ActionType.Reference,
            JsonUtility.ToJson(payload),
            "Chamber"
        );

        suppressEdit = true;
        Updatereference(value, CurrentChamber.gameObject);
        suppressEdit = false;

        refEditStart = value;
    }

    /// <summary>
    /// Same flow as RefEndEdit for IL. The entry also uses ActionType.Reference, and fieldType "IL"
    /// tells it apart.
    /// </summary>
    void ILEndEdit(string value)
    {
        if (CurrentChamber == null) return;
        if (value == ilEditStart)
            return;

        ActionManager.TextPayload payload = new ActionManager.TextPayload
        {
            objectCode = CurrentChamber.code,
            prevText = ilEditStart,
            newText = value,
            fieldType = "IL"
        };

        ActionManager.Instance.AddAction(
            "Edit Chamber IL",
            ActionManager.ActionType.Reference,
            JsonUtility.ToJson(payload),
            "Chamber"
        );

        suppressEdit = true;
        UpdateIL(value, CurrentChamber.gameObject);
        suppressEdit = false;

        ilEditStart = value;
    }


    /// <summary>
    /// Focuses the reference field 0.1 s after InitChamberProperties starts this coroutine.
    /// </summary>
    IEnumerator ActivateRefInput()
    {
        yield return new WaitForSeconds(0.1f);
        ReferenceField.ActivateInputField();
    }

    /// <summary>
    /// Commits a new reference while passing the chamber's current IL through unchanged. UpdateIL
    /// uses the same CommitExternalRefChange call with the roles swapped. The object must carry
    /// ChamberProperties.
    /// </summary>
    public void Updatereference(string newref, GameObject chamber)
    {
        if (chamber == null) return;
        var script = chamber.GetComponent<ChamberProperties>();
        script.textProperties.CommitExternalRefChange(newref, script.ILInputField.text);
    }

    public void UpdateIL(string newIL, GameObject chamber)
    {
        if (chamber == null) return;
        var script = chamber.GetComponent<ChamberProperties>();
        script.textProperties.CommitExternalRefChange(script.ReferenceInputField.text, newIL);
    }

    /// <summary>
    /// Hides the panel, deselects the node, then deletes it with DeleteChamber(true).
    /// </summary>
    public void DeleteChamber()
    {
        if (CurrentChamber == null) return;
        ishovering_Chamberproperties = false;
        ChamberPropertiesUI.SetActive(false);

        ChamberProperties node = CurrentChamber.GetComponent<ChamberProperties>();
        node.isSelected = false;
        node.Deselect();
        node.DeleteChamber(true);
    }

    /// <summary>
    /// Opens the picker beside the panel, preset to the chamber's colour, or to the container
    /// graphic's colour for an ACO-tagged node. It then sets chamberColorMode so Update streams
    /// colours onto the chamber. The drain highlight is switched off before the picker opens, and
    /// the document is marked unsaved as soon as the picker opens.
    /// </summary>
    public void ChangeChamberColor()
    {
        if (CurrentChamber == null || colorSelector == null) return;
        var script = CurrentChamber.GetComponent<ChamberProperties>();

        Vector3 pickerPos = CalculateColorPickerPosition();
        pickerPos.z = 0;

        script.SetDrainHighlight(false);

        Color prevColor = Color.black;
        if (script != null)
            prevColor = script.chamberColor;

        // ACO nodes keep their colour on the container's graphic, which is where SetColour writes
        // it.
        if (CurrentChamber.gameObject.tag == "Aco")
        {
            var acoScript = script.GetComponentInParent<AcoScript>();
            if (acoScript != null)
                prevColor = acoScript.graphic.color;
        }

        colorSelector.OpenColorPicker(pickerPos, prevColor);
        chamberColorMode = true;
        app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Applies the picker's current colour once, outside the per-frame Update path.
    /// </summary>
    public void SetChamberColour()
    {
        if (CurrentChamber == null) return;
        SetColour(CurrentChamber, colorSelector.selectedCol);
    }

    public void AddBranch()
    {
        StartCoroutine(AddBranchFromChamber());
    }

    /// <summary>
    /// Closes the panel, waits 0.1 s, then starts a branch from CurrentChamber, which closing does
    /// not clear.
    /// </summary>
    IEnumerator AddBranchFromChamber()
    {
        CloseChamberProperties();
        yield return new WaitForSeconds(0.1f);
        app.drainToolbar.InitiateBranchFromNode(CurrentChamber);
    }

    /// <summary>
    /// When the current node is ACO-tagged, the colour goes only to the container's graphic and
    /// chamberColor is left unchanged. Otherwise both the button's normal tint and chamberColor are
    /// set. Nodes without a chamberButton are ignored.
    /// </summary>
    void SetColour(ChamberProperties chamberProperties, Color color)
    {
        if (chamberProperties.chamberButton == null) return;

        if (CurrentChamber.gameObject.tag == "Aco")
        {
            var acoScript = chamberProperties.GetComponentInParent<AcoScript>();
            if (acoScript != null)
                acoScript.graphic.color = color;
            return;
        }

        var colors = chamberProperties.chamberButton.colors;
        colors.normalColor = color;

        chamberProperties.chamberButton.colors = colors;
        chamberProperties.chamberColor = color;
    }

    /// <summary>
    /// Changes only the icon and, for visible styles, hides the selection box; drainStyle is not
    /// changed here. A None node gets the show icon and any other style gets the hidden icon.
    /// </summary>
    public void ToggleHidden()
    {
        if (CurrentChamber == null) return;
        var script = CurrentChamber;

        if (script.drainStyle == DrainStyle.None)
            VisibilityIcon.sprite = ShowIcon;
        else
        {
            VisibilityIcon.sprite = HiddenIcon;
            script.selectedBox.gameObject.SetActive(false);
        }
    }

    // Chamber Style Menu

    #region Chamber Style Menu

    public void editChamberStyle()
    {
        // Opens the style panel and starts a session. prevConfig, plus prevAcoPos for ACO, is
        // snapshotted so ExitEditStyle can roll back. Run-aware recording is suppressed until the
        // session is applied or cancelled.
        stylePanel.SetActive(true);

        var chamber = CurrentChamber;
        if (chamber == null)
        {
            Debug.LogWarning("[Chamber Properties] current Chamber is null!");
            return;
        }

        if (app.textEditor != null && app.textEditor.editorPanel.activeSelf)
            app.textEditor.CloseEditor();

        chamber.HideRefs();

        // An existing baseline is kept, so a session reopened without applying keeps the earliest
        // captured state. A baseline is captured only when it is missing or empty.
        if (CurrentChamber.prevRunAwareEdit == null || string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
        {
            CurrentChamber.prevRunAwareEdit = CurrentChamber.CaptureRunAwareEditState();
        }

        // Stays set until ApplyStyleChanges, ExitEditStyle or applyStyleNextFrame clears it on
        // whichever node is current.
        CurrentChamber.suppressRunAwareEdit = true;

        prevConfig = new DrainPlan.DrainConfig
        {
            drainStyle = chamber.drainStyle,
            styleColor = chamber.chamberColor,
            styleSizeMM = chamber.chamberSize,
            sewerType = chamber.sewerType,
        };

        if (chamber.drainStyle == DrainStyle.Aco)
        {
            prevAcoPos = chamber.transform.parent.transform.position;
        }

        setupChamberStyleFields(chamber);
    }

    /// <summary>
    /// Cancels the session. If it began as ACO, SetChamberStyle(Aco, false, true) recreates the
    /// container at prevAcoPos, or returns at once if the node is still ACO, and the saved colour
    /// goes onto the node current at that point. Otherwise any ACO in between is first swapped
    /// back, and then the snapshot is applied to the node that is now current.
    /// </summary>
    public void ExitEditStyle()
    {
        stylePanel.SetActive(false);
        var chamber = CurrentChamber;
        if (chamber == null)
        {
            Debug.LogWarning("[Chamber Properties] current Chamber is null!");
            return;
        }

        if (prevConfig != null)
        {
            if (prevConfig.drainStyle == DrainStyle.Aco)
            {
                SetChamberStyle(DrainStyle.Aco, false, true);
                if (CurrentChamber != null)
                {
                    var acoScript = CurrentChamber.GetComponentInParent<AcoScript>();
                    if (acoScript != null)
                        acoScript.graphic.color = prevConfig.styleColor;
                    CurrentChamber.chamberColor = prevConfig.styleColor;
                }
            }
            else
            {
                // Cancelling out of an ACO first swaps the ACO node back for a plain one.
                if (chamber.drainStyle == DrainStyle.Aco)
                    SetChamberStyle(prevConfig.drainStyle);
                // Read again because the SetChamberStyle call above may have replaced
                // CurrentChamber.
                chamber = CurrentChamber;
                chamber.SetChamberStyle(prevConfig);
                setupChamberStyleFields(chamber);
            }

            UpdateStylePreview(prevConfig.drainStyle);
        }

        // Unless a node swap is still to be recorded next frame, the cancelled session ends here:
        // recording is back on and its baseline is dropped.
        if (!suppressStyleApplyOnClose && CurrentChamber != null)
        {
            CurrentChamber.suppressRunAwareEdit = false;
            CurrentChamber.prevRunAwareEdit = null;
        }
    }

    /// <summary>
    /// Accepts the session. It turns recording back on and, when a baseline exists, records a
    /// single "[Chamber Style Changed]" entry covering every change made since editChamberStyle. It
    /// also releases suppressStyleApplyOnClose.
    /// </summary>
    public void ApplyStyleChanges()
    {
        stylePanel.SetActive(false);

        if (CurrentChamber != null)
        {
            CurrentChamber.suppressRunAwareEdit = false;

            if (CurrentChamber.prevRunAwareEdit != null &&
                !string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
            {
                CurrentChamber.RecordRunAwareEdit("[Chamber Style Changed]");
            }

            suppressStyleApplyOnClose = false;
        }
    }

    /// <summary>
    /// Flips only the flag; no visuals or chamber style are refreshed.
    /// </summary>
    public void CycleVariantMode()
    {
        isOutlineMode = !isOutlineMode;
        Debug.Log("Switched to " + (isOutlineMode ? "Outline" : "Filled"));
    }

    /// <summary>
    /// Button names are DrainStyle names without a variant suffix, and MH_ and IC_ buttons get
    /// _Outline or _Filled from isOutlineMode. A button named "Gully" parses as it is, while an MH_
    /// button in outline mode resolves to its _Outline member. The preset is applied at its preset
    /// size, because keepSizeSame is false.
    /// </summary>
    public void onStyleClick(GameObject sender)
    {
        string baseName = sender.name;

        string suffix = (baseName.StartsWith("MH_") || baseName.StartsWith("IC_"))
            ? "_" + (isOutlineMode ? "Outline" : "Filled")
            : "";

        string styleKey = baseName + suffix;

        if (
            Enum.TryParse(styleKey, out DrainStyle style))
        {
            SetChamberStyle(style, false, false);
            selectStyle(style);
            HighlightCurrentStyle(style);
            return;
        }

        Debug.LogWarning("No DrainStyle found for " + styleKey);
    }


    /// <summary>
    /// Resets every button's outline to blue, then marks the button whose name equals the style
    /// with its variant suffix removed. The mark turns orange when the chamber's size differs from
    /// the preset by more than 0.5 mm on either axis: with a 600×600 preset, 600.3×600 stays blue
    /// and 610×600 turns orange. Presets of zero size skip the comparison.
    /// </summary>
    void HighlightCurrentStyle(DrainStyle selectedStyle)
    {
        foreach (var b in styleButtons)
        {
            var o = b.GetComponent<Outline>();
            if (o != null) o.effectColor = new Color32(41, 118, 214, 255);
        }

        string selectedBase = selectedStyle.ToString().Replace("_Filled", "").Replace("_Outline", "");

        // Check if actual size differs from preset for this style
        bool customSize = false;
        if (CurrentChamber != null)
        {
            var chamberScript = CurrentChamber.GetComponent<ChamberProperties>();
            if (chamberScript != null)
            {
                var styleConfig = app.drainToolbar.styleLibrary.GetStyle(selectedStyle);
                if (styleConfig != null && styleConfig.styleSizeMM != Vector2.zero)
                {
                    Vector2 preset = styleConfig.styleSizeMM;
                    Vector2 actual = chamberScript.chamberSize;
                    float epsilon = 0.5f;
                    if (Mathf.Abs(preset.x - actual.x) > epsilon || Mathf.Abs(preset.y - actual.y) > epsilon)
                    {
                        customSize = true;
                    }
                }
            }
        }

        // The selected button keeps an enabled outline and has its EventTrigger disabled, so hover
        // exit cannot switch that outline off. Every other button goes through SetStyleButtonState
        // with false.
        foreach (var btn in styleButtons)
        {
            bool isSelected = btn.name == selectedBase;

            var img = btn.GetComponent<Image>();
            var outline = btn.GetComponent<Outline>();
            var child = btn.transform.childCount > 0
                ? btn.transform.GetChild(0).GetComponent<Image>()
                : null;
            var trig = btn.GetComponentInChildren<EventTrigger>();

            if (isSelected)
            {
                if (outline != null)
                {
                    // Set custom orange highlight color if modified, else standard blue
                    outline.effectColor = customSize ? new Color32(255, 170, 0, 255) : new Color32(41, 118, 214, 255);
                    outline.enabled = true; // Ensure outline is always enabled when selected
                }

                btn.interactable = true;

                if (img)
                {
                    img.raycastTarget = true;
                }

                if (trig)
                {
                    trig.enabled = false; // Always disable EventTrigger when selected
                }

                if (img)
                {
                    img.color = customSize
                        ? new Color(1.0f, 0.95f, 0.85f, 1f)
                        : new Color(0.92f, 0.95f, 1f, 1f);
                }
            }
            else
            {
                SetStyleButtonState(btn, img, outline, child, trig, false);
            }
        }
    }

    /// <summary>
    /// Writes style straight to the node's drainStyle without applying a preset, then refreshes the
    /// preview, the highlight and the variant flag.
    /// </summary>
    public void selectStyle(DrainStyle style)
    {
        if (CurrentChamber == null) return;

        ChamberProperties chamberProps = CurrentChamber.GetComponent<ChamberProperties>();
        chamberProps.drainStyle = style;

        UpdateStylePreview(style);
        HighlightCurrentStyle(style);

        isOutlineMode = style.ToString().Contains("Outline");

        app.saveManager.hasUnsavedChanges = true;
    }


    /// <summary>
    /// Called from the variant buttons. UpdateVariantVisuals then repaints the buttons and, outside
    /// initialisation, applies the flipped variant.
    /// </summary>
    private void SetVariantMode(bool outline)
    {
        isOutlineMode = outline;
        UpdateVariantVisuals();
    }
    
    /// <summary>
    /// Refreshes the variant toggles and style-button sprites, then, outside initialisation,
    /// applies a flipped variant to the chamber with its size kept.
    /// </summary>
    void UpdateVariantVisuals()
    {
        // Category variant buttons
        ApplyVariantButtonStyle(MH_FilledButton, !isOutlineMode);
        ApplyVariantButtonStyle(MH_OutlineButton, isOutlineMode);

        ApplyVariantButtonStyle(IC_FilledButton, !isOutlineMode);
        ApplyVariantButtonStyle(IC_OutlineButton, isOutlineMode);

        // Style buttons
        UpdateStyleButtonVariants();

        // 🔒 Critical protection
        if (isInitializing || CurrentChamber == null)
            return;

        // For example, a chamber on an _Filled member with Outline chosen gets the same base name
        // plus _Outline. If that member exists and differs from the current style, it is applied
        // with keepSizeSame true, so a custom size survives the flip. When isOutlineMode has just
        // been derived from the current style, the key equals the current style and nothing is
        // applied.
        string baseName =
            CurrentChamber.GetComponent<ChamberProperties>().drainStyle.ToString()
                .Replace("_Filled", "")
                .Replace("_Outline", "");

        string key = baseName + (isOutlineMode ? "_Outline" : "_Filled");

        // ✅ Single safe trigger: only runs when user actually flips variant
        if (Enum.TryParse(key, out DrainStyle newStyle) && newStyle != CurrentChamber.drainStyle)
        {
            SetChamberStyle(newStyle, true);
            UpdateStylePreview(newStyle);
        }
    }




    /// <summary>
    /// A Button's ColorBlock tints targetGraphic by multiplying, so the graphic is forced to white
    /// and the normal colour becomes the colour that shows. Highlighted is ×1.05 and pressed ×0.9;
    /// the active blue's red channel, 0.16, becomes 0.144 when pressed. The label is white when
    /// active and mid grey otherwise. Null buttons are ignored.
    /// </summary>
    private void ApplyVariantButtonStyle(Button btn, bool active)
    {
        if (!btn) return;

        Color activeColor = new Color(0.16f, 0.46f, 0.84f, 1f); // Blue
        Color inactiveColor = new Color(0.925f, 0.925f, 0.925f, 1f);

        // Force Graphic.color to white to control color tint via ColorBlock multiplier
        if (btn.targetGraphic)
        {
            btn.targetGraphic.color = Color.white;
        }

        var colors = btn.colors;
        colors.normalColor = active ? activeColor : inactiveColor;
        // ColorBlock multiplies targetGraphic color by these states.
        colors.highlightedColor = colors.normalColor * 1.05f;
        colors.pressedColor = colors.normalColor * 0.9f;
        colors.selectedColor = colors.normalColor;
        btn.colors = colors;

        var label = btn.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label)
            
        {
            label.color = active ? Color.white : new Color(0.4f, 0.4f, 0.4f, 1f);
            // No opacity change (alpha stays 1)
        }
    }

    /// <summary>
    /// For each button's first child icon, removes the variant suffix from the sprite name, adds
    /// the current variant, and swaps in the sprite that chamberStyleManager returns for that
    /// DrainStyle. This works only when sprite names match enum names; icons whose names do not
    /// parse, or that have no sprite, stay as they are.
    /// </summary>
    private void UpdateStyleButtonVariants()
    {
        foreach (var btn in styleButtons)
        {
            if (!btn) continue;
            if (btn.transform.childCount == 0) continue;

            var img = btn.transform.GetChild(0).GetComponent<Image>();
            if (!img || !img.sprite) continue;

            string base_var =
                img.sprite.name.Replace("_Filled", "").Replace("_Outline", "");

            string key = base_var + "_" + (isOutlineMode ? "Outline" : "Filled");

            if (Enum.TryParse(key, out DrainStyle newStyle))
            {
                Sprite s = app.chamberStyleManager.GetSpriteForStyle(newStyle);
                if (s) img.sprite = s;
            }
        }
    }

    /// <summary>
    /// Applies a preset style to CurrentChamber. None builds a local config (black, 200×200 mm,
    /// keeping the sewer type), and any other style comes from the style library; a style missing
    /// from the library stops with a warning. There are three paths: into ACO, out of ACO, and a
    /// plain change. The first two create a replacement node, return, and finish on the next frame.
    /// </summary>
    public void SetChamberStyle(DrainStyle style, bool keepSizeSame = false, bool restoreAcoPos = false)
    {
        if (CurrentChamber == null) return;

        var chamberProps = CurrentChamber.GetComponent<ChamberProperties>();
        if (chamberProps == null)
            return;

        DrainPlan.DrainConfig config = null;

        if (style != DrainStyle.None)
        {
            config = app.drainToolbar.styleLibrary.GetStyle(style);
            if (config == null)
            {
                Debug.LogWarning($"[ChamberPropertiesManager] No style config found for {style}");
                return;
            }
        }
        else
        {
            config = new DrainPlan.DrainConfig
            {
                drainStyle = DrainStyle.None,
                styleColor = Color.black,
                styleSizeMM = new Vector2(200, 200),
                sewerType = CurrentChamber.sewerType,
            };
        }

        // The swatch takes the preset colour, and through safeDrainConfig the chamber's own colour
        // is replaced by the preset as well.
        Color colorToUse = config.styleColor;

        SetColourButton(colorToUse);

        // A copy, so the size override further down is written to it and not to the object that
        // GetStyle returned.
        DrainPlan.DrainConfig safeDrainConfig = new DrainPlan.DrainConfig
        {
            drainStyle = config.drainStyle,
            styleColor = colorToUse,
            styleSizeMM = config.styleSizeMM,
            sewerType = config.sewerType,
        };

        // ACO recreation
        if (style == DrainStyle.Aco)
        {
            // If the node is already ACO there is nothing to do. ExitEditStyle calls this
            // unconditionally when cancelling a session that stayed ACO.
            if (CurrentChamber.drainStyle == DrainStyle.Aco)
                return;

            var realConfig = app.drainToolbar.styleLibrary.GetStyle(style);

            // The new ACO node sits under a parent container, which takes the old node's rotation.
            // With restoreAcoPos, the container goes back to the position editChamberStyle saved
            // and the node is placed at the old node's world position.
            var newNode = app.drainageTool.CreateNode(
                CurrentChamber.transform.position,
                realConfig,
                false, false
            );

            GameObject parentObj = newNode.transform.parent.gameObject;
            parentObj.transform.rotation = CurrentChamber.transform.rotation;

            if (restoreAcoPos && prevAcoPos != Vector3.zero)
            {
                parentObj.transform.position = prevAcoPos;
                newNode.transform.position = CurrentChamber.transform.position;
            }

            // Code, texts and line links are copied. In each line's dots list the old node is
            // replaced by the new one at the same index, and the old node's own line becomes the
            // new node's line.
            newNode.code = CurrentChamber.code;
            newNode.ReferenceInputField.text = CurrentChamber.ReferenceInputField.text;
            newNode.ILInputField.text = CurrentChamber.ILInputField.text;
            newNode.LineControllers = new List<lineController>(CurrentChamber.LineControllers);

            foreach (var lc in CurrentChamber.LineControllers)
            {
                int idx = lc.dots.IndexOf(CurrentChamber);
                if (idx >= 0)
                {
                    lc.dots[idx] = newNode;
                    if (newNode.line == null && lc == CurrentChamber.line)
                        newNode.line = lc;
                }
            }

            // Primary baseline capture: if missing, capture fallback from current chamber state.
            if (CurrentChamber.prevRunAwareEdit == null ||
                string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
            {
                CurrentChamber.prevRunAwareEdit = CurrentChamber.CaptureRunAwareEditState();
            }

            // Ensure replacement chamber inherits baseline so run-aware information is not lost.
            newNode.prevRunAwareEdit = CurrentChamber.prevRunAwareEdit;
            // The new node shares the baseline object with the old one, and recording stays off on
            // it until applyStyleNextFrame.
            newNode.suppressRunAwareEdit = true;

            // The old node's links are cleared before DeleteChamber(false), so it no longer
            // references the lines now held by newNode.
            CurrentChamber.LineControllers.Clear();
            CurrentChamber.line = null;

            // Held true until applyStyleNextFrame, so a panel close in between neither records the
            // edit early nor drops the baseline.
            suppressStyleApplyOnClose = true;
            CurrentChamber.DeleteChamber(false);
            CurrentChamber = newNode;

            // Continue chain by deferring finalization to next frame so newNode.Start()/Awake()
            // has run.
            StartCoroutine(applyStyleNextFrame());

            return;
        }

// ACO leaving
        if (CurrentChamber.drainStyle == DrainStyle.Aco && style != DrainStyle.Aco)
        {
            // Leaving ACO creates a plain node at the same position and rotation, which inherits
            // code, texts, line links and baseline, and then destroys the whole ACO container.
            // Destroy takes effect at the end of the frame, so the old node's fields can still be
            // cleared on the lines after it.
            var realConfig = app.drainToolbar.styleLibrary.GetStyle(style);

            var newNode = app.drainageTool.CreateNode(
                CurrentChamber.transform.position,
                realConfig,
                false, false
            );
            newNode.transform.rotation = CurrentChamber.transform.rotation;

            newNode.code = CurrentChamber.code;
            newNode.ReferenceInputField.text = CurrentChamber.ReferenceInputField.text;
            newNode.ILInputField.text = CurrentChamber.ILInputField.text;
            newNode.LineControllers = new List<lineController>(CurrentChamber.LineControllers);

            // Primary baseline capture: if missing, capture fallback from current chamber state.
            if (CurrentChamber.prevRunAwareEdit == null ||
                string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
            {
                CurrentChamber.prevRunAwareEdit = CurrentChamber.CaptureRunAwareEditState();
            }

            // Ensure replacement chamber inherits baseline so run-aware information is not lost.
            newNode.prevRunAwareEdit = CurrentChamber.prevRunAwareEdit;
            newNode.suppressRunAwareEdit = true;

            foreach (var lc in CurrentChamber.LineControllers)
            {
                int idx = lc.dots.IndexOf(CurrentChamber);
                if (idx >= 0)
                {
                    lc.dots[idx] = newNode;
                    if (newNode.line == null && lc == CurrentChamber.line)
                        newNode.line = lc;
                }
            }

            suppressStyleApplyOnClose = true;
            Destroy(CurrentChamber.transform.parent.gameObject);
            CurrentChamber.LineControllers.Clear();
            CurrentChamber.line = null;
            CurrentChamber = newNode;

            // Continue chain by deferring finalization to next frame so newNode.Start()/Awake()
            // has run.
            StartCoroutine(applyStyleNextFrame());
            return;
        }

        // Non-ACO style change
        if (keepSizeSame)
        {
            // keepSizeSame carries the current size over the preset, so a 900×900 chamber switched
            // between variants stays 900×900 rather than taking the preset size.
            safeDrainConfig.styleSizeMM = CurrentChamber.chamberSize;
        }

        // On the plain path the style is applied in place and CurrentChamber stays the same node.
        chamberProps.SetChamberStyle(safeDrainConfig);

        if (CurrentChamber != null)
        {
            // For non-scalable styles that define DisplaySizemm, the size label shows that value,
            // while the numeric inputs still show the real size.
            Vector2 actualSize = CurrentChamber.chamberSize;
            Vector2 sizeOverride = Vector2.zero;
            
            // Legacy rule: only show override for non-scalable styles
            if (!DrainStyleRules.AllowsScaling(CurrentChamber.drainStyle))
            {
                var cfg = app.drainToolbar.styleLibrary.GetStyle(CurrentChamber.drainStyle);
                if (cfg != null && cfg.DisplaySizemm != Vector2.zero)
                {
                    sizeOverride = cfg.DisplaySizemm;
                }
            }
            
            UpdateSizeField(actualSize, sizeOverride);
        }

        // The icon is set to show after every plain style change, None included.
        VisibilityIcon.sprite = ShowIcon;
        app.saveManager.hasUnsavedChanges = true;

        // A plain change clears the flag, which also ends any swap flag that was left set.
        suppressStyleApplyOnClose = false;
    }

    private System.Collections.IEnumerator applyStyleNextFrame()
    {
        // Waits one frame, then, on the node that replaced the old one, turns recording back on,
        // records the style change against the inherited baseline, and releases
        // suppressStyleApplyOnClose.
        yield return null;

        if (CurrentChamber == null)
            yield break;

        CurrentChamber.suppressRunAwareEdit = false;

        if (CurrentChamber.prevRunAwareEdit != null &&
            !string.IsNullOrEmpty(CurrentChamber.prevRunAwareEdit.oldDotJson))
        {
            CurrentChamber.RecordRunAwareEdit("[Chamber Style Changed]");
        }

        suppressStyleApplyOnClose = false;
    }

    /// <summary>
    /// Indices 0 to 4 map to manhole, inspection chamber, features, tanks and utility. Any other
    /// index switches no category but still closes the dropdown.
    /// </summary>
    public void OnCategorySelected(int index)
    {
        switch (index)
        {
            case 0:
                SetActiveCategory(0, ManholeStyleOptions);
                break;
            case 1:
                SetActiveCategory(1, InspectionChamberStyleOptions);
                break;
            case 2:
                SetActiveCategory(2, FeaturesStyleOptions);
                break;
            case 3:
                SetActiveCategory(3, TanksStyleOptions);
                break;
            case 4:
                SetActiveCategory(4, UtilityStyleOptions);
                break;
        }

        if (CategoryDropdown != null)
            CategoryDropdown.isOn = false;
    }



    public void SetCategoryFromCurrentStyle(DrainStyle style)
    {
        // Checks the MH_ and IC_ prefixes first, then the explicit feature and tank lists.
        // Anything else, None included, shows the utility category, labelled Misc.
        string styleName = style.ToString();

        // Turn off all style panels first
        ManholeStyleOptions.SetActive(false);
        InspectionChamberStyleOptions.SetActive(false);
        FeaturesStyleOptions.SetActive(false);
        TanksStyleOptions.SetActive(false);
        UtilityStyleOptions.SetActive(false);

        // Turn off all indicators
        foreach (var obj in categoryIndicators)
            obj.SetActive(false);

        if (styleName.StartsWith("MH_"))
        {
            SetActiveCategory(0, ManholeStyleOptions);
            return;
        }

        if (styleName.StartsWith("IC_"))
        {
            SetActiveCategory(1, InspectionChamberStyleOptions);
            return;
        }

        if (IsFeatureStyle(style))
        {
            SetActiveCategory(2, FeaturesStyleOptions);
            return;
        }

        if (IsTankStyle(style))
        {
            SetActiveCategory(3, TanksStyleOptions);
            return;
        }

        // default utility
        SetActiveCategory(4, UtilityStyleOptions);
    }

    /// <summary>
    /// Shows only target, and the indicator at index if the list is that long, then sets the
    /// dropdown label.
    /// </summary>
    private void SetActiveCategory(int index, GameObject target)
    {
        ManholeStyleOptions.SetActive(false);
        InspectionChamberStyleOptions.SetActive(false);
        FeaturesStyleOptions.SetActive(false);
        TanksStyleOptions.SetActive(false);
        UtilityStyleOptions.SetActive(false);

        foreach (var obj in categoryIndicators)
            obj.SetActive(false);

        target.SetActive(true);

        if (index < categoryIndicators.Count)
            categoryIndicators[index].SetActive(true);

        // Update dropdown label
        if (CategoryLabel != null)
        {
            CategoryLabel.text = index switch
            {
                0 => "Manholes",
                1 => "Inspection Chambers",
                2 => "Features",
                3 => "Tanks",
                _ => "Misc"
            };
        }

        // Only the manhole and inspection-chamber rows have variant toggles, so only they are
        // repainted.
        if (index == 0)
        {
            ApplyVariantButtonStyle(MH_FilledButton, !isOutlineMode);
            ApplyVariantButtonStyle(MH_OutlineButton, isOutlineMode);
            return;
        }

        if (index == 1)
        {
            ApplyVariantButtonStyle(IC_FilledButton, !isOutlineMode);
            ApplyVariantButtonStyle(IC_OutlineButton, isOutlineMode);
            return;
        }
    }


    /// <summary>
    /// ACO is counted among the features.
    /// </summary>
    bool IsFeatureStyle(DrainPlan.DrainStyle s)
    {
        return s == DrainPlan.DrainStyle.Gully ||
               s == DrainPlan.DrainStyle.RWP ||
               s == DrainPlan.DrainStyle.SVP ||
               s == DrainPlan.DrainStyle.SinkGully ||
               s == DrainPlan.DrainStyle.SK ||
               s == DrainPlan.DrainStyle.WC ||
               s == DrainPlan.DrainStyle.Outfall ||
               s == DrainPlan.DrainStyle.Aco ||
               s == DrainPlan.DrainStyle.RoddingEye ||
               s == DrainPlan.DrainStyle.HydroBrake ||
               s == DrainPlan.DrainStyle.Interceptor;
    }

    bool IsTankStyle(DrainPlan.DrainStyle s)
    {
        return s == DrainPlan.DrainStyle.SepticTank ||
               s == DrainPlan.DrainStyle.Soakaway;
    }

    #endregion


    #region Chamber Size

    /// <summary>
    /// currentChamberSize always takes the real size. The label may show the display override,
    /// while the inputs always show the real size rounded to whole mm. For example, 1199.6×600 with
    /// no override gives the label "1.2 m × 600 mm" and the inputs "1200mm" and "600mm".
    /// </summary>
    private void UpdateSizeField(Vector2 actualSizeMM, Vector2 displayOverrideMM = default)
    {
        // --- Helper function for smart format ---
        string FormatDimension(float mm)
        {
            if (mm >= 10000)
            {
                // e.g. 25000 → "25 m"
                return $"{mm / 1000f:F0} m";
            }
            else if (mm >= 1000)
            {
                // e.g. 2100 → "2.1 m"
                return $"{mm / 1000f:F1} m";
            }
            else
            {
                // e.g. 600 → "600 mm"
                return $"{mm:F0} mm";
            }
        }

        currentChamberSize = actualSizeMM; // Keep original size math untouched

        // Use the override for display if provided and valid, otherwise use the actual size
        Vector2 displaySize = displayOverrideMM != Vector2.zero ? displayOverrideMM : actualSizeMM;

        // --- Update size label ---
        if (SizeField != null)
        {
            SizeField.text = FormatDimension(displaySize.x) + " × " + FormatDimension(displaySize.y);
        }

        // --- Update numeric input fields (use exact value internally as integers) ---
        if (lengthInput != null)
        {
            int displayLength = Mathf.RoundToInt(actualSizeMM.x);
            lengthInput.text = $"{displayLength}mm";
        }

        if (widthInput != null)
        {
            int displayWidth = Mathf.RoundToInt(actualSizeMM.y);
            widthInput.text = $"{displayWidth}mm";
        }

        // The size button is widened to the label's preferred width plus 10, and it is clickable
        // only for styles that allow scaling.
        if (SizeField != null && sizeFieldInputBtn != null)
        {
            SizeField.ForceMeshUpdate();

            float textWidth = SizeField.preferredWidth;
            float padding = 10f;

            Vector2 size = sizeFieldInputBtn.sizeDelta;
            size.x = textWidth + padding;
            sizeFieldInputBtn.sizeDelta = size;

            // Enable/disable depending on stable style list
            if (CurrentChamber != null)
            {
                bool scalable = DrainPlan.DrainStyleRules.AllowsScaling(CurrentChamber.drainStyle);

                var btn = sizeFieldInputBtn.GetComponent<Button>();
                if (btn != null)
                    btn.interactable = scalable;
            }
        }
    }

    /// <summary>
    /// Reads both inputs as millimetres. The regex keeps only digits, '.' and ',', so "600mm" and
    /// "600 mm" both give 600, and any unit typed is dropped. For non-scalable styles the panel
    /// closes and nothing is applied. A side that is empty, zero or not a number keeps its value
    /// from currentChamberSize.
    /// </summary>
    public void SetChamberSize()
    {
        if (lengthInput == null && widthInput == null)
            return;

        if (CurrentChamber == null)
            return;

        if (sizeFieldPanel != null && sizeFieldPanel.activeSelf)
            sizeFieldPanel.SetActive(false);

        // Ignore size edits for non-scalable types (like Sink)
        if (!DrainPlan.DrainStyleRules.AllowsScaling(CurrentChamber.drainStyle))
            return;

        // Parse input (mm only); an empty or zero entry keeps that side's size
        string lengthRaw = Regex.Replace(lengthInput.text, @"[^\d.,]", "");
        string widthRaw = Regex.Replace(widthInput.text, @"[^\d.,]", "");

        float lengthMM = float.TryParse(lengthRaw, out float l) && l > 0 ? l : currentChamberSize.x;
        float widthMM = float.TryParse(widthRaw, out float w) && w > 0 ? w : currentChamberSize.y;

        Vector2 newSize = new Vector2(lengthMM, widthMM);

        currentChamberSize = newSize;

        // Apply actual size to the chamber
        if (CurrentChamber != null)
        {
            var chamberScript = CurrentChamber.GetComponent<ChamberProperties>();
            if (chamberScript != null)
            {
                chamberScript.ApplyChamberSize(newSize);
            }
        }

        UpdateSizeField(newSize);

        // Run again so the selected style button turns orange when the new size moves away from
        // the preset.
        HighlightCurrentStyle(CurrentChamber.drainStyle);
    }


    #endregion


    #region Start Connections

    /// <summary>
    /// Enters connections mode for CurrentChamber; ACO nodes are refused. It clears the previous
    /// session, saves the zoom, focuses and zooms onto the chamber with the minimum zoom lowered to
    /// 5, switches the selection mode, disables zoom input and the slider, and makes the chamber
    /// unclickable. It then builds the labels through setupConnectionsTab, and
    /// exitEditConnectionMode reverses each of these steps.
    /// </summary>
    public void onEditConnections()
    {
        if (CurrentChamber == null)
        {
            Debug.LogWarning("[Chamber properties] No active chamber!");
            return;
        }

        if (CurrentChamber.drainStyle == DrainStyle.Aco)
        {
            app.prompt.SendPrompt("Connections cannot be edited for ACO drains.");
            return;
        }

        foreach (var labelObj in activeConnectionLabels)
            Destroy(labelObj);
        activeConnectionLabels.Clear();

        // --- CLEAR PREVIOUS DATA ---
        prevChamberColors.Clear();
        chambersWithin.Clear();
        activeConnectionLabels.Clear();

        var target = CurrentChamber;

        // Saved before FocusOn and setZoomToTarget change the zoom.
        prevZoom = app.panScript.CurrentZoom;
        prevMinZoom = app.panScript.minZoom;
        app.panScript.FocusOn(target.gameObject);
        app.panScript.minZoom = 5f;

        setZoomToTarget(target);

        isEdittingConnections = true;
        app.interfaceManager.EnterEditMode("Editing Node Connections");
        app.selectionManager.currentMode = SelectionManager.Mode.editConnections;

        app.panScript.allowZoom = false;
        app.zoomSlider.Zoomslider.gameObject.SetActive(false);

        app.prompt.SendPrompt("Edit the positions of all nodes within this chamber...");

        target.HideRefs();
        target.SetDrainHighlight(true);
        target.chamberButton.interactable = false;
        target.selectedBox?.gameObject?.SetActive(false);

        // Disable ACO click targets during Edit Connections mode
        if (target.VisualGraphic != null)
        {
            if (target.ChamberImage != null)
                target.ChamberImage.raycastTarget = false;

            if (target.shapeRenderer != null)
            {
                target.shapeRenderer.raycastTarget = false;
                target.shapeRenderer.ClickInsideFill = false;
            }
        }

        setupConnectionsTab(target);
    }

    /// <summary>
    /// Leaves connections mode. It restores the zoom (a saved 0 becomes 25 and 1000), the selection
    /// mode, and the chamber's interactivity and click targets. Inner nodes get their saved
    /// highlight colour back, and those of style None also have their trigger and image switched
    /// off again, returning them to hidden.
    /// </summary>
    public void exitEditConnectionMode()
    {
        // UI + UX reset
        connectionsPanel.SetActive(false);
        app.interfaceManager.ExitEditMode();

        app.panScript.minZoom = prevMinZoom == 0 ? 25f : prevMinZoom;
        app.panScript.SetZoom(prevZoom == 0 ? 1000f : prevZoom);
        app.panScript.allowZoom = true;
        app.zoomSlider.Zoomslider.gameObject.SetActive(true);

        app.selectionManager.currentMode = SelectionManager.Mode.Select;
        isEdittingConnections = false;

        // Restore ChamberProperties interactivity (always reset placeholder visuals)
        if (CurrentChamber)
        {
            CurrentChamber.SetDrainHighlight(false);
            CurrentChamber.chamberButton.interactable = true;

            // --- RESTORE ACO CLICK TARGETS ---
            if (CurrentChamber.VisualGraphic != null)
            {
                if (CurrentChamber.ChamberImage != null)
                    CurrentChamber.ChamberImage.raycastTarget = true;

                if (CurrentChamber.shapeRenderer != null)
                {
                    CurrentChamber.shapeRenderer.raycastTarget = true;
                    CurrentChamber.shapeRenderer.ClickInsideFill = true;
                }
            }

            // The node component is left disabled after leaving, whatever setupConnectionsTab set
            // it to.
            CurrentChamber.node.enabled = false;
        }

        // Restore all chamber highlight & visuals
        foreach (var chamberPair in prevChamberColors)
        {
            var chamber = chamberPair.Key;
            var prevColor = chamberPair.Value;

            if (chamber == null) continue;

            // Restore its original color
            if (chamber != null)
            {
                chamber.ChamberSelectedColor = prevColor;
                chamber.SetDrainHighlight(false);

                if (chamber.drainStyle == DrainStyle.None)
                {
                    chamber.SetDrainHighlight(false);
                    var trigger = chamber.eventTrigger;
                    if (trigger != null)
                        trigger.enabled = false;
                    if (chamber.VisualGraphic != null)
                    {
                        if (chamber.ChamberImage != null)
                        {
                            chamber.ChamberImage.raycastTarget = false;
                            chamber.ChamberImage.enabled = false;
                        }
                    }
                }
            }
        }

        // Destroy UI labels and clear tracking lists
        foreach (var label in activeConnectionLabels)
            Destroy(label);

        activeConnectionLabels.Clear();
        prevChamberColors.Clear();
        chambersWithin.Clear();
    }


    /// <summary>
    /// Opens the panel next to the chamber on the connections tab and gathers the nodes inside it.
    /// Soakaway and septic tank chambers keep their node component disabled and get no "Main"
    /// label. Inner nodes whose style is not None are skipped entirely.
    /// </summary>
    private void setupConnectionsTab(ChamberProperties target)
    {
        if (!target) return;

        ChamberPropertiesUI.SetActive(true);

        PositionConnectionPanel(target);

        connectionsPanel.SetActive(true);

        // --- FIND CHAMBERS CONTAINED INSIDE ---
        chambersWithin = GetChambersWithinArea(target);

        // Define some distinct colors for lines
        Color[] lineColors =
        {
            new Color(0.95f, 0.3f, 0.3f), // red
            new Color(1.0f, 0.65f, 0.2f), // orange
            new Color(0.2f, 0.8f, 0.4f), // green
            new Color(1.0f, 1.0f, 0.3f), // yellow
            new Color(0.9f, 0.2f, 0.9f), // purple
            new Color(1.0f, 0.5f, 0.5f) // pink/red (within same family)
        };

// ---- Disable node component for specific styles ----
        bool enableNodeComponent = true;

        switch (target.drainStyle)
        {
            case DrainPlan.DrainStyle.Soakaway:
            case DrainPlan.DrainStyle.SepticTank:
                enableNodeComponent = false;
                break;
        }

        target.node.enabled = enableNodeComponent;
// -------------------------------------------------------

        if (connectionLabelPrefab && mainConnectionParent & enableNodeComponent)
        {
            var mainLabelObj = Instantiate(connectionLabelPrefab, mainConnectionParent);
            var mainLabelScript = mainLabelObj.GetComponent<ConnectionLabel>();
            mainLabelScript.deleteButton.gameObject.SetActive(false);
            // The chamber's own label has a zero offset, and its delete button is hidden.
            mainLabelScript?.Initialize(target.ChamberSelectedColor, "Main", Vector2.zero, target.code);
            activeConnectionLabels.Add(mainLabelObj);
        }

        int colorIndex = 0;

        foreach (var chamber in chambersWithin)
        {
            if (chamber == null) continue;
            if (chamber.drainStyle != DrainStyle.None) continue;

            // The old colour is saved before it is overwritten. Colours cycle through the six
            // entries, so the seventh node gets red again.
            prevChamberColors[chamber] = chamber.ChamberSelectedColor;
            Color assignedColor = lineColors[(colorIndex++) % lineColors.Length];
            chamber.ChamberSelectedColor = assignedColor;

            chamber.gameObject.SetActive(true);
            chamber.SetDrainHighlight(true);

            var trigger = chamber.eventTrigger;
            if (trigger != null)
                trigger.enabled = true;

            // Re-enable ACO click targets
            if (chamber.VisualGraphic != null && chamber.ChamberImage != null)
            {
                chamber.ChamberImage.raycastTarget = true;
                chamber.ChamberImage.enabled = true;
            }

            // Instantiate connection label if we have a prefab and parent
            if (connectionLabelPrefab && mainConnectionParent)
            {
                var labelObj = Instantiate(connectionLabelPrefab, mainConnectionParent);
                var labelScript = labelObj.GetComponent<ConnectionLabel>();
                if (labelScript)
                {
                    // Compute relative position for percentages
                    Vector2 relative =
                        (chamber.transform.position - target.transform.position);

                    float canvasWidth = 14.40f; // adjust if your canvas width is different
                    // Offset from the chamber as a percentage of 14.40 world units: an offset of
                    // (0.72, −1.44) gives (5, −10).
                    Vector2 relativePercentage = (relative / canvasWidth) * 100f;

                    // Pass color, name, relative position, and code
                    labelScript.Initialize(chamber.ChamberSelectedColor, chamber.name, relativePercentage,
                        chamber.code);
                }

                activeConnectionLabels.Add(labelObj);
            }
        }
    }


    /// <summary>
    /// Checks all drain nodes and returns those that lie inside the center chamber's bounds.
    /// </summary>
    public List<ChamberProperties> GetChambersWithinArea(ChamberProperties target)
    {
        // A null target returns null; the other early exit returns an empty list. The chamber
        // itself is excluded.
        if (target == null)
            return null;

        List<ChamberProperties> withinChambers = new List<ChamberProperties>();

        if (!target || app?.drainageTool == null)
            return withinChambers;

        RectTransform centerRT = target.GetComponent<RectTransform>();
        Vector3[] worldCorners = new Vector3[4];
        centerRT.GetWorldCorners(worldCorners);

        // Expand polygon corners slightly outward
        Vector3 center = (worldCorners[0] + worldCorners[2]) * 0.5f;
        // Each corner is pushed 0.05 world units outward along its diagonal from the centre, so
        // nodes lying on the edge count as inside.
        for (int i = 0; i < 4; i++)
            worldCorners[i] += (worldCorners[i] - center).normalized * 0.05f;


        // Only direct children of dotparent are checked, and each is tested at its pivot position.
        foreach (Transform t in app.drainageTool.dotparent.transform)
        {
            if (!t) continue;
            if (t.gameObject == target.gameObject) continue;

            var nodeScript = t.GetComponent<ChamberProperties>();
            if (!nodeScript) continue;

            var pos = t.position;

            if (IsPointInPolygon(pos, worldCorners))
                withinChambers.Add(nodeScript);
        }

        return withinChambers;
    }

    /// <summary>
    /// Even-odd ray cast towards +x, ignoring z: it counts edges that cross p's height to the right
    /// of p. For a square spanning 0 to 2 on both axes with p at (1,1), only the right edge counts,
    /// giving 1, which means inside. The half-open comparison skips horizontal edges and counts a
    /// vertex at p's height once.
    /// </summary>
    private bool IsPointInPolygon(Vector2 p, Vector3[] poly)
    {
        int count = 0;
        for (int i = 0; i < poly.Length; i++)
        {
            Vector3 a = poly[i];
            Vector3 b = poly[(i + 1) % poly.Length];

            // Ray-casting
            if ((a.y > p.y) != (b.y > p.y))
            {
                // The x where the edge crosses the horizontal line through p. b.y − a.y is nonzero
                // here because the endpoints lie on opposite sides of p.y.
                float intersectX = (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x;
                if (p.x < intersectX)
                    count++;
            }
        }

        return (count % 2 == 1); // odd = inside
    }

    /// <summary>
    /// Moves the first live label whose code matches. The Unity null check skips labels that have
    /// already been destroyed.
    /// </summary>
    public void UpdateConnectionLabelPosition(string chamberCode, Vector2 newRelativePos)
    {
        foreach (var labelObj in activeConnectionLabels)
        {
            if (!labelObj) continue;
            var labelScript = labelObj.GetComponent<ConnectionLabel>();
            if (labelScript != null && labelScript.chamberCode == chamberCode)
            {
                labelScript.UpdatePosition(newRelativePos);
                break;
            }
        }
    }

    /// <summary>
    /// Shows the delete confirmation with the label's name, or "Unkown" when the name is empty,
    /// stores the code, and makes the node's button flash.
    /// </summary>
    public void deleteConnectionCheck(ConnectionLabel connectionLabelScript)
    {
        string name = connectionLabelScript.nameText.text;

        if (string.IsNullOrEmpty(name))
            name = "Unkown";

        deleteConnectionCheckUI.SetActive(true);
        connectionNameLabel.text = name;

        deleteCode = connectionLabelScript.chamberCode;

        var chamberToFlash = app.actionManager.FindChamberByCode(deleteCode);
        if (chamberToFlash != null && chamberToFlash.chamberButton != null)
        {
            StartFlash(chamberToFlash.chamberButton);
        }
    }

    public void cancelDeleteConnection()
    {
        deleteConnectionCheckUI.SetActive(false);
        StopFlash(); // restore full alpha
    }

    /// <summary>
    /// Deletes the node found by the stored code, stops the flash, and destroys every label child
    /// with that code, walking backwards so removal does not shift the indices still to visit.
    /// Destroyed labels stay listed in activeConnectionLabels.
    /// </summary>
    public void deleteConnectionPoint()
    {
        deleteConnectionCheckUI.SetActive(false);

        // deleteCode is read again in the label loop below, so it must only be cleared at the end.
        string codeToDelete = deleteCode; // save before clearing

        var chamberToDelete = app.actionManager.FindChamberByCode(codeToDelete);
        if (chamberToDelete != null)
        {
            chamberToDelete.DeleteChamber();
        }

        StopFlash(); // stop animation

        for (int i = mainConnectionParent.childCount - 1; i >= 0; i--)
        {
            Transform child = mainConnectionParent.GetChild(i);
            var label = child.GetComponent<ConnectionLabel>();
            if (label != null && label.chamberCode == deleteCode)
            {
                Destroy(child.gameObject);
            }
        }

        deleteCode = null;
    }

    /// <summary>
    /// Starts a new branch from the node that the label's code refers to; unknown codes are
    /// ignored.
    /// </summary>
    public void startNewLineFromConnection(ConnectionLabel connectionLabelScript)
    {
        var chamber = app.actionManager.FindChamberByCode(connectionLabelScript.chamberCode);
        if (chamber != null)
            app.drainToolbar.InitiateBranchFromNode(chamber);
    }

    /// <summary>
    /// Chamber extents are in world units, and screen quantities are divided by screen height. On a
    /// 1920×1080 screen with a 400-wide panel, the visible width is 1.778 − 0.370 = 1.407. A
    /// chamber half-width of 2 then gives 1.42, and a half-height of 2 gives 2.5 after the 25%
    /// margin. The larger value, 2.5, times 1.85 gives 4.625, which is passed to SetZoom before
    /// focusing.
    /// </summary>
    void setZoomToTarget(ChamberProperties chamber)
    {
        if (!chamber || !Camera.main)
            return;

        Camera mainCam = Camera.main;
        RectTransform chamberRect = chamber.GetComponent<RectTransform>();
        if (!chamberRect)
            return;

        // --- Get chamber world corners ---
        Vector3 chamberBL = chamberRect.TransformPoint(new Vector3(-chamberRect.rect.width / 2f,
            chamberRect.rect.height / 2f, 0));
        Vector3 chamberTR = chamberRect.TransformPoint(new Vector3(chamberRect.rect.width / 2f,
            -chamberRect.rect.height / 2f, 0));

        // --- Chamber extents in world space ---
        float chamberWidth = Mathf.Abs(chamberTR.x - chamberBL.x);
        float chamberHeight = Mathf.Abs(chamberTR.y - chamberBL.y);
        float chamberHalfW = chamberWidth / 2f;
        float chamberHalfH = chamberHeight / 2f;

        // --- Screen + Panel dimensions ---
        float screenW = Screen.width;
        float screenH = Screen.height;
        float mapAreaW = screenW / screenH;
        float panelScreenW = ChamberPropertiesUI.GetComponent<RectTransform>().rect.width / screenH;

        // Margin around chamber (25%)
        float safeBuffer = chamberHalfH * 1.25f;

        // --- Compute zoom needed for WIDTH ---
        float visibleWidthAvailable = mapAreaW - panelScreenW;
        if (visibleWidthAvailable < 0.05f) visibleWidthAvailable = 0.05f; // avoid div zero/negative

        float zoomForWidth = chamberHalfW / visibleWidthAvailable;
        float zoomForHeight = safeBuffer;

        // --- Use larger zoom to ensure the chamber fits both axes ---
        float requiredZoom = Mathf.Max(zoomForHeight, zoomForWidth);

        requiredZoom *= 1.85f;

// Fit chamber bounds to visible map area
        app.panScript.SetZoom(requiredZoom);


        app.panScript.FocusOn(chamber.gameObject);
    }


    /// <summary>
    /// Centres the panel in the gap to the right of the chamber's right edge, treating the gap as
    /// at least the panel width plus 40. With a 1920 px screen and the edge at 1000, the gap is 920
    /// and x is 1460. With the edge at 1700, the gap becomes 440, x is 1920, and the clamp pulls it
    /// to 1680. The resulting screen coordinates are written to transform.position.
    /// </summary>
    void PositionConnectionPanel(ChamberProperties target)
    {
        if (!target || !Camera.main)
            return;

        RectTransform panelRect = ChamberPropertiesUI.GetComponent<RectTransform>();
        RectTransform chamberRect = target.GetComponent<RectTransform>();

        float screenW = Screen.width;
        float screenH = Screen.height;

        float panelWidth = panelRect.rect.width;
        float panelHeight = panelRect.rect.height;
        float panelPadding = 40f;

        // --- Get chamber RIGHT EDGE in world space ---
        Vector3 chamberRightCenter = chamberRect.TransformPoint(new Vector3(
            chamberRect.rect.width * 0.5f, // full half-width to right edge
            0f,
            0f));

        // --- Project to screen space ---
        Vector3 screenPos = Camera.main.WorldToScreenPoint(chamberRightCenter);

        // --- Compute available space between chamberRight and rightScreenEdge ---
        float rightGap = screenW - screenPos.x;

        // Panel is exactly "the gap" wide
        if (rightGap < panelWidth + panelPadding)
        {
            // If not enough space, use panel width plus padding
            rightGap = panelWidth + panelPadding;
        }

        // --- Compute exact X position (center of panel) ---
        float panelX = screenPos.x + (rightGap * 0.5f);

        // Clamp in case the chamber is hugging the right edge
        panelX = Mathf.Clamp(panelX, panelWidth * 0.5f + panelPadding, screenW - panelWidth * 0.5f - panelPadding);

        // --- Vertical: align panel to chamber center ---
        float chamberScreenY = Camera.main.WorldToScreenPoint(target.transform.position).y;
        float panelY = Mathf.Clamp(chamberScreenY, panelHeight * 0.5f + panelPadding,
            screenH - panelHeight * 0.5f - panelPadding);

        // --- Apply final panel position ---
        ChamberPropertiesUI.transform.position = new Vector3(panelX, panelY, 0f);
    }

    #endregion

    /// <summary>
    /// Resets the chamber to black in its button tint, the swatch and chamberColor. An ACO
    /// container's graphic is not touched.
    /// </summary>
    public void SetDefaultChamberCol()
    {
        if (CurrentChamber == null)
            return;

        var chamber = CurrentChamber.GetComponent<ChamberProperties>();
        var button = chamber.chamberButton;

        var colors = button.colors;
        Color blackDefault = new Color(0f, 0f, 0f, 1f);
        colors.normalColor = blackDefault;
        button.colors = colors;

        // Force visual refresh immediately
        button.gameObject.SetActive(false);
        button.gameObject.SetActive(true);

        SetColourButton(blackDefault);
        chamber.chamberColor = blackDefault;
    }

    /// <summary>
    /// The swatch Image shows col directly, so the normal tint is white, which leaves it unchanged,
    /// and highlight only fades it to 0.4 alpha. The swatch is disabled for Toilet and Sink. Every
    /// call marks the document unsaved, including calls from InitChamberProperties and the
    /// per-frame calls from Update while the picker is open.
    /// </summary>
    void SetColourButton(Color col)
    {
        ChamberColorButton.interactable = true;
        ChamberColorButton.GetComponent<Image>().color = col;
        var colors = ChamberColorButton.colors;
        colors.normalColor = Color.white;

        Color stateColor = Color.white;
        stateColor.a = 0.4f;
        colors.highlightedColor = stateColor;
        stateColor.a = 1f;

        colors.pressedColor = colors.disabledColor = stateColor;
        colors.selectedColor = stateColor;
        ChamberColorButton.colors = colors;

        if (CurrentChamber != null)
        {
            if (CurrentChamber.drainStyle == DrainStyle.Toilet || CurrentChamber.drainStyle == DrainStyle.Sink)
            {
                ChamberColorButton.interactable = false;
            }
        }

        app.saveManager.hasUnsavedChanges = true;
    }

    /// <summary>
    /// Opens the shared text editor bound to the chamber's reference or IL field, centred on the
    /// panel and a tenth of the panel's height above its top edge, so a 500 px tall panel puts it
    /// 50 px above. The chamber's refs are then shown.
    /// </summary>
    void showTextEditor(ChamberProperties chamber, bool isRef)
    {
        // pick the correct field to drive the editor preview
        TMP_InputField sourceField = isRef ? chamber.ReferenceInputField : chamber.ILInputField;

        // open the editor directly above the chamber panel
        RectTransform rect = sourceField.GetComponent<RectTransform>();

        RectTransform panelRect = ChamberPropertiesUI.GetComponent<RectTransform>();
        Canvas canvas = panelRect.GetComponentInParent<Canvas>();
        if (!canvas) return;

        Camera cameraForCanvas = (canvas.renderMode == RenderMode.ScreenSpaceCamera) ? canvas.worldCamera : null;
        RectTransform canvasRect = canvas.GetComponent<RectTransform>();

        panelRect.GetWorldCorners(WorldToUIPositioner.Corners);

        Vector2 bl = RectTransformUtility.WorldToScreenPoint(cameraForCanvas, WorldToUIPositioner.Corners[0]);
        Vector2 tr = RectTransformUtility.WorldToScreenPoint(cameraForCanvas, WorldToUIPositioner.Corners[2]);
        Vector2 tl = RectTransformUtility.WorldToScreenPoint(cameraForCanvas, WorldToUIPositioner.Corners[1]);

        float panelCenterXScreen = (bl.x + tr.x) * 0.5f;
        float panelTopYScreen = tl.y;
        float panelHeightScreen = Mathf.Abs(tr.y - bl.y);
        float offset = panelHeightScreen * 0.1f;

        Vector2 screenPos = new Vector2(panelCenterXScreen, panelTopYScreen + offset);
        RectTransformUtility.ScreenPointToWorldPointInRectangle(canvasRect, screenPos, cameraForCanvas, out var worldPos);

        app.textEditor.SendInputField(sourceField, rect, null, (Vector2)worldPos);
        
        if (CurrentChamber != null) CurrentChamber.ShowRefs();
    }


    /// <summary>
    /// active true makes the button non-interactable with its outline on, and false does the
    /// opposite. The child icon takes the outline colour when active; when inactive it is black for
    /// MH_ and IC_ buttons and unchanged for others. This class only calls it with false.
    /// </summary>
    void SetStyleButtonState(Button btn, Image img, Outline o, Image child, EventTrigger t, bool active)
    {
        btn.interactable = !active;
        if (img) img.raycastTarget = !active;
        if (t) t.enabled = !active;
        if (o) o.enabled = active;

        if (child)
        {
            bool isMHorIC = btn.name.StartsWith("MH_") || btn.name.StartsWith("IC_");

            child.color = active && o
                ? o.effectColor
                : isMHorIC
                    ? Color.black
                    : child.color;
        }

        if (img)
            img.color = active
                ? new Color(0.92f, 0.95f, 1f, 1f) // soft tint for active state
                : Color.white; // normal state
    }

    /// <summary>
    /// Underscores in the button name become spaces in the panel title, and the outline is shown
    /// while the pointer is over the button.
    /// </summary>
    void onStyleOptionHover(GameObject self)
    {
        if (self == null)
            return;

        string nameToShow = self.gameObject.name;

        nameToShow = nameToShow.Replace("_", " ");

        panelTitle.text = nameToShow;

        var o = self.GetComponent<Outline>();
        if (o != null)
            o.enabled = true;
    }

    /// <summary>
    /// The title is reset before the null check. The outline stays on only when the button
    /// resolves, with the variant suffix for MH_ and IC_, to the chamber's current style.
    /// </summary>
    void onStyleOptionHoverExit(GameObject self)
    {
        panelTitle.text = "Edit Style";

        if (self == null)
            return;

        var o = self.GetComponent<Outline>();
        if (o == null)
            return;

        string name = self.name;
        string styleKey = name.StartsWith("MH_") || name.StartsWith("IC_")
            ? name + "_" + (isOutlineMode ? "Outline" : "Filled")
            : name;

        bool selected = false;

        if (CurrentChamber != null && Enum.TryParse<DrainStyle>(styleKey, out var style))
        {
            selected = CurrentChamber.drainStyle == style;
        }

        o.enabled = selected;
    }

    /// <summary>
    /// The order matters. isOutlineMode is derived from the style before UpdateVariantVisuals, so
    /// the toggles show the chamber's own variant and the flip check finds nothing to apply. After
    /// that come the category, the size field with its display override, and the sewer type.
    /// </summary>
    void setupChamberStyleFields(ChamberProperties chamber)
    {
        UpdateStylePreview(chamber.drainStyle);
        HighlightCurrentStyle(chamber.drainStyle);

        isOutlineMode = chamber.drainStyle.ToString().Contains("Outline");
        UpdateVariantVisuals();

        SetCategoryFromCurrentStyle(chamber.drainStyle);

        if (chamber != null)
        {
            Vector2 actualSize = chamber.chamberSize;
            Vector2 sizeOverride = Vector2.zero;
            
            // Legacy rule: only show override for non-scalable styles
            if (!DrainPlan.DrainStyleRules.AllowsScaling(chamber.drainStyle))
            {
                var cfg = app.drainToolbar.styleLibrary.GetStyle(chamber.drainStyle);
                if (cfg != null && cfg.DisplaySizemm != Vector2.zero)
                {
                    sizeOverride = cfg.DisplaySizemm;
                }
            }
            
            UpdateSizeField(actualSize, sizeOverride);
        }

        SetUpSewerTypeDropDown();
    }


    private void SetUpSewerTypeDropDown()
    {
        if (CurrentChamber == null) return;
        UpdateSewerTypeLabelAndOutline();
    }

    /// <summary>
    /// Auto has no outline. Any other type is outlined in the line colour configured for it, or in
    /// white when no config exists.
    /// </summary>
    private void UpdateSewerTypeLabelAndOutline()
    {
        var type = CurrentChamber.sewerType;
        sewerTypeLabel.text = app.drainToolbar.GetFeatureSewerTypeText(type, false);

        if (sewerTypeDDOutline != null)
        {
            if (type == DrainPlan.SewerType.Auto)
            {
                sewerTypeDDOutline.enabled = false;
            }
            else
            {
                sewerTypeDDOutline.enabled = true;
                var lineConfig = app.drainToolbar.GetLineConfigForSewerType(type);
                sewerTypeDDOutline.effectColor = lineConfig != null ? lineConfig.lineColor : Color.white;
            }
        }
    }

    // Explicit order for cycling, but Auto remains accessible via direct selection if needed
    private static readonly DrainPlan.SewerType[] CycleableSewerTypes = new DrainPlan.SewerType[]
    {
        DrainPlan.SewerType.Foul,
        DrainPlan.SewerType.Storm,
        DrainPlan.SewerType.Combined,
        DrainPlan.SewerType.Custom1,
        DrainPlan.SewerType.Custom2,
        DrainPlan.SewerType.Custom3,
    };

    /// <summary>
    /// Types not in the list, such as Auto, give 0, so from Auto "next" lands on Storm and
    /// "previous" on Custom3.
    /// </summary>
    private int GetCurrentSewerTypeIndex()
    {
        for (int i = 0; i < CycleableSewerTypes.Length; i++)
        {
            if (CycleableSewerTypes[i] == CurrentChamber.sewerType)
                return i;
        }
        return 0; // fallback to first element
    }

    public void SetNextSewerType()
    {
        // Wraps around, so Custom3 goes to Foul.
        int index = (GetCurrentSewerTypeIndex() + 1) % CycleableSewerTypes.Length;
        SetSewerType(CycleableSewerTypes[index]);
    }

    public void SetPreviousSewerType()
    {
        // Adding the length keeps the operand non-negative, because C# % keeps the sign of the
        // left operand: Foul (0) gives (−1 + 6) % 6 = 5, which is Custom3.
        int index = (GetCurrentSewerTypeIndex() - 1 + CycleableSewerTypes.Length) % CycleableSewerTypes.Length;
        SetSewerType(CycleableSewerTypes[index]);
    }

    /// <summary>
    /// Writes the type to the node and refreshes the dropdown label and outline.
    /// </summary>
    void SetSewerType(DrainPlan.SewerType type)
    {
        CurrentChamber.sewerType = type;
        UpdateSewerTypeLabelAndOutline();
    }


    // ------------------------------
    // STYLE PREVIEW (LIVE UPDATE)
    // ------------------------------
    private void UpdateStylePreview(DrainPlan.DrainStyle style)
    {
        // Updates the icon, label, edit button and size preview for style; CurrentChamber supplies
        // only the tint.
        if (styleTextPreview == null || chamberStylePreview == null)
            return;

        RectTransform imgRT = chamberStylePreview.rectTransform;
        RectTransform textRT = styleTextPreview.rectTransform;

        // -----------------------------
        // Determine preview sprite
        // -----------------------------
        Sprite s = app.chamberStyleManager.GetSpriteForStyle(style);

        // Icon box sizes depend on the style, and ACO uses acoSprite in place of the sprite from
        // chamberStyleManager.
        switch (style)
        {
            case DrainPlan.DrainStyle.Aco:
                s = acoSprite;
                imgRT.sizeDelta = new Vector2(20f, 14f);
                break;
            case DrainPlan.DrainStyle.None:
                imgRT.sizeDelta = new Vector2(8f, 8f);
                break;
            case DrainPlan.DrainStyle.SepticTank:
            case DrainPlan.DrainStyle.Soakaway:
                imgRT.sizeDelta = new Vector2(26.5f, 15f);
                break;
            case DrainPlan.DrainStyle.Interceptor:
                imgRT.sizeDelta = new Vector2(20f, 12f);
                break;
            case DrainPlan.DrainStyle.HydroBrake:
                imgRT.sizeDelta = new Vector2(15f, 15f);
                break;
            default:
                imgRT.sizeDelta = new Vector2(12f, 12f);
                break;
        }

        if (s != null)
            chamberStylePreview.sprite = s;

        // -----------------------------
        // Update preview text
        // -----------------------------
        if (CurrentChamber != null)
        {
            Color chamberColor = CurrentChamber.chamberColor;
            chamberStylePreview.color = chamberColor;
            
            // The shadow is on only for near-white colours with every channel above 0.95: (0.96,
            // 0.97, 1) has it and (0.9, 1, 1) does not.
            bool isWhite = chamberColor.r > 0.95f && chamberColor.g > 0.95f && chamberColor.b > 0.95f;
            chamberStylePreview.GetComponent<Shadow>().enabled = isWhite;
        }

        styleTextPreview.text = style.ToString().Replace("_", " ");

        // -----------------------------
        // Force immediate text reposition
        // -----------------------------
        // FORCE text to start immediately after imgRT
        float newOffsetMinX = imgRT.offsetMin.x + imgRT.sizeDelta.x;
        // The label starts right after the icon, at the icon's left offset plus its width, and its
        // right edge sits 53.5 in from its parent.
        float fixedRightMargin = 53.5f;
        textRT.offsetMin = new Vector2(newOffsetMinX, textRT.offsetMin.y);
        textRT.offsetMax = new Vector2(-fixedRightMargin, textRT.offsetMax.y);

        // Button logic based on icon width
        float actualImgWidth = imgRT.sizeDelta.x;
        // Of the sizes set above, only SepticTank and Soakaway (26.5 wide) reach 25 and get the
        // shorter "Edit" button.
        if (actualImgWidth >= 25f)
        {
            editStyleBttn.GetComponent<RectTransform>().sizeDelta = new Vector2(27.5f, 16f);
            editStyleText.text = "Edit";
        }
        else
        {
            editStyleBttn.GetComponent<RectTransform>().sizeDelta = new Vector2(48.5f, 16f); // "Edit Style"
            editStyleText.text = "Edit Style";
        }

        // The preview is 1.25 times the icon, with height at most 25 and width at most 67.5. The
        // container is at least 35 wide and 20 wider than the preview: SepticTank's 26.5×15
        // becomes 33.125×18.75 in a 53.125×35 container, and the default 12×12 becomes 15×15 in a
        // 35×35 container.
        if (styleSizePrevContainer != null &&
            styleSizePreviewImage != null &&
            s != null)
        {
            styleSizePreviewImage.sprite = s;
            styleSizePreviewImage.preserveAspect = true;

            RectTransform imgRect = styleSizePreviewImage.rectTransform;

            // Base small icon size
            Vector2 previewSize = imgRT.sizeDelta * 1.25f;

            // Cap height to prevent vertical overflow
            float maxHeight = 25f;
            previewSize.y = Mathf.Min(previewSize.y, maxHeight);

            // Scale width proportionally while maintaining aspect ratio
            float aspect = previewSize.x / Mathf.Max(previewSize.y, 0.0001f);
            previewSize.x = previewSize.y * aspect;

            // Width limit to avoid horizontal overflow
            float maxWidth = 67.5f;
            previewSize.x = Mathf.Min(previewSize.x, maxWidth);

            imgRect.sizeDelta = previewSize;

// Container width is at least 35 px
            float targetContainerWidth = Mathf.Max(35f, previewSize.x + 20f);
            styleSizePrevContainer.sizeDelta = new Vector2(targetContainerWidth, 35f);
        }
    }


    /// <summary>
    /// Stops any running flash before starting a new one on btn.
    /// </summary>
    public void StartFlash(Button btn)
    {
        flashTargetButton = btn;
        if (flashTargetButton == null) return;

        if (flashRoutine != null)
            StopCoroutine(flashRoutine);

        flashRoutine = StartCoroutine(FlashRoutine());
    }


    /// <summary>
    /// Sets alpha back to 1; the rest of the normal colour is left as the flash found it.
    /// </summary>
    public void StopFlash()
    {
        if (flashRoutine != null)
            StopCoroutine(flashRoutine);

        flashRoutine = null;

        if (flashTargetButton == null)
            return;

        // Force alpha back to 100% while keeping original colors
        SetButtonAlpha(1f);
    }


    /// <summary>
    /// Runs until it is stopped, moving the alpha between flashMin and flashMax with a ping-pong
    /// over time.
    /// </summary>
    private IEnumerator FlashRoutine()
    {
        while (true)
        {
            float t = Mathf.PingPong(Time.time * flashSpeed, 1f);
            float alpha = Mathf.Lerp(flashMin, flashMax, t);

            SetButtonAlpha(alpha);
            yield return null; // pause this frame, continue next frame
        }
    }

    /// <summary>
    /// Changes only the alpha of the normal colour, so the fade shows only while the button is in
    /// its normal state.
    /// </summary>
    private void SetButtonAlpha(float a)
    {
        if (flashTargetButton == null) return;

        var colors = flashTargetButton.colors;
        Color c = colors.normalColor;
        c.a = a;
        colors.normalColor = c;

        flashTargetButton.colors = colors;
    }

    /// <summary>
    /// Acts only when the IL field is empty, moving focus intent to the reference field and passing
    /// positionTextEditor through.
    /// </summary>
    private void CollapseILEmptyIfNeeded(bool positionTextEditor = true)
    {
        if (CurrentChamber == null)
            return;

        // If IL is blank, don't treat IL as "selected".
        if (!string.IsNullOrEmpty(ILField.text))
            return;

        // Drop IL focus and notify Ref with the same intent rules so the editor doesn't flash.
        ILField.DeactivateInputField();
        var ps = CurrentChamber.textProperties;
        if (ps != null)
            ps.NotifyFieldIntent(ps.RefInputField, positionTextEditor);
    }
}

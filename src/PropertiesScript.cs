/*
 * Manages a chamber label made of two stacked TextMeshPro input fields, a reference line and an IL
 * line. The label can be dragged within a fixed radius of its parent, either field can be edited,
 * and Tab or Return moves between them. Text edits, moves and style changes are recorded as
 * undoable actions through ActionManager. Start wires the fields' select, deselect, end-edit and
 * value-changed events to the handlers here. Update drives the drag and the key navigation. Layout
 * always runs through ResizeRectTransform, which restarts one coroutine that stacks the rows and
 * collapses the IL row when it is empty and not wanted. The switchingInputField flag is shared
 * between the focus-switch coroutines and the deselect handlers, and most entry points return
 * early while the selection manager is in a non-default mode.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class PropertiesScript : MonoBehaviour
{
    //Input Field Reference
    public TMP_InputField RefInputField; //RefJiggle's Component
    /// <summary>
    /// Second row of the label, placed under RefInputField by ResizeCoroutine; it gets zero height
    /// whenever it is empty and is not the desired active field.
    /// </summary>
    public TMP_InputField ILInputField;
    [Header("State")]
    public bool isDragging;
    public bool isHovering;
    /// <summary>
    /// Holds the last value passed to SetInteracting, which also sets or clears the PanScript
    /// interaction target.
    /// </summary>
    public bool isInteracting;
    /// <summary>
    /// Raised by each field's select handler and lowered at the very start of its deselect handler,
    /// even during a Tab switch; BoxDeselect does nothing unless one of these two is true.
    /// </summary>
    public bool isRefSelected;
    public bool isILSelected;

    [Header("Current Reference")]

    public string currentReference;
    /// <summary>
    /// Committed text, updated after a recorded edit or an external change; the edit-start fields
    /// below are what undo records are compared against.
    /// </summary>
    public string previousRef;
    [Header("Current Invert Level")]

    public string currentInvertLevel;
    public string previousIL;

    // store the edit states
    string editStartRef;
    string editStartIL;

    /// <summary>
    /// Many handlers below read this without a null check, so it has to be assigned before the
    /// label is used.
    /// </summary>
    [HideInInspector]
    public ChamberProperties cmproperties;

    [Header("UI HookUp")]

    public GameObject Selected;
    
    /// <summary>
    /// Baselines for style change detection, seeded in Start and moved forward by
    /// recordChamberRefStyleAction only after it records an action.
    /// </summary>
    [Header("Previous RefField Style")]
    public Color prevHighlightColor;

    public FontStyles prevRefFontStyles;
    public float prevRefFontSize;
    public Color prevRefFontColor;

    [Header("Previous ILField Style")]

    public FontStyles prevILFontStyles;
    public float prevILFontSize;
    public Color prevILFontColor;

    //Prefab Scripts Required
    private CursorManager cursorManager;
    /// <summary>
    /// Extra width added to the wider of the two rows' preferred widths when the outer container is
    /// sized.
    /// </summary>
    private float padding = 25f;

    /// <summary>
    /// Radius in world units around the parent's position; Update pulls any drag target farther
    /// than this back onto the circle.
    /// </summary>
    private float maxDistanceFromCenter = 100f; // define max drag distance based on your canvas/world scaling
    
    /// <summary>
    /// Vector from the cursor's world point to the label at drag start, so the grab point stays
    /// under the cursor instead of the label jumping to centre on it.
    /// </summary>
    private Vector3 offset;
    private TextEditor textscript;
    private ChamberPropertiesManager propertiesManager;
    private HelperTextScript helperTextScript;
    private DrainageTool dt;
    private PanScript panScript;
    
    private PenCanvas penCanvas;
    private PlotTool plottool;
    
    private SelectionManager selectionManager;
    private InterfaceManager InterfaceManager;
    /// <summary>
    /// Local position the next move action records as its starting point; reset at drag start and
    /// after each drop.
    /// </summary>
    private Vector3 prevRefPos;
    /// <summary>
    /// Handle to the running HandleFieldVisualChange only, kept so NotifyFieldIntent can stop an
    /// earlier run before starting a new one.
    /// </summary>
    private Coroutine tabCoroutine;
    /// <summary>
    /// While true, both deselect handlers return after lowering their selected flag, so focus lost
    /// during a programmatic switch does not hide borders or end interaction.
    /// </summary>
    private bool switchingInputField = false;
    /// <summary>
    /// Pending layout pass; ResizeRectTransform stops it before starting another, so at most one
    /// waits for the end of the frame.
    /// </summary>
    private Coroutine resizeCoroutine;

    //Focus tracking
    private TMP_InputField desiredActiveField;
    

    /// <summary>
    /// Each reference comes from GlobalRefs when it is ready, otherwise from a scene search, and
    /// the listeners and style snapshots are set up after that.
    /// </summary>
    public void Start()
    {
        cursorManager = GlobalRefs.IsReady ? GlobalRefs.Cursor : FindFirstObjectByType<CursorManager>();
        textscript = GlobalRefs.IsReady ? GlobalRefs.TextEditor : FindFirstObjectByType<TextEditor>();
        dt = GlobalRefs.IsReady ? GlobalRefs.DrainageTool : FindFirstObjectByType<DrainageTool>();
        panScript = GlobalRefs.IsReady ? GlobalRefs.PanScript : FindFirstObjectByType<PanScript>();
        penCanvas = GlobalRefs.IsReady ? GlobalRefs.PenCanvas : FindFirstObjectByType<PenCanvas>();
        propertiesManager = GlobalRefs.IsReady ? GlobalRefs.ChamberPropertiesManager : FindFirstObjectByType<ChamberPropertiesManager>();
        helperTextScript = GlobalRefs.IsReady ? GlobalRefs.HelperTextScript : FindFirstObjectByType<HelperTextScript>();
        plottool = GlobalRefs.IsReady ? GlobalRefs.PlotTool : FindFirstObjectByType<PlotTool>();
        selectionManager = GlobalRefs.IsReady ? GlobalRefs.SelectionManager : FindFirstObjectByType<SelectionManager>();
        InterfaceManager = GlobalRefs.IsReady ? GlobalRefs.InterfaceManager : FindFirstObjectByType<InterfaceManager>();

        // A left click on the pen canvas ends editing of this label through BoxDeselect.
        penCanvas.OnPenCanvasLeftClickEvent += BoxDeselect;
        RefInputField.onSelect.AddListener(_ =>
        {
            RefInputSelect();
        });

        RefInputField.onDeselect.AddListener(_ => RefInputDeselect());

        ILInputField.onSelect.AddListener(_ =>
        {
            ILInputSelect();
        });

        ILInputField.onDeselect.AddListener(_ => ILInputDeselect());

        // The layout waits for the end of the frame so it measures the finished text, and the undo
        // step is recorded against the text captured on select.
        RefInputField.onEndEdit.AddListener(_ =>
        {
            ResizeRectTransform(waitForEndOfFrame: true);
            recordReferenceValueAction(RefInputField);
        });

        ILInputField.onEndEdit.AddListener(_ =>
        {
            ResizeRectTransform(waitForEndOfFrame: true);
            recordReferenceValueAction(ILInputField);
        });
        
        // Both fields share one change handler, so typing in either one resizes the whole label.
        RefInputField.onValueChanged.AddListener(OnInputChange);
        ILInputField.onValueChanged.AddListener(OnInputChange);

        // Lays the label out once before any edit, from the text the fields already hold.
        ResizeRectTransform();
        prevRefPos = transform.localPosition;

        // Initialize previous text values
        if (!RefInputField.text.Equals(string.Empty))
        {
            previousRef = RefInputField.text;
        }

        if (!ILInputField.text.Equals(string.Empty))
        {
            previousIL = ILInputField.text;
        }
        // save initial styles for comparison
        prevRefFontStyles = RefInputField.textComponent.fontStyle;
        prevRefFontSize = RefInputField.textComponent.fontSize;
        prevRefFontColor = RefInputField.textComponent.color;
        prevHighlightColor = Selected.GetComponent<Image>().color;

        prevILFontStyles = ILInputField.textComponent.fontStyle;
        prevILFontSize = ILInputField.textComponent.fontSize;
        prevILFontColor = ILInputField.textComponent.color;

        // prevHighlightEnabled is declared further down, next to recordChamberRefStyleAction,
        // which is its only user besides this line.
        prevHighlightEnabled = Selected.GetComponent<Image>().enabled;
    }

    public void Update()
    {
        if (isDragging)
        {
            // do not allow dragging while a selection mode is active
            if (selectionManager != null && selectionManager.currentMode != default)
            {
                return;
            }

            // The label still moves to the cursor on the frame of release, and only then stops
            // following it.
            if (Input.GetMouseButtonUp(0))
            {
                isDragging = false;
            }

            Vector3 rawTarget = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Keeps the label's own depth so the screen-to-world conversion cannot push it off its
            // plane.
            rawTarget.z = transform.position.z;

            Vector3 parentPos = transform.parent.position;
            Vector3 proposedPos = rawTarget + offset;

            // Clamp relative to parent's position
            Vector3 relative = proposedPos - parentPos;
            // Example: with the parent at (0,0) and a proposed position of (300,400), the distance
            // is 500, more than 100, so the label is placed at (0.6,0.8)×100 = (60,80).
            if (relative.magnitude > maxDistanceFromCenter)
            {
                proposedPos = parentPos + (relative.normalized * maxDistanceFromCenter);
            }

            transform.position = proposedPos;
        }

        // Detect Tab key press for cycling input fields
        if (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Return))
        {
            HandleTabNavigation();
        }

    }
    /// <summary>
    /// Keeps the other field's placeholder hidden while the user types, then syncs the size and the
    /// borders and lays the label out again on every keystroke.
    /// </summary>
    void OnInputChange(string newText)
    {
        if (RefInputField.isFocused)
        {
            ILInputField.placeholder.gameObject.SetActive(false);
        }

        if (ILInputField.isFocused)
        {
            RefInputField.placeholder.gameObject.SetActive(false);
        }

        // SentToPM syncs through syncVariables, which already requests a layout; the call below
        // lays out again from the same text.
        SentToPM();

        ResizeRectTransform(); // Call on every keystroke

    }

    /// <summary>
    /// Entry point for focus on the reference field: it captures the undo baseline, points the text
    /// editor and the drainage tool at this chamber, and shows the Tab hint.
    /// </summary>
    public void RefInputSelect()
    {
        // do not allow selecting if selection manager is not in none mode
        if (selectionManager != null && selectionManager.currentMode != default)
        {
            return;
        }

        // Baseline for recordReferenceValueAction: an edit that ends on this same text records
        // nothing.
        editStartRef = RefInputField.text;

        isRefSelected = true;

        RectTransform refInputRect = RefInputField.GetComponent<RectTransform>();
        textscript.SendInputField(RefInputField, refInputRect);
        SetInteracting(true);
        
        if (cmproperties != null)
            cmproperties.Borders.SetActive(true);
        if (helperTextScript != null)
            helperTextScript.HighlightPrompt(helperTextScript.LeftMouseButton, true);
        if (dt != null)
            dt.currentNode = cmproperties;

        // The two delayed image coroutines are never cancelled, so after a quick select and
        // deselect, whichever delay ends last decides whether the other field's background shows.
        StartCoroutine(DisableImageAfterDelay(ILInputField, 0.5f));
        // The first focus selects all the text; OnInputSelectWhileFocused turns this off for later
        // clicks so they place the caret instead.
        RefInputField.onFocusSelectAll = true;

        if (helperTextScript != null)
        {
            if (!cmproperties.isdragging)
            {
                helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
                {
                    new KeyValuePair<Sprite, string>(helperTextScript.tabKey, "Next Line"),
                });
            }
        }
        
    }

    /// <summary>
    /// Beyond lowering the selected flag, ignored during a Tab switch, so moving between fields
    /// does not drop the borders or interaction state. The borders stay on while the chamber is
    /// selected or the other field has focus.
    /// </summary>
    public void RefInputDeselect()
    {
        // Lowered before the switch check, so the flag tracks real focus even while a Tab switch
        // is in progress.
        isRefSelected = false;
        if (switchingInputField) return;
        // The placeholder is kept, so an empty field still shows its hint after losing focus.
        RefInputField.DeactivateInputField(disablePlaceholder: false);
        helperTextScript.active = true;

        // The borders are hidden only when the chamber is not selected and focus has not moved to
        // the IL field.
        if (cmproperties.Borders != null && !cmproperties.isSelected && !ILInputField.isFocused)
        {
            cmproperties.Borders.SetActive(false);
        }
        
        SetInteracting(false);
        

        StartCoroutine(EnableImageAfterDelay(ILInputField, 0.5f));
    }

    /// <summary>
    /// Mirror of RefInputSelect for the IL field, with two extra effects: it makes this chamber the
    /// properties manager's current chamber, and it turns the helper text off until the IL field is
    /// deselected.
    /// </summary>
    public void ILInputSelect()
    {
        // do not allow selecting if selection manager is not in none mode
        if (selectionManager != null && selectionManager.currentMode != default)
        {
            return;
        }

        // Baseline for the IL branch of recordReferenceValueAction.
        editStartIL = ILInputField.text;

        isILSelected = true;
        RectTransform ilInputRect = ILInputField.GetComponent<RectTransform>();
        textscript.SendInputField(ILInputField, ilInputRect);
        SetInteracting(true);

        if (cmproperties != null)
            cmproperties.Borders.SetActive(true);
        if (helperTextScript != null)
            helperTextScript.HighlightPrompt(helperTextScript.LeftMouseButton, true);
        if (dt != null)
            dt.currentNode = cmproperties;
        
        // Sends the field to the text editor a second time, but only when it already holds text.
        SendTextToEditor(ILInputField);
        // Disable Image For Reference
        StartCoroutine(DisableImageAfterDelay(RefInputField, 0.5f));
        ILInputField.onFocusSelectAll = true;
        // Only IL selection sets the current chamber on the properties manager; selecting the
        // reference field does not.
        if(propertiesManager != null)
            propertiesManager.CurrentChamber = cmproperties;
        if (helperTextScript != null )
        {
            if (!cmproperties.isdragging)
            {
                helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
                {
                    new KeyValuePair<Sprite, string>(helperTextScript.tabKey, "Next Line"),
                });
            }
        }
        // Reset to true by either deselect handler, as long as no Tab switch is in progress.
        helperTextScript.active = false;
    }

    public void ILInputDeselect()
    {
        isILSelected = false;
        if (switchingInputField) return;

        ILInputField.DeactivateInputField(disablePlaceholder: false);
        helperTextScript.active = true;

        // The collapse runs before the border check, so an empty IL row is resized away and its
        // background hidden as soon as it loses focus.
        HandleILDeactivateCollapse();

        if (cmproperties.Borders != null && !cmproperties.isSelected && !RefInputField.isFocused)
        {
            cmproperties.Borders.SetActive(false);
        }
        
        SetInteracting(false);

        StartCoroutine(EnableImageAfterDelay(RefInputField, 0.5f));
    }


    /// <summary>
    /// Does nothing while a switch is already running, or when neither field has focus.
    /// </summary>
    private void HandleTabNavigation()
    {
        if (switchingInputField) return;
        if (RefInputField.isFocused)
        {
            // Set before the switch starts, so a layout pass that runs meanwhile already keeps the
            // target row open.
            desiredActiveField = ILInputField;
            StartCoroutine(SwitchToField(RefInputField, ILInputField, resizeAfter: true));
        }
        else if (ILInputField.isFocused)
        {
            desiredActiveField = RefInputField;
            StartCoroutine(SwitchToField(ILInputField, RefInputField, resizeAfter: true));
        }
    }

    // when the input fields are selected and focused multiple times.
    public void OnInputSelectWhileFocused()
    {
        // do not allow selecting if selection manager is not in none mode
        if (selectionManager != null && selectionManager.currentMode != default)
        {
            return;
        }
        // Only the field that currently has focus gets a caret placed by this click.
        TMP_InputField characterSetTarget = null;

        if (RefInputField != null && RefInputField.isFocused)
            characterSetTarget = RefInputField;
        else if (ILInputField != null && ILInputField.isFocused)
            characterSetTarget = ILInputField;

        if (characterSetTarget == null)
        {
            return;
        }

        // Empty text has no character positions to hit, so focus-select behaviour is left
        // unchanged.
        if (characterSetTarget.textComponent == null || characterSetTarget.text.Length == 0)
        {
            return;
        }

        characterSetTarget.onFocusSelectAll = false;
        SetCharacterCursor(characterSetTarget);
    }

    /// <summary>
    /// Every layout request goes through here; waitForEndOfFrame defers the measurement until text
    /// changes from the same frame have been applied.
    /// </summary>
    public void ResizeRectTransform(bool waitForEndOfFrame = false)
    {
        if (RefInputField == null || ILInputField == null)
        {
            Debug.LogWarning("ResizeRectTransform: RefInputField or ILInputField is not assigned.");
            return;
        }

        // Nothing is measured or queued while either field is inactive in the hierarchy.
        if (!RefInputField.gameObject.activeInHierarchy || !ILInputField.gameObject.activeInHierarchy) return;

        // With both fields empty, the reference placeholder is shown so the label keeps the height
        // of one row.
        if (string.IsNullOrEmpty(RefInputField.text) && string.IsNullOrEmpty(ILInputField.text))
        {
            RefInputField.placeholder.gameObject.SetActive(true);
        }

        // stop previous resize if still waiting for a frame
        if (resizeCoroutine != null)
        {
            StopCoroutine(resizeCoroutine);
            resizeCoroutine = null;
        }

        resizeCoroutine = StartCoroutine(ResizeCoroutine(waitForEndOfFrame));
    }

    /// <summary>
    /// Measures both rows and stacks them: the Ref row on top, the IL row under it or collapsed to
    /// zero height, and the container as wide as the wider row plus padding.
    /// </summary>
    private IEnumerator ResizeCoroutine(bool waitForEndOfFrame)
    {
        if (waitForEndOfFrame)
            yield return new WaitForEndOfFrame();

        if (RefInputField == null || ILInputField == null)
            yield break;

        // Rebuilds the text meshes so the preferred sizes below reflect the current text and not
        // last frame's.
        RefInputField.textComponent.ForceMeshUpdate();
        ILInputField.textComponent.ForceMeshUpdate();

        bool refHasText = !string.IsNullOrEmpty(RefInputField.text);
        bool ilHasText = !string.IsNullOrEmpty(ILInputField.text);

        // An empty IL row still gets its full height when it is the field the user is moving to.
        bool showIL = desiredActiveField == ILInputField;

        // An empty Ref row is sized from its placeholder; if the placeholder is not a
        // TextMeshProUGUI, the row gets zero size.
        Vector2 refPreferred = refHasText
            ? RefInputField.textComponent.GetPreferredValues()
            : (RefInputField.placeholder as TextMeshProUGUI)?.GetPreferredValues() ?? Vector2.zero;

        Vector2 ilPreferred = (ilHasText || showIL)
            ? ILInputField.textComponent.GetPreferredValues()
            : Vector2.zero;

        // Example: Ref preferred (80,20), IL preferred (120,18), IL shown, so width = 120 + 25 =
        // 145 and height = 20 + 18 = 38. With IL hidden, width = 80 + 25 = 105 and height = 20.
        float width = Mathf.Max(refPreferred.x, ilPreferred.x) + padding;
        float height = (ilHasText || showIL)
            ? refPreferred.y + ilPreferred.y
            : refPreferred.y;

        // Apply size to Ref
        var refRt = RefInputField.GetComponent<RectTransform>();
        // Only the row heights change; each field keeps the width it already had.
        refRt.sizeDelta = new Vector2(refRt.sizeDelta.x, refPreferred.y);

        // Apply size to IL
        var ilRt = ILInputField.GetComponent<RectTransform>();
        ilRt.sizeDelta = new Vector2(ilRt.sizeDelta.x, ilPreferred.y);

        Vector2 pos = ilRt.anchoredPosition;
        // Example: with Ref height 20, the IL row sits at y = -20 directly below it; when IL is
        // collapsed it moves to 0, under the Ref row, with zero height.
        pos.y = (ilHasText || showIL)
            ? -refPreferred.y
            : 0f; // collapse upward
        ilRt.anchoredPosition = pos;

        // Set outer container
        GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);

        // Zero offsets put the Ref text area's edges exactly on its anchors, undoing any offset
        // the input field left there.
        var textRT = RefInputField.textComponent.rectTransform;
        textRT.offsetMin = Vector2.zero;
        textRT.offsetMax = Vector2.zero;

        resizeCoroutine = null;
    }

    /// <summary>
    /// A click on the label's box starts interaction and overrides plotting, but shows the borders
    /// only when at least one field holds text.
    /// </summary>
    public void BoxClick()
    {
        if (selectionManager != null && selectionManager.currentMode != default)
        {
            return;
        }

        plottool.PlotInteractOverride = true;
        SetInteracting(true);
        if (!RefInputField.text.Equals(string.Empty) || !ILInputField.text.Equals(string.Empty))
        {
            cmproperties.Borders.SetActive(true);
        }
    }

    /// <summary>
    /// Runs on every pen-canvas left click, but only acts when one of the fields was selected
    /// through its select handler.
    /// </summary>
    public void BoxDeselect()
    {
        if (!(isRefSelected || isILSelected))
        {
            return;
        }
        
        plottool.PlotInteractOverride = false;
        SetInteracting(false);

        if (RefInputField.isFocused)
            RefInputField.DeactivateInputField();
        if (ILInputField.isFocused)
            ILInputField.DeactivateInputField();

        cmproperties.Borders.SetActive(false);

        // clear help texts
        if (helperTextScript != null)
        {
            helperTextScript.ClearHelpTexts();
        }
            
    }

    /// <summary>
    /// Starts a drag: it hands this chamber to PanScript as the dragged object, closes the menu and
    /// the text editor, takes focus off both fields, and stores the grab offset.
    /// </summary>
    public void Drag()
    {
        if (selectionManager != null && selectionManager.currentMode != default)
        {
            return;
        }

        panScript.InteractingObj = cmproperties.gameObject;
        panScript.isObjectDragging = true;
        panScript.isPanning = false;
        InterfaceManager.ExitMenu(false);
        
        cursorManager.Default();
        if (textscript != null)
            textscript.CloseEditor();
        
        Vector3 rawTarget = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        rawTarget.z = transform.position.z;
        // Example: label at (10,5), cursor at world (12,4), so the offset is (-2,1), and Update
        // then places the label at the cursor plus (-2,1).
        offset = transform.position - rawTarget;
        if (RefInputField.isFocused)
            RefInputField.DeactivateInputField();
        if (ILInputField.isFocused)
            ILInputField.DeactivateInputField();

        // The move is recorded from where the drag starts, which an undo may have changed.
        prevRefPos = transform.localPosition;
        isDragging = true;
    }
    /// <summary>
    /// Ends a drag and records one move action only if the local position changed since the drag
    /// started; the new position then becomes the baseline.
    /// </summary>
    public void Drop()
    {
        // A drop without an active drag records no move and leaves every other state as it is.
        if (isDragging == false)
        {
            isDragging = false;
            return;
        }
        helperTextScript.UnHighlightAll();
        cursorManager.Default();
        isDragging = false;
        panScript.isObjectDragging = false;
        
        // The condition holds only when the Selected object is missing or destroyed and no
        // interaction is active.
        if (!Selected && !isInteracting)
        {
            SetInteracting(false);
        }
        if (RefInputField.isFocused)
            RefInputField.DeactivateInputField();
        if (ILInputField.isFocused)
            ILInputField.DeactivateInputField();

        dt.NodeHovering = false;

        // A click that did not move the label leaves no undo step.
        if (transform.localPosition != prevRefPos)
        {
            recordReferencePositionChange();
        }
        prevRefPos = transform.localPosition;
    }

    /// <summary>
    /// Hovering overrides plotting, shows the borders only when there is text, and shows the Edit /
    /// Move hint only while nothing is selected or being dragged.
    /// </summary>
    public void Hover()
    {
        if (selectionManager != null && selectionManager.currentMode != default)
        {
            return;
        }
        
        isHovering = true;

        plottool.PlotInteractOverride = true;
            
        if (!RefInputField.text.Equals(string.Empty) || !ILInputField.text.Equals(string.Empty))
        {
            cmproperties.Borders.SetActive(true);
        }
        
        // add help texts
        if (helperTextScript != null && 
            !cmproperties.isdragging && 
            !isRefSelected && !isILSelected && !cmproperties.isSelected)
        {
            helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
            {
                new KeyValuePair<Sprite, string>(helperTextScript.LeftMouseButton, "Edit / Move"),
            });
        }
    }

    /// <summary>
    /// Leaving the label hides the borders unless a field has focus, and restores help text for
    /// whatever is still under the cursor.
    /// </summary>
    public void ExitHover()
    {
        isHovering = false;

        if (!RefInputField.isFocused && !ILInputField.isFocused)
        {
            cmproperties.Borders.SetActive(false);
        }
        // During a drag the plot override stays on, so the drag keeps control when the cursor
        // slips off the label.
        if (!isDragging)
        {
            plottool.PlotInteractOverride = false;
        }

        if (helperTextScript != null)
        {
            // While a field is selected its Tab hint stays up, so the help text is left as it is.
            if (isRefSelected || isILSelected)
                return;
            // When the cursor left the pen canvas as well, all help text is cleared; otherwise the
            // pen canvas hints come back unless the chamber is selected.
            if (!penCanvas.ishovering)
            {
                helperTextScript.ClearHelpTexts();
                return;
            }
            if (!cmproperties.isSelected)
            {
                penCanvas.SetHelpTexts();
            }

        }
    }
    
    /// <summary>
    /// Only raises the flag; it is lowered again by Drop or by SetInteracting(false).
    /// </summary>
    public void PotentialDragEvent()
    {
        panScript.isObjectDragging = true;
    }
    /// <summary>
    /// Makes both fields usable, hides their backgrounds and gives focus to the reference field if
    /// it does not already have it.
    /// </summary>
    public void SelectReferences()
    {
        if (selectionManager != null && selectionManager.currentMode != default)
        {
            return;
        }

        RefInputField.enabled = true;
        ILInputField.enabled = true;

        RefInputField.gameObject.GetComponent<Image>().enabled = false;
        ILInputField.gameObject.GetComponent<Image>().enabled = false;

        RefInputField.interactable = true;
        ILInputField.interactable = true;

        if (!RefInputField.isFocused)
            RefInputField.ActivateInputField();
    }
    
    /// <summary>
    /// Applies text set from outside, such as an undo, without firing onValueChanged, so
    /// OnInputChange does not run and no undo step is recorded.
    /// </summary>
    public void CommitExternalRefChange(string newRef, string newIL)
    {
        // apply to UI
        if (newRef != RefInputField.text)
        {
            // The previous and current values change only when the text really differs; the
            // edit-start baselines are not touched here.
            previousRef = RefInputField.text;
            RefInputField.SetTextWithoutNotify(newRef);
            currentReference = newRef;
        }

        if (newIL != ILInputField.text)
        {
            previousIL = ILInputField.text;
            ILInputField.SetTextWithoutNotify(newIL);
            currentInvertLevel = newIL;
        }
        
        ResizeRectTransform(waitForEndOfFrame: true);
    }

    /// <summary>
    /// Records one undo step per finished edit, holding the text from when the field was selected
    /// and the text at end of edit (a Tab switch ends the edit of the field it leaves). Nothing is
    /// recorded when the text ends as it started.
    /// </summary>
    public void recordReferenceValueAction(TMP_InputField input)
    {
        if(input == RefInputField)
        {
            // Example: select with "A1", type "A2", end the edit, and the step records A1 to A2;
            // the baseline becomes "A2", so ending again without typing records nothing.
            if (input.text == editStartRef)
                return;

            var payload = new ActionManager.TextPayload
            {
                objectCode = cmproperties.code,
                prevText = editStartRef,
                newText = input.text,
                fieldType = "Reference"
            };

            // With no ActionManager instance nothing is recorded, but the baselines below still
            // move forward.
            ActionManager.Instance?.AddAction("Edit Chamber Reference Text", ActionManager.ActionType.Reference, JsonUtility.ToJson(payload), category: "Chamber");

            // update committed value AFTER recording
            previousRef = input.text;
            editStartRef = input.text;

            Debug.Log("prev Ref set to : " + previousRef);
        }
        else if(input == ILInputField)
        {
            if (input.text == editStartIL)
                return;

            // The IL edit is recorded under the same action type as the reference edit; only
            // fieldType and the label tell the two apart.
            var payload = new ActionManager.TextPayload
            {
                objectCode = cmproperties.code,
                prevText = editStartIL,
                newText = input.text,
                fieldType = "IL"
            };

            ActionManager.Instance?.AddAction("Edit IL Text", ActionManager.ActionType.Reference, JsonUtility.ToJson(payload), category: "Chamber");

            // update committed value AFTER recording
            previousIL = input.text;
            editStartIL = input.text;
        }
    }

    /// <summary>
    /// Records the move in local coordinates, from the drag-start baseline to the current position;
    /// nothing is recorded when there is no ActionManager instance.
    /// </summary>
    private void recordReferencePositionChange()
    {
        if (ActionManager.Instance != null)
        {
            var payload = new ActionManager.MovePayload
            {
                objectCode = cmproperties.code,
                prevPosition = prevRefPos,
                newPosition = transform.localPosition
            };

            ActionManager.Instance.AddAction("Move Chamber Reference", ActionManager.ActionType.Move, JsonUtility.ToJson(payload), "ChamberRef");
        }
        else
        {
            return;
        }
    }

    //previous visual state for change detection
    private bool prevHighlightEnabled;

    /// <summary>
    /// Compares each field's current font and the shared highlight with the stored baselines,
    /// records one style action when anything differs, and then moves the baselines forward.
    /// </summary>
    public void recordChamberRefStyleAction(TMP_InputField input)
    {
        if (ActionManager.Instance == null)
        {
            return;
        }

        if (input == null || input.textComponent == null || Selected == null)
        {
            return;
        }

        // Any field other than RefInputField is handled as the IL field.
        bool isRef = input == RefInputField;

        var targetText = input.textComponent;
        var targetHighlight = Selected.GetComponent<Image>();
        if (targetHighlight == null)
        {
            return;
        }

        FontStyles newFontStyles = targetText.fontStyle;
        float newFontSize = targetText.fontSize;
        Color newFontColor = targetText.color;
        Color newHighlightColor = targetHighlight.color;
        bool newHighlightEnabled = targetHighlight.enabled;

        FontStyles prevFontStyles = isRef ? prevRefFontStyles : prevILFontStyles;
        float prevFontSize = isRef ? prevRefFontSize : prevILFontSize;
        Color prevFontColor = isRef ? prevRefFontColor : prevILFontColor;
        // There is a single highlight baseline, shared by both fields, so a highlight change
        // recorded for one field is not recorded again for the other.
        Color prevHighlightColorLocal = prevHighlightColor;
        bool prevHighlight = prevHighlightEnabled;

        bool unchanged =
            prevFontStyles == newFontStyles &&
            Mathf.Abs(prevFontSize - newFontSize) <= Mathf.Epsilon &&
            prevFontColor == newFontColor &&
            prevHighlightColorLocal == newHighlightColor &&
            prevHighlight == newHighlightEnabled;

        if (unchanged)
            return;

        var payload = new ActionManager.TextStylePayload
        {
            objectCode = cmproperties.code,
            fieldType = isRef ? "Reference" : "IL",

            prevFontStyles = prevFontStyles,
            newFontStyles = newFontStyles,

            prevFontSize = prevFontSize,
            newFontSize = newFontSize,

            prevFontColor = prevFontColor,
            newFontColor = newFontColor,

            prevHighlightColor = prevHighlightColorLocal,
            newHighlightColor = newHighlightColor,

            prevHighlightEnabled = prevHighlight,
            newHighlightEnabled = newHighlightEnabled
        };
        ActionManager.Instance.AddAction(
            "[Chamber Reference] Text Style Change",
            ActionManager.ActionType.Edit,
            JsonUtility.ToJson(payload),
            category: "ChamberRef"
        );

        // commit state
        if (isRef)
        {
            prevRefFontStyles = newFontStyles;
            prevRefFontSize = newFontSize;
            prevRefFontColor = newFontColor;
        }
        else
        {
            prevILFontStyles = newFontStyles;
            prevILFontSize = newFontSize;
            prevILFontColor = newFontColor;
        }

        prevHighlightColor = newHighlightColor;
        prevHighlightEnabled = newHighlightEnabled;
    }

    /// <summary>
    /// Copies the reference text into currentReference and widens the container to ten times the
    /// text's preferred width.
    /// </summary>
    public void syncVariables()
    {
        currentReference = RefInputField.text;
        RefInputField.text = RefInputField.text;
        RectTransform RectTransform = GetComponent<RectTransform>();
        
        float preferredWidth = RefInputField.textComponent.GetPreferredValues().x;
        float addedWidthMultiplier = 10f;

        Vector2 newSize = RectTransform.sizeDelta;
        // Example: a preferred width of 30 gives 300; ResizeRectTransform below then sets the
        // container width again from the preferred sizes, unless it returns early.
        newSize.x = preferredWidth * addedWidthMultiplier;
        RectTransform.sizeDelta = newSize;
        ResizeRectTransform();
    }

    
    /// <summary>
    /// Puts the caret, with no selection, at the character under the mouse, so a click on a focused
    /// field positions the caret.
    /// </summary>
    private void SetCharacterCursor(TMP_InputField inputField)
    {
        Debug.Log("Setting Caret Position Manually");
        if (inputField == null || inputField.textComponent == null)
        {
            return;
        }
        
        TMP_Text textComponent = inputField.textComponent;
        textComponent.ForceMeshUpdate();
        // Get the corresponding camera for the input field's Canvas
        Camera cam = (textComponent.canvas.renderMode == RenderMode.ScreenSpaceOverlay) 
            ? null
            : textComponent.canvas.worldCamera;

        int caretIndex = TMP_TextUtilities.GetCursorIndexFromPosition(textComponent, Input.mousePosition, cam);

        // The hit index is clamped to a valid caret position between 0 and the text length.
        caretIndex = Mathf.Clamp(caretIndex, 0, inputField.text.Length);

        inputField.caretPosition = caretIndex;
        // Setting both selection ends to the caret index leaves nothing selected.
        inputField.selectionAnchorPosition = caretIndex;
        inputField.selectionFocusPosition = caretIndex;
    }
    
    /// <summary>
    /// With true, this chamber becomes PanScript's interacting object; with false, that object is
    /// cleared and any object drag ends.
    /// </summary>
    private void SetInteracting(bool value)
    {
        isInteracting = value;
        
        if(value)
            panScript.InteractingObj = cmproperties.gameObject;
        else
        {
            panScript.InteractingObj = null;
            panScript.isObjectDragging = false;
        }
        
    }

    /// <summary>
    /// Runs on every text change: it syncs the size, and turns the borders on while the properties
    /// manager exists.
    /// </summary>
    public void SentToPM()
    {
        if (selectionManager != null && selectionManager.currentMode != default)
        {
            return;
        }
        
        if (propertiesManager != null)
        {
            syncVariables();

            if (!cmproperties.Borders.activeSelf)
                cmproperties.Borders.SetActive(true);
        }

    }

    /// <summary>
    /// Looks up the text editor again if the stored reference is missing; a field with empty text
    /// is not sent.
    /// </summary>
    public void SendTextToEditor(TMP_InputField inputfield)
    {
        if (selectionManager != null && selectionManager.currentMode != default)
        {
            return;
        }
        if (textscript == null)
        {
            textscript = FindFirstObjectByType<TextEditor>();
        }
        
        if(inputfield.text != string.Empty)
        {
            RectTransform inputRect = inputfield.gameObject.GetComponent<RectTransform>();
            textscript.SendInputField(inputfield, inputRect);
        }
    }

    /// <summary>
    /// Pairs with EnableImageAfterDelay: the select handlers hide the other field's background
    /// after the delay, and the deselect handlers show it again.
    /// </summary>
    private IEnumerator DisableImageAfterDelay(TMP_InputField inputField, float delay)
    {
        yield return new WaitForSeconds(delay);
        inputField.gameObject.GetComponent<Image>().enabled = false;
    }



    private IEnumerator EnableImageAfterDelay(TMP_InputField inputField, float delay)
    {
        yield return new WaitForSeconds(delay);
        inputField.gameObject.GetComponent<Image>().enabled = true;
    }

    /// <summary>
    /// Records which field the UI wants active and restarts the visual update for it;
    /// positionEditor decides whether the text editor is moved to that field.
    /// </summary>
    public void NotifyFieldIntent(TMP_InputField targetField, bool positionEditor = true)
    {
        if (targetField == null) return;

        // Ignore if component is inactive
        if (!isActiveAndEnabled) return;

        // Record intended, UI-desired field as matching the targetField notified.
        desiredActiveField = targetField;

        if (tabCoroutine != null)
        {
            StopCoroutine(tabCoroutine);
            tabCoroutine = null;

            // Ensure the flag doesn't stay stuck if the coroutine was cut off
            switchingInputField = false;
        }

        // tabCoroutine is also cleared in that coroutine's finally block once it completes
        // normally.
        tabCoroutine = StartCoroutine(HandleFieldVisualChange(targetField, positionEditor));
    }

    //this is the tab system implementation
    private IEnumerator HandleFieldVisualChange(TMP_InputField target, bool positionTextEditor = true)
    {
        // null reference guard
        if (target == null || textscript == null)
            yield break;
        if (cmproperties == null)
            yield break;
        // Raised only after the guards, so an early exit leaves the flag as it was.
        switchingInputField = true;

        try
        {
            // Wait a couple frames to allow TMP to update text/layout
            yield return null;
            yield return null;

            bool refHasText = !string.IsNullOrEmpty(RefInputField.text);
            bool ilHasText = !string.IsNullOrEmpty(ILInputField.text);
            bool anyHasText = refHasText || ilHasText;

            bool isRef = target == RefInputField;
            bool isIL = target == ILInputField;

            // Enable both fields without changing focus
            RefInputField.interactable = true;
            ILInputField.interactable = true;

            // Placeholder: only active when neither field has text and Ref is the target
            if (RefInputField.placeholder != null)
            {
                bool showPlaceholder = !anyHasText && isRef;
                RefInputField.placeholder.gameObject.SetActive(showPlaceholder);

                if (showPlaceholder && RefInputField.placeholder is TextMeshProUGUI ph)
                {
                    // The placeholder shows "Aco" for chambers tagged Aco and the chamber's object
                    // name for all others.
                    ph.text = cmproperties.CompareTag("Aco")
                        ? "Aco"
                        : cmproperties.gameObject.name;
                }
            }

            // IL placeholder
            if (ILInputField.placeholder != null)
            {
                // The IL placeholder shows only when the IL field is empty and is the target.
                bool showILPlaceholder = !ilHasText && isIL;
                ILInputField.placeholder.gameObject.SetActive(showILPlaceholder);
            }

            // enable the references
            if (cmproperties.ReferenceText != null)
                cmproperties.ReferenceText.gameObject.SetActive(true);

            // Recalculate sizes/positions (layout will collapse IL when empty)
            ResizeRectTransform(waitForEndOfFrame: true);

            // Always move TextEditor to the field being interacted with
            if (positionTextEditor)
            {
                // if we have a new element/input field focused, set borders to true 
                if (cmproperties.Borders != null)
                    cmproperties.Borders.SetActive(true);

                // The chamber's own rect is passed along with the target field, so the editor
                // placement can take the whole chamber into account.
                List<RectTransform> cmTransforms = new List<RectTransform>();

                // get the transform of this chamber properties
                var thisChamberRect = cmproperties.GetComponent<RectTransform>();

                if (thisChamberRect != null)
                {
                    cmTransforms.Add(thisChamberRect);
                }
                

                RectTransform targetRT = target.GetComponent<RectTransform>();

                // this will give the position for texteditor
                textscript.SendInputField(target, targetRT, cmTransforms);

                if (helperTextScript != null)
                {
                    if (!cmproperties.isdragging)
                    {
                        helperTextScript.AddHelpText(new KeyValuePair<Sprite, string>[]
                        {
                            new KeyValuePair<Sprite, string>(helperTextScript.tabKey, "Next Line"),
                        });
                    }
                }
                
            }
        }
        finally
        {
            // Runs when the coroutine finishes or throws, so the deselect handlers go back to
            // normal and a new visual update can start.
            switchingInputField = false;
            tabCoroutine = null;
        }
    }

    /// <summary>
    /// Runs when the IL field loses focus while empty: the IL row collapses and its placeholder and
    /// background are hidden.
    /// </summary>
    private void HandleILDeactivateCollapse()
    {
        if(ILInputField == null) return;

        // skip if IL has text
        if (!string.IsNullOrEmpty(ILInputField.text)) return;
        // an empty IL field should no longer be the desired active field
        if (desiredActiveField == ILInputField)
        {
            // Points the desired field back at Ref, so the queued layout gives the empty IL row
            // zero height.
            desiredActiveField = RefInputField;
        }
        ResizeRectTransform(waitForEndOfFrame: true);
        if (ILInputField.placeholder != null)
        {
            ILInputField.placeholder.gameObject.SetActive(false);
        }

        Image img = ILInputField.GetComponent<Image>();
        if(img != null)
        {
            img.enabled = false;
        }
    }

    /// <summary>
    /// Moves focus from one field to the other across one frame. switchingInputField is raised for
    /// the whole hand-over so the deselect handlers ignore the focus loss this causes; every exit
    /// path lowers it again.
    /// </summary>
    private IEnumerator SwitchToField(TMP_InputField from, TMP_InputField to, bool resizeAfter = true)
    {
        // Raised before the null check, and the early exit lowers it again right away.
        switchingInputField = true;

        if (from == null || to == null)
        {
            switchingInputField = false;
            yield break;
        }

        // Clear UI focus to prevent 'fighting' states during the frame delay
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);

        from.DeactivateInputField();
        to.DeactivateInputField();

        // The target is activated one frame later, after both fields have settled as deactivated.
        yield return null; // Allow TMP to flush state

        // Prepare target
        to.enabled = true;
        to.interactable = true;

        to.ActivateInputField();
        // Selecting the target runs its select handler, which captures a new edit-start baseline
        // for that field.
        to.Select();

        // Force caret to the end (Tmp sometimes leaves the caret at 0 after a switch)
        int end = to.text != null ? to.text.Length : 0;
        to.caretPosition = end;
        to.selectionAnchorPosition = end;
        to.selectionFocusPosition = end;

        // Confirms the target as the desired field in case something changed it during the frame
        // wait.
        desiredActiveField = to;

        // Update layout (coroutine) instead of calling immediately on stale text
        if (resizeAfter)
            ResizeRectTransform(waitForEndOfFrame: true);

        if (textscript != null)
        {
            RectTransform rt = to.GetComponent<RectTransform>();
            textscript.SendInputField(to, rt);
        }

        switchingInputField = false;
    }



}

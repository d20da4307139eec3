using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SaveBuildManagerNamespace;
using Nobi.UiRoundedCorners;
using DataModels;

public class ChamberProperties : MonoBehaviour
{
    // UI references (injected)
    private UIServiceHub app;

    [Header("")]
    public string code; // This dot's code
    public string linecode; // If this is an MH, which line does it belong to
    public string blindlinecode; // If its a blind dot, what is the code of the line it resides under

    [Header("Essentials")]
    public Button chamberButton;
    public EventTrigger eventTrigger;

    // Visual renderers
    [Header("Renderers")]
    public Image ChamberImage;        // Sprite/button renderer
    public ShapeOutline shapeRenderer;       // Outline/shape renderer

    [Header("")]
    public lineController line; // Represents the main line this dot belongs to. Meant to be set when importing a plan

    [Header("Linecontrollers")] 
    public List<lineController> LineControllers = new List<lineController>(); // This is the actual dot property defining all lines this dot is "connected" to   

    [Header("Node")]
    public Image node;
    [Header("")]
    public int index; // index of dot on a line

    [HideInInspector] public System.Action<ChamberProperties> OnDragEvent;

    [Header("")]
    public bool isSelected;
    public bool ChamberHovering;
    public bool isdragging;

    [Header("Chamber Properties")]
    public DrainPlan.SewerType sewerType;
    public DrainPlan.DrainStyle drainStyle;
    public Color chamberColor;
    public Vector2 chamberSize; // If this dot isnt a standard sized dot (used in nodes/manholes)

    [Header("")]
    public bool ChamberBlind; // Is this a blind end?
    public bool Branchpoint; // Does this dot represent a branchpoint?
    public bool isBend; // Does this dot form a bend?
    public bool IslastbfBlind; // is this the last pre-blind chamber on a line?
    public bool isLastMH; // is this the last manhole on a line?
    public bool isSetHighlight; // should this dot have a highlight color?
    public bool isCombineNode; // is this a standard node (not a blind end, door bend/drop etc)?

    [Header("")]
    public GameObject TextSelected;

    [Header("")]
    public Color ChamberSelectedColor;

    [Header("SelectedBox")]
    public RectTransform selectedBox; // Reference to the selection box UI element

    public class ChamberData
    {
        public GameObject chamberObject;
        public Vector3 relativePosition;
        
        public ChamberData(GameObject chamberObject, Vector3 relativePosition)
        {
            this.chamberObject = chamberObject;
            this.relativePosition = relativePosition;
        }
    }
    private List<ChamberData> ChambersWithinData = new List<ChamberData>(); // A list of all data relating to "within chamber" dots (dots in between nodes that wont be visible)
    private Dictionary<string, Vector3> initialPositions = new Dictionary<string, Vector3>(); // Local positions of affected chambers when a drag starts

    [Header("")]
    public int codelength = 25; // length of code generated
    private static readonly System.Random codeRandom = new System.Random();

    [Header("")]
    public GameObject ReferenceText;

    [Header("")]
    public GameObject Borders;

    [Header("")]
    public PropertiesScript textProperties;
    public TMP_InputField ReferenceInputField;
    public TMP_InputField ILInputField;

    [Header("AttachPoints")]
    public GameObject AttachPointA;
    public GameObject AttachPointB;
    public bool isPointA;
    public bool isPointB;

    [Header("")]
    public Sprite DrainSprite;

    public ColorBlock ButtonColors;

    // Current visual mode
    public enum RendererMode { Image, Outline }
    public RendererMode currentRendererMode = RendererMode.Image;

    public System.Action OnLeftClickEvent;
    public System.Action OnRightClickEvent;

    public bool HasVisual => ChamberImage != null || shapeRenderer != null;

    public Graphic VisualGraphic
    {
        get
        {
            if (currentRendererMode == RendererMode.Image && ChamberImage != null)
                return ChamberImage;
            if (currentRendererMode == RendererMode.Outline && shapeRenderer != null)
                return shapeRenderer;
            return null;
        }
    }

    /// <summary>
    /// Called when the script instance is being loaded, typically used for initialization.
    /// </summary>
    public void Awake()
    {
        // Initialize the code field with a random string if it is empty
        if (code == string.Empty) 
            code = GenerateRandomString();
        app = (GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>());
    }

    /// <summary>
    /// Called before the first frame update to set up initial states and references.
    /// </summary>
    public void Start()
    {
        if (app == null)
            app = (GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>());

        // Set text selected color on or off of global setting
        if (!app.textEditor.globalSettings.GlobalIsHighlight)
            TextSelected.SetActive(false);

        if (line != null && !LineControllers.Contains(line)) {
            LineControllers.Add(line);
        }

        // Clicking empty canvas deselects this chamber. This handler is never removed in the code
        // shown.
        app.penCanvas.OnPenCanvasLeftClickEvent += Deselect;

        if (ILInputField != null && ILInputField.placeholder != null)
            ILInputField.placeholder.gameObject.SetActive(false);

        // If we start with non-empty text in either field, turn placeholder off
        if (ReferenceInputField != null && ReferenceInputField.placeholder != null)
            ReferenceInputField.placeholder.gameObject.SetActive(false);

        // Initial show/hide logic
        bool refEmpty = ReferenceInputField == null || string.IsNullOrEmpty(ReferenceInputField.text);
        bool ilEmpty  = ILInputField == null || string.IsNullOrEmpty(ILInputField.text);

        if (refEmpty && ilEmpty)
        {
            if (ReferenceText != null)
                ReferenceText.gameObject.SetActive(false);
        }
        else
        {
            // Keep ReferenceText visible if either field has content
            if (ReferenceText != null)
                ReferenceText.SetActive(true);
        }
        if (selectedBox != null)
        {
            selectedBox.gameObject.SetActive(false);
        }
        // The label starts unrotated regardless of the chamber's prefab rotation.
        ReferenceText.transform.rotation = Quaternion.identity;
    }

    void LateUpdate()
    {
        if (line != null)
        {
            string newLineCode = line.code;
            if (!string.IsNullOrEmpty(newLineCode) && newLineCode != linecode)
            {
                linecode = newLineCode;
            }
        }
    }

    /// <summary>
    /// Called every frame to update the dot's state based on user inputs and conditions.
    /// </summary>
    void Update()
    {
        // Returning early keeps idle chambers from doing per-frame work. UpdateLastMHState is
        // therefore only refreshed while dragging, selected or editing a connection.
        if (!isdragging && !isSelected && !isEditingConnectionDrag) return;

        if (isdragging) HandleDraggingUpdate();
        UpdateLastMHState();
        if (isSelected) HandleSelectionInput();
        if (isEditingConnectionDrag) HandleEditConnectionDrag();
    }

    void OnDestroy()
    {
        Deselect();
    }

    /// <summary>
    /// Handles dragging-specific logic for moving dots and updating last-line states.
    /// </summary>
    void HandleDraggingUpdate()
    {
        // Nested dots follow every frame using their offsets stored at drag start.
        MoveChambersWithin();
        if (app.selectionManager.currentMode == SelectionManager.Mode.Select)
        {
            // In select mode, dragging clears isSelected so the Delete and Return handling in
            // HandleSelectionInput stays off until the drop.
            isSelected = false;
            app.drainageTool.MoveDot(this);
        }
    }

    /// <summary>
    /// Determines whether this dot is the last MH on its line.
    /// </summary>
    void UpdateLastMHState()
    {
        // Without a main line, treat this dot as the last MH
        if (line == null)
        {
            isLastMH = true;
            return;
        }

        // Outfalls, dots without lines and Aco channels are never the last MH
        if (drainStyle == DrainPlan.DrainStyle.Outfall || LineControllers == null || LineControllers.Count == 0 || this.gameObject.tag == "Aco")
        {
            isLastMH = false;
            return;
        }

        // Check whether this dot is the last MH for each of its lines
        int sharedLineCount = 0;

        foreach (var lineCtrl in LineControllers)
        {
            if (lineCtrl == null || lineCtrl.dots == null || lineCtrl.dots.Count == 0)
                continue;

            // Check if this dot is the last dot in the line
            int lastIndex = lineCtrl.isbranched ? 0 : lineCtrl.dots.Count - 1;
            if (this == lineCtrl.dots[lastIndex])
            {
                sharedLineCount++;
            }
        }

        // If this dot is the last on all lines it belongs to
        isLastMH = (sharedLineCount == LineControllers.Count);

        if (isLastMH)
            IslastbfBlind = false;
    }

    /// <summary>
    /// Handles selection-related input logic such as deletions or exits.
    /// </summary>
    void HandleSelectionInput()
    {
        if (Input.GetKeyDown(KeyCode.Delete) && this.gameObject.tag == "Chamber")
        {
            if (ReferenceInputField.isFocused) ReferenceInputField.DeactivateInputField();
            if (ILInputField.isFocused) ILInputField.DeactivateInputField();

            DeleteChamber(true);
            isSelected = false;
        }
        else if (Input.GetKeyDown(KeyCode.Return) && !isSetHighlight)
        {
            Deselect();
            app.chamberPropertiesManager.ChamberPropertiesUI.SetActive(false);
        }
    }

    private bool isEditingConnectionDrag = false;
    private ChamberProperties targetChamberArea; // The chamber being edited
    private Vector3 editOffset;
    private Vector2 editOffsetLocal;
    private HashSet<ChamberProperties> affectedChambers;

    /// <summary>
    /// Plan scale is 14.4 world units per metre. Every size and offset conversion in this class
    /// uses it.
    /// </summary>
    private const float UnitsPerMeter = 14.4f;

    /// <summary>
    /// Handles dragging logic when editing connections.
    /// </summary>
    void HandleEditConnectionDrag()
    {
        if (!isEditingConnectionDrag || targetChamberArea == null)
            return;

        var targetRect = targetChamberArea.GetComponent<RectTransform>();
        if (targetRect == null) return;

        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            targetRect,
            Input.mousePosition,
            Camera.main,
            out localPoint
        );

        // editOffsetLocal was captured at drag start, so the dot keeps its grab offset instead of
        // snapping its centre to the cursor.
        Vector2 dotLocalPos = localPoint + editOffsetLocal;

        Rect rect = targetRect.rect;
        // The dot is clamped inside the rect of the chamber being edited. The result is converted
        // back to world space through the same rect.
        dotLocalPos.x = Mathf.Clamp(dotLocalPos.x, rect.xMin, rect.xMax);
        dotLocalPos.y = Mathf.Clamp(dotLocalPos.y, rect.yMin, rect.yMax);

        transform.position = targetRect.TransformPoint(dotLocalPos);

        if (app.chamberPropertiesManager.CurrentChamber != null)
        {
            // World offset to centimetres, using 14.4 units per metre. For example, 7.2 units
            // gives 0.5 m, which is saved as 50 cm.
            Vector2 relative = (Vector2)transform.position - (Vector2)app.chamberPropertiesManager.CurrentChamber.transform.position;

            Vector2 relativeMeters = relative / UnitsPerMeter;

            Vector2 saveOffset = relativeMeters * 100f; // save in cm
            app.chamberPropertiesManager.UpdateConnectionLabelPosition(code, saveOffset);
        }
    }

    /// <summary>
    /// Handles chamber selection when clicked by the user.
    /// </summary>
    public void ChamberSelect()
    {
        // Selection is ignored while any placement tool is active.
        if (app != null && app.drainageTool.placementType != DrainPlan.PlacementType.None) return;
        if (isSetHighlight) return;

        app.panScript.InteractingObj = gameObject;

        // Dimension tool handling: the chamber is an end of the dimension, not a selection.
        if (app.dimTool.isDimensionTool)
        {
            app.dimTool.AddDimension(gameObject, tag);
            return;
        }
        app.objectSelectManager.Selected = gameObject;

        if (app.selectionManager.currentMode == SelectionManager.Mode.Select)
        {
            // This line ensures when right clicking and showing the menu, left click context
            // menu options, they DONT all also deselect
            if (app.menuManager != null && this.gameObject.tag != "Aco")
                app.menuManager.DeselectObjectsExcept(this.gameObject);

            if (app.drainageTool.placementType == DrainPlan.PlacementType.None)
            {
                isSelected = true;

                if (!app.chambersManager.SelectedChambers.Contains(this.gameObject))
                    app.chambersManager.SelectedChambers.Add(this.gameObject);

                // This keeps single selection: every other chamber is dropped from the selected
                // set.
                app.chambersManager.RemoveOtherSelected(this.gameObject);

                app.drainageTool.currentNode = this;
                app.interfaceManager.ExitMenu();

                ShowRefs();
                SetDrainHighlight(true);

                // Show outline/selection box visual
                if (drainStyle != DrainPlan.DrainStyle.None && selectedBox != null)
                    selectedBox.gameObject.SetActive(true);

                app.chamberPropertiesManager.InitChamberProperties(this);

                app.helpText.AddHelpText(new KeyValuePair<Sprite, string>[]
                {
                    new KeyValuePair<Sprite, string>(app.helpText.DeleteKey, "Delete"),
                });
            }
        }
    }

    /// <summary>
    /// Deselects this chamber and cleans up its selected state and UI.
    /// </summary>
    public void Deselect()
    {
        // Unity's overloaded == makes this true for a destroyed component, which happens when this
        // is called from OnDestroy or an event after teardown.
        if (this == null) return;

        // Clear interacting object tracking if this chamber was active
        if (app.panScript.InteractingObj == this.gameObject)
            app.panScript.InteractingObj = null;

        // In editConnections mode, selection is kept; only InteractingObj is cleared.
        if (app.selectionManager.currentMode == SelectionManager.Mode.editConnections) return;
        if (!isSelected) return;

        // Update UI elements if they exist
        if (Borders != null)
            Borders.SetActive(false);

        if (selectedBox != null)
        {
            if (selectedBox.gameObject.activeSelf)
                selectedBox.gameObject.SetActive(false);
        }

        // Clear selection tracking
        if (app.objectSelectManager != null &&
            app.objectSelectManager.Selected == this.gameObject)
        {
            app.objectSelectManager.Selected = null;
        }

        // Deselect drainage tool state
        app.drainageTool.ChamberIsSelect = false;
        app.interfaceManager.ExitMenu();

        // finally, clear this chamber's own selection flag
        isSelected = false;
        ChamberHovering = false;
        app.drainageTool.NodeHovering = false;

        if (this.gameObject.tag == "Aco") // Aco channels also need their parent deselected
        {
            Transform tr = this.gameObject.transform.parent; // get parent's transform
            AcoScript aco = tr != null ? tr.GetComponent<AcoScript>() : null;
            if (aco != null)
            {
                aco.Deselect(); // safely call Deselect
            }
        }

        HideRefs();
        SetDrainHighlight(false);
        app.helpText?.ClearHelpTexts(saveState: true);
    }

    /// <summary>
    /// Handles behavior when the cursor hovers over the chamber.
    /// </summary>
    public void ChamberHover()
    {
        var tool = app.drainageTool;
        ChamberHovering = true;
        tool.NodeHovering = true;
        tool.currentNode = this;

        if (tool.placementType == DrainPlan.PlacementType.Combine)
        {
            app.cursor.ShowVisual(CursorManager.Mode.Add);
            return;
        }

        if (isSetHighlight) return;

        // Dimension tool snap
        if (app.dimTool.isDimensionTool)
        {
            app.dimTool.SnapSecondBracket(transform.position);
            return;
        }

        // Handle chamber hover when placing a pipe
        if (tool.placementType != DrainPlan.PlacementType.None)
        {
            // The pipe being drawn, or its last node, cannot be attached to itself, so no attach
            // hint is shown.
            if (tool.CurrentLine != null && line == tool.CurrentLine) return;
            if (tool.previousNode != null && tool.previousNode == this) return;

            if (tool.previousNode != null)
                app.cursor.ShowVisual(CursorManager.Mode.Add);

            app.drainagePreviewHandler.ToggleChamberPreview(false);
            app.helpText.active = true;

            if (tool.CurrentLine != null)
                app.helpText.AddHelpText(new[]
                {
                    new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Attach To Chamber"),
                    new KeyValuePair<Sprite, string>(app.helpText.Shift, "Combine Mode")
                });
            else
            {
                // give them a hint they can hop dots to combine mode
                app.helpText.AddHelpText(new[]
                {
                    new KeyValuePair<Sprite, string>(app.helpText.Shift, "Combine Mode")
                });
                app.helpText.active = false;
            }

            return;
        }

        // Handle chamber hover when in select mode
        if (app.selectionManager.currentMode != SelectionManager.Mode.Select) return;
        if (isdragging) return;

        if (this == tool.currentNode && isSelected)
            app.helpText.AddHelpText(new[]
            {
                new KeyValuePair<Sprite, string>(app.helpText.DeleteKey, "Delete")
            });
        else
            app.helpText.AddHelpText(new[]
            {
                new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select / Move"),
                new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Properties")
            });

        // Show attach points if needed
        bool needAttach = drainStyle == DrainPlan.DrainStyle.HydroBrake
                       || drainStyle == DrainPlan.DrainStyle.Soakaway
                       || drainStyle == DrainPlan.DrainStyle.SepticTank
                       || drainStyle == DrainPlan.DrainStyle.Interceptor;

        if (needAttach)
        {
            if (AttachPointA != null) AttachPointA.GetComponent<Image>().enabled = true;

            if (drainStyle == DrainPlan.DrainStyle.HydroBrake
             || drainStyle == DrainPlan.DrainStyle.Interceptor)
            {
                if (AttachPointB != null) AttachPointB.GetComponent<Image>().enabled = true;
            }
        }
        ChamberHovering = true;
        tool.NodeHovering = true;

        if (!isSelected && !isdragging)
            StartCoroutine(InitChamberPrompts(false)); // Init prompt for chamber properties
    }


    /// <summary>
    /// Handles behavior when the cursor exits the chamber's hover area.
    /// </summary>
    public void ChamberHoverExit()
    {
        var tool = app.drainageTool;
        ChamberHovering = false;
        tool.NodeHovering = false;

        if (tool.placementType == DrainPlan.PlacementType.Combine)
        {
            app.cursor.HideVisual(); // abort combine preview
            return;
        }

        if (isSetHighlight) return;

        if (app.dimTool.isDimensionTool)
        {
            app.dimTool.ClearSecondBracketSnap();
            return;
        }

        // When leaving hover while still placing:
        if (tool.placementType != DrainPlan.PlacementType.None)
        {
            app.cursor.HideVisual();
            app.cursor.SetGridCursor(
                CursorManager.Mode.None,
                100,
                autoScale: true,
                showMouseCursor: true,
                modeFollow: CursorManager.FollowMode.Snapped
            );
            app.drainagePreviewHandler.ToggleChamberPreview(true);
            // If last dot was first pipe dot, show first dot help texts
            if (line != tool.CurrentLine)
            {
                var hasPrev    = tool.previousNode != null;
                app.drainToolbar.DrainageHelpPrompts(hasPrev);
            }
            return;
        }

        // In select mode, clear text when we move off
        if (!Input.GetMouseButtonDown(0)) //this prevents attach point visual errors (changing mouse from pointer to hand when clicking on attach point)
        {
            
            if (AttachPointA != null)
            {
                AttachPointA.GetComponent<Image>().enabled = false;
            }

            if (AttachPointB != null)
            {
                AttachPointB.GetComponent<Image>().enabled = false;
            }
        }
        if (app.selectionManager.currentMode != SelectionManager.Mode.Select || isdragging) return;

        // If not selected and the panel ISN'T open, clear help text
        if (!isSelected && !app.dimTool.isDimensionTool)
        {
            if (!app.penCanvas.ishovering)
                app.helpText.ClearHelpTexts(true);
            else
                app.penCanvas.SetHelpTexts();
        }

        // If placing a tank, check style
        if (tool.placementType == DrainPlan.PlacementType.Tank)
        {
            // Hovering off a non-tank chamber cancels a pending Tank placement.
            if (drainStyle != DrainPlan.DrainStyle.SepticTank && drainStyle != DrainPlan.DrainStyle.Soakaway)
                tool.placementType = DrainPlan.PlacementType.None;
        }
    }

    /// <summary>
    /// Drag the dot with the mouse.
    /// </summary>
    public void Drag()
    {
        if (app != null && app.drainageTool.placementType != DrainPlan.PlacementType.None) return;

        if (app.selectionManager.currentMode == SelectionManager.Mode.editConnections) // kept separate to avoid changing the select code
        {
            ClearOverlays();
            ReferenceInputField.placeholder.gameObject.SetActive(false);
            ILInputField.placeholder.gameObject.SetActive(false);
            isdragging = true; // Set dragging state
            if (gameObject.tag != "Aco")
            {
                GetAllDotsWithin(); // Refresh the list of contained dots
            }

            // Affected chambers are blind neighbours chained along lines plus nested dots,
            // recursively. Their start positions are snapshotted for the undo record on Drop.
            affectedChambers = GetAffectedChambers(this);
            initialPositions.Clear();
            foreach (var ch in affectedChambers)
                initialPositions[ch.code] = ch.transform.localPosition;

            app.panScript.InteractingObj = this.gameObject;

            handleEditConnectionsDrag(); // basically what is below but relative to the current chamber

            return; //we dont want the select edits
        }
        if (app.selectionManager.currentMode != SelectionManager.Mode.Select) return;


        app.cursor.SetGridCursor(
            CursorManager.Mode.None,
            100,
            autoScale: true,
            showMouseCursor: true,
            modeFollow: CursorManager.FollowMode.Snapped
        );

        isdragging = true; // Set dragging state
        if (this.gameObject.tag != "Aco")
        {
            GetAllDotsWithin(); // Refresh the list of contained dots
        }

        // BUILD affectedChambers + record initialPositions
        affectedChambers = GetAffectedChambers(this);
        initialPositions.Clear();
        foreach (var ch in affectedChambers)
            initialPositions[ch.code] = ch.transform.localPosition;

        HideRefs();
        app.drainageTool.ChamberMoving = true;
        Deselect();
        // Set after Deselect, which releases InteractingObj, so the drag is not taken for a pan.
        app.panScript.InteractingObj = gameObject;
        ClearOverlays();

        // set cursor grid snapping
        if (this.app != null && app.gridManager != null)
        {
            if (drainStyle == DrainPlan.DrainStyle.SVP || drainStyle == DrainPlan.DrainStyle.RWP
            || drainStyle == DrainPlan.DrainStyle.Gully || drainStyle == DrainPlan.DrainStyle.SinkGully
            || drainStyle == DrainPlan.DrainStyle.None)
            {
                app.gridManager.SnapToSquareMode();
            }
            else
            {
                app.gridManager.DefaultSnapMode();
            }
        }

        if (app.textEditor != null)
        {
            app.textEditor.CloseEditor();
        }

        app.helpText.ClearHelpTexts(true);
    }

    /// <summary>
    /// Release the dot when the mouse is released.
    /// </summary>
    public void Drop()
    {
        // A drop without a matching drag, or one made while a placement is active, is ignored. In
        // the placement case isdragging also stays true.
        if (!isdragging) return;
        if (app != null && app.drainageTool.placementType != DrainPlan.PlacementType.None) return;


        isdragging = false; // Reset dragging state

        // EDIT-CONNECTION SPECIAL CASE
        if (app.selectionManager.currentMode == SelectionManager.Mode.editConnections)
        {
            isEditingConnectionDrag = false;
            targetChamberArea = null;

            if (app.chamberPropertiesManager.CurrentChamber != null)
            {
                Vector2 relative = (Vector2)transform.position - (Vector2)app.chamberPropertiesManager.CurrentChamber.transform.position;

                Vector2 relativeMeters = relative / UnitsPerMeter;

                Vector2 saveOffset = relativeMeters * 100f; // save in cm
                app.chamberPropertiesManager.UpdateConnectionLabelPosition(code, saveOffset);
            }
        }
        app.drainageTool.ChamberMoving = false;
        app.cursor.Default();

        if (app.panScript.InteractingObj == this.gameObject)
        {
            app.panScript.InteractingObj = null;
        }

        if (ChamberBlind == false && isBend == false && drainStyle != DrainPlan.DrainStyle.None && this.gameObject.tag != "Aco")
        {
            if (chamberButton != null)
            {
                var colors = chamberButton.colors;
                colors.normalColor = chamberColor;
                chamberButton.colors = colors;
            }
        }
        // Overlays are rebuilt after a 0.1 s delay, once positions have settled.
        StartCoroutine(UpdateOverlays());
        ReferenceInputField.DeactivateInputField();
        Borders.SetActive(false);
        if (app.textEditor != null)
        {
            app.textEditor.CloseEditor();
        }
        app.gridManager.DefaultSnapMode();

        // Nested dots are placed once more at their final offsets and have their overlays rebuilt.
        MoveChambersWithin(true);

        // Only chambers whose local position actually changed go into a single grouped move
        // action. A drag that returns to its start records nothing.
        if (ActionManager.Instance != null && affectedChambers != null)
        {
                var multiPayload = new ActionManager.MultiMovePayload();
                bool anyMoved = false;

                foreach (var ch in affectedChambers)
                {
                    // initialPositions is keyed by code, so two affected chambers sharing a code
                    // would read the same start position.
                    var prev = initialPositions[ch.code];
                    var curr = ch.transform.localPosition;
                    if (prev != curr)
                    {
                        anyMoved = true;
                        multiPayload.objectCodes.Add(ch.code);
                        multiPayload.prevPositions.Add(prev);
                        multiPayload.newPositions.Add(curr);
                    }
                }

                if (anyMoved)
                {
                    ActionManager.Instance.AddAction(
                        "Move Chamber(s)",
                        ActionManager.ActionType.Move,
                        JsonUtility.ToJson(multiPayload),
                        "Chamber" // objectTag can stay vague
                    );
                }
        }

        // Both are reset, so a later Drop without a new Drag records no move.
        affectedChambers = null;
        initialPositions.Clear();
    }

    private HashSet<ChamberProperties> GetAffectedChambers(ChamberProperties root)
    {
        var set = new HashSet<ChamberProperties>();
        CollectAffectedChambers(root, set);
        CollectContainedChambers(root, set);
        return set;
    }

    private void CollectContainedChambers(ChamberProperties root, HashSet<ChamberProperties> set)
    {
        if (root.ChambersWithinData == null) return;

        foreach (ChamberProperties.ChamberData data in root.ChambersWithinData)
        {
            if (data.chamberObject == null) continue;
            ChamberProperties child = data.chamberObject.GetComponent<ChamberProperties>();
            if (child == null) continue;
            // Add returning false means the child was already collected, which prevents infinite
            // recursion through mutually nested chambers.
            if (set.Add(child))
            {
                CollectContainedChambers(child, set);
            }
        }
    }

    private void CollectAffectedChambers(ChamberProperties dot, HashSet<ChamberProperties> set)
    {
        // The visited set stops cycles when two lines share blind dots.
        if (set.Contains(dot)) return;
        set.Add(dot);

        foreach (var line in dot.LineControllers)
        {
            if (line == null) continue;
            int idx = line.dots.IndexOf(dot);
            if (idx == -1) continue;

            int[] neighbors = new int[] { idx - 1, idx + 1 };
            foreach (int ni in neighbors)
            {
                if (ni < 0 || ni >= line.dots.Count) continue;
                var nd = line.dots[ni];
                if (nd == null) continue;
                // The walk only continues through blind neighbours. A non-blind dot ends the chain
                // in that direction without being added.
                if (!nd.ChamberBlind) continue;
                CollectAffectedChambers(nd, set);
            }
        }
    }

    /// <summary>
    /// Handles the drag functionality when editing connections.
    /// </summary>
    void handleEditConnectionsDrag()
    {
        if (app.chamberPropertiesManager.CurrentChamber == null)
        {
            Debug.LogWarning("[ChamberProperties] No active Chamber set!");
            return;
        }

        targetChamberArea = app.chamberPropertiesManager.CurrentChamber;
        var targetRect = targetChamberArea.GetComponent<RectTransform>();
        if (targetRect == null)
        {
            Debug.LogWarning("[ChamberProperties] Target chamber has no RectTransform!");
            return;
        }

        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            targetRect,
            Input.mousePosition,
            Camera.main,
            out localPoint
        );

        Vector2 dotLocalPos = targetRect.InverseTransformPoint(transform.position);
        editOffsetLocal = dotLocalPos - localPoint;

        isEditingConnectionDrag = true;
    }

    public void ShowRefs()
    {
        // Check if the reference field has text
        bool refEmpty = string.IsNullOrEmpty(ReferenceInputField.text);

        // If text strings don't already set their default text values
        if (refEmpty)
        {
            // If there's a TMP placeholder, set it to "Aco" or the chamber name
            TextMeshProUGUI refPlaceholder = ReferenceInputField.placeholder as TextMeshProUGUI;
            if (refPlaceholder != null) {

                if (CompareTag("Aco")) {
                refPlaceholder.text = "Aco"; } else {
                refPlaceholder.text = gameObject.name;
                }
            }

        }
        ReferenceText.gameObject.SetActive(true);
        ReferenceInputField.interactable = true;
        ILInputField.interactable = true;
        ILInputField.placeholder.gameObject.SetActive(false);
        // If there's a placeholder, turn it on if that field is empty
        if (ReferenceInputField.placeholder != null)
        {
            ReferenceInputField.placeholder.gameObject.SetActive(refEmpty);
        }

        if (refEmpty)
        {
            AdjustReferenceInputFieldPosition();
        }
        Borders.SetActive(true);
    }

    public void HideRefs()
    {
        // If both fields are empty, hide ReferenceText
        bool refEmpty = string.IsNullOrEmpty(ReferenceInputField.text);
        bool ilEmpty = string.IsNullOrEmpty(ILInputField.text);

        // Turn off placeholders
        ReferenceInputField.placeholder.gameObject.SetActive(false);
        ILInputField.placeholder.gameObject.SetActive(false);
        
        // Deactivate text input fields
        if (ReferenceInputField.isFocused) ReferenceInputField.DeactivateInputField();
        if (ILInputField.isFocused) ILInputField.DeactivateInputField();
        ReferenceInputField.interactable = false;
        ILInputField.interactable = false;

        if (refEmpty && ilEmpty) ReferenceText.gameObject.SetActive(false);
    }

    private void AdjustReferenceInputFieldPosition()
    {
        // Do not adjust position if this is an Aco
        if (this.gameObject.tag == "Aco")
            return;

        // Get references to the RectTransforms
        var refRect   = ReferenceText.GetComponent<RectTransform>();
        RectTransform chamberRect = this.GetComponent<RectTransform>();

        // Get the Canvas and camera (necessary for ScreenPointToWorldPoint)
        var canvas = refRect.GetComponentInParent<Canvas>();
        Camera uiCamera = null;
        if (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceCamera)
        {
            uiCamera = canvas.worldCamera;
        }

        // Get the chamber's world corners (0..3): bottom-left, top-left, top-right, bottom-right
        Vector3[] worldCorners = new Vector3[4];
        chamberRect.GetWorldCorners(worldCorners);

        // Convert those corners to screen points
        Vector2[] screenPoints = new Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            screenPoints[i] = RectTransformUtility.WorldToScreenPoint(uiCamera, worldCorners[i]);
        }

        // Find the min & max X in screen space
        float minX = screenPoints[0].x;
        float maxX = screenPoints[0].x;

        // Track the top Y in screen space
        float topLeftY = screenPoints[0].y;

        // Compare corners for extremes
        for (int i = 1; i < screenPoints.Length; i++)
        {
            var pt = screenPoints[i];

            if (pt.x < minX) minX = pt.x;
            if (pt.x > maxX) maxX = pt.x;
            // Max y in screen space is the top edge of the chamber, even when rotated.
            if (pt.y > topLeftY) topLeftY = pt.y;
        }

        // Center X between left and right corners
        float centerX = (minX + maxX) * 0.5f;

        // Retrieve the font size from TMP, but default to 0 if null
        float fontSize = 0f;
        var tmp = ReferenceInputField.placeholder as TextMeshProUGUI;
        if (tmp != null)
            fontSize = tmp.fontSize;

        // Vertical gap above the top edge, as a tenth of the placeholder font size. For example,
        // 36 pt gives 3.6 px.
        float yOffset = fontSize / 10;

        Vector2 topLeftScreenPos = new Vector2(centerX, topLeftY + yOffset);

        // Convert that screen position back into world space
        // Note: If you're in Screen Space - Overlay, `uiCamera` is null
        Vector3 worldPos;
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(
                refRect.parent as RectTransform, // parent's RectTransform if needed
                topLeftScreenPos,
                uiCamera,
                out worldPos))
        {
            refRect.position = worldPos;
        }
    }

    public void SetRotationPreserveReference(float newAngle)
    {
        Transform host = transform;

        var aco = GetComponentInParent<AcoScript>();
        if (aco != null)
            host = aco.transform;

        if (ReferenceText == null)
        {
            // Nothing to preserve; just rotate as-is
            host.rotation = Quaternion.Euler(0f, 0f, newAngle);
            return;
        }

        /* -----------------------------------------------------------
         * Pin the label
         * ----------------------------------------------------------- */
        Transform  refT   = ReferenceText.transform;
        // Label world position and rotation are saved before rotating, so the host rotation does
        // not swing the label. The host is the Aco parent when one exists.
        Vector3    relWS  = refT.position;      // current world position
        Quaternion relRot = refT.rotation;      // current world rotation

        /* -----------------------------------------------------------
         * Apply new world‑rotation
         * ----------------------------------------------------------- */
        host.rotation = Quaternion.Euler(0f, 0f, newAngle);

        /* -----------------------------------------------------------
         * Put the label back exactly where it was
         * ----------------------------------------------------------- */
        refT.position = relWS;
        refT.rotation = relRot;
    }

    /// <summary>
    /// Gets the current color of the reference input field as a hex string.
    /// </summary>
    /// <returns>The color of the reference input field as a hex string.</returns>
    public string GetRefColourAsHex()
    {
        string hexColor = UnityEngine.ColorUtility.ToHtmlStringRGB(ReferenceInputField.textComponent.color);
        return "#" + hexColor;
    }

    /// <summary>
    /// Gets the current color of the indicator label text as a hex string.
    /// </summary>
    /// <returns>The color of the indicator label as a hex string.</returns>
    public string GetILColourAsHex()
    {
        string hexColor = UnityEngine.ColorUtility.ToHtmlStringRGB(ILInputField.textComponent.color);
        return "#" + hexColor;
    }

    /// <summary>
    /// Sets the color of the reference input field text based on a hex string.
    /// </summary>
    /// <param name="hexcode">The hex string representing the desired color.</param>
    public void SetRefColourFromHex(string hexcode)
    {
        Color newcolor;
        if (UnityEngine.ColorUtility.TryParseHtmlString(hexcode, out newcolor))
            ReferenceInputField.textComponent.color = newcolor;
    }

    /// <summary>
    /// Sets the color of the indicator label text from a hex string.
    /// </summary>
    /// <param name="hexcode">The hex string representing the desired color.</param>
    public void SetILColourFromHex(string hexcode)
    {
        Color newcolor;
        if (UnityEngine.ColorUtility.TryParseHtmlString(hexcode, out newcolor))
            ILInputField.textComponent.color = newcolor;
    }

    /// <summary>  
    /// Checks whether the reference input field text is currently set to bold.  
    /// </summary>  
    /// <returns>True if the reference input field text is bold, otherwise false.</returns>
    public bool IsRefBold()
    {
        return ReferenceInputField.textComponent.fontStyle.HasFlag(FontStyles.Bold);
    }

    /// <summary>
    /// Checks whether the indicator label text is currently set to bold.
    /// </summary>
    /// <returns>True if the indicator label text is bold, otherwise false.</returns>
    public bool IsILBold()
    {
        return ILInputField.textComponent.fontStyle.HasFlag(FontStyles.Bold);
    }

    /// <summary>
    /// Checks whether the reference input field text is currently set to italic.
    /// </summary>
    /// <returns>True if the reference input field text is italic, otherwise false.</returns>
    public bool IsRefItalic()
    {
        return ReferenceInputField.textComponent.fontStyle.HasFlag(FontStyles.Italic);
    }

    /// <summary>
    /// Checks whether the indicator label text is currently set to italic.
    /// </summary>
    /// <returns>True if the indicator label text is italic, otherwise false.</returns>
    public bool IsILItalic()
    {
        return ILInputField.textComponent.fontStyle.HasFlag(FontStyles.Italic);
    }

    /// <summary>
    /// Checks whether the reference input field text is currently underlined.
    /// </summary>
    /// <returns>True if the reference input field text is underlined, otherwise false.</returns>
    public bool IsRefUnderline()
    {
        return ReferenceInputField.textComponent.fontStyle.HasFlag(FontStyles.Underline);
    }

    /// <summary>
    /// Checks whether the indicator label text is currently underlined.
    /// </summary>
    /// <returns>True if the indicator label text is underlined, otherwise false.</returns>
    public bool IsILUnderline()
    {
        return ILInputField.textComponent.fontStyle.HasFlag(FontStyles.Underline);
    }


    public bool isHighlight()
    {
        if (TextSelected.gameObject.activeSelf) return true;
        return false;
    }

    public string GethighlightColAsHex()
    {
        string hexColor = UnityEngine.ColorUtility.ToHtmlStringRGB(TextSelected.gameObject.GetComponent<Image>().color);
        return "#" + hexColor;
    }

    public float GetHighlightColOpacity()
    {
        return TextSelected.gameObject.GetComponent<Image>().color.a;
    }

    public void SetHighlightColFromHex(string hexColor)
    {
        //highlight the reference text
        TextSelected.SetActive(true);
        if (gameObject.activeInHierarchy)
        {
            // StartCoroutine throws on an inactive object, hence the check. The colour is still
            // applied either way.
            StartCoroutine(HighlightReference());
        }

        if (UnityEngine.ColorUtility.TryParseHtmlString(hexColor, out Color newColor))
            TextSelected.gameObject.GetComponent<Image>().color = newColor;
        else
            Debug.LogError("Failed to parse hex color: " + hexColor);
    }

    private IEnumerator HighlightReference()
    {
        yield return new WaitForSeconds(0.5f);
        TextSelected.gameObject.SetActive(true);
    }

    public void SetChamberStyle(DrainPlan.DrainConfig config)
    {
        if (app == null)
            app = (GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>());
        // Early return if config is null
        if (config == null)
        {
            Debug.LogWarning("Config is null when setting chamber style!");
            return;
        }

        // Decide which renderer based on style
        if (StyleUsesShapeRenderer(config.drainStyle))
        {
            // Switch to outline mode
            SwitchRenderer(RendererMode.Outline);
            // The renderer is switched before the shape is set, so the outline is active when
            // configured.
            if (shapeRenderer != null)
            {
                shapeRenderer.OutlineShape = GetShapeForStyle(config.drainStyle);
                shapeRenderer.OutlineThickness = CalculateOutlineThickness(config.styleSizeMM, config.drainStyle);
            }
        }
        else
        {
            // Default to Image mode
            SwitchRenderer(RendererMode.Image);
            if (ChamberImage != null)
            {
                ChamberImage.sprite = app.chamberStyleManager.GetSpriteForStyle(config.drainStyle);
            }
        }

        // Save style to field
        drainStyle       = config.drainStyle;

        // Apply color & alpha
        SetChamberColor(config.styleColor, config.styleColor.a);

        // Apply the actual width/height to the RectTransform
        ApplyChamberSize(config.styleSizeMM);
    }

    private void ApplyNormalChamberSize(Vector2 sizeMM)
    {
        var rect = GetComponent<RectTransform>();
        if (rect == null) return;

        rect.pivot = new Vector2(0.5f, 0.5f);

        float scale = rect.localScale.x;
        // Millimetres to local units, dividing by localScale so the rendered size stays constant.
        // For example, 1000 mm at scale 2 gives 1 m × 14.4 / 2 = 7.2.
        float w     = (sizeMM.x / 1000f) * UnitsPerMeter / scale;
        float h     = (sizeMM.y / 1000f) * UnitsPerMeter / scale;

        rect.sizeDelta = new Vector2(w, h);

        if (ChamberImage != null)
            ChamberImage.preserveAspect = false;
    }

    public void ApplyChamberSize(Vector2 sizeMM)
    {
        chamberSize = sizeMM;

        if (IsAco)
        {
            ApplyAcoSize(sizeMM);
        }
        else
        {
            ApplyNormalChamberSize(sizeMM);
        }

        return;
    }

    private bool IsAco => this.CompareTag("Aco");

    private RectTransform GetAcoRootRect()
    {
        var aco = GetComponentInParent<AcoScript>();
        return aco?.GetComponent<RectTransform>();
    }

    private void ApplyAcoSize(Vector2 sizeMM)
    {
        var acoRoot = GetAcoRootRect();
        if (acoRoot == null)
        {
            return;
        }

        float w = sizeMM.x / 1000f * UnitsPerMeter;
        float h = sizeMM.y / 1000f * UnitsPerMeter;
        acoRoot.sizeDelta = new Vector2(w, h);
    }
    public void SyncChamberSizeFromRect()
    {
        if (IsAco)
            SyncFromAcoRoot();
        else
            SyncFromNormalChamber();
    }

    private void SyncFromAcoRoot()
    {
         var acoRoot = GetAcoRootRect();
        if (acoRoot == null)
        {
            return;
        }

        // Aco roots are sized without dividing by scale. For example, 14.4 units converts back to
        // 1000 mm.
        float w = acoRoot.sizeDelta.x / UnitsPerMeter * 1000f;
        float h = acoRoot.sizeDelta.y / UnitsPerMeter * 1000f;
        chamberSize = new Vector2(w, h);
    }
    private void SyncFromNormalChamber()
    {
        var rect = GetComponent<RectTransform>();
        if (rect == null) return;

        float scale = rect.lossyScale.x;
        // This is the inverse of ApplyNormalChamberSize, but it uses lossyScale where that method
        // uses localScale. The two only round-trip when the parents are unscaled.
        float w = rect.sizeDelta.x * scale / UnitsPerMeter * 1000f;
        float h = rect.sizeDelta.y * scale / UnitsPerMeter * 1000f;
        chamberSize = new Vector2(w, h);
    }

    /// <summary>
    /// Sets the highlight state of the chamber.
    /// </summary>
    /// <param name="highlight">True to highlight the chamber, false to reset to normal.</param>
    public void SetDrainHighlight(bool highlight)
    {
        if (gameObject.CompareTag("Aco"))
            return;

        isSetHighlight = highlight;
        if (chamberButton == null) return;

        ColorBlock colors = chamberButton.colors;

        if (highlight)
        {
            colors.normalColor = ChamberSelectedColor;
            colors.highlightedColor = ChamberSelectedColor;
            colors.pressedColor = ChamberSelectedColor;
            colors.selectedColor = ChamberSelectedColor;
            colors.disabledColor = ChamberSelectedColor;
        }
        else
        {
            Color newColor;

            // If it's a bend, blind end, or has no style, set transparent
            if (ChamberBlind || isBend || drainStyle == DrainPlan.DrainStyle.None)
                newColor = new Color(0f, 0f, 0f, 0f); // Fully transparent
            else
                newColor = chamberColor;

            colors.normalColor = newColor;

            // Keep highlighted/pressed states static unless needed otherwise
            colors.highlightedColor = ChamberSelectedColor;
            // Highlighted, pressed and selected colours stay the selection colour even when not
            // highlighted, so hover and press still show it.
            colors.pressedColor = ChamberSelectedColor;
            colors.selectedColor = ChamberSelectedColor;
            colors.disabledColor = newColor; // Optional: keep disabled appearance consistent
        }

        chamberButton.colors = colors;
    }

    /// <summary>
    /// Deletes the current chamber from the scene.
    /// </summary>
    public void DeleteChamber(bool recordAction = false)
    {
        // Deselect runs first so that selection UI, help text and hover state no longer point at
        // this object once it is destroyed.
        Deselect(); // ensure everything is decoupled first
        app.textEditor?.CloseEditor();
        app.interfaceManager?.ExitMenu();

        if (app.drainageTool != null)
        {
            app.drainageTool.NodeHovering = false;
            app.drainageTool.isoverlayhover = false;
        }

        // The snapshot must be taken before any line is touched, so the undo payload holds the
        // full pre-delete state.
        if (recordAction && !ActionManager.suppressDeleteRecording)
        {
            var payload = new ActionManager.RunAwareDotPayload
            {
                dotJson = SaveBuildManager.Instance.SaveDotToJson(gameObject, useCurrentData: true),
                lineJsons = new List<string>(),
                lineRunNames = new List<string>(),
                lineRunTypes = new List<DrainPlan.SewerType>()
            };

            Transform containerTr = null;
            if (LineControllers.Count > 0 && LineControllers[0] != null)
                containerTr = LineControllers[0].transform.parent;

            foreach (var lc in LineControllers)
            {
                if (lc == null) continue;

                int willRemain = 0;
                foreach (var d in lc.dots)
                {
                    if (d == null) continue;
                    if (d == this) continue;
                    if (d.ChamberBlind) continue;
                    willRemain++;
                }

                // A normal chamber's lines are all destroyed below, so their JSON and run are
                // stored in the undo payload for restoring; so is a blind dot's line with fewer
                // than two non-blind dots left. A blind dot's lines keeping two or more survive
                // the delete and need no snapshot.
                if (willRemain < 2 || !ChamberBlind)
                {
                    payload.lineJsons.Add(SaveBuildManager.Instance.SaveLineToJson(lc));
                    payload.lineRunNames.Add(lc.transform.parent.name);
                    payload.lineRunTypes.Add(lc.sewerType);
                }
            }

            if (containerTr != null)
                payload.runContainerLocalPosition = containerTr.localPosition;

            ActionManager.Instance.AddAction(
                "Delete Chamber",
                ActionManager.ActionType.Delete,
                JsonUtility.ToJson(payload),
                "Chamber"
            );
        }

        // The list is copied before iterating because UnassignDot removes entries from
        // this.LineControllers.
        var linesToDestroy = new List<lineController>();
        foreach (var lc in new List<lineController>(this.LineControllers))
        {
            if (lc == null) continue;
            // A blind dot only destroys its own blind line and is just unhooked from regular
            // lines. A normal chamber destroys every line it is on, detaching the blind dot from
            // each blind line first.
            if (ChamberBlind)
            {
                if (lc.blindline)
                    linesToDestroy.Add(lc);
                else
                    UnassignDot(lc, this);
            }
            else
            {
                if (lc.blindline)
                {
                    var parentMHPD = lc.dots.FirstOrDefault(d => d != null && d.ChamberBlind);
                    if (parentMHPD != null) UnassignDot(lc, parentMHPD);
                    linesToDestroy.Add(lc);
                }
                else
                {
                    linesToDestroy.Add(lc);
                }
            }
        }

        foreach (var lc in linesToDestroy)
        {
            if (lc == null) continue;

            var parentTr = lc.transform.parent;

            foreach (var d in lc.dots)
            {
                if (d == null) continue;
                d.LineControllers.Remove(lc);
                d.SetPrimaryLine();
            }

            // The line is detached before Destroy because destruction is deferred to the end of
            // the frame. Without this, the GetComponentsInChildren check below would still count
            // it and the empty run would never be removed.
            lc.transform.SetParent(null, false);
            Destroy(lc.gameObject);

            // The run container is removed once its last line has gone.
            if (parentTr != null && parentTr.GetComponentsInChildren<lineController>().Length == 0)
                Destroy(parentTr.gameObject);
        }

        Destroy(gameObject);
    }

    private void UnassignDot(lineController line, ChamberProperties dot)
    {
        if (line == null || dot == null) return;
        if (!line.dots.Contains(dot)) return;

        line.dots.Remove(dot);
        dot.LineControllers.Remove(line);
        dot.SetPrimaryLine();

        if (line.lineRenderer != null)
        {
            // The line renderer is resized to the remaining dots and repositioned after removal.
            line.lineRenderer.positionCount = line.dots.Count;
            for (int i = 0; i < line.dots.Count; i++)
                line.lineRenderer.SetPosition(i, line.dots[i].transform.position);
        }

        line.RebuildOverlays();
    }

    /// <summary>
    /// Updates the overlays after a short delay to allow for positional updates.
    /// </summary>
    private IEnumerator UpdateOverlays()
    {
        yield return new WaitForSeconds(0.1f);
        PopulateOverlays();
    }

    /// <summary>
    /// Clears overlays for this dot and connected overlay dots.
    /// </summary>
    public void ClearOverlays()
    {
        app.interfaceManager.ExitMenu();
        if (LineControllers != null && LineControllers.Count > 0)
        {
            foreach (lineController _line in LineControllers)
            {
                if (_line != null)
                {
                    _line.arrowlinerenderer.ClearArrows();
                    _line.arrowlinerenderer.gameObject.SetActive(false);
                    _line.AddOverlaysScript.SetOverlaysActive(false);
                }
            }
        }

        // Blind dots skip the neighbour walk. This stops infinite mutual recursion, because
        // HandleOverlay only ever recurses into blind dots.
        if (line != null && ChamberBlind == false)
        {
            // when selecting each dot we dont want it to clear
            // overlays from the connected dots
            if (line.dots != null && line.dots.Count > 1)
            {
                ProcessNeighbors(this, false);
            }
        }
    }

    public void PopulateOverlays()
    {
        if (LineControllers != null && LineControllers.Count > 0)
        {
            foreach (lineController _line in LineControllers)
            {
                if (_line != null)
                {
                    _line.arrowlinerenderer.UpdateArrows();
                    _line.arrowlinerenderer.gameObject.SetActive(true);
                    _line.AddOverlaysScript.UpdateLineOverlays();
                    _line.AddOverlaysScript.SetOverlaysActive(true);
                }
            }
        }

        if (line != null && ChamberBlind == false)
        {
            if (line.dots != null && line.dots.Count > 1)
            {
                ProcessNeighbors(this, true);
            }
        }
    }

    public IEnumerator populateOverlaysAfterFrame()
    {
        yield return new WaitForEndOfFrame();
        PopulateOverlays();
    }

    /// <summary>
    /// Toggles overlays on or off for a specified dot.
    /// </summary>
    /// <param name="dot">The dot to toggle overlays for.</param>
    /// <param name="isPopulate">True to show overlays, false to hide them.</param>
    private void HandleOverlay(ChamberProperties dot, bool isPopulate)
    {
        if (isPopulate)
            dot.PopulateOverlays();
        else
            dot.ClearOverlays();
    }

    /// <summary>
    /// Shows the chamber prompts after a frame if the chamber is still hovered.
    /// </summary>
    /// <param name="showChamberPropertiesPrompt">Whether to also show the chamber properties prompt.</param>
    private IEnumerator InitChamberPrompts(bool showChamberPropertiesPrompt)
    {
        yield return new WaitForEndOfFrame();
        if (ChamberHovering)
        {
            app.drainageTool.currentNode = this;
            app.drainToolbar.SetChamberPrompts(this, showChamberPropertiesPrompt); // this function enables the "Delete Prompt" and "Chamber Properties Prompt" if last arg is true
        }
    }

    /// <summary>
    /// Gets a list of the Code of all dots that reside within the geometric space of this dot (for chamber movement)
    /// </summary>
    private void GetAllDotsWithin()
    {
        // None and Point styles have no area, so their previous nested list is kept unchanged.
        if (drainStyle != DrainPlan.DrainStyle.None && drainStyle != DrainPlan.DrainStyle.Point && app.drainageTool != null) // Do not check if chamber if base style
        {
            RectTransform chamberRect = GetComponent<RectTransform>();

            // Get all corner coordinates
            Vector3[] worldCorners = new Vector3[4];
            chamberRect.GetWorldCorners(worldCorners);

            // Calculate center of polygon
            Vector3 center = (worldCorners[0] + worldCorners[2]) * 0.5f;

            // Expand corners slightly from center
            float scaleFactor = 0.05f; // tweak as needed
            for (int i = 0; i < worldCorners.Length; i++)
            {
                Vector3 direction = (worldCorners[i] - center).normalized;
                worldCorners[i] += direction * scaleFactor;
            }

            List<ChamberData> containedDotObjects = new List<ChamberData>();

            foreach (Transform dot in app.drainageTool.dotparent.transform)
            {
                if (dot.gameObject == gameObject) continue;

                Vector2 dotPosition = new Vector2(dot.position.x, dot.position.y);

                if (IsPointInPolygon(dotPosition, worldCorners))
                {
                    ChamberProperties props = dot.GetComponent<ChamberProperties>();
                    // Only combine nodes are carried along with the chamber; other dots inside the
                    // area stay put.
                    if (props != null && props.isCombineNode)
                    {
                        Vector3 relative = dot.position - transform.position;
                        containedDotObjects.Add(new ChamberData(dot.gameObject, relative));
                        props.ClearOverlays(); // We dont want these overlays to be visible
                    }
                }
            }
            // The list is replaced entirely, so dots that have left the area are no longer moved.
            ChambersWithinData = containedDotObjects; // Store useful data to set positions later on
        }
    }

    private bool IsPointInPolygon(Vector2 point, Vector3[] polygon)
    {
        int j = polygon.Length - 1;
        bool inside = false;

        for (int i = 0; i < polygon.Length; i++)
        {
            // Even-odd ray cast: each polygon edge that straddles the point's y and lies to the
            // right of it flips the result. An odd number of crossings means inside. The straddle
            // test also guarantees the divisor (polygon[j].y - polygon[i].y) is never zero.
            if ((polygon[i].y > point.y) != (polygon[j].y > point.y) &&
                (point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x))
            {
                inside = !inside;
            }
            j = i;
        }

        return inside;
    }

    /// <summary>
    /// Changes the position of chambers within the chamber
    /// </summary>
    private void MoveChambersWithin(bool Rebuildoverlays = false)
    {
        if (drainStyle != DrainPlan.DrainStyle.None && drainStyle != DrainPlan.DrainStyle.Point) // Do not check if chamber if base style
        {
            foreach (ChamberData data in ChambersWithinData)
            {
                GameObject dotObj = data.chamberObject;
                if (dotObj != null && dotObj.activeSelf)
                {
                    dotObj.transform.position = gameObject.transform.position + data.relativePosition;
                    if (Rebuildoverlays == true)
                    {
                        ChamberProperties dotProp = dotObj.GetComponent<ChamberProperties>();
                                
                        if (dotProp != null)
                        {
                            dotProp.PopulateOverlays();
                        }
                    }
                }
            }
        }
    }

    private void ProcessNeighbors(ChamberProperties dot, bool isPopulate)
    {
        // Index of the current dot in the line
        int index = line.dots.IndexOf(dot);
        if (index == -1)
        {
            Debug.LogWarning("Dot not found in line.");
            return;
        }

        // We look left and right
        int[] directions = new int[] { -1, +1 };

        foreach (int dir in directions)
        {
            // Start next to the current dot
            int i = index + dir;

            // Overlays are walked outward through consecutive blind dots and stop at the first
            // non-blind or null dot. ProcessNeighbors uses this.line, so dot must be on that line.
            while (i >= 0 && i < line.dots.Count)
            {
                var nextDot = line.dots[i];
                if (nextDot == null)
                {
                    break;
                }

                // Stop if this dot is NOT a MPD 
                if (!nextDot.ChamberBlind)
                {
                    break;
                }

                // Handle overlays for this MPD neighbor
                HandleOverlay(nextDot, isPopulate);

                i += dir;
            }
        }

        // Finished processing overlays for left and right
        return;
    }

    public Vector3 GetAttachmentPointAPos()
    {
        Vector3 localPosition = new Vector3();
        if (AttachPointA != null)
        {
            localPosition = AttachPointA.transform.localPosition;
        }
        return localPosition;
    }

    public Vector3 GetAttachmentPointBPos()
    {
        Vector3 localPosition = new Vector3();
        if (AttachPointB != null)
        {
            localPosition = AttachPointB.transform.localPosition;
        }
        return localPosition;
    }

    public void SetChamberColor(Color color, float alpha)
    {
        if (gameObject.CompareTag("Aco"))
        return; 
    
        if (chamberButton == null) return;

        ColorBlock colors = chamberButton.colors;
        color.a = alpha;
        colors.normalColor = color;
        chamberColor = color; // Save for later!
        chamberButton.colors = colors;
    }

    public void SetChamberColorWithHex(string hexcode, float alpha)
    {
        if (gameObject.CompareTag("Aco"))
        return;

        if (chamberButton == null) return;
        ColorBlock colors = chamberButton.colors;
        if (UnityEngine.ColorUtility.TryParseHtmlString(hexcode, out Color newcolor))
        {
            newcolor.a = alpha;
            colors.normalColor = newcolor;
            chamberColor = newcolor;
        }
        else
        {
            Debug.Log("Failed To Parse: " + hexcode);
        }
        chamberButton.colors = colors;
    }

    public string GetChamberColorAsHexCode()
    {
        string hexColor = UnityEngine.ColorUtility.ToHtmlStringRGB(chamberColor);
        return "#"+ hexColor;
    }

    public int GetIndexOnLine()
    {
        int ReturnIndex = 0;
        if (line != null)
        {
            if (line.dots.Count > 0)
            {
                // Returns -1 if the dot is not on its own line, and 0 when there is no line or the
                // line is empty.
                ReturnIndex = line.dots.IndexOf(gameObject.GetComponent<ChamberProperties>());
            }
        }

        return ReturnIndex;
    }

    /// <summary>
    /// Generates a random string of specified length.
    /// </summary>
    /// <returns>A random string.</returns>
    public string GenerateRandomString()
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        char[] stringChars = new char[codelength];
        // One generator for every chamber: a new time-seeded Random per call would give identical
        // codes to chambers made in the same tick.
        for (int i = 0; i < codelength; i++)
        {
            stringChars[i] = chars[codeRandom.Next(chars.Length)];
        }

        return new string(stringChars);
    }
    /// <summary>
    /// sets primary line from list of linecontrollers (for example this might be a node with multiple outgoing lines)
    /// </summary>
    public void SetPrimaryLine()
    {
        // Destroyed lines compare equal to null in Unity, so they are filtered out first. The list
        // is rebuilt here, which is why callers that remove lines can call this straight after.
        LineControllers = LineControllers.Where(lc => lc != null && lc.gameObject != null).ToList();
        // Check if LineControllers is null or empty
        if (LineControllers == null || LineControllers.Count == 0)
        {
            // Set default values or handle the case where LineControllers is empty
            line = null;
            linecode = "";
            return;
        }

        // Blind dots keep the line named by linecode when it still exists. Otherwise they fall
        // back to the first remaining line, and linecode is left unchanged.
        if (this.ChamberBlind)
        {
            if (!string.IsNullOrEmpty(linecode))
            {
                var matching = LineControllers.FirstOrDefault(lc => lc.code == linecode);
                if (matching != null)
                {
                    line = matching;
                    return;
                }
            }
            //if blindend: assume theyre coming on from the right (there are no other option)
            line = LineControllers.First();
            return;
        }

        // Lines are grouped by their parent run, and the largest group wins. For example, three
        // lines under run A and one under run B pick the first line of run A. Ties go to the group
        // met first, since OrderByDescending is a stable sort.
        var group = LineControllers
            .GroupBy(lc => lc.transform.parent)                 // Group lines by their parent transform
            .OrderByDescending(g => g.Count())              // Order the groups by the number of lines in descending order
            .First();


        line = group.First();
        linecode = line.code;
    }

    /// <summary>
    /// Determines if a given drainage style should use the ShapeOutline component
    /// instead of the standard image renderer.
    /// </summary>
    private bool StyleUsesShapeRenderer(DrainPlan.DrainStyle style)
    {
        // Order matters here: the "triangle" check must run before "_outline", so triangle outline
        // styles still use the Image renderer.
        string styleString = style.ToString().ToLower();

        // Triangle pipetips always use Image renderer
        if (styleString.Contains("triangle"))
            return false;

        // Outline styles always use ShapeOutline
        if (styleString.EndsWith("_outline"))
            return true;

        // Circle filled styles use ShapeOutline (Circle_Closed)
        if (style == DrainPlan.DrainStyle.MH_Circle_Filled ||
            style == DrainPlan.DrainStyle.MH_Circle_Outline ||
            style == DrainPlan.DrainStyle.IC_Circle_Filled)
            return true;

        // Special cases: chambers primarily drawn as shapes
        bool isSpecialShape =
            style == DrainPlan.DrainStyle.SepticTank ||
            style == DrainPlan.DrainStyle.Soakaway ||
            style == DrainPlan.DrainStyle.Gully ||
            style == DrainPlan.DrainStyle.SinkGully ||
            style == DrainPlan.DrainStyle.Interceptor ||
            style == DrainPlan.DrainStyle.HydroBrake;

        if (isSpecialShape)
            return true;

        // Everything else = Image renderer
        return false;
    }

    public void SwitchRenderer(RendererMode mode)
    {
        currentRendererMode = mode;

        // Update visibility
        if (mode == RendererMode.Image)
        {
            if (ChamberImage != null) ChamberImage.gameObject.SetActive(true);
            if (shapeRenderer != null) shapeRenderer.gameObject.SetActive(false);
        }
        else
        {
            if (ChamberImage != null) ChamberImage.gameObject.SetActive(false);
            if (shapeRenderer != null) shapeRenderer.gameObject.SetActive(true);
        }

        // Update the Button's targetGraphic so Unity's colors apply
        if (chamberButton != null)
        {
            // The Button tints only its targetGraphic, so it must be re-pointed after each switch.
            // If the chosen renderer is missing, VisualGraphic is null and no tint applies.
            chamberButton.targetGraphic = VisualGraphic;
        }
    }
    private ShapeOutline.Shape GetShapeForStyle(DrainPlan.DrainStyle style)
    {
        string styleString = style.ToString().ToLower();

        if (style == DrainPlan.DrainStyle.SinkGully) return ShapeOutline.Shape.SinkGully;
        if (style == DrainPlan.DrainStyle.Gully) return ShapeOutline.Shape.Gully;
        if (style == DrainPlan.DrainStyle.SepticTank) return ShapeOutline.Shape.SepticTank;
        if (style == DrainPlan.DrainStyle.Soakaway) return ShapeOutline.Shape.Soakaway;
        if (style == DrainPlan.DrainStyle.Interceptor) return ShapeOutline.Shape.Interceptor;
        if (style == DrainPlan.DrainStyle.HydroBrake) return ShapeOutline.Shape.HydroBrake;
        
        if (style == DrainPlan.DrainStyle.MH_Circle_Outline || style == DrainPlan.DrainStyle.IC_Circle_Outline)
            return ShapeOutline.Shape.Circle_Open;
        
        if (style == DrainPlan.DrainStyle.MH_Circle_Filled || style == DrainPlan.DrainStyle.IC_Circle_Filled)
            return ShapeOutline.Shape.Circle_Closed;

        // Default for squares/rect types
        if (styleString.Contains("square") || styleString.Contains("rect"))
            return ShapeOutline.Shape.Square_Open;

        return ShapeOutline.Shape.Square_Open; // fallback
    }
    private float CalculateOutlineThickness(Vector2 sizeMM, DrainPlan.DrainStyle style)
    {
        // Thickness is 2% of the smaller side, so a 600 × 900 mm chamber gets 12. Fixed values for
        // some styles replace this. The clamp to 4–18 then raises SinkGully's 1 to 4.
        float size = Mathf.Min(sizeMM.x, sizeMM.y);
        const float basePercent = 0.02f;
        float thickness = size * basePercent;

        // Force specific thickness for these styles
        if (style == DrainPlan.DrainStyle.Gully || style == DrainPlan.DrainStyle.Interceptor)
            thickness = 5.5f;

        if (style == DrainPlan.DrainStyle.SinkGully)
            thickness = 1f;

        if (style == DrainPlan.DrainStyle.Soakaway || style == DrainPlan.DrainStyle.SepticTank)
            thickness = 10f;

        return Mathf.Clamp(thickness, 4f, 18f);
    }

    /// <summary>
    /// Snapshot of the chamber state taken before a
    /// Run-Aware Edit (style / colour / size changes).
    /// </summary>
    [SerializeField] public ActionManager.RunAwareEditPayload prevRunAwareEdit;
    private bool wasSelected = false;
    [HideInInspector] public bool suppressRunAwareEdit;

    public void RecordRunAwareEdit(string label)
    {
        // This flag is single-use: it skips exactly one recording, then clears itself and the
        // snapshot.
        if (suppressRunAwareEdit) {
            Debug.Log("[RecordRunAwareEdit] Skipped – prefab replacement handled elsewhere.");
            suppressRunAwareEdit = false;
            prevRunAwareEdit     = null;
            return;
        }

        if (prevRunAwareEdit == null || string.IsNullOrEmpty(prevRunAwareEdit.oldDotJson))
        {
            Debug.LogWarning("[RecordRunAwareEdit] Invalid payload. Aborting.");
            prevRunAwareEdit = null;
            return;
        }

        string newDotJson = SaveChamberData();         // current.
        if (string.IsNullOrEmpty(newDotJson))
        {
            Debug.LogWarning("new chamber data is null or empty. Aborting action recording.");
            prevRunAwareEdit = null;
            return;
        }
        // Identical before and after JSON means nothing changed, so no undo step is added.
        if (newDotJson == prevRunAwareEdit.oldDotJson)
        {
            Debug.LogWarning("No changes detected in chamber edit. Skipping action recording.");
            prevRunAwareEdit = null;
            return;
        }
        prevRunAwareEdit.newDotJson = newDotJson;      // snapshot

        // grab its current tag for the log entry
        string entryTag = this.gameObject.tag;
        // The tag stored in the saved JSON takes precedence over the live object tag for the log
        // entry.
        var dotInfo = JsonUtility.FromJson<DataModels.DotInfo>(newDotJson);
        if (dotInfo != null && !string.IsNullOrEmpty(dotInfo.objTag))
        {
            entryTag = dotInfo.objTag;
        }

        ActionManager.Instance.AddAction(
            label,                                   // e.g. "Edit Chamber"
            ActionManager.ActionType.Edit,
            JsonUtility.ToJson(prevRunAwareEdit),    // exactly what the Manager knows how to read
            entryTag                                  // optional tag
        );

        prevRunAwareEdit = null;                        // reset for next cycle
    }

    public string SaveChamberData()
    {
        if (app.saveManager == null)
        {
            Debug.LogWarning("Save Manager is null, cannot save chamber data!");
            return null;
        }
        // The highlight is removed during the save so the selection colour is not stored as the
        // chamber colour, and is put back after it only for a chamber that was selected.
        if (isSelected) 
        {
            wasSelected = true;
            SetDrainHighlight(false); // if we just capture this as is, itll have the highlight colour
        }
        string chamberData = SaveBuildManager.Instance.SaveDotToJson(gameObject, useCurrentData: false);

        if (wasSelected) 
        {
            SetDrainHighlight(true);
            wasSelected = false;
        }
        return chamberData;
    }

    /// <summary>
    /// Captures the complete “before‑edit” snapshot for a Run‑Aware Edit.
    /// Stores the chamber’s own JSON and the JSON of every line attached to it.
    /// </summary>
    public ActionManager.RunAwareEditPayload CaptureRunAwareEditState()
    {
        var payload = new ActionManager.RunAwareEditPayload
        {
            oldDotJson = SaveChamberData()
        };

        // Prevents duplicate logging, caused pipes to spawn on undo
        foreach (lineController line in LineControllers)
        {
            if (line == null || string.IsNullOrEmpty(line.code)) continue;

            bool alreadyLogged = false;
            // Each line is saved once, keyed by its code, even if it appears more than once in
            // LineControllers.
            for (int i = 0; i < payload.lineJsons.Count; i++)
            {
                var loggedLine = JsonUtility.FromJson<DataModels.LineInfo>(payload.lineJsons[i]);
                if (loggedLine != null && loggedLine.code == line.code)
                {
                    alreadyLogged = true;
                    break;
                }
            }
            if (alreadyLogged) continue;

            payload.lineJsons.Add(SaveBuildManager.Instance.SaveLineToJson(line));

            // remember which Water Run + sewerType this line belonged to
            var runTransform = line.transform.parent;
            payload.lineRunNames.Add(runTransform != null ? runTransform.name : string.Empty);
            payload.lineRunTypes.Add(line.sewerType);
        }

        if (payload.lineRunNames.Count > 0)
        {
            // The run position is taken from the first logged run only, looked up by name. Runs
            // with duplicate names resolve to whichever GameObject.Find returns.
            var runGO = GameObject.Find(payload.lineRunNames[0]);
            if (runGO != null)
                payload.runContainerLocalPosition = runGO.transform.localPosition;
        }

        return payload;
    }
}

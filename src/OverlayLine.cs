using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Overlay for one pipe line. It tints every active line of the parent lineController on hover,
/// click and selection, and runs the blind-connection flow. The flow previews a point on the pipe,
/// confirms it on left click and cancels it on right click.
/// </summary>
public class OverlayLine : MonoBehaviour
{
    private UIServiceHub app;
    private lineController lineController;
    private PenCanvas pencanvas;

    [Header("Line")]
    public LineRenderer Line;
    [HideInInspector] public GameObject lineobj;

    [Header("Blind Point")]
    public GameObject BlindPoint_Prefab;
    public GameObject blindPoint_;
    public Vector3 Blindpos;
    public bool isblindactive = false;

    [Header("actions")]
    public bool ishovering = false;

    [Header("Selection / Overlay")]
    public bool isSelected;
    public GameObject OverlayGlow;
    public Button OverlayBttn;
    public Color SelectedColor;
    public Color DisabledColor;

    [Header("References")]
    public GameObject BindedRef;
    private ReferenceScript refScript;

    private int nearestPointIndex1;
    private int nearestPointIndex2;

    private bool blindJustActivated = false;

    [Header("Line Visual FX")]
    private float linePulseTime = 0f;
    private const float linePulseSpeed = 2.5f;
    private const float linePulseIntensity = 0.5f;

    private bool lineFlashActive = false;
    private float lineFlashTimer = 0f;
    private const float lineFlashDuration = 0.12f;

    private IEnumerable<LineRenderer> GetTargetLines()
    {
        // Refs may still be unresolved when this runs before Start, or during OnEnable, so resolve
        // them lazily here.
        EnsureLineRefs();
        if (lineController == null)
            yield break;

        // Apply colors to every active line of the controller, not only Line,
        // so all pipes in the group share the same tint.
        foreach (LineRenderer lr in lineController.GetAllActiveLines())
            if (lr != null) yield return lr;
    }

    private void OnEnable()
    {
        EnsureLineRefs();
        ResetVisualState();
    }

    private void OnDisable()
    {
        StopAllCoroutines();

        isSelected = false;
        ishovering = false;
        isblindactive = false;
    }

    private void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        pencanvas = FindFirstObjectByType<PenCanvas>();

        EnsureLineRefs();

        if (OverlayGlow != null)
            OverlayBttn = OverlayGlow.GetComponent<Button>();

        ResetVisualState();

        // Left clicks on the pen canvas deselect this line. The listener is removed at destroy.
        pencanvas.OnPenCanvasLeftClickEvent += Deselect;
    }

    private void OnDestroy()
    {
        if (pencanvas != null) pencanvas.OnPenCanvasLeftClickEvent -= Deselect;
    }

    private void Update()
    {
        HandleFocusHighlight();
        UpdateLineVisuals();

        if (isblindactive)
        {
            // Recreate the blind preview if it was destroyed.
            if (blindPoint_ == null)
            {
                // FindClosest spawns a new preview at the cursor, so a destroyed preview reappears
                // the next frame.
                FindClosest();
            }
            else
            {
                UpdateBlindPointPosition();

                // Set during the activating click and cleared one frame later. Without it, the
                // same left click that entered blind mode would confirm the connection at once.
                if (!blindJustActivated)
                {
                    if (Input.GetMouseButtonDown(0))
                        ConfirmBlind();

                    if (Input.GetMouseButtonDown(1))
                        CancelBlind();
                }
            }
        }


        if (isSelected && Input.GetKeyDown(KeyCode.Delete))
        {
            DeleteLine();
            // DeleteLine removes this object through the controller, so nothing after it may touch
            // this line.
            return;
        }

    }

    private void EnsureLineRefs()
    {
        if (lineController == null)
        {
            lineController = GetComponentInParent<lineController>();
            if (lineController == null)
                Debug.LogError("[OverlayLine:" + name + "] Could not find lineController in parents.");
        }

        if (Line == null)
        {
            Line = GetComponentInParent<LineRenderer>();
            if (Line == null)
                Debug.LogError("[OverlayLine:" + name + "] Could not find LineRenderer in parents.");
        }


        if (lineController != null)
            lineobj = lineController.gameObject;
    }

    public void Click()
    {
        // Stop any blinking/glow effects (blind active or not)
        StopAllLineEffects();

        // Effects are stopped before the blind-active check, so a repeat click on a blind-active
        // line still clears flash and pulse.
        var tool = app.drainageTool;

        // Don't allow clicking THIS line again if it's already blind-active
        if (isblindactive)
            return;

        // Only handle blind workflow if NOT hovering a node
        if (!tool.NodeHovering)
        {
            // You were in node-add mode OR mid-chain(previousNode set)
            // Clicking a pipe means: "connect this new chamber into the pipe" => blind
            if (tool.placementType != DrainPlan.PlacementType.None || tool.previousNode != null)
            {
                FindClosest();
                isblindactive = true;

                // Raised before the coroutine starts. The coroutine lowers it after one yielded
                // frame.
                blindJustActivated = true;
                StartCoroutine(ClearBlindJustActivated());

                tool.placementType = DrainPlan.PlacementType.Blind;
                tool.CoreLine = lineController;
                tool.FocusedOverlay = this;

                // Make sure we are NOT in select mode if we are doing a blind connection
                app.cursor.AddMode(false);

                // Hide preview
                app.drainagePreviewHandler.ToggleChamberPreview(false);

                app.helpText.AddHelpText(
                    new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Confirm Connection"),
                    new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Cancel")
                );

                return;
            }
        }

        // Normal select flow
        if (tool.placementType == DrainPlan.PlacementType.None &&
            app.selectionManager.currentMode == SelectionManager.Mode.Select)
        {
            app.linePropertiesManager.InitLineProperties(this);
            PlayClickFlash();
            isSelected = true;
        }
    }

    public void Deselect()
    {
        // An inactive or destroyed line, or one without its controller, is left untouched.
        if (this == null || !gameObject || !gameObject.activeInHierarchy || lineController == null)
            return;

        // A hovered line ignores the canvas click because that click belongs to this line.
        if (ishovering)
            return;

        if (isblindactive)
            return;

        StopAllLineEffects();

        Unhighlight();

        if (OverlayBttn != null)
        {
            var colors = OverlayBttn.colors;
            colors.normalColor = DisabledColor;
            OverlayBttn.colors = colors;
        }


        if (isblindactive)
            CancelBlind();


        if (!isSelected)
        {
            app.helpText.active = true;

            // Only clear the help texts when the pen layer is not hovered;
            // otherwise restore the pen layer's hints.
            if (!pencanvas.ishovering)
                app.helpText.ClearHelpTexts(true);
            else
                pencanvas.SetHelpTexts();

            return;
        }


        app.helpText.active = true;
        isSelected = false;

        // Release the pan script's grab only if this line holds it, so another object's
        // interaction is left alone.
        PanScript panScript = FindFirstObjectByType<PanScript>();
        if (panScript != null && panScript.InteractingObj != null && panScript.InteractingObj == gameObject)
        {
            panScript.InteractingObj = null;
        }

        if (!pencanvas.ishovering)
            app.helpText.ClearHelpTexts(true);
        else
            pencanvas.SetHelpTexts();


        if (BindedRef != null)
        {
            if (refScript == null)
                refScript = BindedRef.GetComponent<ReferenceScript>();

            if (refScript != null && refScript.gameObject)
                refScript.ToggleReference();
        }
    }

    public void PipeHover()
    {
        var tool = app.drainageTool;
        if (tool == null) return;

        lineController lc = Line?.GetComponent<lineController>();
        if (lc == null) return;

        ishovering = true;
        tool.isoverlayhover = true;

        if (isSelected)
            return;

        // Focused overlay during placement keeps its own highlight
        if (tool.FocusedOverlay == this && tool.placementType != DrainPlan.PlacementType.None)
            return;

        // 1) Blind-eligible state (node added previously)
        if (tool.previousNode != null )
        {
            app.cursor.ShowVisual(CursorManager.Mode.Add, true, 100f);
            app.drainagePreviewHandler.ToggleChamberPreview(false);

            if (!tool.NodeHovering)
            {
                app.helpText.active = true;
                app.helpText.AddHelpText(
                    new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Connect To Line")
                );
            }
        }

        // 2) Normal hover logic
        if (tool.placementType == DrainPlan.PlacementType.Blind)
        {
            // While blind placement is running, hovering another pipe moves the blind focus and
            // preview onto it.
            SwitchBlindFocus();
            SetHighlighted();
            return;
        }


        // Normal hover when CurrentLine is set
        if (tool.placementType != DrainPlan.PlacementType.None && tool.CurrentLine != null)
        {
            // If you are already attached/building on this same line, do nothing
            if (tool.CurrentLine == lc)
                return;

            app.cursor.ShowVisual(CursorManager.Mode.Add, true, 100f);
            app.drainagePreviewHandler.ToggleChamberPreview(false);

            if (!tool.NodeHovering)
            {
                app.helpText.active = true;
                app.helpText.AddHelpText(
                    new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Connect To Line")
                );
            }
        }

        if (tool.placementType == DrainPlan.PlacementType.None)
        {
            app.helpText.active = true;
            app.helpText.AddHelpText(
                new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Select"),
                new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Properties")
            );
            app.helpText.active = false;
        }

        SetHighlighted();
    }

    public void ExitPipeHover()
    {
        var tool = app.drainageTool;
        if (tool == null) return;

        ishovering = false;
        tool.isoverlayhover = false;

        if (isSelected)
            return;

        lineController lc = Line?.GetComponent<lineController>();
        if (lc == null) return;

        // Preserve blind-mode hover styling/state
        if (tool.placementType == DrainPlan.PlacementType.Blind || tool.placementType == DrainPlan.PlacementType.Combine)
            return;

        Unhighlight();

        // Only show the drainage help prompts when this line is not the CurrentLine.
        if (tool.placementType != DrainPlan.PlacementType.None)
        {
            app.cursor.HideVisual();
            app.cursor.SetGridCursor();
            app.drainagePreviewHandler.ToggleChamberPreview(true);
            if(tool.CurrentLine != lc)
                app.drainToolbar.DrainageHelpPrompts(true);
        }
        else
        {
            // In None mode, only restore pen-canvas hints if pen canvas is hovered
            if (!pencanvas.ishovering)
                app.helpText.ClearHelpTexts(true);
            else
                pencanvas.SetHelpTexts();
        }
    }

    private Color GetBaseColor()
    {
        EnsureLineRefs();
        // Prefer the controller's base color so tools can keep selected/hover
        // states when they change individual line colors.
        if (lineController != null)
            return lineController.LineColor;

        return Line != null ? Line.startColor : Color.white;
    }

    private void StopAllLineEffects()
    {
        // A selected line keeps its brightened tint, so the reset below must not overwrite it.
        if (Line == null) return;

        // If this line is selected (SelectedColor active), don't blink back to base
        if (isSelected) return;

        lineFlashActive = false;
        ishovering = false;
        linePulseTime = 0f;

        // Reset all group lines, not just Line.
        Color baseColor = GetBaseColor();
        foreach (LineRenderer lr in GetTargetLines())
        {
            lr.startColor = baseColor;
            lr.endColor = baseColor;
        }
    }

    private void HandleFocusHighlight()
    {
        // app is null until Start has run, so this can be called in the first frames without
        // failing.
        var tool = app?.drainageTool;
        if (tool == null || OverlayBttn == null)
            return;

        // Only show selected/focused green while blind-active
        bool isFocus = (tool.FocusedOverlay == this && tool.placementType == DrainPlan.PlacementType.Blind);

        var colors = OverlayBttn.colors;
        // Blind-active or focused during Blind placement shows SelectedColor. Every other case
        // falls back to DisabledColor on each frame.
        colors.normalColor = (isFocus || isblindactive) ? SelectedColor : DisabledColor;
        OverlayBttn.colors = colors;
    }

    private void UpdateLineVisuals()
    {
        if (Line == null) return;

        Color baseColor = GetBaseColor();

        // Selected line stays brightened once its click flash has played
        if (isSelected && !lineFlashActive)
        {
            // Color multiplication scales alpha too. For example, (0.4, 0.4, 0.4, 1) becomes (0.5,
            // 0.5, 0.5, 1.25).
            Color selectedColor = baseColor * 1.25f;
            foreach (LineRenderer lr in GetTargetLines())
            {
                lr.startColor = selectedColor;
                lr.endColor = selectedColor;
            }
            return; // critical: don't process flash/hover after this
        }

        if (lineFlashActive)
        {
            lineFlashTimer += Time.deltaTime;
            // t runs from 0 to 1 over 0.12 s. At 0.06 s, t is 0.5.
            float t = lineFlashTimer / lineFlashDuration;

            if (t >= 1f)
            {
                lineFlashActive = false;
                foreach (LineRenderer lr in GetTargetLines())
                {
                    lr.startColor = baseColor;
                    lr.endColor = baseColor;
                }
            }
            else
            {
                // The flash fades from 1.8x the base color down to 1x. At t = 0.5 it is 1.4x.
                Color flashedColor = Color.Lerp(baseColor * 1.8f, baseColor, t);
                foreach (LineRenderer lr in GetTargetLines())
                {
                    lr.startColor = flashedColor;
                    lr.endColor = flashedColor;
                }
            }
            return;
        }

        Color targetColor = baseColor;

        if (ishovering)
        {
            linePulseTime += Time.deltaTime * linePulseSpeed;
            // The pulse stays in [0, 1], so the multiplier swings between 1.0 and 1.5. One cycle
            // lasts 2π / 2.5, which is about 2.5 s.
            float pulse = (Mathf.Sin(linePulseTime) + 1f) * 0.5f;
            float brightnessMultiplier = 1f + pulse * linePulseIntensity;
            targetColor = baseColor * brightnessMultiplier;
        }

        // This eases toward the target instead of jumping. At 60 fps each frame covers about 13%
        // of the remaining gap. Line's current color is the shared source for every group line.
        Color currentColor = Color.Lerp(Line.startColor, targetColor, Time.deltaTime * 8f);
        foreach (LineRenderer lr in GetTargetLines())
        {
            lr.startColor = currentColor;
            lr.endColor = currentColor;
        }
    }

    private void PlayClickFlash()
    {
        if (Line == null) return;

        lineFlashActive = true;
        lineFlashTimer = 0f;
    }

    public void SetHighlighted()
    {
        if (OverlayBttn == null)
            return;

        // Don't flash hovered line
        var colors = OverlayBttn.colors;
        colors.normalColor = SelectedColor;
        OverlayBttn.colors = colors;
    }

    public void Unhighlight()
    {
        if (OverlayBttn == null)
            return;

        // If this line is selected, keep SelectedColor and bail
        if (isSelected) return;

        var colors = OverlayBttn.colors;
        colors.normalColor = DisabledColor;
        OverlayBttn.colors = colors;
    }

    private void ResetOverlayGlow()
    {
        if (OverlayBttn == null)
            return;

        var colors = OverlayBttn.colors;
        colors.normalColor = DisabledColor;
        OverlayBttn.colors = colors;
    }

    private void SwitchBlindFocus()
    {
        var tool = app.drainageTool;

        // Turn off previous focused overlay if different
        if (tool.FocusedOverlay != null && tool.FocusedOverlay != this)
        {
            var oldFocus = tool.FocusedOverlay;
            // Only one pipe may own a blind preview. Drop the old owner's flag and point before
            // this line takes over.
            if (oldFocus != this && oldFocus.isblindactive)
            {
                oldFocus.isblindactive = false;
                if (oldFocus.blindPoint_ != null)
                    Destroy(oldFocus.blindPoint_);
            }
        }

        FindClosest();
        // The flag is set after FindClosest, so Update will not respawn the preview while it is
        // being built.
        isblindactive = true;

        tool.FocusedOverlay = this;
        tool.CoreLine = lineController;
        tool.placementType = DrainPlan.PlacementType.Blind;

        // Make sure overlay menu/cursor system is returned to a neutral cursor state
        app.cursor.AddMode(false);

        // Keep preview hidden so it won't take over when blind ends
        app.drainagePreviewHandler.ToggleChamberPreview(false);

        app.helpText.AddHelpText(
            new KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Confirm Connection"),
            new KeyValuePair<Sprite, string>(app.helpText.RightMouseButton, "Cancel")
        );

    }

    private void UpdateBlindPointPosition()
    {
        if (lineController == null || lineController.dots == null || lineController.dots.Count < 2)
            return;

        Vector3 cursorPos = app.cursor.worldCursor.transform.position;
        // Positions are flattened to z = 0 so the projection stays in the 2D drawing plane.
        cursorPos.z = 0f;

        ChamberProperties startDot = lineController.dots[0];
        ChamberProperties endDot = lineController.dots[lineController.dots.Count - 1];

        if (startDot == null || endDot == null)
            return;

        // The node position is preferred over the dot transform when a node exists.
        Vector3 a = (startDot.node != null) ? startDot.node.transform.position : startDot.transform.position;
        Vector3 b = (endDot.node != null) ? endDot.node.transform.position : endDot.transform.position;

        a.z = 0f;
        b.z = 0f;

        Vector3 segment = b - a;
        float segLen = segment.magnitude;
        // A zero-length pipe would divide by zero below.
        if (segLen < Mathf.Epsilon)
            return;

        Vector3 dir = segment / segLen; // unit dir
        // This is the signed distance from A along the pipe. It is negative before A and above
        // segLen beyond B.
        float tProj = Vector3.Dot(cursorPos - a, dir); // projected distance from A along segment

        // The point is kept 7.2 units from each end so a chamber does not overlap the end
        // chambers. With segLen = 100, valid t lies in [7.2, 92.8].
        float marginChamber = 7.2f; // ChamberWidth/2 roughly

        // Manual preview clamp (rejects off-limits positions)
        float clampedT = Mathf.Clamp(tProj, marginChamber, segLen - marginChamber);
        // If the cursor is outside the valid range, the preview stays at its last valid spot
        // instead of sliding to the limit.
        if (Mathf.Abs(tProj - clampedT) > 0.01f)
            return;

        Vector3 desiredPos = ForceZ0(a + dir * clampedT);

        if (blindPoint_ != null)
        {
            blindPoint_.transform.position = desiredPos;

            // Also ensure local position is clean
            Vector3 lp = blindPoint_.transform.localPosition;
            lp.z = 0f;
            // After setting the world position, local z is zeroed too, because the parent may sit
            // at a non-zero depth.
            blindPoint_.transform.localPosition = lp;

            Blindpos = desiredPos;
        }
    }

    private void ConfirmBlind()
    {
        var tool = app.drainageTool;

        if (!isblindactive || tool.NodeHovering)
            return;

        // The flag is cleared before creating the connection, so Update does not treat this line
        // as still previewing.
        isblindactive = false;

        if (blindPoint_ != null)
            Destroy(blindPoint_);

        // The last previewed position is used, not the current cursor position.
        tool.CreateBlindConnection(this, Blindpos);

        StopAllLineEffects();
        ResetOverlayGlow();

        // Both confirming and deleting mark the plan as dirty.
        app.saveManager.hasUnsavedChanges = true;
    }

    private void CancelBlind()
    {
        StopAllLineEffects();
        ResetOverlayGlow();

        isblindactive = false;

        if (blindPoint_ != null)
            Destroy(blindPoint_);

        app.cursor.Default();
        // Cancelling hands the tool back to idle, with no focus and the run ended.
        app.drainageTool.FocusedOverlay = null;
        app.drainageTool.EndCurrentRun();

        if (app.drainagePreviewHandler != null)
            app.drainagePreviewHandler.EndPreview();
    }

    public void FindClosest()
    {
        EnsureLineRefs();

        // At most one preview exists per line. Any earlier one is replaced.
        if (blindPoint_ != null)
            Destroy(blindPoint_);

        if (BlindPoint_Prefab == null)
        {
            Debug.LogError("[OverlayLine:" + name + "] BlindPoint_Prefab is NOT assigned in inspector.");
            return;
        }

        if (Line == null || Line.positionCount < 2)
        {
            Debug.LogError("[OverlayLine:" + name + "] LineRenderer invalid (null or <2 points).");
            return;
        }

        Vector3 mousePos = GetMousePosition();

        blindPoint_ = Instantiate(
            BlindPoint_Prefab,
            mousePos,
            Quaternion.identity,
            app.drainageTool.dotparent.transform
        );

        app.drainageTool.FocusedOverlay = this;

        // Find closest segment in Line world positions
        float closestDist = float.MaxValue;
        // If all segments are equally far, the first segment is used.
        int bestIndex = 0;

        for (int i = 0; i < Line.positionCount - 1; i++)
        {
            Vector3 p = Line.GetPosition(i);
            Vector3 q = Line.GetPosition(i + 1);

            float d = DistanceToLineSegment(mousePos, p, q);
            if (d < closestDist)
            {
                closestDist = d;
                bestIndex = i;
            }
        }

        nearestPointIndex1 = bestIndex;
        nearestPointIndex2 = bestIndex + 1;

        // Project the cursor onto the closest segment directly and clamp.
        Vector3 p1 = Line.GetPosition(nearestPointIndex1);
        Vector3 p2 = Line.GetPosition(nearestPointIndex2);

        Vector3 dir = (p2 - p1).normalized;
        float segLen = Vector3.Distance(p1, p2);

        // Project cursor onto segment, then clamp to segment range
        float t = Vector3.Dot(mousePos - p1, dir);
        // Unlike UpdateBlindPointPosition, there is no end margin here. The first snap may land
        // anywhere on the segment, including its ends.
        t = Mathf.Clamp(t, 0f, segLen);

        Vector3 desiredPos = ForceZ0(p1 + dir * t);

        // Apply final constrained position
        if (blindPoint_ != null)
        {
            desiredPos.z = 0f;
            blindPoint_.transform.position = desiredPos;

            Vector3 locPos = blindPoint_.transform.localPosition;
            locPos.z = 0f;
            // Local z is zeroed because the dot parent may carry a z offset.
            blindPoint_.transform.localPosition = locPos;

            Blindpos = desiredPos;
        }
    }

    private IEnumerator ClearBlindJustActivated()
    {
        // wait one frame so the mouse-up from THIS same click is processed
        yield return null;
        blindJustActivated = false;
    }

    public void UpdateBindedRefOverlay()
    {
        if (BindedRef != null)
            BindedRef.GetComponentInChildren<ReferenceScript>();
    }

    /// <summary>
    /// Resets all transient visual/interactive state back to idle.
    /// Only visuals and hover/selection state are reset; nothing is deleted.
    /// </summary>
    public void ResetVisualState()
    {
        // --- Coroutines / deferred work ---
        StopAllCoroutines();

        // --- Transient state flags ---
        isSelected = false;
        ishovering = false;
        isblindactive = false;
        blindJustActivated = false;

        lineFlashActive = false;
        lineFlashTimer = 0f;
        linePulseTime = 0f;

        // --- Visual line appearance: back to base, clearing any flash/pulse tint ---
        if (Line != null)
        {
            Color baseColor = GetBaseColor();
            foreach (LineRenderer lr in GetTargetLines())
            {
                lr.startColor = baseColor;
                lr.endColor = baseColor;
            }
        }

        // --- Overlay glow state ---
        if (OverlayBttn != null)
        {
            var colors = OverlayBttn.colors;
            colors.normalColor = DisabledColor;
            OverlayBttn.colors = colors;
        }

        // Route the sweeping visual reset through the existing helper.
        StopAllLineEffects();
    }

    private Vector3 GetMousePosition()
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // The camera's own z would otherwise leak into the world point.
        mousePos.z = 0;
        return mousePos;
    }

    private Vector3 ForceZ0(Vector3 v)
    {
        v.z = 0f;
        return v;
    }

    private float DistanceToLineSegment(Vector3 p, Vector3 a, Vector3 b)
    {
        Vector3 ab = (b - a);
        float ablen = ab.magnitude;

        // A degenerate segment is treated as a point.
        if (ablen <= Mathf.Epsilon)
            return Vector3.Distance(p, a);

        Vector3 dir = ab / ablen; // unit
        // Example: a = (0, 0), b = (10, 0), p = (4, 3) gives t = 4, proj = (4, 0) and distance 3.
        // p = (−2, 0) gives t ≤ 0 and distance 2 to a.
        float t = Vector3.Dot(p - a, dir);

        // If projection falls outside the segment, return distance to closest endpoint
        if (t <= 0f)
            return Vector3.Distance(p, a);

        if (t >= ablen)
            return Vector3.Distance(p, b);

        // Otherwise distance to projected point
        Vector3 proj = a + dir * t;
        return Vector3.Distance(p, proj);
    }

    public void DeleteLine()
    {
        StopAllLineEffects();
        ResetOverlayGlow();

        // A line never deselected has not looked its reference up yet.
        if (refScript == null && BindedRef != null)
            refScript = BindedRef.GetComponent<ReferenceScript>();

        if (refScript != null)
        {
            // The reference is committed while this line still exists.
            refScript.CommitReferenceBeforeDelete();
        }

        if (app?.tb?.LinePropertiesToolTipPrompt != null)
            app.tb.LinePropertiesToolTipPrompt.SetActive(false);

        app.saveManager.hasUnsavedChanges = true;

        app.helpText.active = true;
        app.helpText.ClearHelpTexts(true);
        app.interfaceManager.ExitMenu(false);

        // Route every delete through the controller's single removal path.
        if (lineController != null)
        {
            // The controller owns removal and destroys this object.
            lineController.RemoveLineSegment(gameObject, true);
            return;
        }

        Debug.LogWarning("[OverlayLine:" + name + "] DeleteLine called but lineController is null.");
    }
}

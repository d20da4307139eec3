/*
 * Puts a resize-and-rotate frame around one UI rectangle and keeps it working as the user drags
 * its handles. Awake finds the shared services and the owning object components, then gives each
 * scale pad and rotate pad its own EventTrigger callbacks. Update resizes the pads to the current
 * zoom every frame. A scale drag goes StartScale, then ScaleUpdate, then EndScale: the pivot moves
 * to the fixed side, the size follows the mouse, and then the pivot returns to the centre. A
 * rotate drag goes BeginRotate, DragRotate, EndRotate, and the ends of both drags save before and
 * after state for undo.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Only the owner component that matches objectType gets type-specific handling. The Chamber and
/// Aco undo records and the road and text box state capture also depend on which components sit
/// above targetRect.
/// </summary>
public class TransformBoxHandler : MonoBehaviour
{
    /// <summary>
    /// Chooses the per-type branches: pad offsets, prompt geometry, minimum size, frozen reference
    /// text and aspect lock.
    /// </summary>
    public enum ObjectType { Generic, Chamber, TextBox, Shape, Road, Aco }

    // ---------------------------------------------------------------
    //  Inspector fields
    // ---------------------------------------------------------------
    [Header("General")]
    public ObjectType objectType = ObjectType.Generic;

    /// <summary>
    /// GridSnapped rounds the mouse delta to grid steps; LegacyFree uses it raw and keeps a
    /// Chamber's aspect ratio.
    /// </summary>
    [Header("Scaling")]
    public ScaleMode scaleMode = ScaleMode.GridSnapped;

    /// <summary>
    /// Falls back to this object's own RectTransform in Awake when left empty.
    /// </summary>
    public RectTransform targetRect;
    /// <summary>
    /// Centre for MouseAngle when set, otherwise targetRect's position is used; its Image is shown
    /// only while rotating.
    /// </summary>
    public Transform rotationPivot;

    [Header("parents")]
    public Transform scalePointsParent;

    [Header("Point Settings")]
    [SerializeField] float minPointSize = 2.5f;
    [SerializeField] float maxPointSize = 7.5f;

    [Header("Scale Points")]
    public RectTransform TL, T, TR, R, BR, B, BL, L;

    [Header("rotation Detector Settings")]
    [SerializeField] float minRotPadSize = 3f;
    [SerializeField] float maxRotPadSize = 8f;

    [Header("Rotation Detectors")]
    public RectTransform rotTL, rotTR, rotBR, rotBL;

    [Header("Size Limits")]
    [SerializeField] float minSize = 0.45f;
    [SerializeField] float maxSize = 5000f;
    /// <summary>
    /// Overwritten by StartScale at the start of each scale drag; this starting value applies only
    /// before the first drag.
    /// </summary>
    float minScale = 5f;
    public enum ScaleMode { GridSnapped, LegacyFree }

    // ---------------------------------------------------------------
    //  Optional Rotation-Prompt
    // ---------------------------------------------------------------
    [Header("Optional Rotate Prompt")]
    public RectTransform rotatePrompt;
    public RectTransform rotatePromptHandle;

    // ---------------------------------------------------------------
    //  Caches / runtime refs
    // ---------------------------------------------------------------
    UIServiceHub app;
    CursorManager cursor;
    GridManager grid;
    PanScript pan;
    RectTransform rect;
    /// <summary>
    /// Shared scratch buffer for GetWorldCorners, so hovering allocates no new corner array each
    /// time.
    /// </summary>
    static readonly Vector3[] fourCornersTemp = new Vector3[4];
    /// <summary>
    /// True between a StartScale that passed its checks and EndScale; ScaleUpdate does nothing
    /// while it is false.
    /// </summary>
    public bool scaling;
    public bool rotating;
    /// <summary>
    /// Mouse world position at drag start; each update measures the total delta from here, not a
    /// per-frame step.
    /// </summary>
    Vector3 dragStartWorld;
    /// <summary>
    /// Size at drag start; every update adds the full delta to these, so repeated events do not
    /// pile up.
    /// </summary>
    float lastW, lastH;

    // ---------- Rotation state ----------
    float startObjAngle;
    /// <summary>
    /// DragRotate adds the rounded mouse-angle change to startObjAngle, both taken once in
    /// BeginRotate.
    /// </summary>
    float startMouseAngle;
    float savedAngle;                // angle before rotation

    // Stays fixed
    Vector3 refSavedPos;
    /// <summary>
    /// Restored every drag frame so the reference text stays where it was when rotation began.
    /// </summary>
    Quaternion refSavedRot;

    // ---------- Owners ----------------------
    AcoScript aco;
    ChamberProperties chamber;
    TextBoxScript textBox;
    ShapeScript shape;
    RoadScript road;

    // ---------- Scaling state ----------
    float activeAnchorX, activeAnchorY;
    bool activeIsCorner;
    Vector2 prevSize;
    // ---------------------------------------------------------------
    void Awake()
    {
        // The owner lookups search targetRect's parents, so they run after targetRect gets its
        // fallback.
        rect = GetComponent<RectTransform>();
        app = FindFirstObjectByType<UIServiceHub>();
        cursor = FindFirstObjectByType<CursorManager>();
        grid = FindFirstObjectByType<GridManager>();
        pan = FindFirstObjectByType<PanScript>();
        if (!targetRect) targetRect = rect;
        aco = targetRect.GetComponentInParent<AcoScript>();
        chamber = targetRect.GetComponentInParent<ChamberProperties>();
        textBox = targetRect.GetComponentInParent<TextBoxScript>();
        shape = targetRect.GetComponentInParent<ShapeScript>();
        road = targetRect.GetComponentInParent<RoadScript>();

        /* ---------- Scale pads ---------- */
        HookScalePad(TL, 1f, 0f, true, -45f);
        HookScalePad(T, 0.5f, 0f, false, 90f);
        HookScalePad(TR, 0f, 0f, true, 45f);
        HookScalePad(R, 0f, 0.5f, false, 0f);
        HookScalePad(BR, 0f, 1f, true, -45f);
        HookScalePad(B, 0.5f, 1f, false, 90f);
        HookScalePad(BL, 1f, 1f, true, 45f);
        HookScalePad(L, 1f, 0.5f, false, 0f);

        /* ---------- Rotate pads ---------- */
        HookRotatePad(rotTL); HookRotatePad(rotTR); HookRotatePad(rotBR); HookRotatePad(rotBL);

        // optional prompt pad
        if (rotatePrompt != null)
            HookRotatePad(rotatePrompt, false);   // no cursor switch
    }

    void Update()
    {
        // Guards against running while the object is inactive in its own right.
        if (!gameObject.activeSelf) return;

        UpdatePadScaling();
    }

    void OnEnable()
    {
        CheckScalingAbility();
    }

    void UpdatePadScaling()
    {
        if (pan == null || targetRect == null) return;

        // Zoom is read as a percentage, so 100 gives a factor of 1.
        float zoomScale = pan.CurrentZoom / 100f;

        // point size (scale-node squares)
        float pointSize = Mathf.Clamp(minPointSize * zoomScale, minPointSize, maxPointSize);
        Vector2 pointSizeVec = new Vector2(pointSize, pointSize);

        // rotation detector size
        float detectorSize = Mathf.Clamp(minRotPadSize * zoomScale, minRotPadSize, maxRotPadSize);
        Vector2 detectorSizeVec = new Vector2(detectorSize, detectorSize);

        // apply size to every scale point
        ScalePadSize(TL, pointSizeVec);
        ScalePadSize(T, pointSizeVec);
        ScalePadSize(TR, pointSizeVec);
        ScalePadSize(R, pointSizeVec);
        ScalePadSize(BR, pointSizeVec);
        ScalePadSize(B, pointSizeVec);
        ScalePadSize(BL, pointSizeVec);
        ScalePadSize(L, pointSizeVec);

        // apply size + anchor offset to every rotation detector
        float offsetAmount = -1f;
        if (objectType == ObjectType.Chamber)
        {
            offsetAmount = -10f;
        }
        // Each detector copies its scale pad's anchor and position, so it follows the pad whatever
        // the rect's size.
        PositionRotPad(rotTL, TL, detectorSizeVec, new Vector2(offsetAmount, -offsetAmount));
        PositionRotPad(rotTR, TR, detectorSizeVec, new Vector2(-offsetAmount, -offsetAmount));
        PositionRotPad(rotBR, BR, detectorSizeVec, new Vector2(-offsetAmount, offsetAmount));
        PositionRotPad(rotBL, BL, detectorSizeVec, new Vector2(offsetAmount, offsetAmount));

        // -------------------------------------------------------------
        // Rotate-Prompt sizing / placement
        // -------------------------------------------------------------
        if (rotatePrompt != null && rotatePromptHandle != null)
        {
            // With detectorSize 6, the defaults give a 7.2 prompt and a handle 10 + 6*1.8 = 20.8
            // long, while Aco gives 2.5 + 6*0.85 = 7.6.
            float baseDist = 10f;  // gap to object in canvas units
            float promptHandleWidthFactor = 1.8f;
            float promptPivotWidthFactor = 1.2f;

            if (objectType == ObjectType.Aco)
            {
                baseDist = 2.5f;     // closer
                promptHandleWidthFactor = 0.85f;
                promptPivotWidthFactor = 0.85f;
            }

            if (objectType == ObjectType.TextBox)
            {
                baseDist = 5f;
                promptHandleWidthFactor = 1f;
                promptPivotWidthFactor = 1f;
            }

            rotatePrompt.sizeDelta = detectorSizeVec * promptPivotWidthFactor;
            float handleLen = baseDist + detectorSize * promptHandleWidthFactor;
            Vector2 hSize = rotatePromptHandle.sizeDelta;
            hSize.y = handleLen;
            rotatePromptHandle.sizeDelta = hSize;
            // The handle is reset to the prompt's origin and rotation every frame, so only its
            // length changes.
            rotatePromptHandle.anchoredPosition = Vector2.zero;
            rotatePromptHandle.localRotation = Quaternion.identity;
            if (rotatePrompt.childCount > 0)
            {
                Transform innerImg = rotatePrompt.GetChild(0);
                float parentZ = targetRect.eulerAngles.z;
                // Turns the first child by the negative of the object's world z so the icon does
                // not turn with the object.
                innerImg.localRotation = Quaternion.Euler(0, 0, -parentZ);
            }
        }
    }

    //----------------------------------------------------------------------

    void ScalePadSize(RectTransform pad, Vector2 size)
    {
        if (!pad) return;
        pad.sizeDelta = size;
    }

    void PositionRotPad(RectTransform rot, RectTransform anchor,
                        Vector2 size, Vector2 offset)
    {
        // Either pad may be unassigned in the inspector, and then that detector is simply left
        // alone.
        if (!rot || !anchor) return;

        rot.sizeDelta = size;
        // The detector anchors to the same point as its scale pad, so their anchoredPositions are
        // comparable and the offset is exact.
        rot.anchorMin = rot.anchorMax = anchor.anchorMin;
        rot.anchoredPosition = anchor.anchoredPosition + offset;
    }

    // ---------------------------------------------------------------
    //  Hook helpers (scaling pads)
    // ---------------------------------------------------------------
    void HookScalePad(RectTransform pad, float anchorX, float anchorY, bool isCorner, float hoverAngle)
    {
        if (!pad) return;
        // EnsureTrigger clears existing entries, so these callbacks are the only ones on the pad.
        var trig = EnsureTrigger(pad);

        // StartScale may refuse when scaling is blocked, yet the help prompt is still highlighted.
        AddEntry(trig, EventTriggerType.BeginDrag, d =>
        {
            StartScale(anchorX, anchorY, isCorner);
            app.helpText.HighlightPrompt(app.helpText.LeftMouseButton, false);
        });

        AddEntry(trig, EventTriggerType.Drag, d => ScaleUpdate());
        AddEntry(trig, EventTriggerType.EndDrag, d =>
        {
            EndScale();
            app.helpText.active = true;
            app.helpText.ClearHelpTexts();
        });
        AddEntry(trig, EventTriggerType.PointerClick, d => OnScalePointClick(pad));

        // cursor feedback
        AddEntry(trig, EventTriggerType.PointerEnter, d =>
        {
            if (!IsInteractionLocked())
            {
                // Adds the pad's base angle to the object's rotation so the resize cursor lines up
                // with the rotated edge.
                cursor.ScaleCursor(targetRect.eulerAngles.z + hoverAngle);
                app.helpText.active = true;
                // Sets active, adds the entry, then clears active again, which is the order the
                // help text's active flag is used in throughout this class.
                app.helpText.AddHelpText(new System.Collections.Generic.KeyValuePair<Sprite, string>
                    [] { new System.Collections.Generic.KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Scale") });
                app.helpText.active = false;
                OnScalePointHoverEnter(pad);
            }
        });
        AddEntry(trig, EventTriggerType.PointerExit, d =>
        {
            if (!IsInteractionLocked())
            {
                cursor.Default();
            }
            // During a drag the pointer can leave the small pad; the help text stays until EndDrag
            // clears it.
            if (!scaling)
            {
                app.helpText.active = true;
                app.helpText.ClearHelpTexts();
            }
            // Runs even when interaction is locked, so a Shape is always told the hover ended.
            OnScalePointHoverExit(pad);
        });
    }

    /// <summary>
    /// Wire up one Rotate pad.
    /// cursorOnHover = false   →   don’t change the cursor icon on hover
    /// </summary>
    void HookRotatePad(RectTransform pad, bool showCursorOnHover = true)
    {
        if (!pad) return;
        var trig = EnsureTrigger(pad);

        AddEntry(trig, EventTriggerType.PointerEnter, d =>
        {
            if (app.helpText != null)
            {
                if (!rotating)
                {
                    app.helpText.active = true;
                    app.helpText.AddHelpText(new System.Collections.Generic.KeyValuePair<Sprite, string>
                    [] { new System.Collections.Generic.KeyValuePair<Sprite, string>(app.helpText.LeftMouseButton, "Rotate"), new System.Collections.Generic.KeyValuePair<Sprite, string>(app.helpText.Shift, "1° Incremenets") });
                    app.helpText.active = false;
                }
            }
            // The rotate cursor is shown only when no draw, create or dimension tool owns the
            // pointer and this pad asked for cursor feedback.
            if (!app.dimTool.isDimensionTool && showCursorOnHover && !app.assetTool.isInCreateMode && !app.shapeTool.DrawMode)
                UpdateRotateHoverCursor();
        });
        AddEntry(trig, EventTriggerType.PointerExit, d =>
        {
            if (app.helpText != null)
            {
                if (!rotating)
                {
                    app.helpText.active = true;
                    app.helpText.ClearHelpTexts();
                }
            }
            // While rotating the cursor is driven by DragRotate, so leaving the pad must not reset
            // it.
            if (!rotating && !app.dimTool.isDimensionTool && showCursorOnHover && !app.assetTool.isInCreateMode && !app.shapeTool.DrawMode)
                cursor.Default();   // restore default pointer
        });

        AddEntry(trig, EventTriggerType.BeginDrag, d =>
        {
            // If BeginRotate refuses because interaction is locked, rotating stays false and the
            // Drag and EndDrag entries do nothing.
            BeginRotate();
            if (app.helpText != null)
            {
                app.helpText.HighlightPrompt(app.helpText.LeftMouseButton, false);
            }
        }); // cursor handled inside
        AddEntry(trig, EventTriggerType.Drag, d => DragRotate());
        AddEntry(trig, EventTriggerType.EndDrag, d => { EndRotate(); if (app.helpText != null) { app.helpText.active = true; app.helpText.ClearHelpTexts(); } });
    }

    // ---------------------------------------------------------------
    //  Trigger helpers
    // ---------------------------------------------------------------
    EventTrigger EnsureTrigger(RectTransform pad)
    {
        // Reuses an existing EventTrigger but wipes its entries, so a pad hooked twice ends up
        // with one set of callbacks.
        var t = pad.GetComponent<EventTrigger>(); if (!t) t = pad.gameObject.AddComponent<EventTrigger>();
        t.triggers.Clear();
        return t;
    }

    void AddEntry(EventTrigger trigger, EventTriggerType type, UnityEngine.Events.UnityAction<BaseEventData> act)
    {
        // A new Entry per event type; EventTrigger calls every entry whose eventID matches.
        var e = new EventTrigger.Entry { eventID = type }; e.callback.AddListener(act); trigger.triggers.Add(e);
    }

    // ---------------------------------------------------------------
    //  Utility
    // ---------------------------------------------------------------
    float MouseAngle()
    {
        // Converts the pointer to world space, then moves it to the pivot's depth so only x and y
        // affect the angle.
        Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        p.z = rotationPivot ? rotationPivot.position.z : targetRect.position.z;
        Vector3 dir = p - (rotationPivot ? rotationPivot.position : targetRect.position);
        // Atan2 gives an angle in degrees in the range -180 to 180, measured from the pivot's +x
        // axis.
        return Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
    }

    // ---------------------------------------------------------------
    //  Rotation-pad cursor logic (corner detection)
    // ---------------------------------------------------------------
    void UpdateRotateHoverCursor()
    {
        // Corners are projected to screen space so distance is compared in the same space as
        // Input.mousePosition.
        targetRect.GetWorldCorners(fourCornersTemp);

        Vector2[] screenCorners = new Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            Vector3 sp = Camera.main.WorldToScreenPoint(fourCornersTemp[i]);
            screenCorners[i] = new Vector2(sp.x, sp.y);
        }

        Vector2 mousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        int nearest = 0;
        float best = float.MaxValue;
        // On ties the lower index wins, because only a strictly smaller distance replaces the
        // best.
        for (int i = 0; i < 4; i++)
        {
            float d = Vector2.Distance(mousePos, screenCorners[i]);
            if (d < best) { best = d; nearest = i; }
        }

        float cornerBase;
        switch (nearest)
        {
            case 0: cornerBase = -135f; break;  // TL
            case 1: cornerBase = 135f; break;  // TR
            case 2: cornerBase = 45f; break;  // BR
            case 3: cornerBase = -45f; break;  // BL
            default: cornerBase = 0f; break;
        }
        // Example: nearest index 2 and object z 30 give 45 + 30 = 75, and the cursor is turned to
        // 75 - 90 = -15.
        float finalAngle = cornerBase + targetRect.eulerAngles.z;

        cursor.RotateCursor(finalAngle - 90f);
    }

    void BeginRotate()
    {
        if (IsInteractionLocked()) return;

        rotating = true;
        // The pointer is claimed as for scaling, so the drag does not pan the drawing.
        if (pan != null) pan.InteractingObj = targetRect.gameObject;
        // eulerAngles.z is in 0..360, and both the start angle and the undo baseline are taken
        // from it here.
        savedAngle = targetRect.eulerAngles.z;
        startObjAngle = savedAngle;
        startMouseAngle = MouseAngle();

        // ---------- record anchor ------------------
        if (objectType == ObjectType.Chamber && chamber)
        {
            // Saved so DragRotate can put the reference text back each frame and keep it still
            // while the chamber turns.
            Transform t = chamber.ReferenceText.transform;
            refSavedPos = t.position;
            refSavedRot = t.rotation;
            chamber.ClearOverlays();
            if (app != null && app.interfaceManager != null)
            {
                app.interfaceManager.ExitMenu(false);
            }
        }

        if (objectType == ObjectType.Aco && aco)
        {
            // For an Aco the frozen text belongs to its Point. When Point is null no position is
            // recorded and earlier values stay.
            var pt = aco?.Point;                 // the ChamberProperties sitting on the point
            if (pt != null)
            {
                Transform t = pt.ReferenceText.transform;
                refSavedPos = t.position;
                refSavedRot = t.rotation;
                pt.ClearOverlays();
            }
            if (app != null && app.interfaceManager != null)
            {
                app.interfaceManager.ExitMenu(false);
            }
        }

        if (objectType == ObjectType.TextBox && textBox)
        {
            // State is captured before any change so EndRotate can record one undo step for the
            // whole drag.
            textBox.prevStateData = textBox.saveTextBoxData();
            app.textEditor.CloseEditor();
        }
        if (road) road.prevRoadState = road.saveRoadData();
        // --- hide scale handles while rotating ---
        scalePointsParent?.gameObject.SetActive(false);

        if (rotationPivot && rotationPivot.GetComponent<Image>() is Image circ)
            circ.enabled = true;
    }

    void DragRotate()
    {
        // Stops a drag whose BeginRotate refused, and any drag events that arrive after EndRotate.
        if (!rotating) return;
        if (app.dimTool.isDimensionTool) { return; }
        if (app.assetTool.isInCreateMode || app.shapeTool.DrawMode) { return; }

        float curMouseA = MouseAngle();
        // DeltaAngle gives the shortest signed change in -180..180, so crossing the ±180 seam does
        // not jump by 360.
        float deltaMouse = Mathf.DeltaAngle(startMouseAngle, curMouseA);

        // ----------------- decide increment -----------------
        bool shiftOne = Input.GetKey(KeyCode.LeftShift);   // hold shift?
        float step = shiftOne ? 1f : 5f;        // 1 ° or 5 °

        // Example: startObjAngle 10 and deltaMouse 37 give round(7.4)*5 = 35 and a target of 45;
        // with Shift the target is 47.
        float targetA = startObjAngle + Mathf.Round(deltaMouse / step) * step;
        // ----------------------------------------------------

        // Apply requested angle AFTER we store positions
        if (objectType == ObjectType.Aco)
        {
            // The rotation is set absolutely from the start angle plus the snapped delta, so
            // rounding errors do not build up over frames.
            targetRect.rotation = Quaternion.Euler(0, 0, targetA);

            // --- put the point back so only the arrow occupies that rect ---
            var aco = targetRect.GetComponent<AcoScript>();
            if (aco != null)
            {
                // The Point is set back to identity world rotation, so only the arrow takes the
                // new angle.
                aco.Point.transform.rotation = Quaternion.identity;

                // keep chamber+text frozen
                var t = aco.Point.ReferenceText.transform;
                t.position = refSavedPos;
                t.rotation = refSavedRot;
            }
        }
        else
        {
            targetRect.rotation = Quaternion.Euler(0, 0, targetA);
        }

        // Keep chamber & text frozen
        if (objectType == ObjectType.Chamber && chamber)
        {
            Transform t = chamber.ReferenceText.transform;
            t.position = refSavedPos;
            t.rotation = refSavedRot;
        }

        // The cursor follows the live mouse angle, not the snapped object angle.
        cursor.RotateCursor(MouseAngle() - 90f);

        // -------------------------------------------------
        if (Input.GetKeyDown(KeyCode.LeftShift))
            app.helpText.HighlightPrompt(app.helpText.Shift, false);
        if (app != null && app.prompt != null)
        {
            // The displayed value is the negative of the z angle. A target of 45 shows "-45°".
            int roundedDegrees = Mathf.RoundToInt(-targetA);
            app.prompt.SendPrompt(roundedDegrees + "°", true, true);
        }
    }

    void EndRotate()
    {
        if (!rotating) { return; }
        rotating = false;

        // ---------------- record + lock -------------------
        float endA = targetRect.eulerAngles.z;
        cursor.Default();

        if (objectType == ObjectType.Chamber && chamber)
        {
            // Drop is called for the owner after the rotation ends, and overlays cleared in
            // BeginRotate are rebuilt.
            chamber.Drop();
            chamber.PopulateOverlays();
        }
        if (objectType == ObjectType.Aco && aco)
        {
            aco.Point.Drop();
        }

        // An undo entry is added only when the angle really changed by more than 0.01 degrees. It
        // depends on a chamber being present, not on objectType.
        if (Mathf.Abs(endA - savedAngle) > 0.01f && chamber && ActionManager.Instance != null)
        {
            // The payload carries the object's code with both angles, serialised through
            // JsonUtility.
            var payload = new ActionManager.RotatePayload
            {
                objectCode = chamber.code,
                prevRotation = savedAngle,
                newRotation = endA
            };
            ActionManager.Instance.AddAction(
                "Rotate Chamber",
                ActionManager.ActionType.Rotate,
                JsonUtility.ToJson(payload),
                "Chamber");
        }

        if (Mathf.Abs(endA - savedAngle) > 0.01f && aco && ActionManager.Instance != null)
        {
            var payload = new ActionManager.RotatePayload
            {
                objectCode = aco.Point.code,
                prevRotation = savedAngle,
                newRotation = endA
            };
            ActionManager.Instance.AddAction(
                "Rotate Aco",
                ActionManager.ActionType.Rotate,
                JsonUtility.ToJson(payload),
                "Aco");
        }

        if (objectType == ObjectType.TextBox && textBox != null)
        {
            textBox.RecordEditAction("[TextBox] Rotate");
        }
        if (road) road.recordRoadEditAction("[Road] Rotate");

        // --- show handles again ---
        CheckScalingAbility();

        if (rotationPivot && rotationPivot.GetComponent<Image>() is Image circ)
            circ.enabled = false;
        // The pan claim is released only if this object still holds it, so a claim held by another
        // object is left in place.
        if (pan != null && pan.InteractingObj == targetRect.gameObject)
            pan.InteractingObj = null;
    }

    void StartScale(float anchorX, float anchorY, bool isCorner)
    {
        // Returning here leaves scaling false, so the Drag and EndDrag events of this drag do
        // nothing.
        if (!IsScalingAllowed() || IsInteractionLocked()) return;
        if (objectType == ObjectType.Chamber && chamber)
        {
            chamber.ClearOverlays();
            if (app != null && app.interfaceManager != null)
            {
                app.interfaceManager.ExitMenu(false);
            }
            // Captured before any size change so EndScale can record one resize edit against it.
            chamber.prevRunAwareEdit = chamber.CaptureRunAwareEditState();
        }
        if (objectType == ObjectType.Aco && aco)
        {
            var pt = aco?.Point;                 // the ChamberProperties sitting on the point
            if (pt != null)
            {
                pt.ClearOverlays();
            }
            if (app != null && app.interfaceManager != null)
            {
                app.interfaceManager.ExitMenu(false);
            }
            if (pt != null) pt.prevRunAwareEdit = pt.CaptureRunAwareEditState();
        }

        if (textBox)
        {
            textBox.prevStateData = textBox.saveTextBoxData();
            // Auto-sizing is on and wrapping is off during the drag; EndScale switches auto-sizing
            // off and sets the font size.
            textBox.TextBoxField.textComponent.enableAutoSizing = true;
            textBox.TextBoxField.textComponent.enableWordWrapping = false;
        }
        if (shape)
        {
            shape.prevShapeData = shape.SaveShapeData();
        }
        if (road)
        {
            road.prevRoadState = road.saveRoadData();
        }
        if (app.ShapeEditor != null)
        {
            app.ShapeEditor.HideShapeEditor();
        }
        if (app.textEditor != null)
        {
            app.textEditor.CloseEditor();
        }

        scaling = true;
        switch (objectType)
        {
            case ObjectType.Chamber: minScale = minSize; break;
            // A raised floor is used where the type needs one: Shape 7.2, TextBox 4, Road 5; the
            // rest use minSize (0.45 by default).
            case ObjectType.Shape: minScale = Mathf.Max(minSize, 7.2f); break;
            case ObjectType.TextBox: minScale = Mathf.Max(minSize, 4f); break;
            case ObjectType.Road: minScale = Mathf.Max(minSize, 5f); break;
            default: minScale = minSize; break;
        }
        activeAnchorX = anchorX;
        activeAnchorY = anchorY;
        activeIsCorner = isCorner;
        // The mouse position is read once at drag start; every ScaleUpdate measures its delta from
        // this point.
        dragStartWorld = grid.GetMouseWorldPos(false, true);

        // make sure we have proper size values BEFORE we move the pivot
        lastW = targetRect.sizeDelta.x;
        lastH = targetRect.sizeDelta.y;
        prevSize = targetRect.sizeDelta;

        // Example: pivot (0.5,0.5), anchor (1,0), a 100 by 40 rect at scale 1 give offset
        // (50,-20). The offset is rotated by z and added to position, so the rect stays still
        // while the pivot moves onto the fixed corner.
        Vector2 delta = new Vector2(anchorX - targetRect.pivot.x,
                                    anchorY - targetRect.pivot.y);
        Vector3 worldOffset = new Vector3(
        delta.x * targetRect.rect.width * targetRect.localScale.x, delta.y * targetRect.rect.height * targetRect.localScale.y, 0f);
        worldOffset = Quaternion.Euler(0, 0, targetRect.eulerAngles.z) * worldOffset;

        // The new pivot and the position change must go together. Changing only the pivot would
        // shift the visible rect.
        targetRect.pivot = new Vector2(anchorX, anchorY);
        targetRect.position += worldOffset;

        if (pan != null)
        {
            // Claiming the pan target keeps this drag from also panning the view.
            pan.InteractingObj = targetRect.gameObject;
        }
    }

    void ScaleUpdate()
    {
        if (!scaling) { return; }
        switch (scaleMode)
        {
            case ScaleMode.GridSnapped: ScaleUpdate_GridSnapped(); break;
            case ScaleMode.LegacyFree: ScaleUpdate_LegacyFree(); break;
        }
    }

    void ScaleUpdate_GridSnapped()
    {
        if (!scaling) return;

        // The delta is the total since drag start, so snapping rounds the whole movement, not each
        // frame's step.
        Vector3 mouseDelta = grid.GetMouseWorldPos(true, true) - dragStartWorld;

        // snap to gridlines
        if (grid.GridSnap)
        {
            // Example: SquareSize 10 gives step 5, and a delta of 12.6 becomes round(2.52)*5 = 15.
            float step = grid.SquareSize * 0.5f;   // snap to half meter

            if (Input.GetKey(KeyCode.LeftControl)) { step = grid.SquareSize * 0.25f; }
            // Alt is checked last, so holding Ctrl and Alt together gives the 0.1 step.
            if (Input.GetKey(KeyCode.LeftAlt)) { step = grid.SquareSize * 0.1f; }

            mouseDelta.x = Mathf.Round(mouseDelta.x / step) * step; // snap x to multiple of step size
            mouseDelta.y = Mathf.Round(mouseDelta.y / step) * step; // snap y to multiple of step size
        }

        Vector3 scaledDelta = mouseDelta;

        // apply scale to the mouse delta to make dragging feel 1:1 with the cursor
        scaledDelta.x /= targetRect.localScale.x;
        scaledDelta.y /= targetRect.localScale.y;
        scaledDelta = Quaternion.Euler(0, 0, -targetRect.eulerAngles.z) * scaledDelta;

        float newW = lastW, newH = lastH;

        if (activeIsCorner)
        {
            // preserve the handle-mirroring hack *before* we clamp/compute heights
            if (activeAnchorX == 1f && activeAnchorY == 1f) // BR
            {
                scaledDelta.x *= -1f;
                scaledDelta.y *= -1f;
            }
            else if (activeAnchorX == 0f && activeAnchorY == 1f) // BL
            {
                scaledDelta.y *= -1f;
            }
            else if (activeAnchorX == 1f && activeAnchorY == 0f) // TR
            {
                scaledDelta.x *= -1f;
            }

            newW = lastW + scaledDelta.x;
            newH = lastH + scaledDelta.y;

            // *** clamp FIRST ***
            newW = Mathf.Clamp(newW, minScale, maxSize);
            newH = Mathf.Clamp(newH, minScale, maxSize);

            // apply
            targetRect.sizeDelta = new Vector2(newW, newH);
        }
        else
        {
            // Edge pads change one axis only; the other keeps its current sizeDelta value.
            if (Mathf.Approximately(activeAnchorX, 0.5f))          // T or B
            {
                // A pivot at the top means the bottom edge is dragged, so moving down (negative y)
                // must increase the height.
                if (Mathf.Approximately(activeAnchorY, 1f))        // bottom edge
                    scaledDelta.y *= -1f;
                newH = Mathf.Clamp(lastH + scaledDelta.y, minScale, maxSize);
                targetRect.sizeDelta = new Vector2(targetRect.sizeDelta.x, newH);
            }
            else                                                    // L or R
            {
                // A pivot at the right means the left edge is dragged, so moving left must
                // increase the width.
                if (Mathf.Approximately(activeAnchorX, 1f))         // right edge
                    scaledDelta.x *= -1f;
                newW = Mathf.Clamp(lastW + scaledDelta.x, minScale, maxSize);
                targetRect.sizeDelta = new Vector2(newW, targetRect.sizeDelta.y);
            }
        }
    }

    void ScaleUpdate_LegacyFree()
    {
        // Free mode does no grid snapping. ScaleUpdate has already checked the scaling flag.
        Vector3 mouseDelta = grid.GetMouseWorldPos(false, true) - dragStartWorld;

        // apply scale to the mouse delta to make dragging feel 1:1 with the cursor
        mouseDelta.x /= targetRect.localScale.x;
        mouseDelta.y /= targetRect.localScale.y;

        Vector3 scaledDelta = Quaternion.Euler(0, 0, -targetRect.eulerAngles.z) * mouseDelta;

        float newW = lastW, newH = lastH;

        if (activeIsCorner)
        {
            // preserve the handle-mirroring hack *before* we clamp/compute heights
            if (activeAnchorX == 1f && activeAnchorY == 1f) // BR
            {
                scaledDelta.x *= -1f; scaledDelta.y *= -1f;
            }
            else if (activeAnchorX == 0f && activeAnchorY == 1f) // BL
            {
                scaledDelta.y *= -1f;
            }
            else if (activeAnchorX == 1f && activeAnchorY == 0f) // TR
            {
                scaledDelta.x *= -1f;
            }

            newW = Mathf.Max(lastW + scaledDelta.x, minScale);
            newH = Mathf.Max(lastH + scaledDelta.y, minScale);

            // Chambers keep their start aspect ratio, driven by the axis that moved more. Example:
            // 40 by 20 with delta (10,3) gives newW 50 and newH 50/2 = 25.
            if (objectType == ObjectType.Chamber)
            {
                float aspect = lastW / lastH;
                float newDim = (Mathf.Abs(scaledDelta.x) > Mathf.Abs(scaledDelta.y)) ? newW : newH;
                newW = Mathf.Max(newDim, minScale);
                newH = Mathf.Max(newDim / aspect, minScale);
            }

            // Clamped again after the aspect step so neither side passes maxSize.
            newW = Mathf.Clamp(newW, minScale, maxSize);
            newH = Mathf.Clamp(newH, minScale, maxSize);

            targetRect.sizeDelta = new Vector2(newW, newH);
        }
        // -----------------------------
        else
        {
            if (Mathf.Approximately(activeAnchorX, 0.5f))          // T or B
            {
                if (Mathf.Approximately(activeAnchorY, 1f))        // Bottom
                    scaledDelta.y *= -1f;
                newH = Mathf.Max(lastH + scaledDelta.y, minScale);
                targetRect.sizeDelta = new Vector2(targetRect.sizeDelta.x, Mathf.Clamp(newH, minScale, maxSize));
            }
            else                                                    // L or R
            {
                if (Mathf.Approximately(activeAnchorX, 1f))         // Right
                    scaledDelta.x *= -1f;
                newW = Mathf.Max(lastW + scaledDelta.x, minScale);
                targetRect.sizeDelta = new Vector2(Mathf.Clamp(newW, minScale, maxSize), targetRect.sizeDelta.y);
            }
        }
    }

    void EndScale()
    {
        // The scaling flag is cleared only once every tool check passes.
        if (!scaling) { return; }
        if (app.dimTool.isDimensionTool) { return; }
        if(app.shapeTool.DrawMode || app.assetTool.isInCreateMode) { return; }

        scaling = false;

        // ---------- restore pivot & position ----------
        AdjustForPivotChange(targetRect.pivot.x, targetRect.pivot.y);
        // The pivot resets to the centre after the position change, so the rect does not move on
        // screen.
        targetRect.pivot = new Vector2(0.5f, 0.5f);

        // ----------------------------------------
        if (chamber != null)
        {
            chamber.Drop();
            // The owner's stored size is updated from the final rect before the change check
            // decides whether to record an edit.
            chamber.SyncChamberSizeFromRect();
            // Chamber, Aco and TextBox record an edit only if the size differs from drag start;
            // Shape and Road always record one.
            if (prevSize != targetRect.sizeDelta)
            {
                chamber.RecordRunAwareEdit("[Chamber] Resize");
            }
        }
        else if (aco != null && aco.Point != null)
        {
            aco.Point.Drop();
            aco.Point.SyncChamberSizeFromRect();
            if (prevSize != targetRect.sizeDelta)
            {
                aco.Point.RecordRunAwareEdit("[Aco] Resize");
            }
        }
        if (textBox)
        {
            // Ends the temporary auto-sizing from StartScale; SetTextFontsize then sets a fixed
            // size for the new box.
            textBox.TextBoxField.textComponent.enableAutoSizing = false;
            textBox.SetTextFontsize();
            textBox.UpdateSize();
            textBox.SendToEditor();

            if (prevSize != targetRect.sizeDelta)
            {
                textBox.RecordEditAction("[TextBox] Resize");
            }
        }
        if (shape)
        {
            shape.RecordShapeEditAction("[Shape] Resize");
        }
        if (road)
        {
            road.recordRoadEditAction("[Road] Resize");
        }

        // The pan claim is released only if this object still holds it.
        if (pan != null && pan.InteractingObj == targetRect.gameObject)
        {
            pan.InteractingObj = null;
        }
        cursor.Default();
    }

    // Called when a scale point is clicked (mouse down)
    protected virtual void OnScalePointClick(RectTransform Point)
    {
        // Only Shape owners react, by selecting the clicked point.
        if (objectType == ObjectType.Shape && shape)
        {
            shape.SelectPoint(Point.gameObject);
        }
    }
    // Called when the mouse enters the scale point area.
    protected virtual void OnScalePointHoverEnter(RectTransform Point)
    {
        if (objectType == ObjectType.Shape && shape)
        {
            // The hover call to the shape runs only when the prompt service exists.
            if (app?.prompt != null)
            {
                shape.pointHover(Point.gameObject);
            }
        }
    }

    // Called when the mouse exits the scale point area.
    protected virtual void OnScalePointHoverExit(RectTransform Point)
    {
        if (objectType == ObjectType.Shape && shape)
        {
            shape.pointHoverExit();
        }
    }

    void AdjustForPivotChange(float anchorX, float anchorY)
    {
        // Mirror of StartScale's offset: it moves from the given pivot back to the centre
        // (0.5,0.5), scaled by the current size and localScale.
        Vector2 delta = new Vector2(0.5f - anchorX, 0.5f - anchorY);

        Vector3 worldOffset = new Vector3(
            delta.x * targetRect.rect.width * targetRect.localScale.x,
            delta.y * targetRect.rect.height * targetRect.localScale.y,
            0f
        );

        // rotate back so it matches object's facing
        worldOffset = Quaternion.Euler(0, 0, targetRect.eulerAngles.z) * worldOffset;
        targetRect.position += worldOffset;
    }

    /// <summary>
    /// Runs on enable and after each rotation. It is public, so other code can refresh the handles
    /// when a tool or drain style changes.
    /// </summary>
    public void CheckScalingAbility()
    {
        // Uniform disable/enable rule:
        // If scaling is not allowed or the interface is locked,
        // the scale points are completely hidden (gameObject disabled) so they don't
        // intercept clicks or trigger accidental scaling.
        bool disableScaling = !IsScalingAllowed() || IsInteractionLocked();
        if (scalePointsParent != null)
        {
            scalePointsParent.gameObject.SetActive(!disableScaling);
        }
    }

    bool IsScalingAllowed()
    {
        // Only chambers can be blocked from scaling; every other type, or a missing chamber,
        // always allows it.
        if (objectType != ObjectType.Chamber || chamber == null) return true;
        if (app.dimTool.isDimensionTool) return false;
        if (app.shapeTool.DrawMode || app.assetTool.isInCreateMode) { return false; }
        // When no tool blocks it, the chamber's drain style decides whether resizing is allowed.
        return DrainPlan.DrainStyleRules.AllowsScaling(chamber.drainStyle);
    }

    // ------------------------------------------------------------------
    //  Global interaction lock: while any of the draw tools are active,
    //  the scale points and rotation pivots must NOT receive clicks.
    // ------------------------------------------------------------------
    bool IsInteractionLocked()
    {
        // With no service hub nothing counts as locked, and each missing tool is skipped instead
        // of dereferenced.
        if (app == null) { return false; }
        if (app.shapeTool != null && app.shapeTool.DrawMode) { return true; }
        if (app.assetTool != null && app.assetTool.isInCreateMode) { return true; }
        if (app.dimTool != null && app.dimTool.isDimensionTool) { return true; }
        return false;
    }
}

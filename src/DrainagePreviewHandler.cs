using DrainPlan;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DrainagePreviewHandler : MonoBehaviour
{
    [Header("Prefabs & Instances")]
    public GameObject ghostPrefab;
    public LineRenderer ghostLine;
    public Material defaultLine;
    public Material dashedLine;
    public Material dottedLine;
    public Material hybridLine;
    public GameObject arrowPrefab;
    [Header("current")]
    public GameObject ghostInstance;
    Image ghostImage;
    RectTransform ghostRect;

    public GameObject arrowInstance;
    GameObject arrowInstanceB;

    Material ghostLineInstance;
    Coroutine emissionPulseRoutine;
    float emissionPulseSpeed = 2f;
    float emissionPulseIntensity = 1.5f;

    [Header("Parallel Preview")]
    public int maxPreviewLines = 5;
    readonly List<LineRenderer> previewLines = new();

    UIServiceHub app;

    public DrainConfig currentDrain;
    public LineConfig currentLine;

    void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        if (ghostPrefab != null)
        {
            ghostInstance = Instantiate(ghostPrefab, Vector3.zero, Quaternion.identity, transform);
            ghostImage = ghostInstance.GetComponent<Image>();
            ghostRect = ghostInstance.GetComponent<RectTransform>();
            ghostInstance.SetActive(false);
        }
        if (ghostLine != null)
        {
            ghostLine.enabled = false;
            ghostLine.positionCount = 2;
        }
    }

    void LateUpdate()
    {
        if (app == null || app.drainageTool == null || app.gridManager == null)
            return;

        var worldCursor = app.cursor.worldCursor;
        if (worldCursor == null)
            return;

        // Check if mouse is over the canvas
        if (app.penCanvas != null && !app.penCanvas.ishovering)
        {
            HideAllPreviewVisuals();
            return;
        }

        var tool = app.drainageTool;

        // Early return for None placement type
        if (tool.placementType == PlacementType.None)
        {
            EndPreview();
            return;
        }

        // The parallel lanes show only where the normal path below redraws them this frame.
        foreach (var pl in previewLines)
            if (pl != null) pl.enabled = false;

        // ----------------- BLIND PREVIEW (NO GHOST) -----------------
        if (tool.placementType == PlacementType.Blind)
        {
            var previousNode = tool.previousNode;
            var hoveredOverlay = tool.FocusedOverlay;

            Vector3 startPos;
            Vector3 targetPos;

            // Always need both start and target for a Blind ghost line
            if (ghostLine != null && previousNode != null && hoveredOverlay != null)
            {
                // Both points are flattened to z = 0 so the line stays on the UI plane.
                startPos = GetDotPos(previousNode);
                startPos.z = 0f;

                targetPos = hoveredOverlay.Blindpos;
                targetPos.z = 0;

                ghostLine.enabled = true;
                ghostLine.positionCount = 2;
                ghostLine.SetPosition(0, startPos);
                ghostLine.SetPosition(1, targetPos);

                UpdateArrowFromGhostLine(tool.currentDirection);
            }
            else
            {
                ghostLine.enabled = false;

                HideArrow();
            }

            // Blind never uses a ghost node
            if (ghostInstance != null)
                ghostInstance.SetActive(false);

            return;
        }

        // ----------------- NORMAL / COMBINE / TANK CASES -----------------
        var cursorPos = app.gridManager.GetMouseWorldPos(true, true);
        cursorPos.z = 0f;

        if (ghostInstance != null)
        {
            // An explicit toggle from ToggleChamberPreview takes effect first. Combine placement
            // and overlay hover still override it to hidden every frame.
            bool show = forceChamberVisible ?? true;

            // Combine placement doesn't show a chamber
            if (tool.placementType == PlacementType.Combine)
            {
                show = false;
            }

            if (tool.isoverlayhover)
            {
                show = false;
            }

            ghostInstance.SetActive(show);

            if (show)
            {
                if (tool.placementType == PlacementType.Combine)
                {
                    // Combine => just use cursor
                    ghostInstance.transform.position = cursorPos;
                }
                else
                {
                    // Normal & Tank => use worldCursor position by default
                    ghostInstance.transform.position = worldCursor.transform.position;
                }
            }
        }

        if (ghostLine == null)
            return;

        // Determine end position (cursor vs hovered node)
        Vector3 endPos;

        if (tool.placementType == PlacementType.Combine)
        {
            // IMPORTANT: ghost for Combine is on cursor; line must end on same cursor
            endPos = cursorPos;
        }
        else
        {
            // Normal & Tank: start from worldCursor, then snap to the hovered node
            endPos = worldCursor.transform.position;

            if (tool.NodeHovering && tool.currentNode != null)
                endPos = GetDotPos(tool.currentNode);
        }

        // ----------------- TANK HOVER HIDE -----------------
        // If the tank is being "branched" (first input from tank)
        // AND we are hovering the same tank node, hide the ghost + preview completely.
        // This prevents the overlapping ghost flicker on top of the actual node sprite.
        bool suppressIkTankPreview =
            tool.isBranchingFromTank
            && tool.NodeHovering
            && tool.currentNode != null
            && tool.currentNode == tool.branchedNode;

        if (suppressIkTankPreview)
        {
            if (ghostLine != null)
                ghostLine.enabled = false;

            if (ghostInstance != null)
                ghostInstance.SetActive(false);

            HideArrow();
            return;
        }

        // Determine a start position for the ghost, given node or last dot in current chain
        Vector3? startWorldPos = null;

        if (tool.previousNode != null)
        {
            // For ghost line from a tank:
            // - Normal should start at the TANK PERIMETER (so tank sprite won't be overlapped)
            // - Combine should start at the tank CENTER so it has 2 separate nodes (center -> endPos)
            if (tool.isBranchingFromTank && tool.placementType != PlacementType.Combine)
            {
                Vector3 aim = endPos; // Normal aims at hovered node or cursor
                startWorldPos = tool.GetTankPerimeterPoint(tool.previousNode, aim);
            }
            else
            {
                startWorldPos = GetDotPos(tool.previousNode);
            }
        }
        else if (tool.CurrentLine != null && tool.CurrentLine.dots.Count > 0)
        {
            var dots = tool.CurrentLine.dots;
            startWorldPos = GetDotPos(dots[dots.Count - 1]);
        }

        if (!startWorldPos.HasValue)
        {
            // Nothing to preview if there is no "previous" point
            ghostLine.enabled = false;
            HideArrow();
            return;
        }

        ghostLine.enabled = true;

        if (tool.placementType == PlacementType.Combine)
        {
            // Combine gets its own 2-point line: previous (center) -> cursor
            ghostLine.positionCount = 2;
            ghostLine.SetPosition(0, startWorldPos.Value);
            ghostLine.SetPosition(1, endPos);
            UpdateArrowFromGhostLine(tool.currentDirection);
        }
        else
        {
            // ================= ATTACH POINT PREVIEW ROUTE =================
            // Build a path through the hovered node's ports and the GHOST's
            // input port so the preview visually "enters" the node the same way the real
            // line will at commit. Only affects the ghost preview line/arrow; it fully
            // re-runs every LateUpdate and is hidden in EndPreview().
            if (TryBuildAttachPointPreviewPath(startWorldPos.Value, tool, out var attachPts))
            {
                ghostLine.positionCount = attachPts.Count;
                for (int i = 0; i < attachPts.Count; i++)
                {
                    ghostLine.SetPosition(i, attachPts[i]);
                }
                UpdateArrowFromGhostLine(tool.currentDirection);
            }
            else
            {
                // Normal: single segment from previous node to cursor/hovered node
                ghostLine.positionCount = 2;
                ghostLine.SetPosition(0, startWorldPos.Value);
                ghostLine.SetPosition(1, endPos);
                UpdateArrowFromGhostLine(tool.currentDirection);
            }
        }

        ApplyParallelPreviewLines();
    }

    // ---------------------------------------------------------------
    // Attach-point preview path
    // Builds a [hoveredNodeCenter, hoveredNodeRight, ghostIn, ghostCenter] or
    // [startPos, ghostIn, ghostCenter] point list. The LineRenderer is a
    // visual-only object and every point is forced to z = 0.
    // ---------------------------------------------------------------

    bool IsLinearAttachPointStyle(DrainStyle s)
    {
        // These backing sprites have visible edge ports, so a ghost line should
        // enter/exit through their creation input port, not enter the center first.
        return s == DrainStyle.IC_Rect_Filled
            || s == DrainStyle.IC_Rect_Outline
            || s == DrainStyle.HydroBrake
            || s == DrainStyle.Interceptor;
    }

    bool IsTerminalAttachPointStyle(DrainStyle s)
    {
        // Terminal nodes do not have a straight-through input/output route,
        // so their ghost chain should terminate at their center.
        return s == DrainStyle.Soakaway
            || s == DrainStyle.SepticTank;
    }

    bool TryGetAttatchNodeConfig(DrainStyle style, out DrainConfig cfg)
    {
        cfg = null;

        if (app != null
            && app.drainToolbar != null
            && app.drainToolbar.styleLibrary != null)
        {
            cfg = app.drainToolbar.styleLibrary.GetStyle(style);
            return cfg != null;
        }
        return false;
    }

    // Port world positions for an attach-point style, along the transform's
    // right axis, half the style width either side of the center.
    void GetAttachNodePorts(Transform t, Vector2 sizeMM, out Vector3 left, out Vector3 center, out Vector3 right)
    {
        float sizePerMMInUI = 14.4f;
        float halfLenUI = (sizeMM.x / 100.0f) * sizePerMMInUI * t.lossyScale.x * 0.5f;
        center = t.position;
        left = center - t.right * halfLenUI;
        right = center + t.right * halfLenUI;
    }

    bool TryBuildAttachPointPreviewPath(Vector3 startPos, DrainageTool tool, out List<Vector3> pts)
    {
        pts = null;
        // A hidden ghost is not moved with the cursor, so the line does not route through it.
        if (ghostInstance == null || !ghostInstance.activeSelf || currentDrain == null)
            return false;

        // ---- TERMINAL nodes: straight 2-point line from hovered node to ghost center. ----
        if (IsTerminalAttachPointStyle(currentDrain.drainStyle))
        {
            pts = new List<Vector3>(2) { startPos, ghostInstance.transform.position };
            for (int i = 0; i < pts.Count; i++)
            {
                var p = pts[i];
                p.z = 0f;
                pts[i] = p;
            }
            return true;
        }

        // ---- Only attach-point LINEAR nodes need the through-port preview ----
        if (!IsLinearAttachPointStyle(currentDrain.drainStyle))
            return false;

        pts = new List<Vector3>(8);

        Transform ghostT = ghostInstance.transform;
        Vector3 ghostLeft, ghostCenter, ghostRight;
        GetAttachNodePorts(ghostT, currentDrain.styleSizeMM, out ghostLeft, out ghostCenter, out ghostRight);

        // previousNode is the node the chain grows from. Only when it is itself a linear
        // attach-point style does the path leave through its right port. Otherwise the path starts
        // at the given start position, which may be a tank perimeter point.
        ChamberProperties creator = tool.previousNode; // hovered node that starts the chain

        // Attach-point hovered node: leave from its center through its output port,
        // then toward the ghost's input port.
        if (creator != null && IsLinearAttachPointStyle(creator.drainStyle))
        {
            Transform creatorT = creator.node != null ? creator.node.transform : creator.transform;

            // Use the style config of the hovered node's actual style (matches the
            // per-style sizes used when the node is created).
            Vector2 creatorSize = currentDrain.styleSizeMM;
            if (TryGetAttatchNodeConfig(creator.drainStyle, out var creatorCfg) && creatorCfg != null)
                creatorSize = creatorCfg.styleSizeMM;

            Vector3 cLeft, cCenter, cRight;
            GetAttachNodePorts(creatorT, creatorSize, out cLeft, out cCenter, out cRight);

            // [hoveredNodeCenter, hoveredNodeOut, GhostIn, GhostCenter]
            pts.Add(cCenter);
            pts.Add(cRight);
            pts.Add(ghostLeft);
            pts.Add(ghostCenter);
        }
        else
        {
            // Ghost (or other) creator: [startPos, GhostInput, GhostCenter].
            pts.Add(startPos);
            pts.Add(ghostLeft);
            pts.Add(ghostCenter);
        }

        // Force planar UI axis for ALL points.
        for (int i = 0; i < pts.Count; i++)
        {
            var p = pts[i];
            p.z = 0f;
            pts[i] = p;
        }
        return true;
    }

    public void StartPreview(DrainConfig drain, LineConfig line)
    {
        currentDrain = drain;
        currentLine = line;

        EnsurePreviewLines();
        ApplyChamberVisuals();
        ApplyLineVisuals();

        if (ghostInstance != null)
            ghostInstance.SetActive(true);
    }

    public void UpdatePreview(PreviewUpdateType type)
    {
        // --------------- Always pull current settings from tool UI ---------------
        if (app?.drainageTool != null)
        {
            var tool = app.drainageTool;

            // Chamber style from drain style library
            if (app?.drainToolbar?.styleLibrary != null)
            {
                // A style missing from the library keeps the previous drain config rather than
                // clearing it.
                var cfg = app.drainToolbar.styleLibrary.GetStyle(tool.currentDrainStyle);
                if (cfg != null) currentDrain = cfg;
            }

            // Line config from tool + UI
            currentLine = new LineConfig
            {
                lineType = tool.currentLineType,
                lineColor = tool.currentLineColor,
                lineThickness = tool.currentLineThickness,
                numberOfPipes = tool.currentLineCount,
                direction = tool.currentDirection
            };
        }

        // --------------- Normal refresh path ---------------
        switch (type)
        {
            // Full does not redraw the parallel lanes. They are refreshed by LateUpdate or by
            // LineOnly.
            case PreviewUpdateType.Full:
                ApplyChamberVisuals();
                ApplyLineVisuals();
                UpdateArrowFromCurrentLine();
                break;

            case PreviewUpdateType.ArrowOnly:
                UpdateArrowFromCurrentLine();
                break;

            case PreviewUpdateType.LineOnly:
                ApplyLineVisuals();
                ApplyParallelPreviewLines();
                break;

            case PreviewUpdateType.ChamberOnly:
                ApplyChamberVisuals();
                break;
        }
    }
    public void EndPreview()
    {
        if (ghostInstance != null)
            ghostInstance.SetActive(false);

        if (ghostLine != null)
            ghostLine.enabled = false;

        foreach (var pl in previewLines)
            if (pl != null) pl.enabled = false;

        HideArrow();

        // The line material copy is destroyed here. The next ApplyLineVisuals call creates a fresh
        // one.
        if (ghostLineInstance != null)
        {
            Destroy(ghostLineInstance);
            ghostLineInstance = null;
        }

        if (emissionPulseRoutine != null)
        {
            StopCoroutine(emissionPulseRoutine);
            emissionPulseRoutine = null;
        }

        // A flash still running is ended, so it does not restore the ghost after the run has ended.
        StopFlash();
    }

    /// <summary>
    /// A null value means no override is active, so the chamber defaults to visible.
    /// </summary>
    bool? forceChamberVisible = null;
    public void ToggleChamberPreview(bool enable)
    {
        forceChamberVisible = enable;

        if (ghostInstance != null)
        {
            ghostInstance.SetActive(enable);
        }
    }

    public void ResetPreviewState()
    {
        forceChamberVisible = null; 
    }
    // -------------------- CHAMBER --------------------

    void ApplyChamberVisuals()
    {
        if (currentDrain == null || ghostImage == null)
            return;

        Sprite sprite = app.chamberStyleManager.GetSpriteForStyle(
            currentDrain.drainStyle,
            false
        );

        if (sprite != null)
            ghostImage.sprite = sprite;

        // size UI
        float sizePerMMInUI = 14.4f;
        ghostRect.sizeDelta = new Vector2(
            (currentDrain.styleSizeMM.x / 100.0f) * sizePerMMInUI,
            (currentDrain.styleSizeMM.y / 100.0f) * sizePerMMInUI
        );

        Color c = currentDrain.styleColor;

        // The Aco style ignores its configured colour and uses sliced drawing at a 4x
        // pixels-per-unit multiplier. Other styles reset both values so they do not carry over
        // from a previous Aco preview.
        if (currentDrain.drainStyle == DrainStyle.Aco)
        {
            c = new Color32(0x2B, 0x2B, 0x2B, 0xFF);
            ghostImage.type = Image.Type.Sliced;
            ghostImage.pixelsPerUnitMultiplier = 4f;
        }
        else
        {
            ghostImage.type = Image.Type.Simple;
            ghostImage.pixelsPerUnitMultiplier = 1f;
        }

        // The chamber ghost is always drawn at 75% opacity, whatever the style colour's own alpha.
        c.a = 0.75f;
        ghostImage.color = c;
        app.interfaceManager.UpdateEditModeDrainageBar(false);
    }

    // -------------------- LINE VISUALS --------------------

    void ApplyLineVisuals()
    {
        if (ghostLine == null || currentLine == null)
            return;

        Material baseMat = GetLineMaterial(currentLine.lineType);

        // A new material copy is made only when the line type maps to a different base material,
        // detected by the copy's name. Colour and width changes reuse the existing copy. The old
        // copy is destroyed so replaced instances are not left behind.
        if (ghostLineInstance == null ||
            ghostLineInstance.name != baseMat.name + " (Instance)")
        {
            if (ghostLineInstance != null)
                Destroy(ghostLineInstance);

            ghostLineInstance = new Material(baseMat)
            { name = baseMat.name + " (Instance)" };

            ghostLine.material = ghostLineInstance;
        }

        ghostLine.enabled = true;

        // The width is clamped to at least 0.05 so a zero or negative thickness still draws a
        // visible line.
        float thickness = Mathf.Max(0.05f, currentLine.lineThickness);
        ghostLine.startWidth = thickness;
        ghostLine.endWidth = thickness;

        Color c = currentLine.lineColor;
        c.a = 0.75f;
        ghostLine.startColor = c;
        ghostLine.endColor = c;

        // Only one pulse routine runs at a time. Each visual refresh restarts it with the new
        // colour.
        if (emissionPulseRoutine != null)
            StopCoroutine(emissionPulseRoutine);
        emissionPulseRoutine = StartCoroutine(PulseEmissionRoutine(ghostLineInstance, c));
    }

    Material GetLineMaterial(LineType type)
    {
        switch (type)
        {
            case LineType.Dashed: return dashedLine;
            case LineType.Dotted: return dottedLine;
            case LineType.Hybrid: return hybridLine;
            default: return defaultLine;
        }
    }

    float CalculateGhostLineTotalLengthMeters()
    {
        if (ghostLine == null || ghostLine.positionCount < 2)
            return 0f;

        // This uses the same 14.4 factor as the chamber sizing, so one metre of run is 14.4 world
        // units. Changing one factor without the other makes reported lengths disagree with drawn
        // chamber sizes.
        float pixelsPerMeter = 14.4f;
        float totalUiLength = 0f;

        for (int i = 0; i < ghostLine.positionCount - 1; i++)
        {
            Vector3 a = ghostLine.GetPosition(i);
            Vector3 b = ghostLine.GetPosition(i + 1);
            a.z = 0f;
            b.z = 0f;

            totalUiLength += Vector3.Distance(a, b);
        }

        // world → meters → rounded to 2 decimals
        float lengthM = totalUiLength / pixelsPerMeter;
        lengthM = Mathf.Round(lengthM * 100f) / 100f;

        return lengthM;
    }

    // -------------------- ARROW LOGIC (Ghost-based) --------------------

    void UpdateArrowFromGhostLine(Direction dir)
    {
        if (ghostLine == null || !ghostLine.enabled)
            return;

        int count = ghostLine.positionCount;
        if (count < 2)
            return;

        float lengthMeters = CalculateGhostLineTotalLengthMeters();

        // Feed current length to UIManager
        app.interfaceManager.SetCurrentRunLength(lengthMeters);

        // Only show arrows on lines of at least 1.5 meters
        float minLengthMeters = 1.5f;
        if (lengthMeters < minLengthMeters)
        {
            HideArrow();
            return;
        }

        // Default to last segment (towards cursor/hover).
        int targetStartIndex = count - 1;
        int targetEndIndex = count - 2;

        // If there is a ghost node and the last point is basically its center,
        // move arrow to the previous segment (dot-to-dot, ignore the node).
        if (ghostInstance != null)
        {
            Vector3 ghostPos = ghostInstance.transform.position;
            ghostPos.z = 0f;

            Vector3 lastPos = ghostLine.GetPosition(count - 1);
            lastPos.z = 0f;

            if (Vector3.Distance(lastPos, ghostPos) < 0.001f && count >= 3)
            {
                targetStartIndex = count - 2;
                targetEndIndex = count - 3;
            }
        }

        Vector3 start = ghostLine.GetPosition(targetEndIndex);
        Vector3 end = ghostLine.GetPosition(targetStartIndex);

        UpdateArrowPreview(start, end, dir, lengthMeters);
    }

    void UpdateArrowFromCurrentLine()
    {
        if (app == null || app.drainageTool == null)
            return;

        UpdateArrowFromGhostLine(app.drainageTool.currentDirection);
    }

    void UpdateArrowPreview(
        Vector3 startPos,
        Vector3 endPos,
        Direction dir,
        float totalLengthMeters
    )
    {
        if (arrowPrefab == null)
            return;

        Vector3 mid = (startPos + endPos) * 0.5f;
        Vector3 dirVec = (endPos - startPos).normalized;
        float angle = Mathf.Atan2(dirVec.y, dirVec.x) * Mathf.Rad2Deg;

        if (dir == Direction.Upstream || dir == Direction.Downstream)
        {
            if (arrowInstance == null)
                arrowInstance = Instantiate(arrowPrefab, transform);

            arrowInstance.transform.position = mid;
            arrowInstance.transform.rotation = Quaternion.Euler(0f, 0f, angle);

            if (dir == Direction.Upstream)
                arrowInstance.transform.Rotate(0f, 0f, 180f);

            arrowInstance.SetActive(true);
            if (arrowInstanceB != null)
                arrowInstanceB.SetActive(false);
        }
        else if (dir == Direction.Both)
        {
            // First arrow points along dirVec
            if (arrowInstance == null)
                arrowInstance = Instantiate(arrowPrefab, transform);

            arrowInstance.transform.position = mid;
            arrowInstance.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            arrowInstance.SetActive(true);

            // Second arrow points the opposite way
            if (arrowInstanceB == null)
                arrowInstanceB = Instantiate(arrowPrefab, transform);

            arrowInstanceB.transform.position = mid;
            arrowInstanceB.transform.rotation = Quaternion.Euler(0f, 0f, angle + 180f);
            arrowInstanceB.SetActive(true);
        }
        else
        {
            HideArrow();
        }
    }

    void HideArrow()
    {
        if (arrowInstance != null)
            arrowInstance.SetActive(false);

        if (arrowInstanceB != null)
            arrowInstanceB.SetActive(false);
    }

    void HideAllPreviewVisuals()
    {
        if (ghostInstance != null)
            ghostInstance.SetActive(false);

        if (ghostLine != null)
            ghostLine.enabled = false;

        foreach (var pl in previewLines)
            if (pl != null) pl.enabled = false;

        HideArrow();
    }
    // -------------------- Helpers --------------------

    Vector3 GetDotPos(ChamberProperties ch)
    {
        if (ch == null)
            return Vector3.zero;

        if (ch.node != null)
            return ch.node.transform.position;

        return ch.transform.position;
    }

    Coroutine flashRoutine;
    DrainConfig drainBeforeFlash;

    public void FlashPointPreview()
    {
        if (currentDrain == null)
            return;

        // Start flashing with the current selection. A flash still running is stopped first; the
        // line's pulse keeps running.
        StopFlash();
        flashRoutine = StartCoroutine(FlashPointRoutine());
    }

    /// <summary>Stops a running flash and hands its drain config back.</summary>
    void StopFlash()
    {
        if (flashRoutine == null)
            return;
        StopCoroutine(flashRoutine);
        currentDrain = drainBeforeFlash;
        flashRoutine = null;
    }

    /// <summary>
    /// The previous drain config is restored after 0.15 seconds. A config change made during the
    /// flash is overwritten by that restore.
    /// </summary>
    System.Collections.IEnumerator FlashPointRoutine()
    {
        var prevDrain = currentDrain;
        drainBeforeFlash = prevDrain;

        // A tiny “point” preview: smaller + gray
        // Keep everything else the same (line type/thickness/etc.)
        var flashDrain = new DrainConfig
        {
            drainStyle = DrainStyle.None,
            sewerType = prevDrain.sewerType,
            styleColor = Color.gray,
            styleSizeMM = new Vector2(300f, 300f)
        };

        currentDrain = flashDrain;
        ApplyChamberVisuals();

        yield return new WaitForSeconds(0.15f);

        currentDrain = prevDrain;
        ApplyChamberVisuals();
        flashRoutine = null;
    }

    // -------------------- CLICK PULSATE --------------------
    System.Collections.IEnumerator PulseEmissionRoutine(Material mat, Color baseColor)
    {
        if (mat == null)
            yield break;

        // Make sure emission is enabled
        if (mat.HasProperty("_EmissionColor"))
            mat.EnableKeyword("_EMISSION");

        // lerp oscillates between 0 and 1. Intensity then ranges from 1 to 1.5 and alpha from 0.65
        // to 0.9. At speed 2, one full cycle takes about 3.14 seconds.
        float t = 0f;

        while (true)
        {
            t += Time.deltaTime * emissionPulseSpeed;

            // 0 → 1 using a sine wave
            float lerp = (Mathf.Sin(t) + 1f) * 0.5f;

            // Emission color (HDR)
            float intensity =
                Mathf.Lerp(1f, emissionPulseIntensity, lerp);

            if (mat.HasProperty("_EmissionColor"))
            {
                Color emission =
                    baseColor * intensity;

                mat.SetColor("_EmissionColor", emission);
            }

            float alpha =
                Mathf.Lerp(0.65f, 0.9f, lerp);

            Color liveColor = baseColor;
            liveColor.a = alpha;

            ghostLine.startColor = liveColor;
            ghostLine.endColor = liveColor;

            yield return null;
        }
    }

    void EnsurePreviewLines()
    {
        // The lanes are created once and reused. Changing maxPreviewLines after creation has no
        // effect.
        if (previewLines.Count > 0)
            return;

        CreatePreviewLines();
    }

    void CreatePreviewLines()
    {
        for (int i = 0; i < maxPreviewLines; i++)
        {
            var go = new GameObject($"GhostParallel_{i}");
            go.transform.SetParent(transform, false);

            var lr = go.AddComponent<LineRenderer>();
            lr.enabled = false;

            // The lanes copy the main line's current material and width at creation.
            // ApplyParallelPreviewLines copies them again on each refresh.
            lr.material = ghostLine.material;
            lr.startWidth = ghostLine.startWidth;
            lr.endWidth = ghostLine.endWidth;

            lr.useWorldSpace = true;
            lr.alignment = LineAlignment.View;
            lr.textureMode = LineTextureMode.Tile;

            previewLines.Add(lr);
        }
    }

    void ApplyParallelPreviewLines()
    {
        if (ghostLine == null || !ghostLine.enabled)
            return;

        int count = currentLine?.numberOfPipes ?? 1;

        // Main ghost line only shows for a single pipe
        ghostLine.enabled = count <= 1;

        // Hide all spare previews
        foreach (var pl in previewLines)
            pl.enabled = false;

        if (count <= 1)
            return;

        int pointCount = ghostLine.positionCount;
        if (pointCount < 2)
            return;

        float center = (count - 1) * 0.5f;
        float gap = ghostLine.startWidth + 0.5f;

        // Use final segment only
        Vector3 p0 = ghostLine.GetPosition(pointCount - 2);
        Vector3 p1 = ghostLine.GetPosition(pointCount - 1);

        Vector3 dir = p1 - p0;
        dir.z = 0f;

        // A near-zero final segment has no usable direction. The lanes are left hidden rather than
        // offset along an undefined normal.
        if (dir.sqrMagnitude < 0.0001f)
            return;

        dir.Normalize();
        // Crossing the direction with forward gives the in-plane perpendicular used to offset the
        // lanes.
        Vector3 normal = Vector3.Cross(dir, Vector3.forward);

        // Lanes beyond maxPreviewLines are silently dropped, because previewLines holds at most
        // that many renderers.
        for (int lane = 0; lane < count && lane < previewLines.Count; lane++)
        {
            float offset = (lane - center) * gap;

            var pl = previewLines[lane];
            pl.enabled = true;
            pl.positionCount = pointCount;

            for (int p = 0; p < pointCount; p++)
            {
                Vector3 basePos = ghostLine.GetPosition(p);
                pl.SetPosition(p, basePos + normal * offset);
            }

            pl.startColor = ghostLine.startColor;
            pl.endColor = ghostLine.endColor;
            pl.startWidth = ghostLine.startWidth;
            pl.endWidth = ghostLine.endWidth;
            pl.material = ghostLine.material;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SaveBuildManagerNamespace;
using UnityEngine;
using UnityEngine.UI;

public class lineController : MonoBehaviour
{

    [Header("Current")]
    public Color LineColor = Color.white;
public DrainPlan.LineType lineType = DrainPlan.LineType.None;
public float lineThickness = 1;
    public string code;
    public int arrowCount = 1;
    public float ArrowSize = 7.5f;

    [Header("Parallel Pipe Settings")]
    public int lineCount = 1; // Max 5 lines (1 main + 4 parallel)
    public float lineSpacing = 6f; // Space between parallel lines
        [SerializeField] public float dotMergeStrength = 5f; // How far from dot position when curve starts

    public List<LineRenderer> parallelLines = new List<LineRenderer>(); // Store all parallel lines
    [HideInInspector]
    public GameObject runContainer;

    UIServiceHub app; // ðŸ§© Reference to the main application UI service hub

    [Header("Dots")]
    public List<ChamberProperties> dots; // stores start and end points of the line
    public DrainPlan.SewerType sewerType;
    public DrainPlan.Direction direction;
    public DrainPlan.ArrowType arrowType;

    [HideInInspector]
    public GameObject selecteddot;
    [HideInInspector]
    public GameObject OldDot;
    [Header("Line Overlays")]
    public ArrowLineRenderer arrowlinerenderer;
    public AddOverlayToLineRenderer AddOverlaysScript;
    [Header("Line Renderer")]
    public LineRenderer lineRenderer;
    [HideInInspector]
    public Button lastdotbutton;
    [HideInInspector]
    public bool BlindActive = false;
    [Header("Connected Defects")]
    public List<DefectScript> defects = new List<DefectScript>(); // stores line defects
    public List<ReferenceScript> foundreferences = new List<ReferenceScript>(); // stores found references

    [Header("Destroyed Chamber")]
    public GameObject DestroyedDot; // stores the destroyed chamber
    [HideInInspector]
    public GameObject dot1; // stores the first dot of the line
    [HideInInspector]
    public GameObject dot2; // stores the second dot of the line

    public bool blindline;
    public bool isbranched;  // Check if its a drain branched off another drain
    public bool isgullyline; // Check if its a Roof/Surface water line
    public bool isDrainLine; // Check if its a Foul water line
    public int totaldots;    // Total number of dots in the line

    public int codelength = 25;
    private static readonly System.Random codeRandom = new System.Random();

    public void Awake()
    {
        lineRenderer.positionCount = 0;
        dots = new List<ChamberProperties>();
        app = FindFirstObjectByType<UIServiceHub>();
        arrowlinerenderer = gameObject.GetComponentInChildren<ArrowLineRenderer>();
        AddOverlaysScript = gameObject.GetComponentInChildren<AddOverlayToLineRenderer>();
    }
    private void Start()
    {
        app = FindFirstObjectByType<UIServiceHub>();


        if (string.IsNullOrEmpty(this.code))
        {
            this.code = GenerateRandomString();
        }

        // Sync lineThickness from the LineRenderer's width at runtime
        lineThickness = lineRenderer.startWidth;
    }
    /// <summary>
    /// ðŸ§© Reusable list to avoid per-frame allocation when reordering blind chambers
    /// </summary>
    private readonly List<ChamberProperties> _blindBuffer = new List<ChamberProperties>(16);
    private readonly List<float> _blindProj = new List<float>(16);

    public void LateUpdate()
    {
        if (dots.Count < 2)
            return;

        if (this == null || gameObject == null || lineRenderer == null || lineRenderer.Equals(null))
            return;

        // ðŸ§© Ensure blind chambers are ordered along their corridor so the red bulge
        // shows between the calculated misalignment pair regardless of drawing order.
        ReorderBlindChambersIfNeeded();

        // index counts the positions written this frame; each AddPosition call grows
        // positionCount to index + 1, so the renderer always ends with exactly as many points
        // as were emitted, even when chamber paths add two or three points per dot.
        int index = 0;
        // Null dots are collected and removed after the loop because removing them inside the
        // index-based loop would skip the element that shifts into the freed slot.
        List<ChamberProperties> toRemove = new List<ChamberProperties>();

        for (int i = 0; i < dots.Count; i++)
        {
            var dot = dots[i];
            if (dot == null) { toRemove.Add(dot); continue; }

            Vector3 position;

            // âœ… Special case: IC_Rect_Filled
            if (dot.drainStyle == DrainPlan.DrainStyle.IC_Rect_Filled ||
                dot.drainStyle == DrainPlan.DrainStyle.IC_Rect_Outline ||
                dot.drainStyle == DrainPlan.DrainStyle.Interceptor ||
                dot.drainStyle == DrainPlan.DrainStyle.HydroBrake ||
				dot.drainStyle == DrainPlan.DrainStyle.SepticTank ||
                dot.drainStyle == DrainPlan.DrainStyle.Soakaway
                )
            {
                bool isStart = (i == 0);
                bool isEnd = (i == dots.Count - 1);

                AddChamberPathForDot(dot, ref index, isStart, isEnd);
            }
            else
            {
                // Existing logic for normal chambers
                position = (dot.node != null)
                    ? dot.node.transform.position
                    : dot.transform.position;

                position.z = 0f;
                AddPosition(lineRenderer, ref index, position);
            }
        }

        foreach (var d in toRemove) dots.Remove(d);

        ApplyParallelOffsets();
    }

    private Transform GetMainNode(ChamberProperties dot)
    {
        if (dot.node)
            return dot.node.transform;
        return dot.transform;
    }

    private void GetSideNodes(ChamberProperties dot, out Transform a, out Transform b)
    {
        Transform main = GetMainNode(dot);

        a = dot.AttachPointA ? dot.AttachPointA.transform : main;
        b = dot.AttachPointB ? dot.AttachPointB.transform : main;
    }

    private ChamberProperties GetPrevDot(ChamberProperties dot)
    {
        if (dot?.LineControllers == null) return null;

        foreach (var lc in dot.LineControllers)
        {
            if (lc && lc.dots.Count == 2 && lc.dots[1] == dot)
                return lc.dots[0];
        }
        return null;
    }
    private ChamberProperties GetNextDot(ChamberProperties dot)
    {
        if (dot?.LineControllers == null) return null;

        foreach (var lc in dot.LineControllers)
        {
            if (lc && lc.dots.Count == 2 && lc.dots[0] == dot)
                return lc.dots[1];
        }
        return null;
    }

    private List<Vector3> BuildNodePath(ChamberProperties dot, bool isStartOfLine, bool isEndOfLine)
    {
        var path = new List<Vector3>();
        if (!dot) return path;

        Transform main = GetMainNode(dot);
        GetSideNodes(dot, out var sideA, out var sideB);

        // MAIN position
        Vector3 mainPos = main.position;
        mainPos.z = 0f;

        // GetPrevDot only considers two-dot lines whose end is this chamber, so a chamber reached
        // only through longer lines has no inlet neighbour and gets no inlet side point.
        var prevDot = GetPrevDot(dot);
        var nextDot = GetNextDot(dot);

        Transform prevAttach = null;
        Transform nextAttach = null;

        // The inlet uses AttachPointA and the outlet AttachPointB; GetSideNodes already falls
        // back to the main node, so these are never null once a neighbour exists.
        if (prevDot)
            prevAttach = sideA != null ? sideA : main;

        if (nextDot)
            nextAttach = sideB != null ? sideB : main;

        // ðŸ”¥ START CHAMBER: main first, THEN outlet side
        if (isStartOfLine)
        {
            // A branched line starts on another drain, so it starts at the main node only and
            // skips the outlet side point.
            if (isbranched)
            {
                path.Add(mainPos);
                return path;
            }

            // PATH:
            // mainPos  (start at main outlet)
            // nextAttach (outlet side, e.g. AttachPointB)
            path.Add(mainPos);

            if (nextAttach)
            {
                Vector3 outPos = nextAttach.position;
                outPos.z = 0f;
                path.Add(outPos);
            }

            return path;
        }

        // END CHAMBER
        if (isEndOfLine)
        {
            // Inlet side first
            if (prevAttach)
            {
                Vector3 inPos = prevAttach.position;
                inPos.z = 0f;
                path.Add(inPos);
            }

            // Then MAIN
            path.Add(mainPos);
            return path;
        }

        // MIDDLE CHAMBER: inlet â†’ main â†’ outlet
        if (prevAttach)
        {
            Vector3 inPos = prevAttach.position;
            inPos.z = 0f;
            path.Add(inPos);
        }

        path.Add(mainPos);

        if (nextAttach)
        {
            Vector3 outPos = nextAttach.position;
            outPos.z = 0f;
            path.Add(outPos);
        }

        return path;
    }

    private void AddChamberPathForDot(ChamberProperties dot, ref int index, bool isStartOfLine, bool isEndOfLine)
    {
        var path = BuildNodePath(dot, isStartOfLine, isEndOfLine);

        foreach (var p in path)
            AddPosition(lineRenderer, ref index, p);
    }
    /// <summary>
    /// Get the centre line for merge calculations
    /// </summary>
    public LineRenderer GetCentreLine()
    {
        if (parallelLines == null || parallelLines.Count == 0)
            return lineRenderer;

        int centerIndex = Mathf.FloorToInt((parallelLines.Count - 1) / 2f);
        return parallelLines[Mathf.Clamp(centerIndex, 0, parallelLines.Count - 1)];
    }

    /// <summary>
    /// Get all active parallel lines
    /// </summary>
    public List<LineRenderer> GetAllActiveLines()
    {
        if (parallelLines == null || parallelLines.Count == 0)
        {
            var single = new List<LineRenderer>();
            single.Add(lineRenderer);
            return single;
        }
        return parallelLines;
    }
    public void AddDotToLine(ChamberProperties dot)
    {
        if (dot == null)
            return;

        OldDot = dot.gameObject;
        app.drainageTool.previousNode = dot;
        app.drainageTool.currentNode = dot;

        // Only assign primary line when not a blind chamber
        if (!dot.ChamberBlind && dot.line == null)
        {
            dot.line = this;
            dot.linecode = this.code;
        }

        // Always record line membership so corridor/shared chambers track all lines (and can restore primary on undo)
        if (!dot.LineControllers.Contains(this))
            dot.LineControllers.Add(this);

        dot.index = dots.Count;
        if (dot.index > 0)
        {
            arrowlinerenderer = gameObject.GetComponentInChildren<ArrowLineRenderer>();
            AddOverlaysScript = gameObject.GetComponentInChildren<AddOverlayToLineRenderer>();

            StartCoroutine(UpdateOverlays());
        }

        if (app.drainageTool.placementType != DrainPlan.PlacementType.None && app.drainageTool.currentSewerType != DrainPlan.SewerType.None)
        {
            dot.sewerType = app.drainageTool.currentSewerType;
            if (dot.ChamberBlind) //assign new blind point index number if any
            {
                int blindIndex = 1;
                if (app.chambersManager != null)
                {
                    blindIndex = app.chambersManager.BlindPointIndex;
                    app.chambersManager.BlindPointIndex++;
                }
                dot.gameObject.name = "BP " + blindIndex;
            }
            if (app.drainageTool.Branch)
            {
                isbranched = true;
                app.drainageTool.placementType = DrainPlan.PlacementType.Chamber;
            }
        }
        lineRenderer.positionCount++;

        dots.Add(dot);
    }

    public void SetLineDirection(DrainPlan.Direction _direction)
    {
        this.direction = _direction;
        arrowlinerenderer.arrowDirection = _direction;
    }
    public void SetLineThickness(float thickness)
    {
        // âœ… Defensive: never allow NaN or zero
        if (float.IsNaN(thickness) || thickness <= 0f)
        {
            thickness = 1f; // fallback safety
        }

        this.lineThickness = thickness;

        // âœ… Apply captured value, not live slider value
        if (lineRenderer != null)
        {
            lineRenderer.startWidth = lineThickness;
            lineRenderer.endWidth = lineThickness;
        }

        if (parallelLines != null && parallelLines.Count > 0)
        {
            for (int i = 0; i < parallelLines.Count; i++)
            {
                if (parallelLines[i] == null) continue;
                parallelLines[i].startWidth = lineThickness;
                parallelLines[i].endWidth = lineThickness;
            }
        }

        if (AddOverlaysScript != null)
        {
            AddOverlaysScript.UpdateLineOverlays();
        }
        ApplyMaterialTiling();
        RebuildOverlays();
    }

    public void SetArrowType(DrainPlan.ArrowType type)
    {
        this.arrowType = type;

        // ðŸ”‘ Update arrow mesh generator
        arrowlinerenderer.currentArrowType = type;

        // ðŸ”‘ Force arrows to refresh geometry
        arrowlinerenderer.RegenerateArrows();
    }

    public void SetArrowCount(int count)
    {
        if (count < 0 || count > 10)
        {
            count = 1;
        }

        // --- Update lineController state ---
        this.arrowCount = count;

        // --- Update existing ArrowLineRenderer ---
        arrowlinerenderer.arrowCount = count;
        arrowlinerenderer.RegenerateArrows();
    }
    public void SetArrowSize(float size)
    {
        if (float.IsNaN(size))
        {
            size = 7.5f;
        }
        // --- Update lineController state ---
        this.ArrowSize = size;

        // --- Update existing ArrowLineRenderer ---
        arrowlinerenderer.arrowSize = size;
        arrowlinerenderer.RegenerateArrows();
    }

    public void SetLineCount(int count)
    {
        lineCount = Mathf.Clamp(count, 1, 5);
        UpdateParallelLines();

        if (arrowlinerenderer != null)
            arrowlinerenderer.RefreshLineReference();

        RebuildOverlays();
    }

    private RectTransform GetChamberRect(ChamberProperties dot)
    {
        if (dot == null)
            return null;

        // "Aco" tagged chambers use a parent rect for lane alignment
        if (dot.CompareTag("Aco"))
        {
            return dot.transform.parent
                ? dot.transform.parent.GetComponent<RectTransform>()
                : null;
        }

        return dot.GetComponent<RectTransform>();
    }

    private float GetMaxLaneOffsetAtChamber(ChamberProperties dot, Vector3 pipeDir, Vector3 laneNormal)
    {
        ShapeOutline shape = dot.shapeRenderer;
        if (shape == null)
            return Mathf.Infinity;

        pipeDir.z = 0f; pipeDir.Normalize();

        // Boundary normal where the pipe leaves the shape (in world space)
        if (!shape.TryGetEdgePoint(pipeDir, out Vector3 boundaryPos, out Vector3 boundaryNormal))
            return Mathf.Infinity;

        // Ellipse: use the true parametric edge clearance regardless of normal
        bool isEllipse = shape.OutlineShape == ShapeOutline.Shape.Circle_Open ||
                         shape.OutlineShape == ShapeOutline.Shape.Circle_Closed ||
                         shape.OutlineShape == ShapeOutline.Shape.HydroBrake;

        if (isEllipse)
        {
            return GetEllipseClearance(shape, pipeDir);
        }

        // Rect (and anything non-ellipse): use local half-size on the crossing axis
        var itemRect = shape.rectTransform;
        var corners = new Vector3[4];
        itemRect.GetWorldCorners(corners);
        float minX = corners[0].x, maxX = corners[2].x;
        float minY = corners[0].y, maxY = corners[2].y;

        float edgeHalfSize = Mathf.Abs(boundaryNormal.x) > Mathf.Abs(boundaryNormal.y)
            ? (maxY - minY) * 0.5f     // front/back of a rect
            : (maxX - minX) * 0.5f;    // sides

        return Mathf.Max(0f, edgeHalfSize - lineThickness * 0.6f);
    }
    private float GetEllipseClearance(ShapeOutline shape, Vector3 pipeDir)
    {
        var rt = shape.rectTransform;
        var rect = rt.rect;
        float a = rect.width * 0.5f;  // x semi-axis
        float b = rect.height * 0.5f; // y semi-axis
        if (a <= 0f || b <= 0f)
            return Mathf.Infinity;

        // Work in local space so the ellipse math is correct
        Vector3 localDirRaw = rt.InverseTransformDirection(pipeDir);
        Vector2 localDir = new Vector2(localDirRaw.x, localDirRaw.y);
        if (localDir.sqrMagnitude < 1e-6f)
            return Mathf.Infinity;

        localDir.Normalize();

        // Lane offsets are perpendicular to the pipe (left/right belt),
        // so sample the edge normal perpendicular to pipeDir.
        Vector2 laneNormalLocal = new Vector2(-localDir.y, localDir.x);

        // Scalar t where laneNormalLocal * t lies on the ellipse (with orientation & stretch)
        float denom = (laneNormalLocal.x * laneNormalLocal.x) / (a * a) +
                      (laneNormalLocal.y * laneNormalLocal.y) / (b * b);

        if (denom <= 0f)
            return Mathf.Infinity;

        float tLocal = 1f / Mathf.Sqrt(denom);

        // World length of that edge vector (accounts for scale/rotation)
        Vector3 edgeWorldVector = rt.TransformVector(laneNormalLocal * tLocal);
        float edgeWorldLength = edgeWorldVector.magnitude;

        // Stay safely inside the outline, proportional to stroke
        return Mathf.Max(0f, edgeWorldLength - lineThickness * 0.6f);
    }

    private Vector3 GetChamberEdgePoint(ChamberProperties dot, Vector3 direction)
    {
        if (dot == null)
            return Vector3.zero;

        direction.z = 0f;
        if (direction.sqrMagnitude < 1e-6f)
            direction = Vector3.right;

        direction.Normalize();

        const float edgeInset = 0.95f;

        // âœ… Exact outline edge (ellipse / rounded rect / poly)
        var shape = dot.shapeRenderer;
        if (shape != null &&
            shape.TryGetEdgePoint(direction, out var edgePos, out var edgeNormal))
        {
            // pull slightly INSIDE the outline
            return edgePos - edgeNormal * edgeInset;
        }

        // âš ï¸ Fallback to old AABB logic (safety only)
        RectTransform rect = GetChamberRect(dot);
        if (rect != null)
        {
            Vector3 center =
                rect.TransformPoint(rect.rect.center);
            center.z = 0f;

            Vector3 localDirRaw =
                rect.InverseTransformDirection(direction);
            localDirRaw.z = 0f;

            float absX = Mathf.Abs(localDirRaw.x);
            float absY = Mathf.Abs(localDirRaw.y);

            float halfWidth = rect.rect.width * 0.5f;
            float halfHeight = rect.rect.height * 0.5f;

            float scaleX = absX > 1e-6f ? halfWidth / absX : Mathf.Infinity;
            float scaleY = absY > 1e-6f ? halfHeight / absY : Mathf.Infinity;
            float scale = Mathf.Min(scaleX, scaleY);

            Vector3 localEdge =
                new Vector3(localDirRaw.x * scale, localDirRaw.y * scale, 0f);

            Vector3 worldEdge =
                rect.TransformPoint(rect.rect.center + (Vector2)localEdge);
            worldEdge.z = 0f;

            return worldEdge - direction * edgeInset;
        }

        Vector3 pos =
            dot.node != null
                ? dot.node.transform.position
                : dot.transform.position;

        pos.z = 0f;
        return pos;
    }

    private float GetLaneOffset(int laneIndex, int laneCount, float spacing)
    {
        if (laneCount <= 1)
            return 0f;

        float sideOffset = (laneCount - 1) * 0.5f;
        return (laneIndex - sideOffset) * spacing;
    }
    
    

    private void UpdateParallelLines()
    {
        if (lineRenderer == null) return;

        // Destroy all existing extra lines (index 0 is the main line)
        for (int i = parallelLines.Count - 1; i > 0; i--)
        {
            if (parallelLines[i] != null)
                Destroy(parallelLines[i].gameObject);
        }
        parallelLines.Clear();

        // Always include main line at front
        parallelLines.Add(lineRenderer);

        // Now add extra lines up to desired count
        for (int i = 1; i < lineCount; i++)
        {
            GameObject lineObject = new GameObject("ParallelLine_" + i);
            lineObject.transform.SetParent(transform, false);

            LineRenderer newLine = lineObject.AddComponent<LineRenderer>();
            newLine.material = lineRenderer.material;
            newLine.startWidth = lineRenderer.startWidth;
            newLine.endWidth = lineRenderer.endWidth;
            newLine.numCapVertices = lineRenderer.numCapVertices;
            newLine.numCornerVertices = lineRenderer.numCornerVertices;
            newLine.startColor = lineRenderer.startColor;
            newLine.endColor = lineRenderer.endColor;

            // âœ… Keep spacing independent of zoom
            newLine.useWorldSpace = true;
            newLine.alignment = LineAlignment.View;

            // Align tiling with main line
            newLine.textureMode = LineTextureMode.Tile;
            newLine.textureScale = new Vector2(1f, 1f);

            parallelLines.Add(newLine);
        }
    }


    private void ApplyParallelOffsets()
    {
        if (parallelLines == null || parallelLines.Count <= 1 || parallelLines[0] == null)
            return;

        if (dots == null || dots.Count < 2)
            return;

        var centreLine = parallelLines[0];
        if (centreLine.positionCount < 2)
            return;

        // Pipe direction from the rendered centre line
        Vector3 lineStart = centreLine.GetPosition(0);
        Vector3 lineEnd = centreLine.GetPosition(centreLine.positionCount - 1);

        lineStart.z = 0f;
        lineEnd.z = 0f;

        Vector3 pipeDir = lineEnd - lineStart;
        pipeDir.z = 0f;

        if (pipeDir.sqrMagnitude < 0.000001f)
            return;

        pipeDir.Normalize();
        Vector3 laneNormal = Vector3.Cross(pipeDir, Vector3.forward);

        int laneCount = lineCount;
        float desiredLaneSpacing = lineSpacing * lineThickness;
        bool multiLane = laneCount > 1;

        // âœ… Several lanes start and end at the chamber edges
        Vector3 chamberStartCentre =
            laneCount > 1 ? GetChamberEdgePoint(dots.First(), pipeDir) : lineStart;

        Vector3 chamberEndCentre =
            multiLane ? GetChamberEdgePoint(dots.Last(), -pipeDir) : lineEnd;

		// Pull the lane ends slightly inwards
		float extraPull = 0.5f;
		chamberStartCentre += pipeDir * extraPull;
		chamberEndCentre -= pipeDir * extraPull;
		
        float maxOffsetStart = GetMaxLaneOffsetAtChamber(this.dots.First(), pipeDir, laneNormal);
        float maxOffsetEnd = GetMaxLaneOffsetAtChamber(this.dots.Last(), -pipeDir, laneNormal);

        float finalMaxOffset = Mathf.Min(maxOffsetStart, maxOffsetEnd);

        // âœ… Derive spacing mathematically so no lane escapes the chamber
        float totalLaneWidth = (laneCount - 1) * desiredLaneSpacing * 0.5f;
        bool shrinkspacing = finalMaxOffset > 0f && totalLaneWidth > finalMaxOffset;

        float finalLaneSpacing = shrinkspacing
            ? Mathf.Max(1.2f, desiredLaneSpacing * (finalMaxOffset / totalLaneWidth))
            : desiredLaneSpacing;

        float pipeExtension = shrinkspacing ? 2.5f : 0f;

        Vector3 chamberStartPipe = chamberStartCentre + pipeDir * pipeExtension;
        Vector3 chamberEndPipe = chamberEndCentre - pipeDir * pipeExtension;

        for (int i = 0; i < parallelLines.Count; i++)
        {
            LineRenderer line = parallelLines[i];
            if (line == null) continue;

            float offset = GetLaneOffset(i, laneCount, desiredLaneSpacing);
			float chamberOffset = GetLaneOffset(i, laneCount, finalLaneSpacing);
            line.positionCount = 4;

            line.SetPosition(0, chamberStartCentre + laneNormal * chamberOffset);
            line.SetPosition(1, chamberStartPipe + laneNormal * offset);
            line.SetPosition(2, chamberEndPipe + laneNormal * offset);
            line.SetPosition(3, chamberEndCentre + laneNormal * chamberOffset);
        }
    }

    public void ApplyLineConfig(DrainPlan.SewerType _sewerType, DrainPlan.LineConfig config)
    {
        sewerType = _sewerType;
        // --- Apply to LineRenderer (main drawing) ---
        lineRenderer.startWidth = config.lineThickness;
        lineRenderer.endWidth = config.lineThickness;
        SetLineType(config.lineType, this);
        SetColor(config.lineColor);
        SetLineDirection(config.direction);
        SetLineCount(config.numberOfPipes);
        SetArrowType(config.arrowType);
        SetArrowCount(config.arrowCount);
        SetArrowSize(config.arrowSize);

        // --- Reset rendering visuals ---
        foreach (Transform child in AddOverlaysScript.transform)
        {
            if (child == null) continue;

            OverlayLine overlayLine = child.GetComponent<OverlayLine>();
            if (overlayLine == null) continue;

            overlayLine.ResetVisualState();
        }

    }
    public bool IsPositionBetweenDots(Vector2 position, ChamberProperties dotA, ChamberProperties dotB, float tolerance = 0.01f)
    {

        Vector2 A = dotA.transform.position;
        Vector2 B = dotB.transform.position;
        Vector2 AB = B - A;
        float magnitudeSquared = AB.sqrMagnitude; // square of length AB (cheaper computation)

        if (magnitudeSquared < Mathf.Epsilon)
            return false; // dotA and dotB are essentially the same point

        float dot = Vector2.Dot(position - A, AB);
        float t = dot / magnitudeSquared;

        return t >= -tolerance && t <= 1f + tolerance;
    }

    public void SetColor(Color color)
    {
		color = (Color32)color;
        LineColor = color;

        foreach (LineRenderer line in GetAllActiveLines())
        {
            if (line == null) continue;

            line.startColor = color;
            line.endColor = color;

            Material mat = line.material;

            if (lineType != DrainPlan.LineType.None)
            {
                if (mat.HasProperty("_Color"))
                {
                    Color baseWhite = Color.white;
                    baseWhite.a = color.a;
                    mat.SetColor("_Color", baseWhite);
                }

                if (mat.HasProperty("_EmissionColor"))
                {
                    mat.SetColor("_EmissionColor", color);
                    mat.EnableKeyword("_EMISSION");
                }
            }

            line.material = mat;
        }

        if (arrowlinerenderer != null)
            arrowlinerenderer.UpdateArrows();   // the arrows take the pipe's colour
        app.saveManager.hasUnsavedChanges = true;
    }

    public float GetLineOpacity()
    {
        LineRenderer lr = GetComponent<LineRenderer>();
        Material mat = lr.material;

        if (lineType == DrainPlan.LineType.None)
            return lr.startColor.a; // fallback for solid lines

        if (mat.HasProperty("_Color"))
            return mat.GetColor("_Color").a;

        if (mat.HasProperty("_EmissionColor"))
            return mat.GetColor("_EmissionColor").a;

        return 1f; // if no opacity info found
    }
    private void AddPosition(LineRenderer lr, ref int index, Vector3 position)
    {
        lr.positionCount = index + 1;
        lr.SetPosition(index, position);
        index++;
    }
    IEnumerator UpdateOverlays()
    {
        yield return new WaitForSeconds(.1f);
        arrowlinerenderer.UpdateArrows();
        yield return new WaitForSeconds(.1f);
        AddOverlaysScript.UpdateLineOverlays();
    }
    public void RebuildOverlays()
    {
        if (suppressOverlayRebuild) return;
        if (AddOverlaysScript == null)
        {
            Debug.LogWarning("AddOverlaysScript is not assigned.");
            return;
        }
        if (arrowlinerenderer == null)
        {
            Debug.LogWarning("arrowlinerenderer is not assigned.");
            return;
        }
        StartCoroutine(Rebuild());
    }
    [HideInInspector]
    public bool suppressOverlayRebuild;
    IEnumerator Rebuild()
    {
        if (AddOverlaysScript == null)
        {
            Debug.LogError("AddOverlaysScript is not assigned.");
            yield break;
        }

        if (arrowlinerenderer == null)
        {
            Debug.LogError("arrowlinerenderer is not assigned.");
            yield break;
        }
        arrowlinerenderer.ClearArrows();
        yield return new WaitForSeconds(.2f);

        // Now safely update arrows + overlays
        arrowlinerenderer.UpdateArrows();
        AddOverlaysScript.UpdateLineOverlays();
    }

    public string GetLineColorAsHEX()
    {
        return ColorUtility.ToHtmlStringRGB(LineColor);
    }
    public void RemoveLineSegment(GameObject overlay, bool recordAction = false)
    {
        Debug.Log("Removing Line Segment associated with overlay: " + (overlay != null ? overlay.name : "null"));

        Transform runContainer = this.transform.parent;
        bool shouldDeleteRunContainer = false;
        // If this line is under a Run container ("Gully Line X" / "Pipe Line X"), check for other lines
        if (runContainer != null && runContainer != app.saveManager.LineParent)
        {
            lineController[] linesInContainer = runContainer.GetComponentsInChildren<lineController>(true);
            bool hasOtherLine = false;
            foreach (lineController other in linesInContainer)
            {
                if (other == null) continue;
                if (other == this) continue;
                hasOtherLine = true;
                break;
            }
            shouldDeleteRunContainer = !hasOtherLine;
        }

        // ðŸ”¹ Record line deletion (line + dots) before we mutate anything, if requested
        if (recordAction)
        {
            var deleteLinePayload = new ActionManager.LineDeletePayload
            {
                lineJson = SaveBuildManager.Instance.SaveLineToJson(this),
                runContainerName = runContainer != null ? runContainer.name : string.Empty,
                runType = sewerType
            };

            // Make sure lists are at least initialised
            if (deleteLinePayload.dotCodes == null)
                deleteLinePayload.dotCodes = new List<string>();

            if (deleteLinePayload.dotWasMain == null)
                deleteLinePayload.dotWasMain = new List<bool>();
            foreach (var dot in dots)
            {
                if (dot == null)
                    continue;
                deleteLinePayload.dotCodes.Add(dot.code);
                deleteLinePayload.dotWasMain.Add(dot.line == this);
            }

            app.actionManager.AddAction(
                "Deleted Line",
                ActionManager.ActionType.Delete,
                JsonUtility.ToJson(deleteLinePayload),
                "Line"
            );
        }

        // Remove this line's reference from all dots
        foreach (var dot in dots)
        {
            if (dot == null) continue;
            dot.LineControllers.Remove(this);
            if (dot.line == this)
            {
                dot.line = null;
                dot.SetPrimaryLine();
            }
        }

        // Destroy this line GameObject
        Destroy(gameObject);

        // If everything has been deleted in this sewer group, delete the sewer group container too
        if (shouldDeleteRunContainer && runContainer != null)
        {
            Destroy(runContainer.gameObject);
            Debug.Log($"Deleted empty run container '{runContainer.name}'");
        }
    }

    public GameObject FindNearByDotsByPoint(GameObject point, int dotNum)
    {
        if (point == null) return null;
        dot1 = dot2 = null;   // a point on no segment finds nothing, not the last lookup's pair
        for (int i = 0; i < dots.Count - 1; i++)
        {
            Vector2 position = point.transform.position;

            if (IsPositionBetweenDots(position, dots[i], dots[i + 1], 0.01f))
            {
                dot1 = dots[i].gameObject;
                dot2 = dots[i + 1].gameObject;
                break;
            }
        }

        if (dot1 == null && dot2 == null)
            return null;

        if (dotNum == 0) return dot1.gameObject;
        if (dotNum == 1) return dot2.gameObject;
        return null;
    }
public void SetLineType(DrainPlan.LineType _lineType, lineController lc)
{

    lineType = _lineType;

    // Ensure app reference is valid
    if (app == null)
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
    }



    // Apply visuals
    app.lineTypeScript.GetLineType(lc);
    app.lineTypeScript.ChangeLineType(lc);
    ApplyLineTypeToAllRenderers();

    // Only start coroutine if active
    if (gameObject.activeInHierarchy)
        StartCoroutine(applyMaterialTilingNextFrame());
}
    private void ApplyLineTypeToAllRenderers()
    {
        //This sets a new material for each lines parralel lines making it possible to have individual variations
        // Update visuals for all parallel plaines
        foreach (LineRenderer line in GetAllActiveLines())
        {
            if (line != null)
            {
                Material old = line.material;
                line.material = new Material(old);
                Destroy(old);   // the replaced copy is this renderer's own
            }
        }
    }
    public DrainPlan.LineType ParseLineType(string typeString)
    {
        if (string.IsNullOrEmpty(typeString)) return DrainPlan.LineType.None;

        if (Enum.TryParse<DrainPlan.LineType>(typeString, true, out var result))
            return result;

        Debug.LogWarning($"Unknown LineType string: {typeString}");
        return DrainPlan.LineType.None;
    }

    public string GenerateRandomString()
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        char[] stringChars = new char[codelength];
        // One generator for every line: a new time-seeded Random per call would give identical
        // codes to two lines created in quick succession.
        for (int i = 0; i < codelength; i++)
        {
            stringChars[i] = chars[codeRandom.Next(chars.Length)];
        }

        return new string(stringChars);
    }

    /// <summary>
    /// Ensures that dash/dotted materials always look correct regardless of line thickness.
    /// Updates mainTextureScale.x on all parallel lines.
    /// </summary>
    public void ApplyMaterialTiling()
    {
        float tiling = ComputeTiling(lineType, lineThickness);

        foreach (var lr in GetAllActiveLines())
        {
            if (lr == null || lr.material == null)
                continue;

            // Make material instance so we don't edit the shared prefab material
            Material mat = lr.material;

            // Only touch the X scale (tiling length)
            Vector2 scale = mat.mainTextureScale;
            scale.x = tiling;
            mat.mainTextureScale = scale;
        }
    }

    private IEnumerator applyMaterialTilingNextFrame()
    {
        yield return null;
        ApplyMaterialTiling();
    }

    private float ComputeTiling(DrainPlan.LineType type, float thickness)
    {
        // Natural limits (AutoCAD-style behavior)
        thickness = Mathf.Clamp(thickness, 0.5f, 10f);

        float maxTiling, midTiling, minTiling;

        switch (type)
        {
            case DrainPlan.LineType.Dotted:
                maxTiling = 1.2f;     // thin
                midTiling = 0.28f;     // normal
                minTiling = 0.06f;     // thick
                break;

            case DrainPlan.LineType.Dashed:
                maxTiling = 0.15f;
                midTiling = 0.08f;
                minTiling = 0.015f;
                break;

            case DrainPlan.LineType.Hybrid:
                maxTiling = 0.14f;
                midTiling = 0.08f;
                minTiling = 0.015f;
                break;

            default:
                // Solid types don't use tiling
                return 1f;
        }

        // Smooth interpolation over thickness ranges
        if (thickness <= 2f)
        {
            // Tiling falls in two linear pieces; a dotted line at thickness 1.25 gets halfway
            // between 1.2 and 0.28, which is 0.74.
            float t = Mathf.InverseLerp(0.5f, 2f, thickness);
            return Mathf.Lerp(maxTiling, midTiling, t);
        }
        else
        {
            float t = Mathf.InverseLerp(2f, 10f, thickness);
            return Mathf.Lerp(midTiling, minTiling, t);
        }
    }

    /// <summary>
    /// The length is the straight distance between the first and last chamber, so bends through
    /// middle chambers are not counted.
    /// </summary>
    public float CalculateLineDistanceInMeters() //Calculates whole line for sewers only
    {
        if (dots == null || dots.Count == 0)
            return 0f;

        var first = dots[0];
        Vector3 firstPos = (first.node != null) ? first.node.transform.position : first.transform.position;

        var last = dots[dots.Count - 1];
        Vector3 lastPos = (last.node != null) ? last.node.transform.position : last.transform.position;

        // Ignore vertical differences (z)
        firstPos.z = 0f;
        lastPos.z = 0f;

        // Convert Unity units â†’ meters (14.4 units = 1 meter)
        return Mathf.Round(Vector3.Distance(firstPos, lastPos) / 14.4f * 100f) / 100f;

    }
    #region For Sewers with blind chambers
    private void ReorderBlindChambersIfNeeded()
    {
        if (dots == null || dots.Count < 3)
            return;

        var first = dots[0];
        var last = dots[dots.Count - 1];

        if (first == null || last == null)
            return;

        // Only reorder when both ends are regular chambers with blind chambers between them
        if (first.ChamberBlind || last.ChamberBlind)
        {
            return;
        }

        Vector3 startPos = (first.node != null)
              ? first.node.transform.position
              : first.transform.position;

        Vector3 endPos = (last.node != null)
            ? last.node.transform.position
            : last.transform.position;

        startPos.z = 0f;
        endPos.z = 0f;

        Vector3 dir = endPos - startPos;
        float mag = dir.magnitude;
        if (mag < 0.001f)
            return;

        Vector3 dirNorm = dir / mag;

        // Collect blind chambers and their projection along the corridor
        _blindBuffer.Clear();
        _blindProj.Clear();

        for (int k = 0; k < dots.Count; k++)
        {
            var d = dots[k];
            if (d == null || !d.ChamberBlind)
                continue;

            Vector3 pos = (d.node != null)
                ? d.node.transform.position
                : d.transform.position;
            pos.z = 0f;

            _blindBuffer.Add(d);
            _blindProj.Add(Vector3.Dot(pos - startPos, dirNorm));
        }

        if (_blindBuffer.Count <= 1)
            return;

        // Sort blind chambers by their projection (startâ†’end)
        for (int i = 1; i < _blindBuffer.Count; i++)
        {
            var tempChamber = _blindBuffer[i];
            float tempProj = _blindProj[i];

            int j = i - 1;
            while (j >= 0 && _blindProj[j] > tempProj)
            {
                _blindBuffer[j + 1] = _blindBuffer[j];
                _blindProj[j + 1] = _blindProj[j];
                j--;
            }

            _blindBuffer[j + 1] = tempChamber;
            _blindProj[j + 1] = tempProj;
        }

        // Check if current blind order matches sorted order
        int sortedIndex = 0;
        bool orderChanged = false;

        for (int i = 0; i < dots.Count; i++)
        {
            var d = dots[i];
            if (d == null)
                continue;

            if (!d.ChamberBlind)
                continue;

            if (sortedIndex >= _blindBuffer.Count || d != _blindBuffer[sortedIndex])
            {
                orderChanged = true;
                break;
            }

            sortedIndex++;
        }

        if (!orderChanged)
            return;

        // Apply sorted blind order back into the blind chambers' places in dots, keeping first,
        // last and any regular chamber between them where they are
        sortedIndex = 0;
        for (int i = 0; i < dots.Count; i++)
            if (dots[i] != null && dots[i].ChamberBlind)
                dots[i] = _blindBuffer[sortedIndex++];

        // Resync indices so existing code remains valid
        for (int i = 0; i < dots.Count; i++)
        {
            // index is kept equal to each dot's position in dots so later code that reads it stays
            // in step.
            if (dots[i] != null)
                dots[i].index = i;
        }
    }
    #endregion
}

/*
 * Draws a UI graphic as a stroked outline of a chosen shape: plain ellipse or box outlines, and
 * symbol variants built from a box or ellipse frame plus bars, grids or rings. OnPopulateMesh
 * picks a draw routine by shape. Each routine reads the pixel-adjusted rect, gets inner and outer
 * half-sizes from GetInnerOuterHalves, and emits quads or ring segments in outlineColor. Every
 * setter that changes the look marks the vertices dirty so the mesh is rebuilt. The same
 * half-sizes drive IsRaycastLocationValid, which gates raycasts and onClick, and TryGetEdgePoint,
 * which finds where a direction from the centre meets the outer edge.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The base color is made fully transparent in Awake, so every visible vertex gets its color from
/// outlineColor instead. The raycast filter interface makes Unity ask IsRaycastLocationValid before
/// counting a pointer as a hit.
/// </summary>
[RequireComponent(typeof(CanvasRenderer))]
public class ShapeOutline : MaskableGraphic, IPointerClickHandler, ICanvasRaycastFilter
{
    // --- Shape Settings ---
    [Header("Shape Settings")]
    [SerializeField] private Shape shape;

    /// <summary>
    /// Only Circle_Open and Circle_Closed are treated as ellipses by hit testing and
    /// TryGetEdgePoint. Every other value, HydroBrake included, is tested as a box there, even
    /// though HydroBrake is drawn around an ellipse.
    /// </summary>
    public enum Shape { Circle_Open, Square_Open, Circle_Closed, SepticTank, Soakaway, Gully, SinkGully, Interceptor, HydroBrake,  }

    /// <summary>
    /// Decides where the stroke sits relative to the rect edge; GetInnerOuterHalves holds the exact
    /// split.
    /// </summary>
    [SerializeField] private OutlineMode outlineMode = OutlineMode.Center;

    public enum OutlineMode { Inward, Center, Outward }

    [Header("Appearance")]
    [SerializeField] private float thickness = 4f;
    /// <summary>
    /// Number of straight pieces used to approximate each ellipse or ring.
    /// </summary>
    [SerializeField] private int segments = 64;

    // --- Interaction ---
    [Header("Interaction")]
    [SerializeField] private bool clickInsideFill = false;
    /// <summary>
    /// False empties the mesh and makes every raycast miss.
    /// </summary>
    [SerializeField] private bool outlineVisible = true;
    [SerializeField] private Color outlineColor = Color.black;

    [SerializeField]
    private UnityEngine.Events.UnityEvent onClick = new UnityEngine.Events.UnityEvent();
    /// <summary>
    /// Raised from OnPointerClick only when the click position passes the same test the raycast
    /// filter uses.
    /// </summary>
    public UnityEngine.Events.UnityEvent OnClick => onClick;

    public Shape OutlineShape
    {
        get => shape;
        set
        {
            shape = value;
            SetVerticesDirty();
        }
    }

    public float OutlineThickness
    {
        get => thickness;
        set
        {
            thickness = value;
            SetVerticesDirty();
        }
    }

    public int OutlineSegments
    {
        get => segments;
        set
        {
            // Values below 3 become 3, the fewest segments that still enclose an area.
            segments = Mathf.Max(3, value);
            SetVerticesDirty();
        }
    }

    public bool OutlineVisible
    {
        get => outlineVisible;
        set
        {
            outlineVisible = value;
            SetVerticesDirty();
        }
    }

    public Color OutlineColor
    {
        get => outlineColor;
        set
        {
            outlineColor = value;
            SetVerticesDirty();
        }
    }

    public OutlineMode OutlineDrawMode
    {
        get => outlineMode;
        set
        {
            outlineMode = value;
            SetVerticesDirty();
        }
    }

    /// <summary>
    /// This only changes hit testing, so unlike the other setters it doesn't mark the mesh dirty.
    /// </summary>
    public bool ClickInsideFill
    {
        get => clickInsideFill;
        set => clickInsideFill = value;
    }

    protected override void Awake()
    {
        // Outline: fill transparent, raycasts filtered by IsRaycastLocationValid
        color = new Color(0, 0, 0, 0);
        raycastTarget = true;

        // With legacy generation off, Unity builds the mesh through OnPopulateMesh(VertexHelper),
        // which is the override below.
        useLegacyMeshGeneration = false;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        // Clearing first makes each rebuild start from an empty mesh. The early return then leaves
        // that mesh empty when the outline is hidden or has no width.
        vh.Clear();
        if (!outlineVisible || thickness <= 0f) return;

        // Every case appends to the same helper. All symbol routines except SinkGully draw a full
        // box or ellipse frame themselves before or after adding their details.
        switch (shape)
        {
            case Shape.Circle_Open:
                DrawOval(vh, false);
                break;
            case Shape.Circle_Closed:
                DrawOval(vh, true);
                break;
            case Shape.Square_Open:
                DrawBoxOutline(vh);
                break;

            // Septic Tank
            case Shape.SepticTank:
                DrawSepticTank(vh);
                break;

            // Soakaway
            case Shape.Soakaway:
                DrawSoakaway(vh);
                break;

            // Gully
            case Shape.Gully:
                DrawGully(vh);
                break;

            // Sink Gully
            case Shape.SinkGully:
                DrawSinkGully(vh);
                break;

            // Interceptor
            case Shape.Interceptor:
                DrawInterceptor(vh);
                break;

            // Hydro Brake
            case Shape.HydroBrake:
                DrawHydroBrake(vh);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Turns the rect's half-size and the thickness into the half-sizes of the stroke's inner and
    /// outer edges. Inward keeps the outer edge on the rect, Outward keeps the inner edge on it,
    /// and Center straddles it by half the thickness. Inner halves are clamped at zero, so a stroke
    /// thicker than the rect turns solid instead of inverting. Example: a 100 by 40 rect with
    /// thickness 4 in Center mode gives inner halves 48 by 18 and outer halves 52 by 22.
    /// </summary>
    private void GetInnerOuterHalves(Rect rect, out float innerHalfW, out float innerHalfH, out float outerHalfW, out float outerHalfH)
    {
        float halfW = rect.width * 0.5f;
        float halfH = rect.height * 0.5f;
        switch (outlineMode)
        {
            case OutlineMode.Inward: // all outline drawn inside
                outerHalfW = halfW;
                outerHalfH = halfH;
                innerHalfW = Mathf.Max(halfW - thickness, 0f);
                innerHalfH = Mathf.Max(halfH - thickness, 0f);
                break;
            case OutlineMode.Outward: // all outline drawn outside
                innerHalfW = halfW;
                innerHalfH = halfH;
                outerHalfW = halfW + thickness;
                outerHalfH = halfH + thickness;
                break;
            default: // CENTER
                float half = thickness * 0.5f;
                innerHalfW = Mathf.Max(halfW - half, 0f);
                innerHalfH = Mathf.Max(halfH - half, 0f);
                outerHalfW = halfW + half;
                outerHalfH = halfH + half;
                break;
        }
    }

    // ---------------------------
    // ----- SHAPE METHODS -------
    // ---------------------------

    private void DrawSepticTank(VertexHelper vh)
    {
        // Draw rectangle frame first
        DrawBoxOutline(vh);

        // Both ring centres sit on the horizontal centre line and are placed from the rect's own
        // edges, not from the outline's inner edge, so they don't move with outlineMode.
        // DrawInternalCircle draws each as a ring whose outer radius is holeR.
        var r = GetPixelAdjustedRect();
        Vector2 c = r.center;
        float W = r.width;
        float H = r.height;

        // Tunables
        float holeOffset = 50f;       // horizontal distance from the wall to the circle's edge
        float gap = 8f;
        // maxR is half the width left after both 50-unit wall offsets and the gap. The result is
        // capped at 40% of the height and floored at 2, and the hole radius is half of that.
        // Example: a 300 by 100 rect gives maxR (300 - 100 - 8) / 2 = 96, capped to 40, so rings
        // of radius 20 centred 70 units in from each wall.
        float maxR = (W - holeOffset * 2f - gap) * 0.5f;
        float maxH = H * 0.4f;
        float innerR = Mathf.Max(Mathf.Min(maxR, maxH), 2f);
        float holeR = innerR * 0.5f;
        float innerLeftX = r.xMin + holeOffset + holeR;
        float innerRightX = r.xMax - holeOffset - holeR;

        // Y stays at center
        Vector2 leftCenter = new Vector2(innerLeftX, c.y);
        Vector2 rightCenter = new Vector2(innerRightX, c.y);

        // Cut out circles to make holes
        DrawInternalCircle(vh, leftCenter, holeR);
        DrawInternalCircle(vh, rightCenter, holeR);
    }

    private void DrawSoakaway(VertexHelper vh)
    {
        // Draws a grid of thin lines inset from the rect, then a frame. The cell size is stretched
        // so a whole number of columns fills the width, and rows reuse that same size.
        Rect r = GetPixelAdjustedRect();

        // Tunables
        float cellW = 36f;   // grid cell width
        float lineW = 5f;    // thin line thickness
        float pad = 5f;    // edge to edge padding

        // Rect Wand H
        float W = r.width;
        float H = r.height;

        // Column (Vertical) and Row (Horizontal)
        int Cols = Mathf.FloorToInt(W / cellW);
        Cols = Mathf.Max(Cols, 1);
        float cell = W / Cols;
        int Rows = Mathf.FloorToInt(H / cell);
        Rows = Mathf.Max(Rows, 1);

        // Key Boundaries
        float innerXMin = r.xMin;
        float innerXMax = r.xMax;
        float innerYmin = r.yMin;
        float innerYMax = r.yMax;

        float halfLW = lineW * 0.5f;
        float edgeInset = pad;
        Color fillCol = outlineColor;

        // Draw vertical lines
        for (int i = 0; i <= Cols; i++)
        {
            float x = innerXMin + i * cell;
            AddQuad(vh,
                new Vector2(x - halfLW, innerYmin + edgeInset),
                new Vector2(x + halfLW, innerYMax - edgeInset),
                fillCol);
        }

        // Draw horizontal lines
        for (int j = 0; j <= Rows; j++)
        {
            float y = innerYmin + j * cell;
            AddQuad(vh,
                new Vector2(innerXMin + edgeInset, y + halfLW),
                new Vector2(innerXMax - edgeInset, y - halfLW),
                fillCol);
        }

        // Draw the rectangle
        float saveThickness = thickness;
        thickness = pad;
        DrawBoxOutline(vh);
        thickness = saveThickness;
    }

    private void DrawGully(VertexHelper vh)
    {
        // After the frame, a row of vertical bars spans the full inner height, each bar as wide as
        // the stroke.
        DrawBoxOutline(vh);

        var r = GetPixelAdjustedRect();
        Vector2 c = r.center;

        // Recover inner + outer half-sizes from whatever mode is set
        GetInnerOuterHalves(r, out float innerHalfW, out float innerHalfH, out float outerHalfW, out float outerHalfH);

        // Grate bar widths (absolute size for visibility)
        float barW = thickness;

        // Gap : bar ratio = 1.4 + spacing also shrink based on render scale
        float gapToBarRatio = 1.4f;
        float spacingToBarRatio = 1.25f;
        // cell is the end padding on each side of the bar group, and spacing is the gap between
        // bars. Example: thickness 4 gives a cell of 5.6 and a spacing of 7.
        float cell = barW * gapToBarRatio;
        float spacing = cell * spacingToBarRatio;

        // Number of bars that fit with padding at both ends
        int count = Mathf.FloorToInt((innerHalfW * 2f - 2f * cell + spacing) / (barW + spacing));
        count = Mathf.Max(count, 1);

        float groupWidth = count * barW + (count - 1) * spacing + 2f * cell;
        float startX = c.x - groupWidth * 0.5f + cell;

        float topY = c.y + innerHalfH;
        float botY = c.y - innerHalfH;

        Color fill = outlineColor;
        float halfBarW = barW * 0.5f;

        for (int x = 0; x < count; x++)
        {
            float barCenterX = startX + x * (barW + spacing) + halfBarW;
            barCenterX = Mathf.Round(barCenterX); // snaps perfectly, no offset
            AddQuad(vh,
                new Vector2(barCenterX - halfBarW, topY),
                new Vector2(barCenterX + halfBarW, botY),
                fill);
        }
    }

    private void DrawSinkGully(VertexHelper vh)
    {
        // Draws a frame with no top band. The side bands stop 0.35 of a thickness below the outer
        // top, a bottom band spans the full outer width, and a ring sits at the centre.
        var r = GetPixelAdjustedRect();
        Vector2 c = r.center;

        GetInnerOuterHalves(r, out float innerHalfW, out float innerHalfH,
                                 out float outerHalfW, out float outerHalfH);

        // --- Open-top frame: two side bands and a bottom band

        float oL = c.x - outerHalfW;
        float oR = c.x + outerHalfW;
        float oT = c.y + outerHalfH;
        float oB = c.y - outerHalfH;

        float iL = c.x - innerHalfW;
        float iR = c.x + innerHalfW;
        // This is the bottom edge of the inner rect; the sides run down to it and the bottom band
        // runs from it to the outer bottom.
        float iB = c.y - innerHalfH;

        Color fill = outlineColor;

        // Side bands
        AddQuad(vh, new Vector2(oL, oT - thickness * 0.35f), new Vector2(iL, iB), fill);
        AddQuad(vh, new Vector2(iR, oT - thickness * 0.35f), new Vector2(oR, iB), fill);
        // Bottom band
        AddQuad(vh, new Vector2(oL, iB), new Vector2(oR, oB), fill);

        // --- Inner circle cutout (flush against inner rect)
        float innerDim = Mathf.Min(innerHalfW, innerHalfH);
        float holeR = innerDim * 0.75f; // tune this for visibility
        holeR = Mathf.Clamp(holeR, thickness * 1.6f, innerDim - thickness);

        DrawInternalCircle(vh, c, holeR);
    }

    private void DrawInterceptor(VertexHelper vh)
    {
        // Draw the shape frame
        DrawBoxOutline(vh);

        // After the frame, one ring is placed on the horizontal centre line toward the right side.
        var r = GetPixelAdjustedRect();
        Vector2 c = r.center;

        // Recover inner + outer half-sizes from whatever mode is set
        GetInnerOuterHalves(r, out float innerHalfW, out float innerHalfH,
                                 out float outerHalfW, out float outerHalfH);

        float minDim = Mathf.Min(innerHalfW, innerHalfH);

        // Example: inner halves 60 by 30 with thickness 4 give a radius of 16.5, within 6.4 to 26.
        // The centre lands 60 - 16.5 - 5.6 = 37.9 right of the middle, leaving 5.6 units between
        // the ring and the inner right edge.
        float circleR = minDim * 0.55f; // large circle radius
        circleR = Mathf.Clamp(circleR, thickness * 1.6f, minDim - thickness);

        float extra = thickness * 1.4f;
        float offsetX = innerHalfW - circleR - extra;

        // Big circle pressed against right inner wall
        Vector2 circleCenter = new Vector2(c.x + offsetX, c.y);
        DrawInternalCircle(vh, circleCenter, circleR);
    }

    private void DrawHydroBrake(VertexHelper vh)
    {
        // Main circle(s)
        DrawOval(vh, false);

        // Draws an open ellipse, then a thin vertical stem across the full inner height and a
        // wider, shorter bar over its middle.
        var r = GetPixelAdjustedRect();
        Vector2 c = r.center;

        GetInnerOuterHalves(r, out float innerHalfW, out float innerHalfH,
                             out float outerHalfW, out float outerHalfH);

        Color fill = outlineColor;
        float dim=Mathf.Min(innerHalfW,innerHalfH);

        // Flow arrow
        // Stem
        float stemW = Mathf.Max(1f, thickness * 0.4f);
        AddQuad(vh,
            new Vector2(c.x - stemW * 0.5f, c.y + innerHalfH),
            new Vector2(c.x + stemW*0.5f, c.y - innerHalfH),
            fill);

        // Funnel: 
        float funnelW = thickness * 1.2f;
        float funnelH = dim * 0.75f;
        funnelH = Mathf.Min(funnelH, innerHalfH * 2f - thickness * 2f);
        float topY = c.y + funnelH * 0.5f;
        float botY = c.y - funnelH * 0.5f;

        AddQuad(vh,
            new Vector2(c.x - funnelW * 0.5f, topY),
            new Vector2(c.x + funnelW * 0.5f, botY),
            fill);
    }
    // ---------------------------
    // ----- HELPERS -------------
    // ---------------------------

    private void DrawInternalCircle(VertexHelper vh, Vector2 center, float radius)
    {
        // The ring's outer edge is at radius and it grows inward by the thickness, so it stays
        // within the given circle whatever outlineMode is set. A radius smaller than the thickness
        // gives a solid disc. Each segment is one quad of two triangles with its own four
        // vertices.
        float outerR = radius;
        float innerR = Mathf.Max(outerR - thickness, 0f);
        float step = (2f * Mathf.PI) / segments;
        for (int i = 0; i < segments; i++)
        {
            float a0 = i * step;
            float a1 = (i + 1) * step;
            Vector2 oA = center + new Vector2(Mathf.Cos(a0) * outerR, Mathf.Sin(a0) * outerR);
            Vector2 oB = center + new Vector2(Mathf.Cos(a1) * outerR, Mathf.Sin(a1) * outerR);
            Vector2 iA = center + new Vector2(Mathf.Cos(a0) * innerR, Mathf.Sin(a0) * innerR);
            Vector2 iB = center + new Vector2(Mathf.Cos(a1) * innerR, Mathf.Sin(a1) * innerR);

            int start = vh.currentVertCount;
            vh.AddVert(iA, outlineColor, Vector2.zero);
            vh.AddVert(oA, outlineColor, Vector2.zero);
            vh.AddVert(oB, outlineColor, Vector2.zero);
            vh.AddVert(iB, outlineColor, Vector2.zero);

            vh.AddTriangle(start, start + 1, start + 2);
            vh.AddTriangle(start + 2, start + 3, start);
        }
    }

    private void DrawOval(VertexHelper vh, bool fillCenter)
    {
        // Both ellipses use the rect's half-sizes on each axis, so a non-square rect gives an
        // oval.
        var r = GetPixelAdjustedRect();
        Vector2 c = r.center;

        GetInnerOuterHalves(r, out float innerHalfW, out float innerHalfH,
                             out float outerHalfW, out float outerHalfH);

        float step = Mathf.PI * 2f / segments;

        // Filled mode builds a triangle fan from a centre vertex to the outer edge and ignores the
        // inner halves. The loop runs segments + 1 times so the last rim vertex repeats angle zero
        // and closes the fan, giving segments triangles.
        if (fillCenter)
        {
            int centerIndex = vh.currentVertCount;
            vh.AddVert(c, outlineColor, Vector2.zero);
            for (int i = 0; i <= segments; i++)
            {
                float a = i * step;
                Vector2 o = c + new Vector2(Mathf.Cos(a) * outerHalfW, Mathf.Sin(a) * outerHalfH);
                vh.AddVert(o, outlineColor, Vector2.zero);
                if (i > 0) vh.AddTriangle(centerIndex, centerIndex + i, centerIndex + i + 1);
            }
        }
        else
        {
            // Open mode emits one quad per segment between the inner and outer ellipses. No
            // vertices are shared between neighbouring segments.
            for (int i = 0; i < segments; i++)
            {
                float a0 = i * step;
                float a1 = (i + 1) * step;

                Vector2 o0 = c + new Vector2(Mathf.Cos(a0) * outerHalfW, Mathf.Sin(a0) * outerHalfH);
                Vector2 o1 = c + new Vector2(Mathf.Cos(a1) * outerHalfW, Mathf.Sin(a1) * outerHalfH);
                Vector2 i0 = c + new Vector2(Mathf.Cos(a0) * innerHalfW, Mathf.Sin(a0) * innerHalfH);
                Vector2 i1 = c + new Vector2(Mathf.Cos(a1) * innerHalfW, Mathf.Sin(a1) * innerHalfH);

                int s = vh.currentVertCount;
                vh.AddVert(i0, outlineColor, Vector2.zero);
                vh.AddVert(o0, outlineColor, Vector2.zero);
                vh.AddVert(o1, outlineColor, Vector2.zero);
                vh.AddVert(i1, outlineColor, Vector2.zero);

                vh.AddTriangle(s, s + 1, s + 2);
                vh.AddTriangle(s + 2, s + 3, s);
            }
        }
    }

    private void DrawBoxOutline(VertexHelper vh)
    {
        // The frame is four quads. The top and bottom bands span the full outer width, while the
        // left and right bands fill only the height between them, so each corner is covered once
        // with no overlap.
        Rect r = GetPixelAdjustedRect();

        // Recover inner + outer half-sizes from whatever mode is set
        GetInnerOuterHalves(r, out float innerHalfW, out float innerHalfH,
                                 out float outerHalfW, out float outerHalfH);

        Vector2 c = r.center;

        // Absolute outer corners
        float oxMin = c.x - outerHalfW;
        float oxMax = c.x + outerHalfW;
        float oyMin = c.y - outerHalfH;
        float oyMax = c.y + outerHalfH;

        // Absolute inner corners
        float ixMin = c.x - innerHalfW;
        float ixMax = c.x + innerHalfW;
        float iyMin = c.y - innerHalfH;
        float iyMax = c.y + innerHalfH;

        Color col = outlineColor;

        // TOP: outer top -> inner top
        AddQuad(vh, new Vector2(oxMin, oyMax), new Vector2(oxMax, iyMax), col);
        // BOTTOM: inner bottom -> outer bottom
        AddQuad(vh, new Vector2(oxMin, iyMin), new Vector2(oxMax, oyMin), col);
        // LEFT: outer-left -> inner-left
        AddQuad(vh, new Vector2(oxMin, iyMax), new Vector2(ixMin, iyMin), col);
        // RIGHT: inner-right -> outer-right
        AddQuad(vh, new Vector2(ixMax, iyMax), new Vector2(oxMax, iyMin), col);
    }

    /// <summary>
    /// Emits four vertices in the order given corner, its horizontal partner, the opposite corner,
    /// then its vertical partner, and joins them into two triangles along the first-to-third
    /// diagonal. Any two opposite corners cover the same box, and some callers pass bottom-left and
    /// top-right.
    /// </summary>
    private void AddQuad(VertexHelper vh, Vector2 topLeft, Vector2 bottomRight, Color color)
    {
        int start = vh.currentVertCount;
        vh.AddVert(new Vector3(topLeft.x, topLeft.y), color, Vector2.zero);
        vh.AddVert(new Vector3(bottomRight.x, topLeft.y), color, Vector2.zero);
        vh.AddVert(new Vector3(bottomRight.x, bottomRight.y), color, Vector2.zero);
        vh.AddVert(new Vector3(topLeft.x, bottomRight.y), color, Vector2.zero);
        vh.AddTriangle(start, start + 1, start + 2);
        vh.AddTriangle(start + 2, start + 3, start);
    }

    /// <summary>
    /// Accepts only points on the stroke unless clickInsideFill is set. The circles test ellipses,
    /// and Circle_Closed, being filled, accepts its whole disc; every other shape tests the outer
    /// and inner rects.
    /// </summary>
    public bool IsRaycastLocationValid(Vector2 sp, Camera cam)
    {
        // When outline isn't drawn, clicks should pass through to whatever is underneath
        if (!outlineVisible) return false;
        // The screen point is converted to the rect's local space and measured from the rect
        // centre, so it can be compared with the same half-sizes the mesh uses.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, sp, cam, out Vector2 local);
        Rect r = GetPixelAdjustedRect();
        Vector2 c = r.center;
        Vector2 delta = local - c;

        GetInnerOuterHalves(r, out float innerHalfW, out float innerHalfH, out float outerHalfW, out float outerHalfH);

        if (shape == Shape.Circle_Open || shape == Shape.Circle_Closed)
        {
            // Region between outer and inner
            float nx = delta.x / outerHalfW;
            float ny = delta.y / outerHalfH;
            if (nx * nx + ny * ny > 1f) return false;

            if (clickInsideFill || shape == Shape.Circle_Closed) return true;
            // A collapsed inner ellipse would mean dividing by zero. The whole area is stroke in
            // that case, so any point inside the outer edge is accepted.
            if (innerHalfW <= 0 || innerHalfH <= 0) return true;

            float nx2 = delta.x / innerHalfW;
            float ny2 = delta.y / innerHalfH;
            return nx2 * nx2 + ny2 * ny2 >= 1f;
        }
        else
        {
            // All other shapes: between outer and inner rect
            bool inOuter = Mathf.Abs(delta.x) <= outerHalfW && Mathf.Abs(delta.y) <= outerHalfH;
            if (!inOuter) return false;

            if (clickInsideFill) return true;

            // The inner test is strict and the outer one inclusive, so points exactly on either
            // edge count as stroke.
            bool inInner = Mathf.Abs(delta.x) < innerHalfW && Mathf.Abs(delta.y) < innerHalfH;
            return !inInner;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Tests the event's current position again with the press camera, so onClick fires only
        // when that point lies on the stroke, or inside it when clickInsideFill is set.
        if (IsRaycastLocationValid(eventData.position, eventData.pressEventCamera))
        {
            onClick?.Invoke();
        }
    }

    public bool TryGetEdgePoint(Vector3 worldDir, out Vector3 worldPoint, out Vector3 worldNormal)
    {
        // The outputs are zeroed first so callers get defined values when the direction is
        // rejected.
        worldPoint = Vector3.zero;
        worldNormal = Vector3.zero;

        var rt = rectTransform;
        Rect r = GetPixelAdjustedRect();

        // Recover the outer half-width at centre line
        GetInnerOuterHalves(r, out float innerHalfW, out float innerHalfH,
                             out float outerHalfW, out float outerHalfH);

        Vector2 c = r.center;

        // Direction into local space
        Vector3 localDir3 = rt.InverseTransformDirection(worldDir);
        Vector2 dir = new Vector2(localDir3.x, localDir3.y);
        if (dir.sqrMagnitude < 1e-6f) return false;
        dir.Normalize();

        Vector2 surfaceLocal;
        Vector2 normalLocal;

        if (shape == Shape.Circle_Open || shape == Shape.Circle_Closed)
        {
            // Ellipse edge along dir
            float tx = outerHalfW / Mathf.Abs(dir.x);
            float ty = outerHalfH / Mathf.Abs(dir.y);
            // The ray meets the ellipse where (x / a)^2 + (y / b)^2 = 1, that is where
            // 1 / t^2 = 1 / tx^2 + 1 / ty^2 (an axis direction gives an infinite box distance).
            float t = 1f / Mathf.Sqrt(1f / (tx * tx) + 1f / (ty * ty));
            surfaceLocal = dir * t;

            // Ellipse gradient = normal (use OUTER half-size, since this is the rendered line)
            normalLocal = new Vector2(
                surfaceLocal.x / (outerHalfW * outerHalfW),
                surfaceLocal.y / (outerHalfH * outerHalfH)
            ).normalized;
        }
        else
        {
            // Box edge along dir
            float tX = outerHalfW / Mathf.Abs(dir.x);
            float tY = outerHalfH / Mathf.Abs(dir.y);

            if (tX < tY)
            {
                surfaceLocal = dir * tX;
                normalLocal = new Vector2(Mathf.Sign(dir.x), 0f);
            }
            else
            {
                surfaceLocal = dir * tY;
                normalLocal = new Vector2(0f, Mathf.Sign(dir.y));
            }
        }

        // The point is offset from the rect centre, not the pivot. Z is zeroed after normalizing,
        // so the normal keeps unit length only while the rect lies in the world XY plane.
        Vector3 ws = rt.TransformPoint(c + surfaceLocal);
        ws.z = 0;
        worldPoint = ws;
        worldNormal = rt.TransformDirection(normalLocal).normalized;
        worldNormal.z = 0;
        return true;
    }
}

/*
 * Builds a filled plot shape from point objects under it. GenerateMesh turns the points into an
 * outline, rounding each curve point, then feeds it to the outline LineRenderer and ear-clips it
 * into the fill mesh. Contains tests a world point against that mesh, and AddPoint can insert a
 * point into the nearest edge. GenerateMeshWithDelay batches rebuilds to the next frame. Outline
 * style is kept as three flags, and undo works by RecordEditAction comparing prevPlotData with
 * SavePlotData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LineGenerator : MonoBehaviour
{

    [Header("Identity")]
    public string code;
    /// <summary>
    /// Serialized backing field of sortingOrder; writing it directly skips ApplySortingOrder.
    /// </summary>
    [SerializeField] private int m_SortingOrder;

    [Header("Geometry")]
    public List<GameObject> Points = new List<GameObject>();
    public bool addMode;

    [Header("Fill")]
    public Material CurrentMaterial;
    // Keeps a user-set fill colour when the mesh is regenerated.
    public bool KeepMeshColour;

    [Header("Outline")]
    public LineRenderer LR;
    public Material DefaultLine;
    public Material DashedLine;
    public Material DottedLine;
    /// <summary>
    /// SetOutline sets exactly one of these three flags; the save data checks dashed first, then
    /// dotted, and otherwise writes default.
    /// </summary>
    public bool isDefaultOutline = true;
    public bool isDashedOutline;
    public bool isDottedOutline;

    // The "before" snapshot (SavePlotData) for the next RecordEditAction.
    [Header("Undo")]
    public string prevPlotData;

    private UIServiceHub app;
    /// <summary>
    /// Non-null while a rebuild is queued for the next frame.
    /// </summary>
    private Coroutine delayedMeshRoutine;

    // Setting it applies it to the fill and the outline at once; the sorting manager only sets this value.
    public int sortingOrder
    {
        get => m_SortingOrder;
        set
        {
            m_SortingOrder = value;
            ApplySortingOrder();
        }
    }

    private void Awake()
    {
        app = GlobalRefs.IsReady ? GlobalRefs.App : FindFirstObjectByType<UIServiceHub>();
        if (LR == null) LR = GetComponent<LineRenderer>();
    }

    private void ApplySortingOrder()
    {
        MeshRenderer fill = GetComponentInChildren<MeshRenderer>(true);
        // For example, order 5 gives the fill 5 and the outline 6.
        if (fill != null) fill.sortingOrder = m_SortingOrder;
        // The outline sits just above the fill of the same plot.
        if (LR != null) LR.sortingOrder = m_SortingOrder + 1;
    }

    public string GenerateRandomCode(string prefix, int length) => ShapeScript.RandomCode(prefix, length);

    // ====================== Mesh ======================

    // In the plot's local space; the outline closes from three points on. The fill takes CurrentMaterial
    // unless KeepMeshColour holds a colour set on it.
    public void GenerateMesh()
    {
        // Destroyed points compare equal to null in Unity, so they are dropped first.
        Points.RemoveAll(p => p == null);
        List<Vector3> outline = BuildOutline();

        if (LR != null)
        {
            LR.useWorldSpace = false;
            // Below three points the outline stays an open line.
            LR.loop = outline.Count >= 3;
            LR.positionCount = outline.Count;
            LR.SetPositions(outline.ToArray());
        }

        MeshFilter filter = GetComponentInChildren<MeshFilter>(true);
        if (filter != null)
        {
            // Reading mesh rather than sharedMesh gives this filter its own mesh instance, so
            // clearing it leaves other plots alone.
            Mesh mesh = filter.mesh;
            mesh.Clear();
            // With fewer than three outline points, the fill is left empty.
            if (outline.Count >= 3)
            {
                mesh.vertices = outline.ToArray();
                mesh.triangles = Triangulate(outline);
            }
            MeshRenderer fill = filter.GetComponent<MeshRenderer>();
            if (fill != null && !KeepMeshColour && CurrentMaterial != null) fill.sharedMaterial = CurrentMaterial;
        }
        ApplySortingOrder();
    }

    private List<Vector3> BuildOutline()
    {
        var outline = new List<Vector3>();
        int n = Points.Count;
        for (int i = 0; i < n; i++)
        {
            Vector3 p = Local(i);
            PlotPointScript point = Points[i].GetComponent<PlotPointScript>();
            // Straight points, points without a PlotPointScript, and any point in a plot with
            // fewer than three points add just the point itself.
            if (n < 3 || point == null || !point.IsCurvePoint)
            {
                AddDistinct(outline, p);
                continue;
            }

            // The curve runs from the middle of the edge before to the middle of the edge after,
            // with the point as its control point.
            Vector3 a = Vector3.Lerp(p, Local((i + n - 1) % n), 0.5f);
            Vector3 b = Vector3.Lerp(p, Local((i + 1) % n), 0.5f);
            // Nine samples, t from 0 to 1 in eighths, of a quadratic Bezier from a to b with the
            // point as control. For point (0,0) between (0,10) and (10,0), a is (0,5), b is (5,0)
            // and the middle sample is (1.25,1.25).
            for (int s = 0; s <= CurveSegments; s++)
            {
                float t = s / (float)CurveSegments;
                AddDistinct(outline, (1 - t) * (1 - t) * a + 2 * (1 - t) * t * p + t * t * b);
            }
        }
        // The renderer and the fill both close the ring themselves, so a last point equal to the
        // first is dropped.
        if (outline.Count > 1 && outline[0] == outline[outline.Count - 1]) outline.RemoveAt(outline.Count - 1);
        return outline;
    }

    private const int CurveSegments = 8;

    private Vector3 Local(int i)
    {
        Vector3 p = Points[i].transform.localPosition;
        // Flattened to z = 0 so the fill lies in one plane.
        p.z = 0f;
        return p;
    }

    private static void AddDistinct(List<Vector3> list, Vector3 p)
    {
        // Only consecutive duplicates are dropped, such as the shared midpoint between two
        // neighbouring curve points.
        if (list.Count == 0 || list[list.Count - 1] != p) list.Add(p);
    }

    // The triangles wind clockwise as seen by the camera. A self-crossing outline keeps the triangles
    // found before the clipping got stuck.
    private static int[] Triangulate(List<Vector3> pts)
    {
        var ring = new List<int>();
        float area = 0f;
        for (int i = 0; i < pts.Count; i++)
        {
            ring.Add(i);
            Vector3 a = pts[i], b = pts[(i + 1) % pts.Count];
            // Shoelace sum, giving twice the signed area. A negative sum means the points run
            // clockwise in x-y, so the ring is reversed to run counter-clockwise.
            area += a.x * b.y - b.x * a.y;
        }
        if (area < 0f) ring.Reverse();

        var tris = new List<int>();
        while (ring.Count > 3)
        {
            int ear = -1;
            for (int i = 0; i < ring.Count && ear < 0; i++)
            {
                int a = ring[(i + ring.Count - 1) % ring.Count], b = ring[i], c = ring[(i + 1) % ring.Count];
                // Only convex corners can be ears; collinear corners give 0 and are skipped.
                if (Cross(pts[a], pts[b], pts[c]) <= 0f) continue;
                bool empty = true;
                foreach (int j in ring)
                    if (j != a && j != b && j != c && InTriangle(pts[j], pts[a], pts[b], pts[c])) { empty = false; break; }
                if (empty) ear = i;
            }
            if (ear < 0) break;
            // Emitted as previous, next, ear: the reverse of the ring's order.
            tris.Add(ring[(ear + ring.Count - 1) % ring.Count]);
            tris.Add(ring[(ear + 1) % ring.Count]);
            tris.Add(ring[ear]);
            ring.RemoveAt(ear);
        }
        // The last three points form a triangle only when they are not collinear.
        if (ring.Count == 3 && Cross(pts[ring[0]], pts[ring[1]], pts[ring[2]]) > 0f)
            tris.AddRange(new[] { ring[0], ring[2], ring[1] });
        return tris.ToArray();
    }

    private static float Cross(Vector3 a, Vector3 b, Vector3 c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

    /// <summary>
    /// Edges count as inside, and the test holds only for a counter-clockwise triangle.
    /// </summary>
    private static bool InTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c) =>
        Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f;

    public bool Contains(Vector3 world)
    {
        MeshFilter filter = GetComponentInChildren<MeshFilter>(true);
        // No filter or no mesh means no hit.
        if (filter == null || filter.sharedMesh == null) return false;
        Vector3[] ring = filter.sharedMesh.vertices;
        // Tested in the filter's local space, where the mesh vertices are.
        Vector3 p = filter.transform.InverseTransformPoint(world);
        bool inside = false;
        // Even-odd crossing test along a ray towards +x over the vertices, which are the outline
        // in order. The y comparison means an edge with equal y at both ends is never used in the
        // division.
        for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
        {
            if ((ring[i].y > p.y) != (ring[j].y > p.y) &&
                p.x < (ring[j].x - ring[i].x) * (p.y - ring[i].y) / (ring[j].y - ring[i].y) + ring[i].x)
                inside = !inside;
        }
        return inside;
    }

    // onNearestEdge puts it between the points of the nearest edge (at the end below three points).
    public GameObject AddPoint(GameObject pointPrefab, Vector3 world, bool onNearestEdge)
    {
        GameObject point = Instantiate(pointPrefab, transform);
        point.transform.position = world;
        point.GetComponent<PlotPointScript>().linegen = this;

        int index = Points.Count;
        // The edges include the closing one from the last point to the first. The new point goes
        // in at i + 1, between the edge's ends, so for the closing edge it is appended. On a tie
        // the first edge found wins.
        if (onNearestEdge && Points.Count >= 3)
        {
            Vector3 p = point.transform.localPosition;
            float best = float.MaxValue;
            for (int i = 0; i < Points.Count; i++)
            {
                float d = DistanceToSegment(p, Local(i), Local((i + 1) % Points.Count));
                if (d < best) { best = d; index = i + 1; }
            }
        }
        // Neither the mesh nor the outline is rebuilt here.
        Points.Insert(index, point);
        return point;
    }

    private static float DistanceToSegment(Vector3 p, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        // Projection of p onto the segment, clamped to its ends; a zero-length segment measures
        // the distance to a.
        float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
        return Vector3.Distance(p, a + ab * t);
    }

    public void SetPointsVisible(bool visible)
    {
        foreach (GameObject point in Points)
            if (point != null) point.SetActive(visible);
    }

    // Once moved or deleted points have settled; repeated calls in one frame rebuild once.
    public void GenerateMeshWithDelay()
    {
        if (!isActiveAndEnabled)
        {
            // Coroutines cannot run on an inactive object, so the mesh is built at once.
            GenerateMesh();
            return;
        }
        // A rebuild already queued for the next frame covers this call too.
        if (delayedMeshRoutine != null) return;
        delayedMeshRoutine = StartCoroutine(GenerateMeshNextFrame());
    }

    private IEnumerator GenerateMeshNextFrame()
    {
        yield return null;
        // Cleared before building, so a request made during GenerateMesh queues another rebuild.
        delayedMeshRoutine = null;
        GenerateMesh();
    }

    // ====================== Outline style ======================

    public void SetDefaultOutline()
    {
        SetOutline(DefaultLine, true, false, false);
    }

    public void SetDashedOutline()
    {
        SetOutline(DashedLine, false, true, false);
    }

    public void SetDottedOutline()
    {
        SetOutline(DottedLine, false, false, true);
    }

    private void SetOutline(Material material, bool isDefault, bool isDashed, bool isDotted)
    {
        isDefaultOutline = isDefault;
        isDashedOutline = isDashed;
        isDottedOutline = isDotted;

        if (LR != null)
        {
            // The colours are read before the material swap and written back after it.
            Color start = LR.startColor;
            Color end = LR.endColor;
            LR.enabled = true;
            if (material != null) LR.material = material;
            LR.startColor = start;
            LR.endColor = end;
        }
        ActionManager.MarkUnsaved();
    }

    // ====================== Save data and undo ======================

    public string SavePlotData()
    {
        var data = new PlotData
        {
            code = code,
            position = transform.localPosition,
            sortingOrder = m_SortingOrder,
            outlineColour = LR != null ? LR.startColor : Color.black,
            outlineWidth = LR != null ? LR.startWidth : 0f,
            outlineEnabled = LR != null && LR.enabled,
            outlineStyle = isDashedOutline ? "Dashed" : isDottedOutline ? "Dotted" : "Default",
            keepMeshColour = KeepMeshColour
        };
        MeshRenderer fill = GetComponentInChildren<MeshRenderer>(true);
        // The fill colour keeps its default when the fill has no material.
        if (fill != null && fill.sharedMaterial != null) data.fillColour = fill.sharedMaterial.color;
        MeshClickHandler handler = GetComponent<MeshClickHandler>();
        data.locked = handler != null && handler.islocked;
        for (int i = 0; i < Points.Count; i++)
        {
            // Destroyed points are skipped. Local(i) uses the same index, so points and
            // curvePoints stay paired.
            if (Points[i] == null) continue;
            PlotPointScript point = Points[i].GetComponent<PlotPointScript>();
            data.points.Add(Local(i));
            data.curvePoints.Add(point != null && point.IsCurvePoint);
        }
        return JsonUtility.ToJson(data);
    }

    // Points are in the plot's local space, position in its parent's.
    [Serializable]
    public class PlotData
    {
        public string code;
        public Vector3 position;
        public List<Vector3> points = new List<Vector3>();
        public List<bool> curvePoints = new List<bool>();
        public Color fillColour;
        public bool keepMeshColour;
        public Color outlineColour;
        public float outlineWidth;
        public bool outlineEnabled;
        public string outlineStyle;
        public int sortingOrder;
        public bool locked;
    }

    // Nothing without a snapshot or a change; the snapshot then moves on to the current data.
    public void RecordEditAction()
    {
        // Uses a fixed label, unlike the line and dimension versions.
        prevPlotData = ActionManager.RecordEdit(prevPlotData, SavePlotData(), "[Plot] Edit", gameObject.tag);
    }
}

/*
 * Draws small arrow heads along the centre line of the parent lineController. Each style setter
 * stores its value and then calls RegenerateArrows, which destroys every arrow and rebuilds them
 * through UpdateArrows. UpdateArrows called on its own reuses the arrows it already has and only
 * adds or removes enough to reach the wanted count. The followed renderer is looked up lazily and
 * kept until RefreshLineReference runs again. The arrows take their colour from the lineController
 * and their width from the followed line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Sits on a child of the line prefab. With isCreate off no arrow is drawn.
public class ArrowLineRenderer : MonoBehaviour
{
    [Header("Arrows")]
    public bool isCreate = true;
    public DrainPlan.ArrowType currentArrowType = DrainPlan.ArrowType.Default;
    public DrainPlan.Direction arrowDirection = DrainPlan.Direction.Downstream;
    [Range(0, 10)] public int arrowCount = 1;
    public float arrowSize = 7.5f;

    lineController lc;
    LineRenderer followed;
    /// <summary>
    /// One LineRenderer per head, stored arrow by arrow: in Both mode, arrow a uses entries 2a and
    /// 2a+1.
    /// </summary>
    readonly List<LineRenderer> arrows = new List<LineRenderer>();

    public void SetArrowType(DrainPlan.ArrowType type)
    {
        currentArrowType = type;
        RegenerateArrows();
    }

    public void SetArrowCount(int count)
    {
        // Out-of-range counts are clamped rather than rejected: 12 becomes 10 and -3 becomes 0.
        arrowCount = Mathf.Clamp(count, 0, 10);
        RegenerateArrows();
    }

    public void SetArrowSize(float size)
    {
        // NaN fails the size <= 0 comparison, so it needs its own check.
        if (float.IsNaN(size) || size <= 0f)
            throw new ArgumentOutOfRangeException(nameof(size), size, "Arrow size must be a positive number.");

        arrowSize = size;
        RegenerateArrows();
    }

    public void RegenerateArrows()
    {
        ClearArrows();
        UpdateArrows();
    }

    // The arrows sit at 1/(n+1), 2/(n+1)... of the followed line; downstream is from the first dot to the last.
    public void UpdateArrows()
    {
        if (followed == null) RefreshLineReference();
        var points = new List<Vector3>();
        if (followed != null)
            for (int i = 0; i < followed.positionCount; i++) points.Add(followed.GetPosition(i));

        // Sum of the segment lengths. With fewer than two points, or with all points coincident,
        // it stays 0 and no arrows are drawn.
        float total = 0f;
        for (int i = 1; i < points.Count; i++) total += Vector3.Distance(points[i - 1], points[i]);

        var dir = arrowDirection;
        // Both gives two heads per arrow position, None gives none, and Downstream or Upstream
        // give one.
        int heads = dir == DrainPlan.Direction.Both ? 2 : dir == DrainPlan.Direction.None ? 0 : 1;
        // For example, three arrows in Both mode want six renderers; with isCreate off or a
        // zero-length line, every arrow is removed.
        int wanted = isCreate && total > 0f ? arrowCount * heads : 0;

        while (arrows.Count > wanted)
        {
            var last = arrows[arrows.Count - 1];
            arrows.RemoveAt(arrows.Count - 1);
            if (last != null) Destroy(last.gameObject);
        }
        while (arrows.Count < wanted)
            arrows.Add(NewArrow(arrows.Count));

        for (int a = 0; a < arrowCount && wanted > 0; a++)
        {
            Vector3 at = PointAlong(points, total * (a + 1) / (arrowCount + 1), out Vector3 forward);
            for (int h = 0; h < heads; h++)
            {
                // Upstream flips every head; in Both mode the second head of each pair points back
                // up the line.
                bool reverse = dir == DrainPlan.Direction.Upstream || h == 1;
                ShapeArrow(arrows[a * heads + h], at, reverse ? -forward : forward);
            }
        }
    }

    public void ClearArrows()
    {
        foreach (var arrow in arrows)
            if (arrow != null) Destroy(arrow.gameObject);
        arrows.Clear();
    }

    // Call after the parallel pipes change.
    public void RefreshLineReference()
    {
        // The lineController is found once and cached; the centre line is read again on every
        // call.
        if (lc == null) lc = GetComponentInParent<lineController>();
        followed = lc != null ? lc.GetCentreLine() : null;
    }

    LineRenderer NewArrow(int index)
    {
        var go = new GameObject("Arrow_" + index);
        go.transform.SetParent(transform, false);
        var lr = go.AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.alignment = LineAlignment.View;
        // The material is copied only when the arrow is created, so a later material change on the
        // line reaches only arrows built after it.
        if (followed != null) lr.sharedMaterial = followed.sharedMaterial;
        return lr;
    }

    static Vector3 PointAlong(List<Vector3> points, float distance, out Vector3 forward)
    {
        // Stays Vector3.right when every segment has zero length.
        forward = Vector3.right;
        for (int i = 1; i < points.Count; i++)
        {
            float len = Vector3.Distance(points[i - 1], points[i]);
            // Zero-length segments are skipped, so the direction is never divided by zero.
            if (len <= Mathf.Epsilon) continue;
            forward = (points[i] - points[i - 1]) / len;
            if (distance <= len) return points[i - 1] + forward * distance;
            distance -= len;
        }
        // A distance past the end lands on the last point and keeps the last segment's direction.
        return points[points.Count - 1];
    }

    void ShapeArrow(LineRenderer lr, Vector3 at, Vector3 forward)
    {
        forward.z = 0f;
        // The side vector is perpendicular to forward in the XY plane: for forward (1,0,0) it is
        // (0,-1,0), scaled to half the arrow size.
        Vector3 side = Vector3.Cross(forward, Vector3.forward) * (arrowSize * 0.5f);
        Vector3 tip = at + forward * (arrowSize * 0.5f);
        Vector3 back = at - forward * (arrowSize * 0.5f);
        Vector3[] pts;
        switch (currentArrowType)
        {
            case DrainPlan.ArrowType.Solid:
                pts = new[] { tip, back + side, back - side, tip };
                break;
            case DrainPlan.ArrowType.Double:
                Vector3 step = forward * (arrowSize * 0.5f);
                // Two nested chevrons, because back + step equals at. The first has its tip at tip
                // and its wings level with at; the second has its tip at at and its wings level
                // with back. A stroke from at - side to back - side joins them.
                pts = new[] { back + side + step, tip, back - side + step, back - side, tip - step, back + side };
                break;
            default:
                // An open chevron: wing, tip, wing.
                pts = new[] { back + side, tip, back - side };
                break;
        }
        for (int i = 0; i < pts.Length; i++) pts[i].z = 0f;
        lr.positionCount = pts.Length;
        lr.SetPositions(pts);

        // The colour falls back to black without a lineController, and the width falls back to 1
        // without a followed line.
        Color c = lc != null ? lc.LineColor : Color.black;
        lr.startColor = lr.endColor = c;
        lr.startWidth = lr.endWidth = followed != null ? followed.startWidth : 1f;
    }
}

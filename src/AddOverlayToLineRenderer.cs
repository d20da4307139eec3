/*
 * Lays clickable overlay rectangles along a pipe and places its reference label.
 * UpdateLineOverlays reads the parent lineController's active parallel lines, averages the first
 * and last into a centre line, resizes the pool of OverlayLine children to one per segment and
 * lays each along its segment. The label then goes to the midpoint of the centre line's length,
 * offset sideways by half the overlay width plus referenceGap. Call it again whenever the pipe's
 * points or its number of lanes change.
 */
using System.Collections.Generic;
using UnityEngine;

// Sits on a child of the line prefab; its direct children are the pipe's OverlayLine objects.
public class AddOverlayToLineRenderer : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject overlayPrefab;
    [Header("Reference label of the pipe")]
    public ReferenceScript reference;
    [Header("Layout")]
    public float padding = 4f;      // extra clickable width either side of the pipe bundle
    public float referenceGap = 2f; // space between the pipe and its reference label

    lineController lc;

    // One overlay per segment of the centre line, turned along it (never upside down), as wide as all
    // parallel pipes plus padding.
    public void UpdateLineOverlays()
    {
        // The lineController is found lazily and cached; without it or its renderer nothing is
        // laid out.
        if (lc == null) lc = GetComponentInParent<lineController>();
        if (lc == null || lc.lineRenderer == null) return;

        // The first and last active lines bound the bundle; the list must hold at least one line.
        var lanes = lc.GetAllActiveLines();
        LineRenderer first = lanes[0], last = lanes[lanes.Count - 1];
        var points = new List<Vector3>();
        for (int i = 0; i < first.positionCount; i++)
        {
            Vector3 p = first.GetPosition(i);
            // Where the last line is missing or shorter, the first line's point is used alone;
            // with one lane, first and last are the same, so the centre is that line.
            Vector3 q = last != null && i < last.positionCount ? last.GetPosition(i) : p;
            points.Add((p + q) * 0.5f);
        }
        // For example, startWidth 2, three lanes, lineSpacing 1.5 and padding 4 give 2 * (1 + 2 *
        // 1.5) + 8 = 16.
        float width = first.startWidth * (1f + (lanes.Count - 1) * lc.lineSpacing) + padding * 2f;

        var overlays = new List<OverlayLine>();
        foreach (Transform child in transform)
        {
            var ol = child.GetComponent<OverlayLine>();
            if (ol != null) overlays.Add(ol);
        }

        // n points make n - 1 segments; zero or one point leaves no overlays.
        int wanted = Mathf.Max(0, points.Count - 1);
        // Surplus overlays are removed from the end of the list at once, though Destroy itself is
        // deferred to the end of the frame.
        for (int i = overlays.Count - 1; i >= wanted; i--)
        {
            Destroy(overlays[i].gameObject);
            overlays.RemoveAt(i);
        }
        while (overlays.Count < wanted)
        {
            var go = Instantiate(overlayPrefab, transform);
            go.name = "Overlay_" + overlays.Count;
            overlays.Add(go.GetComponent<OverlayLine>());
        }

        for (int i = 0; i < wanted; i++)
        {
            Lay((RectTransform)overlays[i].transform, points[i], points[i + 1], width);
            // Each overlay is tied to the pipe's reference label object.
            if (reference != null) overlays[i].BindedRef = reference.gameObject;
        }

        if (reference != null && wanted > 0)
            PlaceReference(points, width);
    }

    public void SetOverlaysActive(bool active)
    {
        foreach (Transform child in transform)
        {
            if (child != null && child.GetComponent<OverlayLine>() != null)
                child.gameObject.SetActive(active);
        }
    }

    static void Lay(RectTransform rt, Vector3 a, Vector3 b, float width)
    {
        Vector3 d = b - a;
        // Z is set to 0, so overlays sit on the plan's plane whatever the points' depth.
        rt.position = new Vector3((a.x + b.x) * 0.5f, (a.y + b.y) * 0.5f, 0f);
        rt.rotation = Quaternion.Euler(0f, 0f, ReadableAngle(d));
        rt.sizeDelta = new Vector2(new Vector2(d.x, d.y).magnitude, width);
    }

    static float ReadableAngle(Vector3 d)
    {
        // Keeps the angle in (-90, 90] so rotated content is never upside down; for example, (-1,
        // 0) gives 180, which becomes 0, and (0, -1) gives -90, which becomes 90.
        float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
        if (angle > 90f) angle -= 180f;
        else if (angle <= -90f) angle += 180f;
        return angle;
    }

    void PlaceReference(List<Vector3> points, float width)
    {
        float total = 0f;
        for (int i = 1; i < points.Count; i++) total += Vector3.Distance(points[i - 1], points[i]);

        // Walks the segments, subtracting their lengths until half falls inside one; the last
        // segment is always taken. For example, lengths 3 and 5 give a total of 8 and a half of 4,
        // which becomes 1 unit along the second segment.
        float half = total * 0.5f;
        for (int i = 1; i < points.Count; i++)
        {
            float len = Vector3.Distance(points[i - 1], points[i]);
            if (half > len && i < points.Count - 1) { half -= len; continue; }

            Vector3 d = points[i] - points[i - 1];
            // A zero-length segment puts the label at its end point.
            Vector3 mid = len > Mathf.Epsilon ? points[i - 1] + d / len * half : points[i];
            var rotation = Quaternion.Euler(0f, 0f, ReadableAngle(d));
            var t = reference.transform;
            t.rotation = rotation;
            // The offset follows the rotated up axis, perpendicular to the segment, clearing half
            // the overlay width plus referenceGap.
            t.position = mid + rotation * Vector3.up * (width * 0.5f + referenceGap);
            return;
        }
    }
}

/*
 * Turns an ordered list of placed point objects into the positions a line is drawn through. Each
 * point is a corner or a curve point, as the caller's predicate decides. ProcessCurveLogic walks
 * the points, adding corners with two in-between samples on straight edges. Each run of curve
 * points, framed by its neighbouring anchors, goes to a Bezier or Catmull-Rom sampler, and closed
 * shapes get a closing section from HandleLoopScenarios. Every position is flattened to z = 0, and
 * GeneratePreviewLine separately draws the segment from the last point to the cursor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LineCurveManager
{
    /// <summary>
    /// Returns a new list, empty for null or empty input. In spline mode curves are Catmull-Rom
    /// with curveSmoothness samples per segment; otherwise each curve run is one Bezier sampled 20
    /// times.
    /// </summary>
    public static List<Vector3> ProcessCurveLogic(List<GameObject> points, bool isLooped, bool splineMode, int curveSmoothness, Func<GameObject, bool> isCurvePointFunc)
    {
        List<Vector3> positions = new List<Vector3>();

        // Always handle normal case FIRST
        if (points == null || points.Count == 0)
            return positions;

        // A looped shape in spline mode ignores the curve flags and draws one closed Catmull-Rom
        // through every point, bypassing the walk and the closure below.
        if (isLooped && splineMode)
        {
            // Use Spline loop logic
            HandleSplineModeLoop(points, positions, curveSmoothness);
        }
        else
        {
            // Normal and Bezier looped curves
            for (int i = 0; i < points.Count;)
            {
                // === Skip the leading or trailing curve run if looped: the loop closure draws it ===
                if (isLooped && points.FindLastIndex(i, p => !isCurvePointFunc(p)) < 0)
                {
                    // FindLastIndex with a start index searches backward from i to 0, so a
                    // negative result means points 0 through i are all curve points: the leading
                    // run, which only the closure draws.
                    i++;
                    continue;
                }

                // FindIndex searches forward from i, so a negative result means every point from i
                // to the end is a curve point: the trailing run. If all points are curve points,
                // both checks skip everything and the closure draws the whole shape.
                if (isLooped && points.FindIndex(i, p => !isCurvePointFunc(p)) < 0)
                {
                    i++;
                    continue;
                }

                Vector3 pos = GetPos(points, i);

                if (isCurvePointFunc(points[i]))
                {
                    // === Generate a whole curve group ===

                    positions.AddRange(GenerateCurvePositions(points, ref i, isLooped, splineMode, curveSmoothness, isCurvePointFunc));
                    // GenerateCurvePositions has moved i past the run onto its exit anchor, which
                    // the next pass adds again as a normal point.
                    continue;
                }

                // === Normal Point ===
                positions.Add(pos);

                // Only straight edges get the two extra samples; an edge into a curve point is
                // drawn by that curve, which uses this point as its entry anchor.
                if (i < points.Count - 1 && !isCurvePointFunc(points[i + 1]))
                {
                    Vector3 nextPos = GetPos(points, i + 1);
                    positions.AddRange(GenerateInterpolatedPositions(pos, nextPos, 2));
                }

                i++; // Normal move to next point
            }

            // Handle loop closure if needed
            if (isLooped)
            {
                HandleLoopScenarios(points, positions, splineMode, curveSmoothness, isCurvePointFunc);
            }
        }

        return positions;
    }

    // ---- SPLINE BACKUP MODE ----
    private static void HandleSplineModeLoop(List<GameObject> points, List<Vector3> positions, int curveSmoothness)
    {
        // Fewer than three points adds nothing.
        if (points.Count < 3)
            return;

        List<Vector3> controlPoints = new List<Vector3>();

        for (int i = 0; i < points.Count; i++)
        {
            controlPoints.Add(GetPos(points, i));
        }

        // Important → For Catmull-Rom loop, we DON'T add extra control points.
        // Because Catmull-Rom automatically wraps around the last segment.
        positions.AddRange(GenerateCatmullRomLoop(controlPoints, curveSmoothness));
    }

    // ---- NORMAL BEZIER / LOOP EXTRA ----
    private static void HandleLoopScenarios(List<GameObject> points, List<Vector3> positions, bool splineMode, int curveSmoothness, Func<GameObject, bool> isCurvePointFunc)
    {
        // The runs skipped during the walk are drawn only here, so the closing section depends on
        // which ends of the list are curve runs.
        bool firstIsCurve = isCurvePointFunc(points[0]);
        bool lastIsCurve = isCurvePointFunc(points[points.Count - 1]);

        if (!firstIsCurve && !lastIsCurve)
        {
            // Normal loop closure
            Vector3 lastPos = GetPos(points, points.Count - 1);
            Vector3 firstPos = GetPos(points, 0);

            // With corners at both ends the closing edge is straight: last (0,0) and first (3,0)
            // add (0,0), (1,0), (2,0), (3,0).
            positions.Add(lastPos);
            positions.AddRange(GenerateInterpolatedPositions(lastPos, firstPos, 2));
            positions.Add(firstPos);
        }
        else if (firstIsCurve && !lastIsCurve)
        {
            // The last point, the leading curve run and the point after it give a curve through
            // the start.
            var controlPoints = new List<Vector3> { GetPos(points, points.Count - 1) };
            // The loop bound is the index of the first corner, so the control points end with the
            // anchor after the leading run.
            for (int i = 0; i <= points.FindIndex(p => !isCurvePointFunc(p)); i++)
                controlPoints.Add(GetPos(points, i));

            if (splineMode)
                positions.AddRange(GenerateCatmullRomSpline(controlPoints, curveSmoothness));
            else
                positions.AddRange(GenerateSmoothBezierCurve(controlPoints, 20));
        }
        else if (!firstIsCurve && lastIsCurve)
        {
            // The point before the trailing curve run, the run and the first point.
            var controlPoints = new List<Vector3>();
            // Starts at the last corner, so the trailing run is framed by that corner and by the
            // first point, which closes the shape.
            for (int i = points.FindLastIndex(p => !isCurvePointFunc(p)); i < points.Count; i++)
                controlPoints.Add(GetPos(points, i));
            controlPoints.Add(GetPos(points, 0));

            if (splineMode)
                positions.AddRange(GenerateCatmullRomSpline(controlPoints, curveSmoothness));
            else
                positions.AddRange(GenerateSmoothBezierCurve(controlPoints, 20));
        }
        else
        {
            positions.AddRange(GenerateSeamlessLoopCurve(points, splineMode, curveSmoothness, isCurvePointFunc));
        }
    }
    /// <summary>
    /// Both ends are curve runs, so the trailing run followed by the leading run forms one curve
    /// across the seam. It is framed by the corner before the trailing run and the corner after the
    /// leading run.
    /// </summary>
    private static List<Vector3> GenerateSeamlessLoopCurve(List<GameObject> points, bool splineMode, int curveSmoothness, Func<GameObject, bool> isCurvePointFunc)
    {
        List<Vector3> controlPoints = new List<Vector3>();

        int count = points.Count;

        // Backward collection (from end toward start)
        for (int i = count - 1; i >= 0; i--)
        {
            if (!isCurvePointFunc(points[i])) break;
            controlPoints.Insert(0, GetPos(points, i));
        }
        // The forward loop stops before the trailing points, so no point is collected twice when
        // every point is a curve point.
        int trailing = controlPoints.Count;

        // Forward collection (from start toward end), stopping where the trailing run began
        for (int i = 0; i < count - trailing; i++)
        {
            if (!isCurvePointFunc(points[i])) break;
            controlPoints.Add(GetPos(points, i));
        }

        // Append next and previous points
        if (controlPoints.Count >= 2)
        {
            // The previous anchor is the point before the trailing run and the next is the point
            // after the leading run (with every point curved, the last and the first).
            var prev = GetPos(points, (count - trailing - 1 + count) % count);
            // With six points where 4, 5, 0 and 1 are curve points, trailing is 2 and the list
            // holds p4, p5, p0, p1. prev is (6-2-1+6)%6 = 3 and next is (4-2)%6 = 2, giving p3,
            // p4, p5, p0, p1, p2.
            var next = GetPos(points, (controlPoints.Count - trailing) % count);
            controlPoints.Insert(0, prev); // Add prev to beginning
            controlPoints.Add(next);       // Add next to end
        }

        // Generate positions from controlPoints
        if (!splineMode)
        {
            return GenerateSmoothBezierCurve(controlPoints, 20);
        }
        else
        {
            return GenerateCatmullRomSpline(controlPoints, curveSmoothness);
        }
    }


    /// <summary>
    /// Consumes one run of curve points from i and leaves i on the first point after it, or at
    /// Count. At a list end, a looped shape in Bezier mode takes its anchor from the opposite end;
    /// spline mode leaves that side without one.
    /// </summary>
    private static List<Vector3> GenerateCurvePositions(List<GameObject> points, ref int i, bool isLooped, bool splineMode, int curveSmoothness, Func<GameObject, bool> isCurvePointFunc)
    {
        List<Vector3> controlPoints = new List<Vector3>();

        // Prepend previous anchor
        if (i > 0)
        {
            controlPoints.Add(GetPos(points, i - 1));
        }
        else if (isLooped && !splineMode)
        {
            controlPoints.Add(GetPos(points, points.Count - 1));
        }

        // Collect the group of curve points until encountering a non-curve point
        while (i < points.Count && isCurvePointFunc(points[i]))
        {
            controlPoints.Add(GetPos(points, i));
            i++;
        }

        // Add the exit anchor
        if (i < points.Count)
        {
            controlPoints.Add(GetPos(points, i));
        }
        else if (isLooped && !splineMode)
        {
            controlPoints.Add(GetPos(points, 0));
        }

         // Generate raw positions
        if (!splineMode)
        {
            return GenerateSmoothBezierCurve(controlPoints, 20);
        }
        else
        {
            return GenerateCatmullRomSpline(controlPoints, curveSmoothness);
        }
    }

    private static Vector3 GetPos(List<GameObject> points, int index)
    {
        Vector3 pos = points[index].transform.position;
        // Dropping z keeps every line in the z = 0 plane.
        pos.z = 0f;
        return pos;
    }

    // Generate intermediate positions between two corner points
    public static List<Vector3> GenerateInterpolatedPositions(Vector3 start, Vector3 end, int extraPositionsCount)
    {
        List<Vector3> interpolated = new List<Vector3>();
        for (int j = 1; j <= extraPositionsCount; j++)
        {
            // Dividing by count + 1 excludes both ends: with 2 the samples sit at t = 1/3 and 2/3.
            float t = (float)j / (extraPositionsCount + 1);
            Vector3 pos = Vector3.Lerp(start, end, t);
            interpolated.Add(pos);
        }
        return interpolated;
    }

    public static List<Vector3> GenerateSmoothBezierCurve(List<Vector3> controlPoints, int resolution)
    {
        List<Vector3> curvePositions = new List<Vector3>();

        // Fewer than two control points are returned as the same list instance.
        if (controlPoints.Count < 2)
            return controlPoints;

        for (int i = 0; i < resolution; i++)
        {
            // One Bezier of degree Count - 1 over all control points, with t from 0 to 1
            // inclusive. The first and last samples equal the end control points; inner points
            // only pull the curve toward them.
            float t = (float)i / (resolution - 1); // 0 to 1 evenly spaced
            Vector3 pos = DeCasteljau(controlPoints, t);
            pos.z = 0f;
            curvePositions.Add(pos);
        }

        return curvePositions;
    }

    /// <summary>
    /// Each level lerps neighbouring pairs, shrinking the list by one until the single value at t
    /// remains.
    /// </summary>
    private static Vector3 DeCasteljau(List<Vector3> points, float t)
    {
        if (points.Count == 1)
            return points[0];

        List<Vector3> newPoints = new List<Vector3>();
        for (int i = 0; i < points.Count - 1; i++)
        {
            Vector3 point = Vector3.Lerp(points[i], points[i + 1], t);
            newPoints.Add(point);
        }

        return DeCasteljau(newPoints, t);
    }

    public static List<Vector3> GenerateCatmullRomSpline(List<Vector3> pts, int numPoints)
    {
        List<Vector3> curvePoints = new List<Vector3>();

        if (pts.Count < 2)
            return pts;

        for (int i = 0; i < pts.Count - 1; i++)
        {
            // At the ends the missing outer neighbour is replaced by the endpoint itself.
            Vector3 p0 = (i == 0) ? pts[i] : pts[i - 1];
            Vector3 p1 = pts[i];
            Vector3 p2 = pts[i + 1];
            Vector3 p3 = (i + 2 < pts.Count) ? pts[i + 2] : pts[i + 1];

            for (int j = 0; j < numPoints; j++)
            {
                // t covers 0 to 1 inclusive, so each segment runs exactly from p1 to p2 and points
                // repeat where segments meet; three points at 10 samples give 20 positions.
                float t = (float)j / (numPoints - 1);
                Vector3 point = 0.5f * (
                    (2f * p1) +
                    (-p0 + p2) * t +
                    (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t +
                    (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t
                );
                point.z = 0f;
                curvePoints.Add(point);
            }
        }

        return curvePoints;
    }

    public static List<Vector3> GenerateCatmullRomLoop(List<Vector3> pts, int samplesPerSegment)
    {
        List<Vector3> curvePoints = new List<Vector3>();
        if (pts.Count < 2)
            return pts;

        int n = pts.Count;

        for (int i = 0; i < n; i++)
        {
            // Indices wrap modulo n, giving n segments, the last from pts[n-1] back to pts[0];
            // four points at 10 samples give 40 positions.
            Vector3 p0 = pts[(i - 1 + n) % n];
            Vector3 p1 = pts[i];
            Vector3 p2 = pts[(i + 1) % n];
            Vector3 p3 = pts[(i + 2) % n];

            for (int j = 0; j < samplesPerSegment; j++)
            {
                float t = (float)j / (samplesPerSegment - 1);
                Vector3 point = 0.5f * (
                    (2f * p1) +
                    (-p0 + p2) * t +
                    (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t +
                    (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t
                );
                point.z = 0f;
                curvePoints.Add(point);
            }
        }

        // ⚡ IMPORTANT: Don't add points[0].position again at the end!
        // Catmull-Rom already returns to the starting point smoothly.

        return curvePoints;
    }

    public static void GeneratePreviewLine(List<GameObject> points, bool active, CursorManager cursor, LineRenderer previewLine, bool splineMode, int curveSmoothness, bool isAddMode, Func<GameObject, bool> isCurvePointFunc)
    {
        if (!active || points == null || points.Count == 0)
        {
            // In add mode the existing preview is left untouched.
            if (!isAddMode) previewLine.positionCount = 0;
            return;
        }

        Vector3 lastPos = points[points.Count - 1].transform.position;
        lastPos.z = 0f;
        bool isLastCurvePoint = isCurvePointFunc(points[points.Count - 1]);

        Vector3 cursorPos = cursor.worldCursor.transform.position;
        cursorPos.z = 0f;

        if (!isLastCurvePoint || points.Count == 1)
        {
            // Straight preview
            previewLine.positionCount = 2;
            previewLine.SetPosition(0, lastPos);
            previewLine.SetPosition(1, cursorPos);
            return;
        }

        // === Collect preceding curve points ===
        List<Vector3> controlPoints = CollectConsecutiveCurvePointsFromEnd(points, isCurvePointFunc);
        // The cursor is the final control point; unlike the main path, the Bezier here samples
        // curveSmoothness times.
        controlPoints.Add(cursorPos);

        // Generate curve positions
        List<Vector3> curvePositions = splineMode
            ? GenerateCatmullRomSpline(controlPoints, curveSmoothness)
            : GenerateSmoothBezierCurve(controlPoints, curveSmoothness);

        previewLine.positionCount = curvePositions.Count;
        previewLine.SetPositions(curvePositions.ToArray());
    }

    /// <summary>
    /// Gathers the curve run at the end of the list in order, excluding the corner before it. The
    /// last point is appended unconditionally, as the caller only calls this when it is a curve
    /// point.
    /// </summary>
    private static List<Vector3> CollectConsecutiveCurvePointsFromEnd(List<GameObject> points, Func<GameObject, bool> isCurvePointFunc)
    {
        List<Vector3> buffer = new List<Vector3>();
        int count = points.Count;

        // Start from the end and go backward
        for (int i = count - 2; i >= 0; i--)
        {
            if (!isCurvePointFunc(points[i]))
                break;

            Vector3 pos = points[i].transform.position;
            pos.z = 0f;
            buffer.Insert(0, pos); // insert at the start to keep order
        }

        // Also add the very last point (which is also a curve point)
        Vector3 lastPos = points[count - 1].transform.position;
        lastPos.z = 0f;
        buffer.Add(lastPos);

        return buffer;
    }
}

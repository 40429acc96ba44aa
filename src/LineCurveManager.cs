/*
 * Turns an ordered list of GameObject markers into flattened positions for a line: markers the
 * caller's predicate flags become curve control points, and the rest become straight corners.
 * ProcessCurveLogic walks the markers once. Straight gaps get two interpolated points, and each
 * run of curve markers plus its neighbours becomes either one Bezier curve or a Catmull-Rom
 * spline. When looped, HandleLoopScenarios then closes the seam, except in spline mode, where one
 * closed Catmull-Rom loop replaces all of this. GeneratePreviewLine separately draws a segment or
 * curve from the last marker to the grid cursor. All helpers are stateless.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LineCurveManager
{
    /// <summary>
    /// Returns an empty list for null or empty input. curveSmoothness is the per-segment sample
    /// count for Catmull-Rom, while every Bezier built on this path uses 20 samples.
    /// </summary>
    public static List<Vector3> ProcessCurveLogic(List<GameObject> points, bool isLooped, bool splineMode, int curveSmoothness, Func<GameObject, bool> isCurvePointFunc)
    {
        List<Vector3> positions = new List<Vector3>();
        if (points == null || points.Count == 0) return positions;

        if (isLooped && splineMode)
        {
            // Looped spline mode ignores the predicate: every marker is a control point of one
            // closed loop.
            HandleSplineModeLoop(points, positions, curveSmoothness);
        }
        else
        {
            int i = 0;

            while (i < points.Count)
            {
                // In a loop, a curve marker at either end is skipped here because
                // HandleLoopScenarios builds the curve across the seam that uses it.
                if (isLooped && i == 0 && isCurvePointFunc(points[0])) { i++; continue; }
                if (isLooped && i == points.Count - 1 && isCurvePointFunc(points[points.Count - 1])) { i++; continue; }

                Vector3 currentPos = GetPos(points, i);

                if (isCurvePointFunc(points[i]))
                {
                    // GenerateCurvePositions advances i by ref past the whole curve run, so the
                    // walk resumes at the marker after the run, which is then emitted as a
                    // straight point.
                    positions.AddRange(GenerateCurvePositions(points, ref i, isLooped, splineMode, curveSmoothness, isCurvePointFunc));
                }
                else
                {
                    positions.Add(currentPos);

                    // Extra points go only between two straight markers; if the next marker is a
                    // curve point, this one instead becomes that curve's first control point.
                    if (i < points.Count - 1 && !isCurvePointFunc(points[i + 1]))
                    {
                        Vector3 nextPos = GetPos(points, i + 1);
                        positions.AddRange(GenerateInterpolatedPositions(currentPos, nextPos, 2));
                    }
                    i++;
                }
            }

            if (isLooped)
            {
                // Runs after the walk so the closing stretch is appended after the last emitted
                // position.
                HandleLoopScenarios(points, positions, splineMode, curveSmoothness, isCurvePointFunc);
            }
        }

        return positions;
    }

    private static void HandleSplineModeLoop(List<GameObject> points, List<Vector3> positions, int curveSmoothness)
    {
        if (points.Count < 3) return;

        // Each of the n markers yields curveSmoothness samples, so 4 markers at smoothness 10 give
        // 40 positions; fewer than three markers add nothing.
        List<Vector3> controlPoints = new List<Vector3>();
        for (int i = 0; i < points.Count; i++)
        {
            controlPoints.Add(GetPos(points, i));
        }

        List<Vector3> loopPositions = GenerateCatmullRomLoop(controlPoints, curveSmoothness);
        positions.AddRange(loopPositions);
    }
    /// <summary>
    /// Picks how to close the loop from whether the first and last markers are curve points; each
    /// branch appends a stretch that crosses from the end of the list back to its start.
    /// </summary>
    private static void HandleLoopScenarios(List<GameObject> points, List<Vector3> positions, bool splineMode, int curveSmoothness, Func<GameObject, bool> isCurvePointFunc)
    {
        bool firstIsCurve = isCurvePointFunc(points[0]);
        bool lastIsCurve = isCurvePointFunc(points[points.Count - 1]);

        if (!firstIsCurve && !lastIsCurve)
        {
            Vector3 lastPos = GetPos(points, points.Count - 1);
            Vector3 firstPos = GetPos(points, 0);

            positions.Add(lastPos);
            positions.AddRange(GenerateInterpolatedPositions(lastPos, firstPos, 2));
            positions.Add(firstPos);
        }
        else if (firstIsCurve && !lastIsCurve)
        {
            // The curve marker at index 0 is bracketed by the last marker and marker 1, giving a
            // three-point curve.
            List<Vector3> loopPoints = new List<Vector3>
            {
                GetPos(points, points.Count - 1),
                GetPos(points, 0),
                GetPos(points, 1)
            };

            if (splineMode)
            {
                positions.AddRange(GenerateCatmullRomSpline(loopPoints, curveSmoothness));
            }
            else
            {
                positions.AddRange(GenerateSmoothBezierCurve(loopPoints, 20));
            }
        }
        else if (!firstIsCurve && lastIsCurve)
        {
            // Mirror case: the final curve marker is bracketed by the marker before it and marker
            // 0.
            List<Vector3> loopPoints = new List<Vector3>
            {
                GetPos(points, points.Count - 2),
                GetPos(points, points.Count - 1),
                GetPos(points, 0)
            };

            if (splineMode)
            {
                positions.AddRange(GenerateCatmullRomSpline(loopPoints, curveSmoothness));
            }
            else
            {
                positions.AddRange(GenerateSmoothBezierCurve(loopPoints, 20));
            }
        }
        else
        {
            // Both ends are curve points, so the curve runs at both ends merge into one curve
            // across the seam.
            positions.AddRange(GenerateSeamlessLoopCurve(points, splineMode, curveSmoothness, isCurvePointFunc));
        }
    }

    private static List<Vector3> GenerateSeamlessLoopCurve(List<GameObject> points, bool splineMode, int curveSmoothness, Func<GameObject, bool> isCurvePointFunc)
    {
        List<Vector3> controlPoints = new List<Vector3>();
        int count = points.Count;

        // Prepending keeps the trailing curve markers in list order; tail ends on the last
        // straight marker, or on 0.
        int tail = count - 1;
        for (; tail > 0; tail--)
        {
            if (!isCurvePointFunc(points[tail])) break;
            controlPoints.Insert(0, GetPos(points, tail));
        }

        int head = 0;
        // head stops before tail so no marker is collected twice.
        for (; head < tail; head++)
        {
            if (!isCurvePointFunc(points[head])) break;
            controlPoints.Add(GetPos(points, head));
        }

        // For [C0, S1, S2, C3, C4], tail gathers C3 and C4 and stops at 2, and head gathers C0 and
        // stops at 1, giving S2, C3, C4, C0, S1. If every marker is a curve point, tail reaches 0,
        // head collects nothing, and marker 0 becomes both outer anchors.
        if (controlPoints.Count >= 2)
        {
            Vector3 loopPrev = GetPos(points, tail);
            Vector3 loopNext = GetPos(points, head);

            controlPoints.Insert(0, loopPrev);
            controlPoints.Add(loopNext);
        }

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
    /// Control points are the marker before the run, the run itself and the marker after it. At
    /// either list end, looped Bezier mode wraps to the opposite end, while spline mode leaves that
    /// side open.
    /// </summary>
    private static List<Vector3> GenerateCurvePositions(List<GameObject> points, ref int i, bool isLooped, bool splineMode, int curveSmoothness, Func<GameObject, bool> isCurvePointFunc)
    {
        List<Vector3> controlPoints = new List<Vector3>();

        if (i > 0) controlPoints.Add(GetPos(points, i - 1));
        else if (isLooped && !splineMode) controlPoints.Add(GetPos(points, points.Count - 1));

        while (i < points.Count && isCurvePointFunc(points[i]))
        {
            controlPoints.Add(GetPos(points, i));
            i++;
        }

        if (i < points.Count)
        {
            controlPoints.Add(GetPos(points, i));
        }
        else if (isLooped && !splineMode)
        {
            controlPoints.Add(GetPos(points, 0));
        }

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
    /// Zeroing z keeps every emitted position in the XY plane.
    /// </summary>
    private static Vector3 GetPos(List<GameObject> points, int index)
    {
        Vector3 pos = points[index].transform.position;
        pos.z = 0;
        return pos;
    }

    /// <summary>
    /// Samples at t = k/(count+1) leave out both ends; with count 2, points land at one and two
    /// thirds of the way.
    /// </summary>
    public static List<Vector3> GenerateInterpolatedPositions(Vector3 start, Vector3 end, int extraPositionsCount)
    {
        List<Vector3> interpolatedPositions = new List<Vector3>();

        for (int i = 1; i <= extraPositionsCount; i++)
        {
            float t = i / (float)(extraPositionsCount + 1);
            Vector3 interpolatedPosition = Vector3.Lerp(start, end, t);
            interpolatedPositions.Add(interpolatedPosition);
        }

        return interpolatedPositions;
    }

    /// <summary>
    /// Evaluates one Bezier curve whose degree is count-1 over all control points, so it passes
    /// through only the first and last and bends toward the inner ones; t spans 0 to 1 inclusive.
    /// </summary>
    public static List<Vector3> GenerateSmoothBezierCurve(List<Vector3> controlPoints, int resolution)
    {
        List<Vector3> curvePoints = new List<Vector3>();
        // Fewer than two control points returns the input list itself rather than a new list.
        if (controlPoints.Count < 2) return controlPoints;

        for (int i = 0; i < resolution; i++)
        {
            float t = i / (float)(resolution - 1);
            Vector3 point = DeCasteljau(controlPoints, t);

            point.z = 0;

            curvePoints.Add(point);
        }

        return curvePoints;
    }

    /// <summary>
    /// Each level replaces the points with lerps of neighbours at t, one fewer each time, until one
    /// point remains; k points cost about k squared over two lerps per sample.
    /// </summary>
    private static Vector3 DeCasteljau(List<Vector3> points, float t)
    {
        if (points.Count == 1)
        {
            return points[0];
        }

        List<Vector3> newPoints = new List<Vector3>();
        for (int i = 0; i < points.Count - 1; i++)
        {
            Vector3 interpolatedPoint = Vector3.Lerp(points[i], points[i + 1], t);
            newPoints.Add(interpolatedPoint);
        }

        return DeCasteljau(newPoints, t);
    }



    /// <summary>
    /// Uniform Catmull-Rom: each segment uses one neighbour on each side, and the first and last
    /// segments reuse the endpoint as the missing neighbour. At t 0 and 1 the formula yields
    /// exactly p1 and p2, so shared joints appear twice; 3 points at 10 samples give 20 positions.
    /// </summary>
    public static List<Vector3> GenerateCatmullRomSpline(List<Vector3> pts, int numPoints)
    {
        List<Vector3> result = new List<Vector3>();

        if (pts.Count < 2) return pts;

        for (int i = 0; i < pts.Count - 1; i++)
        {
            Vector3 p0 = i == 0 ? pts[i] : pts[i - 1];
            Vector3 p1 = pts[i];
            Vector3 p2 = pts[i + 1];
            Vector3 p3 = (i + 2 < pts.Count) ? pts[i + 2] : pts[i + 1]; // Avoid out of bounds

            for (int j = 0; j < numPoints; j++)
            {
                float t = j / (float)(numPoints - 1);
                Vector3 position = 0.5f * (
                    2f * p1 +
                    (-p0 + p2) * t +
                    (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t +
                    (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t
                );

                position.z = 0;

                result.Add(position);
            }
        }

        return result;
    }

    /// <summary>
    /// Closed variant with n segments, including the one from the last point back to the first.
    /// Adding n before the modulo keeps the index nonnegative for i = 0, since the C# remainder
    /// keeps the sign of the dividend.
    /// </summary>
    public static List<Vector3> GenerateCatmullRomLoop(List<Vector3> pts, int samplesPerSegment)
    {
        List<Vector3> result = new List<Vector3>();
        if (pts.Count < 2) return pts;

        int n = pts.Count;

        for (int i = 0; i < n; i++)
        {
            Vector3 p0 = pts[(i - 1 + n) % n];
            Vector3 p1 = pts[i];
            Vector3 p2 = pts[(i + 1) % n];
            Vector3 p3 = pts[(i + 2) % n];

            for (int j = 0; j < samplesPerSegment; j++)
            {
                float t = j / (float)(samplesPerSegment - 1);
                Vector3 position = 0.5f * (
                    2f * p1 +
                    (-p0 + p2) * t +
                    (2f * p0 - 5f * p1 + 4f * p2 - p3) * t * t +
                    (-p0 + 3f * p1 - 3f * p2 + p3) * t * t * t
                );

                position.z = 0;

                result.Add(position);
            }
        }

        return result;
    }


    /// <summary>
    /// In add mode, inactive or empty input leaves the line's current positions untouched. A
    /// straight last marker or a lone marker gives a two-point segment to the cursor. Otherwise the
    /// trailing curve run plus the cursor is curved, and in Bezier mode curveSmoothness is the
    /// total sample count.
    /// </summary>
    public static void GeneratePreviewLine(List<GameObject> points, bool active, GridManager grid, LineRenderer previewLine, bool splineMode, int curveSmoothness, bool isAddMode, Func<GameObject, bool> isCurvePointFunc)
    {
        if (!active || points == null || points.Count == 0)
        {
            if (!isAddMode) previewLine.positionCount = 0;
            return;
        }

        Vector3 lastPos = points[points.Count - 1].transform.position;
        lastPos.z = 0;

        bool lastIsCurvePoint = isCurvePointFunc(points[points.Count - 1]);

        Vector3 cursorPos = grid.cursor.transform.position;
        cursorPos.z = 0;

        if (!lastIsCurvePoint || points.Count == 1)
        {
            previewLine.positionCount = 2;
            previewLine.SetPosition(0, lastPos);
            previewLine.SetPosition(1, cursorPos);
            return;
        }

        List<Vector3> previewControlPoints = CollectConsecutiveCurvePointsFromEnd(points, isCurvePointFunc);

        previewControlPoints.Add(cursorPos);

        List<Vector3> previewPositions = splineMode
            ? GenerateCatmullRomSpline(previewControlPoints, curveSmoothness)
            : GenerateSmoothBezierCurve(previewControlPoints, curveSmoothness);

        previewLine.positionCount = previewPositions.Count;
        previewLine.SetPositions(previewPositions.ToArray());
    }

    /// <summary>
    /// Walks back from the second-to-last marker while markers are curve points; the straight
    /// marker that ends the run is left out, and the last marker is appended whatever its kind. For
    /// [S0, C1, C2] this gives C1, C2.
    /// </summary>
    private static List<Vector3> CollectConsecutiveCurvePointsFromEnd(List<GameObject> points, Func<GameObject, bool> isCurvePointFunc)
    {
        List<Vector3> controlPoints = new List<Vector3>();
        int lastIndex = points.Count - 1;

        for (int i = lastIndex - 1; i >= 0; i--)
        {
            if (!isCurvePointFunc(points[i])) break;
            Vector3 pos = points[i].transform.position;
            pos.z = 0;
            controlPoints.Insert(0, pos);
        }

        Vector3 lastPos = points[lastIndex].transform.position;
        lastPos.z = 0;
        controlPoints.Add(lastPos);

        return controlPoints;
    }
}

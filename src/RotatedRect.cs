/*
 * Models a rectangle in the horizontal plane as four ordered corners plus a center and size, and
 * answers geometric queries on it: point containment, overlap of two corner sets, squared
 * distances from points to its outline, and distances between two rectangles or from one
 * rectangle's front or back edge to another. Update fills the corners either directly or as a
 * shifted copy of another rectangle. UpdateFrontIndex then rotates the corners so the edge crossed
 * by a direction ray starts at index 0. Every edge query treats corners i and (i+1)&3 as an edge,
 * so the corners must run in order around the outline, and 3D vectors map onto it through x and z.
 */
using System;
using UnityEngine;

public class RotatedRect
{
    /// <summary>
    /// Minimum side length accepted by ClosestDistanceToRect, and the offset added to the center
    /// distance in DistanceToRotatedFront so it never divides by zero.
    /// </summary>
    private const float Accuracy = 0.001f;
    /// <summary>
    /// Length multiplier for the ray cast from the center in UpdateFrontIndex; with a unit
    /// direction the ray reaches 1000 units, which is enough to cross an edge of any rectangle
    /// smaller than that.
    /// </summary>
    private const float LineLength = 1000f;

    public Vector2 size;
    /// <summary>
    /// Corner index where the front edge starts; UpdateFrontIndex sets it back to 0 after rotating
    /// the corners to match.
    /// </summary>
    public int frontIndex;
    /// <summary>
    /// Corners in order around the outline; consecutive indices, wrapping from 3 to 0, form the
    /// edges.
    /// </summary>
    public readonly Vector2[] points = new Vector2[4];
    public Vector2 center = Vector2.zero;

    /// <summary>
    /// Copies the first four entries of ps, the center and the size, so ps must hold at least four
    /// points; frontIndex is left as it was.
    /// </summary>
    public void Update(Vector2[] ps, ref Vector2 c, ref Vector2 d)
    {
        this.points[0] = ps[0];
        this.points[1] = ps[1];
        this.points[2] = ps[2];
        this.points[3] = ps[3];

        this.size.x = d.x;
        this.size.y = d.y;

        this.center.x = c.x;
        this.center.y = c.y;
    }

    /// <summary>
    /// Makes this rectangle a copy of rect, including frontIndex, then moves every corner and the
    /// center by (dx, dy); size is unchanged.
    /// </summary>
    public void Update(RotatedRect rect, float dx, float dy)
    {
        this.points[0] = rect.points[0];
        this.points[1] = rect.points[1];
        this.points[2] = rect.points[2];
        this.points[3] = rect.points[3];

        this.size.x = rect.size.x;
        this.size.y = rect.size.y;

        this.center.x = rect.center.x;
        this.center.y = rect.center.y;

        this.frontIndex = rect.frontIndex;

        Shift(dx, dy);
    }

    private void Shift(float dx, float dy)
    {
        this.points[0].x += dx;
        this.points[0].y += dy;
        this.points[1].x += dx;
        this.points[1].y += dy;
        this.points[2].x += dx;
        this.points[2].y += dy;
        this.points[3].x += dx;
        this.points[3].y += dy;

        this.center.x += dx;
        this.center.y += dy;
    }

    /// <summary>
    /// Scratch buffer shared by all instances, holding the old corner order while UpdateFrontIndex
    /// rotates the corners in place.
    /// </summary>
    private static Vector2[] tmpPoints = new Vector2[4];

    /// <summary>
    /// Casts a segment from the center along the x and z of dir and takes the first edge p to p+1
    /// that it crosses as the front. The corner array is then rotated so that edge starts at index
    /// 0. If no edge is crossed, the rotation uses whatever frontIndex held before the call.
    /// </summary>
    public void UpdateFrontIndex(Vector3 dir)
    {
        var dirX = dir.x;
        var dirY = dir.z;
        var cpsx = this.center.x;
        var cpsy = this.center.y;
        var lpersx = cpsx + dirX*LineLength;
        var lpersy = cpsy + dirY*LineLength;
        Vector2 ipoint;
        ipoint.x = ipoint.y = 0;

        var ps = this.points;

        for (var p = 0; p < 4; p++)
        {
            var point = ps[p];
            var pX0 = point.x;
            var pY0 = point.y;

            var p0 = p;
            // The & 3 wraps the index, so edge 3 runs from corner 3 back to corner 0.
            var p1 = (p0 + 1) & 3;
            var pX1 = ps[p1].x;
            var pY1 = ps[p1].y;

            var result = this.LineSegmentIntersection(cpsx, cpsy,
                lpersx, lpersy,
                pX0, pY0, pX1, pY1,
                ref ipoint);

            if (result)
            {
                this.frontIndex = p;

                break;
            }

        }
        Array.Copy(ps, tmpPoints, 4);

        for (var p = 0; p < 4; p ++)
        {
            // Rotation by frontIndex: with frontIndex 2 the new order is old corners 2, 3, 0, 1,
            // which keeps the winding.
            ps[p] = tmpPoints[(frontIndex + p) & 3];
        }
        this.frontIndex = 0;
    }

    /// <summary>
    /// Writes size into the x and z of osize and leaves its y as it was.
    /// </summary>
    public void GetSize(ref Vector3 osize)
    {
        osize.x = this.size.x;
        osize.z = this.size.y;
    }

    /// <summary>
    /// Writes the center into the x and z of ocenter and leaves its y as it was.
    /// </summary>
    public void GetCenter(ref Vector3 ocenter)
    {
        ocenter.x = this.center.x;
        ocenter.z = this.center.y;
    }

    /// <summary>
    /// Tests whether segment p0-p1 meets segment p2-p3 by solving for t along the first and s along
    /// the second; both must lie in [0, 1], ends included. Example: (0,0)-(2,0) against
    /// (1,-1)-(1,1) gives denom 4, s 0.5 and t 0.5, so ipoint is (1,0). ipoint is written only on a
    /// hit.
    /// </summary>
    public bool LineSegmentIntersection(
        float p0X, float p0Y, float p1X, float p1Y,
        float p2X, float p2Y, float p3X, float p3Y,
        ref Vector2 ipoint)
    {
        var s1x = p1X - p0X;
        var s1y = p1Y - p0Y;
        var s2x = p3X - p2X;
        var s2y = p3Y - p2Y;

        // For parallel or collinear segments denom is 0, so s and t become infinite or NaN and the
        // range check below fails, returning false.
        var denom = (-s2x * s1y + s1x * s2y);
        var s = (-s1y * (p0X - p2X) + s1x * (p0Y - p2Y)) / denom;
        var t = (s2x * (p0Y - p2Y) - s2y * (p0X - p2X)) / denom;

        if (s >= 0 && s <= 1 && t >= 0 && t <= 1)
        {
            ipoint.x = p0X + (t * s1x);
            ipoint.y = p0Y + (t * s1y);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Intersects the infinite lines through (x1,y1)-(x2,y2) and (x3,y3)-(x4,y4), so the returned
    /// point can lie outside both segments. Lines whose cross term is below 0.01 in magnitude count
    /// as parallel and leave ipoint unchanged.
    /// </summary>
    public bool IsLinesAreIntersecting(
        float x1, float y1, float x2, float y2,
        float x3, float y3, float x4, float y4,
        ref Vector2 ipoint)
    {
        var x12 = x1 - x2;
        var x34 = x3 - x4;
        var y12 = y1 - y2;
        var y34 = y3 - y4;

        var c = x12 * y34 - y12 * x34;

        if (Mathf.Abs(c) < 0.01f)
        {
            // No intersection
            return false;
        }

        // Determinant form: a and b are the cross products of each line's two points, combined
        // with the direction differences and divided by c.
        var a = x1 * y2 - y1 * x2;
        var b = x3 * y4 - y3 * x4;

        var x = (a * x34 - b * x12) / c;
        var y = (a * y34 - b * y12) / c;

        ipoint.x = x;
        ipoint.y = y;

        return true;
    }

    /// <summary>
    /// Returns the squared distance from point to the segment and, in result, the closest point on
    /// the segment. It projects the point onto the segment and clamps the parameter to [0, 1].
    /// Example: point (3,1) and segment (0,0)-(2,0) give u 6/4 = 1.5, clamped to 1, so result is
    /// (2,0) and the return is 2. A zero-length segment gives lineStart as the closest point.
    /// </summary>
    private static float SqrDistancePointLine(
        ref Vector2 point, ref Vector2 lineStart, ref Vector2 lineEnd, out Vector2 result)
    {
        var dx = lineEnd.x - lineStart.x;
        var dy = lineEnd.y - lineStart.y;

        // Squared segment length, used as the projection divisor.
        float sqrt = dx * dx + dy * dy;

        if (sqrt <= 0)
        {
            result.x = lineStart.x;
            result.y = lineStart.y;

            dx = point.x - lineStart.x;
            dy = point.y - lineEnd.y;
        }
        else
        {
            float u = ((point.x - lineStart.x) * dx + (point.y - lineStart.y) * dy) / sqrt;

            // Clamping keeps the closest point on the segment rather than on the infinite line;
            // point (1,1) with the same segment gives u 0.5, result (1,0) and distance 1.
            if (u < 0)
            {
                u = 0;
            }

            if (u > 1)
            {
                u = 1f;
            }

            float x = lineStart.x + u * dx;
            float y = lineStart.y + u * dy;

            result.x = x;
            result.y = y;

            dx = point.x - x;
            dy = point.y - y;
        }

        return dx * dx + dy * dy;
    }

    /// <summary>
    /// Squared distance from point to the rectangle outline, taken as the minimum over the four
    /// edges. nearestPoint comes from the edge with the smallest distance, and the strict
    /// comparisons keep the earlier edge on a tie. A point inside the rectangle still gets its
    /// distance to the nearest edge, not 0.
    /// </summary>
    public static float SqrDistancePointRect(ref Vector2 point, RotatedRect rect, out Vector2 nearestPoint)
    {
        Vector2 result;
        var d1 = SqrDistancePointLine(ref point, ref rect.points[0], ref rect.points[1], out nearestPoint);
        var min = d1;
        var d2 = SqrDistancePointLine(ref point, ref rect.points[1], ref rect.points[2], out result);

        if (min > d2)
        {
            min = d2;
            nearestPoint.x = result.x;
            nearestPoint.y = result.y;
        }
        var d3 = SqrDistancePointLine(ref point, ref rect.points[2], ref rect.points[3], out result);

        if (min > d3)
        {
            min = d3;
            nearestPoint.x = result.x;
            nearestPoint.y = result.y;
        }
        var d4 = SqrDistancePointLine(ref point, ref rect.points[3], ref rect.points[0], out result);

        if (min > d4)
        {
            nearestPoint.x = result.x;
            nearestPoint.y = result.y;
        }

        // The return value is taken from all four distances rather than from min.
        var a = d1 < d2 ? d1 : d2;
        var b = d3 < d4 ? d3 : d4;

        return a < b ? a : b;
    }

    /// <summary>
    /// Same four-edge minimum as above, without tracking the nearest point.
    /// </summary>
    public static float SqrDistancePointRect(ref Vector2 point, RotatedRect rect)
    {
        Vector2 result;
        var d1 = SqrDistancePointLine(ref point, ref rect.points[0], ref rect.points[1], out result);
        var d2 = SqrDistancePointLine(ref point, ref rect.points[1], ref rect.points[2], out result);
        var d3 = SqrDistancePointLine(ref point, ref rect.points[2], ref rect.points[3], out result);
        var d4 = SqrDistancePointLine(ref point, ref rect.points[3], ref rect.points[0], out result);

        var a = d1 < d2 ? d1 : d2;
        var b = d3 < d4 ? d3 : d4;

        return a < b ? a : b;
    }

    public static float SqrDistancePointRect(Vector3 point, RotatedRect rect)
    {
        Vector2 result;
		// ConvertPos turns the 3D point into a plane point before the same four-edge minimum is
		// taken.
		Vector2 point2 = point.ConvertPos ();
        var d1 = SqrDistancePointLine(ref point2, ref rect.points[0], ref rect.points[1], out result);
        var d2 = SqrDistancePointLine(ref point2, ref rect.points[1], ref rect.points[2], out result);
        var d3 = SqrDistancePointLine(ref point2, ref rect.points[2], ref rect.points[3], out result);
        var d4 = SqrDistancePointLine(ref point2, ref rect.points[3], ref rect.points[0], out result);

        var a = d1 < d2 ? d1 : d2;
        var b = d3 < d4 ? d3 : d4;

        return a < b ? a : b;
    }

    /// <summary>
    /// Finds the first edge, in corner order, crossed by the segment from this center to (x2, y2),
    /// writes its endpoints to p0 and p1, and returns true. p0 and p1 are overwritten for every
    /// edge tried, so after a false return they hold corners 3 and 0.
    /// </summary>
    public bool FindRectLineIntersectionSide(float x2, float y2, ref Vector2 p0, ref Vector2 p1)
    {
        var ownCenter = center;

        var startPX = ownCenter.x;
        var startPY = ownCenter.y;

        var ownCorners = points;

        Vector2 ipoint = Vector2.zero;

        for (var i = 0; i < 4; i++)
        {
            p0 = ownCorners[i];
            var x1 = p0.x;
            var y1 = p0.y;

            int n;

            if (i < 3)
            {
                n = i + 1;
                p1 = ownCorners[n];
            }
            else
            {
                n = 0;
                p1 = ownCorners[n];
            }

            var x3 = p1.x;
            var y3 = p1.y;

            if (LineSegmentIntersection(startPX, startPY, x2, y2, x1, y1, x3, y3, ref ipoint))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Distance between this rectangle and b, measured between their facing edges. For each
    /// rectangle it finds the edge crossed by the segment toward the other's center. The result is
    /// the distance from the nearer of b's edge endpoints to this rectangle's edge segment. Any
    /// side at or below Accuracy makes the method return float.MaxValue.
    /// </summary>
    public float ClosestDistanceToRect(RotatedRect b)
    {
        var bCenter = b.center;
        var bSize = b.size;

        if (this.size.x <= Accuracy ||
            this.size.y <= Accuracy ||
            bSize.x <= Accuracy ||
            bSize.y <= Accuracy)
        {
            return float.MaxValue;
        }

        Vector2 p0 = Vector2.zero, p1 = Vector2.zero;

        // When no edge is found, only an error is logged; the computation continues with the p0
        // and p1 left by the search.
        if (!this.FindRectLineIntersectionSide(bCenter.x, bCenter.y, ref p0, ref p1))
        {
            Debug.LogError("No intersection for deault rect " + this.center);
        }

        Vector2 np0 = Vector2.zero, np1 = Vector2.zero;
        if (!b.FindRectLineIntersectionSide(this.center.x, this.center.y, ref np0, ref np1))
        {
            Debug.LogError("No intersection for b rect " + b.center);
        }

        Vector2 p;

        // Only b's edge endpoints are measured against this edge; this edge's endpoints are not
        // measured against b's edge.
        var sqd1 = SqrDistancePointLine(ref np0, ref p0, ref p1, out p);
        var sqd2 = SqrDistancePointLine(ref np1, ref p0, ref p1, out p);

        var m = sqd1 < sqd2 ? sqd1 : sqd2;

        var d = Mathf.Sqrt(m);

        return d;
    }

    /// <summary>
    /// Distance from a's front edge, or from its back edge when isBehind, to rectangle b. The
    /// result is the smallest of the edge endpoints' distances to b's outline and b's four corners'
    /// distances to that edge, and the out points hold the pair that gave it. With frontIndex 0 the
    /// front edge is corners 0-1 and the back edge is corners 2-3.
    /// </summary>
    public static float DistanceToFront(
        RotatedRect a, RotatedRect b,
        bool isBehind,
        out Vector2 aNearestPoint, out Vector2 bNearestPoint)
    {
        var aBPi = isBehind ? (a.frontIndex + 2) & 3 : a.frontIndex;
        var aBPj = isBehind ? (a.frontIndex + 3) & 3 : (a.frontIndex + 1) & 3;

        Vector2 np;
        Vector2 nnp;
        var sqdi = SqrDistancePointRect(ref a.points[aBPi], b, out np);
        var sqdj = SqrDistancePointRect(ref a.points[aBPj], b, out nnp);

        // Starts from the edge endpoint nearer to b; on a tie the first endpoint wins.
        aNearestPoint = a.points[aBPi];
        bNearestPoint = np;

        var min = sqdi;
        if (sqdi > sqdj)
        {
            aNearestPoint = a.points[aBPj];
            bNearestPoint = nnp;
            min = sqdj;
        }

        Vector2 p;
        Vector2 pp;
        Vector2 ppp;
        Vector2 pppp;

        var sqd1 = SqrDistancePointLine(ref b.points[0], ref a.points[aBPi], ref a.points[aBPj], out p);
        var sqd2 = SqrDistancePointLine(ref b.points[1], ref a.points[aBPi], ref a.points[aBPj], out pp);
        var sqd3 = SqrDistancePointLine(ref b.points[2], ref a.points[aBPi], ref a.points[aBPj], out ppp);
        var sqd4 = SqrDistancePointLine(ref b.points[3], ref a.points[aBPi], ref a.points[aBPj], out pppp);

        var curP = b.points[0];
        var curP2 = b.points[2];

        var cp = p;
        var cp2 = ppp;

        var csqd = sqd1;
        var csqd2 = sqd3;

        // b's corners are compared in pairs 0/1 and 2/3, then the two winners are compared, with
        // the earlier one kept on ties.
        if (sqd1 > sqd2)
        {
            curP = b.points[1];
            cp = pp;
            csqd = sqd2;
        }

        if (sqd3 > sqd4)
        {
            curP2 = b.points[3];
            cp2 = pppp;
            csqd2 = sqd4;
        }

        var cBP = curP;
        var cNP = cp;

        var nsqd = csqd;
        if (csqd > csqd2)
        {
            cBP = curP2;
            cNP = cp2;
            nsqd = csqd2;
        }

        var m = min;
        // When a corner of b is nearer, aNearestPoint receives that corner of b and bNearestPoint
        // receives the point on a's edge.
        if (min > nsqd)
        {
            aNearestPoint = cBP;
            bNearestPoint = cNP;
            m = nsqd;
        }

        var d = Mathf.Sqrt(m);
        return d;
    }

    /// <summary>
    /// Treats a rectangle of the given size at center as turned to face b's center, and measures
    /// from its facing edge to b. The edge midpoint lies size.y / 2 ahead along the unit direction
    /// toward b, and its endpoints lie size.x / 2 to either side. Example: center (0,0), b at
    /// (10,0) and size (2,4) give endpoints near (2,1) and (2,-1). The result is the square root of
    /// the smallest of the endpoints' distances to b's outline and b's corners' distances to that
    /// edge.
    /// </summary>
    public static float DistanceToRotatedFront(Vector2 center, Vector2 size, RotatedRect b)
    {
        var dx = b.center.x - center.x;
        var dy = b.center.y - center.y;

        // Reciprocal of the distance plus Accuracy; when the centers coincide, the direction
        // becomes zero and both endpoints sit at center, with no division by zero.
        var sqd = (1.0f / (Mathf.Sqrt(dx * dx + dy * dy) + Accuracy));

        dx *= sqd;
        dy *= sqd;

        Vector2 myFrontNearestPoint;
        myFrontNearestPoint.x = center.x + dx * size.y * 0.5f - dy * size.x * 0.5f;
        myFrontNearestPoint.y = center.y + dy * size.y * 0.5f + dx * size.x * 0.5f;

        Vector2 myBackNearestPoint;
        myBackNearestPoint.x = center.x + dx * size.y * 0.5f + dy * size.x * 0.5f;
        myBackNearestPoint.y = center.y + dy * size.y * 0.5f - dx * size.x * 0.5f;

        var sqdf = SqrDistancePointRect(ref myFrontNearestPoint, b);
        var sqef = SqrDistancePointRect(ref myBackNearestPoint, b);

        var minMyd = sqdf < sqef ? sqdf : sqef;

        Vector2 fd;
        fd.x = fd.y = 0;

        var sqde1 = SqrDistancePointLine(ref b.points[0], ref myFrontNearestPoint, ref myBackNearestPoint, out fd);
        var sqde2 = SqrDistancePointLine(ref b.points[1], ref myFrontNearestPoint, ref myBackNearestPoint, out fd);
        var sqde3 = SqrDistancePointLine(ref b.points[2], ref myFrontNearestPoint, ref myBackNearestPoint, out fd);
        var sqde4 = SqrDistancePointLine(ref b.points[3], ref myFrontNearestPoint, ref myBackNearestPoint, out fd);

        var minBTo = sqde1 < sqde2 ? sqde1 : sqde2;
        var minBToB = sqde3 < sqde4 ? sqde3 : sqde4;

        var mind = minBTo < minBToB ? minBTo : minBToB;

        var d = Mathf.Sqrt(minMyd < mind ? minMyd : mind);
        return d;
    }

    /// <summary>
    /// Separating-axis test for two four-point convex outlines. Each edge normal of a, then of b,
    /// is used as an axis, and both outlines are projected onto it. Any gap between the projected
    /// ranges proves they do not overlap, while ranges that only touch count as intersecting. Only
    /// the first four points of each array are read.
    /// </summary>
    public static bool IsIntersecting(Vector2[] a, Vector2[] b)
    {
        for (var i = 0; i < 2; i++)
        {
            var polygon = b;
            if (i == 0)
            {
                polygon = a;
            }

            for (var i1 = 0; i1 < 4; i1++)
            {
                var i2 = (i1 + 1) & 3;
                var p1 = polygon[i1];
                var p2 = polygon[i2];

                Vector2 normal;
                // (dy, -dx) is perpendicular to the edge; it need not be unit length because only
                // the order of the projections is compared.
                normal.x = p2.y - p1.y;
                normal.y = p1.x - p2.x;

                var d = normal.x * a[0].x + normal.y * a[0].y;
                var minA = d;
                var maxA = d;

                for (var j = 1; j < 4; j++)
                {
                    var aj = a[j];
                    var d1 = normal.x * aj.x + normal.y * aj.y;

                    if (d1 < minA)
                    {
                        minA = d1;
                    }
                    if (d1 > maxA)
                    {
                        maxA = d1;
                    }
                }

                var currentB = normal.x * b[0].x + normal.y * b[0].y;
                var minB = currentB;
                var maxB = currentB;

                for (var j = 0; j < 4; j++)
                {
                    var bj = b[j];
                    var bj1 = normal.x * bj.x + normal.y * bj.y;

                    if (bj1 < minB)
                    {
                        minB = bj1;
                    }
                    if (bj1 > maxB)
                    {
                        maxB = bj1;
                    }
                }

                if (maxA < minB || maxB < minA)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Tests which side of each edge the point lies on, using the sign of the edge-to-point cross
    /// product for all four edges. The point is inside when all four signs agree, so either winding
    /// order works. A size whose x*y is zero or negative returns false before any corner is read. A
    /// point exactly on an edge makes that edge's test false.
    /// </summary>
    public bool IsInside(Vector2 pt)
    {
        if (this.size.x * this.size.y <= 0)
        {
            return false;
        }

        var b0 =
            (pt.x - this.points[1].x) * (this.points[0].y - this.points[1].y)
            - (this.points[0].x - this.points[1].x) * (pt.y - this.points[1].y) < 0;
        var b1 =
            (pt.x - this.points[2].x) * (this.points[1].y - this.points[2].y)
            - (this.points[1].x - this.points[2].x) * (pt.y - this.points[2].y) < 0;
        var b2 =
            (pt.x - this.points[3].x) * (this.points[2].y - this.points[3].y)
            - (this.points[2].x - this.points[3].x) * (pt.y - this.points[3].y) < 0;
        var b3 =
            (pt.x - this.points[0].x) * (this.points[3].y - this.points[0].y)
            - (this.points[3].x - this.points[0].x) * (pt.y - this.points[0].y) < 0;

        return b1 == b2 && b2 == b3 && b0 == b1;
    }

    public override string ToString()
    {
        // Prints the center and size with one decimal each.
        return "RR( " + "C(" + this.center.x.ToString("F1") + ", " + this.center.y.ToString("F1") + "), " + "S(" +
               this.size.x.ToString("F1") + ", " + this.size.y.ToString("F1") + ")" + ")";
    }
}

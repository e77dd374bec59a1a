/*
 * Classifies points against directed 2D lines and tests whether points lie inside polygons,
 * triangles and four-sided shapes. ClassifyPoint is the core: it takes the 2D cross product of the
 * line direction and the point offset, and the polygon tests call it once per edge. A point is
 * inside only if it is strictly right of every edge (CW) or strictly left of every edge (CCW), so
 * these are convex-polygon tests. The Vector3 variants drop y and work in the XZ plane. The
 * triangle tests instead compare sums of areas.
 */
using UnityEngine;

public class GHelpers
{
    public enum EDirection
    {
        CCW,
        CW
    }

    public enum ESide
    {
        SideLeft,
        SideRight,
        SideBeyond,
        SideBehind,
        SideBetween,
        SideOrigin,
        SideDestination
    }

    public enum PointInPoly
    {
        ErrorPolyNotClosed,
        ErrorPolyTooSmall,
        PointInside,
        PointOutside
    }

    /// <summary>
    /// Directed segment from Origin to Destination, used as one edge by the Edge2D[] overload of
    /// IsPointInPoly.
    /// </summary>
    public class Edge2D
    {
        private Vector2 m_Destination;
        private Vector2 m_Origin;

        public Edge2D(Vector2 vOrigin, Vector2 vDestination)
        {
            m_Origin = vOrigin;
            m_Destination = vDestination;
        }

        /// <summary>
        /// Builds an edge that starts at the world origin, so it acts as a bare direction vector.
        /// </summary>
        public Edge2D(Vector2 vDestination)
        {
            m_Origin = Vector2.zero;
            m_Destination = vDestination;
        }

        public Vector2 Origin()
        {
            return m_Origin;
        }

        public Vector2 Destination()
        {
            return m_Destination;
        }
    }

    /// <summary>
    /// Private so the class cannot be created; every helper is static.
    /// </summary>
    private GHelpers()
    {
    }

    #region ----===== Classify Point to Line =====----

    private static ESide ClassifyPoint(Vector2 vPoint, Edge2D edge)
    {
        return ClassifyPoint(vPoint, edge.Origin(), edge.Destination());
    }

    private static ESide ClassifyPoint(Vector2 vPoint, Vector2 vVector)
    {
        return ClassifyPoint(vPoint, Vector2.zero, vVector);
    }

    /// <summary>
    /// Projects all three points onto the XZ plane (x stays x, z becomes y) and ignores height.
    /// </summary>
    public static ESide ClassifyPointV3(Vector3 vPoint, Vector3 vVectorStart, Vector3 vVectorEnd)
    {
        var p = new Vector2();
        var s = new Vector2();
        var e = new Vector2();

        p.Set(vPoint.x, vPoint.z);
        s.Set(vVectorStart.x, vVectorStart.z);
        e.Set(vVectorEnd.x, vVectorEnd.z);

        return ClassifyPoint(p, s, e);
    }

    /// <summary>
    /// Result is read relative to the travel from vLineStart toward vLineEnd. Example for the line
    /// (0,0)-&gt;(1,0): point (0,1) gives Left, (2,0) gives Beyond, (-1,0) gives Behind, and
    /// (0.5,0) gives Between.
    /// </summary>
    public static ESide ClassifyPoint(Vector2 vPoint, Vector2 vLineStart, Vector2 vLineEnd)
    {
        var p = vPoint;
        var e = vLineEnd - vLineStart;
        var e2 = p - vLineStart;
        // Cross product of the direction and the offset; positive means counter-clockwise from the
        // line. Only an exact 0 reaches the collinear cases below, with no tolerance.
        var a = e.x * e2.y - e2.x * e.y;

        if (a > 0.0) //left
        {
            return ESide.SideLeft;
        }
        if (a < 0.0) //right
        {
            return ESide.SideRight;
        }
        // Collinear, but a component has the opposite sign to the direction, so the point lies
        // before vLineStart.
        if (e.x * e2.x < 0.0 || e.y * e2.y < 0.0) //behind
        {
            return ESide.SideBehind;
        }
        // Collinear and in front of the start, but farther away than the line's length, so it lies
        // past vLineEnd.
        if (e.magnitude < e2.magnitude) //beyond
        {
            return ESide.SideBeyond;
        }
        // These equality checks come after Behind and Beyond, so only points on the segment itself
        // can match Origin, Destination or Between.
        if (vLineStart == p) //origin
        {
            return ESide.SideOrigin;
        }
        if (vLineEnd == p) //dest
        {
            return ESide.SideDestination;
        }

        return ESide.SideBetween; //between
    }

    #endregion

    #region Poly Point Checks

    /// <summary>
    /// Edges are expected in order around the polygon. A point exactly on an edge is neither Left
    /// nor Right, so boundary points count as outside.
    /// </summary>
    public static PointInPoly IsPointInPoly(Vector2 vPoint, Edge2D[] edges, EDirection dir)
    {
        if (edges.Length <= 2)
        {
            return PointInPoly.ErrorPolyTooSmall;
        }
        // Only checks that the first origin meets the last destination; it does not check that
        // each edge joins the next.
        if (edges[0].Origin() != edges[edges.Length - 1].Destination())
        {
            return PointInPoly.ErrorPolyNotClosed;
        }

        if (dir == EDirection.CW)
        {
            for (var i = 0; i < edges.Length; i++)
            {
                if (ClassifyPoint(vPoint, edges[i]) != ESide.SideRight)
                {
                    return PointInPoly.PointOutside; //outside the poly
                }
            }
        }
        else
        {
            for (var i = 0; i < edges.Length; i++)
            {
                if (ClassifyPoint(vPoint, edges[i]) != ESide.SideLeft)
                {
                    return PointInPoly.PointOutside; //outside the poly
                }
            }
        }
        return PointInPoly.PointInside; //inside the poly
    }

    /// <summary>
    /// vEdges is a vertex list whose first and last entries are equal. With n entries the loop
    /// covers the n-1 edges between consecutive vertices.
    /// </summary>
    public static PointInPoly IsPointInPoly(Vector2 vPoint, Vector2[] vEdges, EDirection dir)
    {
        if (vEdges.Length <= 2)
        {
            return PointInPoly.ErrorPolyTooSmall;
        }
        // Closure means the first vertex is repeated at the end, for example a triangle stored as
        // 4 points.
        if (vEdges[0] != vEdges[vEdges.Length - 1])
        {
            return PointInPoly.ErrorPolyNotClosed;
        }

        if (dir == EDirection.CW)
        {
            for (var i = 0; i < vEdges.Length - 1; i++)
            {
                if (ClassifyPoint(vPoint, vEdges[i], vEdges[i + 1]) != ESide.SideRight)
                {
                    return PointInPoly.PointOutside; //outside the poly
                }
            }
            // Edge from the second-to-last vertex back to vEdges[0], which equals the last vertex,
            // so this is the last edge again.
            if (ClassifyPoint(vPoint, vEdges[vEdges.Length - 2], vEdges[0]) != ESide.SideRight)
            {
                return PointInPoly.PointOutside; //outside the poly
            }
        }
        else
        {
            for (var i = 0; i < vEdges.Length - 1; i++)
            {
                if (ClassifyPoint(vPoint, vEdges[i], vEdges[i + 1]) != ESide.SideLeft)
                {
                    return PointInPoly.PointOutside; //outside the poly
                }
            }
            if (ClassifyPoint(vPoint, vEdges[vEdges.Length - 2], vEdges[0]) != ESide.SideLeft)
            {
                return PointInPoly.PointOutside; //outside the poly
            }
        }
        return PointInPoly.PointInside; //inside the poly
    }

    /// <summary>
    /// Unlike the Vector2 version, the vertex list is open and has no closure check. The
    /// wrap-around edge is added after the loop, and y is ignored.
    /// </summary>
    public static PointInPoly IsPointInPolyNY(Vector3 vPoint, Vector3[] vEdges, EDirection dir)
    {
        if (vEdges.Length <= 2)
        {
            return PointInPoly.ErrorPolyTooSmall;
        }
        if (dir == EDirection.CW)
        {
            for (var i = 0; i < vEdges.Length - 1; i++)
            {
                if (ClassifyPointV3(vPoint, vEdges[i], vEdges[i + 1]) != ESide.SideRight)
                {
                    return PointInPoly.PointOutside; //outside the poly
                }
            }
            if (ClassifyPointV3(vPoint, vEdges[vEdges.Length - 1], vEdges[0]) != ESide.SideRight)
            {
                return PointInPoly.PointOutside; //outside the poly
            }
        }
        else
        {
            for (var i = 0; i < vEdges.Length - 1; i++)
            {
                if (ClassifyPointV3(vPoint, vEdges[i], vEdges[i + 1]) != ESide.SideLeft)
                {
                    return PointInPoly.PointOutside; //outside the poly
                }
            }
            if (ClassifyPointV3(vPoint, vEdges[vEdges.Length - 1], vEdges[0]) != ESide.SideLeft)
            {
                return PointInPoly.PointOutside; //outside the poly
            }
        }
        return PointInPoly.PointInside; //inside the poly
    }

    #endregion
    #region Triangle Checks

    /// <summary>
    /// Returns twice the triangle's area as the absolute 2D cross product, with no halving.
    /// Example: (0,0),(1,0),(0,1) gives 1.
    /// </summary>
    public static float TriangleArea(Vector2 p1, Vector2 p2, Vector2 p3)
    {
        return Mathf.Abs((p1.x - p3.x) * (p2.y - p3.y) + (p2.x - p3.x) * (p3.y - p1.y));
    }

    public static bool InTriangle(Vector2 point, Vector2 p1, Vector2 p2, Vector2 p3)
    {
        // A point inside the triangle splits it into three smaller triangles whose doubled areas
        // add up to the whole. Outside points make the sum larger. The 0.1 tolerance is absolute,
        // so it admits more points on small triangles, and edge points count as inside.
        return System.Math.Abs(TriangleArea(p1, p2, p3) - (TriangleArea(p1, p2, point) + TriangleArea(p1, point, p3) + TriangleArea(p2, point, p3))) < 0.1f;
    }

    /// <summary>
    /// Splits the quad along the diagonal p1-p3, which fits vertices given in order around a convex
    /// quad.
    /// </summary>
    public static bool InTetragon(Vector2 point, Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
    {
        return InTriangle(point, p1, p2, p3) || InTriangle(point, p1, p3, p4);
    }

    #endregion
}

/*
 * Math utilities: cached rotation tables with precomputed sine and cosine, value swapping,
 * snapping a range to a step grid, and intersections of segments and infinite lines. The tables
 * are built on first access and returned as the shared arrays, so writing into them changes them
 * for every caller.
 */
using UnityEngine;

public static class MathHelper
{
	public struct RotationTransform
	{
		public float cos;
		public float sin;
		public float angle;
	}

    private static RotationTransform[] _rotations;
    private static RotationTransform[] _detailedRotations;

    public static RotationTransform[] Rotations
    {
        get
        {
            // Eight entries in the order 0, -45, 45, -90, 90, -135, 135, 180. They move outward
            // from 0, alternating sides, so callers scanning in order try small turns first.
            return _rotations ?? (_rotations = new[]
			{
				new RotationTransform{ angle = 0f, cos = Mathf.Cos(0), sin = Mathf.Sin(0) },
				new RotationTransform{ angle = -45f, cos = Mathf.Cos(-45f * Mathf.Deg2Rad), sin = Mathf.Sin(-45f * Mathf.Deg2Rad) },
				new RotationTransform{ angle = 45f, cos = Mathf.Cos(45f * Mathf.Deg2Rad), sin = Mathf.Sin(45f * Mathf.Deg2Rad) },
				new RotationTransform{ angle = -90f, cos = Mathf.Cos(-90f * Mathf.Deg2Rad), sin = Mathf.Sin(-90f * Mathf.Deg2Rad) },
				new RotationTransform{ angle = 90f, cos = Mathf.Cos(90f * Mathf.Deg2Rad), sin = Mathf.Sin(90f * Mathf.Deg2Rad) },
				new RotationTransform{ angle = -135f, cos = Mathf.Cos(-135f * Mathf.Deg2Rad), sin = Mathf.Sin(-135f * Mathf.Deg2Rad) },
				new RotationTransform{ angle = 135f, cos = Mathf.Cos(135f * Mathf.Deg2Rad), sin = Mathf.Sin(135f * Mathf.Deg2Rad) },
				new RotationTransform{ angle = 180f, cos = Mathf.Cos(180f * Mathf.Deg2Rad), sin = Mathf.Sin(180f * Mathf.Deg2Rad) }
			});
        }
    }

    public static RotationTransform[] DetailedRotations
    {
        get
        {
            if (_detailedRotations == null)
            {
                // Sixteen steps of 22.5 degrees, from 0 up to 337.5.
                _detailedRotations = new RotationTransform[16];
                for (int i = 0; i < 16; i++)
                {
                    float angle = i * 360f / 16f;
                    _detailedRotations[i] = new RotationTransform 
					{ 
						angle = angle, 
						cos = Mathf.Cos(angle * Mathf.Deg2Rad), 
						sin = Mathf.Sin(angle * Mathf.Deg2Rad) 
					};
                }
            }
            return _detailedRotations;
        }
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        T t = a;
        a = b;
        b = t;
    }

    /// <summary>
    /// min rounds down and max rounds up to multiples of step measured from minLimit, then both are
    /// clamped. Example: min 3.7, max 8.2, limits 0..10, step 2 gives min 2, max 10.
    /// </summary>
    public static void SnapMinMax(ref float minValue, ref float maxValue, float minLimit, float maxLimit, float step)
    {
        // The int cast truncates toward zero, which rounds up below minLimit, but the clamp then
        // pulls the value back to minLimit.
        minValue = (int)((minValue - minLimit) / step) * step + minLimit;
        minValue = Mathf.Clamp(minValue, minLimit, maxLimit);
        maxValue = Mathf.CeilToInt((maxValue - minLimit) / step) * step + minLimit;
        maxValue = Mathf.Clamp(maxValue, minLimit, maxLimit);
    }

    /// <summary>
    /// Solves p + t*r = q + f*s. Both t and f must lie in [0,1], so touching endpoints count.
    /// Example: (0,0)-(2,0) against (1,-1)-(1,1) gives rxs=4, u=2, t=0.5, intersection (1,0).
    /// </summary>
    public static bool LineSegementsIntersect(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2, out Vector2 intersection)
    {
        intersection = new Vector2();

        var r = p2 - p;
        var s = q2 - q;
        var rxs = r.x*s.y - r.y*s.x;
        var qpxr = (q.x - p.x)*r.y - (q.y - p.y)*r.x;

        // A zero cross product means parallel or collinear segments. Both return false, because
        // float.Epsilon leaves practically no tolerance.
        if (Mathf.Abs(rxs) < float.Epsilon)
            return false;

        var u = (q.x - p.x)*s.y - (q.y - p.y)*s.x;
        var t = u/rxs;
        var f = qpxr/rxs;

        if ((0 <= t && t <= 1) && (0 <= f && f <= 1))
        {
            intersection = (p + t*r);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same solve as above but for infinite lines through the two point pairs, with no range check
    /// on t.
    /// </summary>
    public static bool LineIntersection(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2, out Vector2 intersection)
    {
        intersection = new Vector2();

        var r = p2 - p;
        var s = q2 - q;
        var rxs = r.x * s.y - r.y * s.x;

        if (Mathf.Abs(rxs) < float.Epsilon)
            return false;
        
        var u = (q.x - p.x) * s.y - (q.y - p.y) * s.x;
        var t = u / rxs;

        intersection = (p + t * r);
        return true;
    }
}

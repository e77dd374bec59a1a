/*
 * Represents a line by the normal coefficients a and b only, with no offset, so it captures
 * direction but not position. It supports parallel and angle tests.
 */
using UnityEngine;

public struct Line2D
{
    private float a;
    private float b;

    public static Line2D TwoPoints(Vector2 p1, Vector2 p2)
    {
        // Direction (dx,dy) becomes the normal (dy,-dx). Example: (0,0)->(1,0) gives a=0, b=-1.
        return new Line2D {a = p2.y - p1.y, b = p1.x - p2.x};
    }

    public static bool IsParallel(Line2D l1, Line2D l2)
    {
        return Mathf.Approximately(l1.a * l2.b, l2.a * l1.b);
    }

    public static float Angle(Line2D l1, Line2D l2)
    {
        // Atan of the tangent of the angle between the normals. A zero denominator gives an
        // infinite float, which Atan turns into 90. Negative results are shifted by 180, so the
        // result lies in [0,180).
        var result = Mathf.Atan((l1.a* l2.b - l2.a * l1.b) / (l1.a * l2.a + l1.b * l2.b))*Mathf.Rad2Deg;
        if (result < 0) result += 180;
        return result;
    }

    public static float Angle(Line2D l1, Vector2 v)
    {
        return Angle(l1, TwoPoints(Vector2.zero, v));
    }
}

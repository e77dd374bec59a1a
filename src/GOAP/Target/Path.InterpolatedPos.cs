using UnityEngine;

namespace GOAP.Target
{
    public partial class Path {
        /// <summary>
        /// Moves deltaDist on from the distance already passed. Past the last point it returns that
        /// point, leaves the unspent distance in deltaDist and turns dir to the end direction;
        /// otherwise deltaDist becomes 0 and dir follows the current segment.
        /// </summary>
        private Vector2 InterpolatedPos(ref float deltaDist, ref Vector3 dir) {
            float dist = passedDist + deltaDist;
            int last = points.Count - 1;
            if (dist >= targetDist) {
                deltaDist = dist - targetDist;
                dir = endPointDirection;
                return points[last];
            }

            int i = 1;
            while (distances[i] < dist)
                i++;

            Vector2 a = points[i - 1];
            Vector2 b = points[i];
            float segment = distances[i] - distances[i - 1];
            dir = (b - a).ConvertPos().normalized;
            deltaDist = 0;
            return segment > 0 ? Vector2.Lerp(a, b, (dist - distances[i - 1]) / segment) : b;
        }
    }
}

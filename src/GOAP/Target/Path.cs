/*
 * Pooled movement target over a caller-supplied list of XZ points, with running distances
 * precomputed so walked distance can be reported. Create keeps a reference to the list, computes
 * the running lengths, and sets StartDirection from the first point to the last. Advance moves
 * along the points and updates passedDist, from which Distance is the remaining length.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GOAP.Target
{
    public partial class Path : ObjectsPool<Path>, ITarget {
        private List<Vector2> points;
        private List<float> distances;
        private float targetDist;
        private Vector3 endPointDirection;
        private float passedDist;
        
        public static Path Create(List<Vector2> p, Vector3 dir) {
            Path path = Allocate();
            path.SetupNewPoints(p, dir);
            // The list must hold at least one point; the direction spans first to last, ignoring
            // intermediate turns.
            path.StartDirection = (p[p.Count - 1] - p[0]).ConvertPos().normalized;
            return path;
        }

        public EFormation ForcedFormation => EFormation.Default;
        public float Distance => targetDist - passedDist;
        public float StartDistance => targetDist;
        public Vector3 StartDirection { get; private set; }

        private void SetupNewPoints(List<Vector2> p, Vector3 dir) {
            passedDist = 0;
            endPointDirection = dir;
            points = p;
            int count = points.Count;
            targetDist = 0;
            // The distances list is reused across pooled uses. Example: points (0,0), (3,4),
            // (3,10) give distances 0, 5, 11 and targetDist 11.
            if (distances == null) {
                distances = new List<float>(count);
            } else {
                distances.Clear();
            }
            distances.Add(0);
            for (int i = 1; i < count; i++) {
                targetDist += Vector2.Distance(points[i - 1], points[i]);
                distances.Add(targetDist);
            }
            if(distances.Count != points.Count)
                Debug.LogError(distances.Count + " != " + points.Count);
        }
        
        public Vector2 Advance(ref float deltaDist, ref Vector3 dir) {
            if(distances.Count != points.Count)
                Debug.LogError(distances.Count + " != " + points.Count);
            float dist = deltaDist;
            Vector2 newPos = InterpolatedPos(ref deltaDist, ref dir);
            // Leftover distance means the end was reached, so passedDist jumps to the total length
            // and Distance becomes 0.
            if (deltaDist > 0)
                passedDist = distances[distances.Count - 1];
            else
                passedDist += dist;
            if(distances.Count != points.Count)
                Debug.LogError(distances.Count + " != " + points.Count);
            return newPos;
        }
    }
}

/*
 * Turns a unit in place instead of moving it. Advance returns the unit's own ground position and
 * only sets dir, either toward another unit or to a fixed direction given at creation. It never
 * reduces deltaDist and reports zero distances, so any step passed in stays unused.
 */
using UnityEngine;

namespace GOAP.Target
{
    public class UnitDirection : ObjectsPool<UnitDirection>, ITarget
    {
        public static UnitDirection Create(UnitModel u, UnitModel t)
        {
            var unit = ObjectsPool<UnitDirection>.Allocate();
            unit.unit = u;
            unit.target = t;
            return unit;
        }

        public static UnitDirection Create(UnitModel u, Vector3 targetDir)
        {
            var unit = ObjectsPool<UnitDirection>.Allocate();
            unit.unit = u;
            unit.target = null;
            unit.targetDir = targetDir;
            return unit;
        }

        private UnitModel unit;
        private UnitModel target;
        private Vector3 targetDir;
        
        public Vector2 Advance(ref float deltaDist, ref Vector3 dir)
        {
            var pos = unit.Position;
            pos.y = 0;
            if (target != null) {
                var target = this.target.Position;
                target.y = 0;
                // Both heights are zeroed so the facing stays flat; when the points coincide the
                // unit keeps its current facing instead of normalizing a zero vector.
                dir = target == pos ? unit.dir : (target - pos).normalized;
            } else {
                dir = targetDir;
            }
            return new Vector2(pos.x, pos.z);
		}

        public float Distance
        {
            get { return 0; }
        }

        public float StartDistance
        {
            get { return 0; }
        }

        public EFormation ForcedFormation
        {
            get { return EFormation.Default; }
        }

        public Vector3 StartDirection
        {
            get { return Vector3.zero; }
        }

        /// <summary>
        /// Drops the unit references before the instance goes back to the pool.
        /// </summary>
        public override void Release()
        {
            unit = null;
            target = null;
            base.Release();
        }
    }
}

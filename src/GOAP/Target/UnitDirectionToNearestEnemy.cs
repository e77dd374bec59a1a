/*
 * Turns a unit in place toward the nearest enemy, picked on the first Advance and then kept. The
 * returned position is always the unit's own, so deltaDist is left untouched.
 */
using System;
using UnityEngine;

namespace GOAP.Target
{
    public class UnitDirectionToNearestEnemy : ObjectsPool<UnitDirectionToNearestEnemy>, ITarget
    {
        public static UnitDirectionToNearestEnemy Create(UnitModel u)
        {
            var unit = ObjectsPool<UnitDirectionToNearestEnemy>.Allocate();
            unit.unit = u;
            unit.target = null;
            return unit;
        }

        private UnitModel target;
        
        private UnitModel unit;

        private float startDistance;

        public Vector2 Advance(ref float deltaDist, ref Vector3 dir)
        {
            if (target == null) {
                var enemy = MonoBehaviourSingleton<UnitManager>.instance.AnyNearestEnemy(unit, true);
                // With no enemy the unit targets itself, so dir stays unit.dir and Distance is
                // zero; the choice is never redone.
                target = enemy ?? unit;
                // Recorded only at the moment of picking; Distance is a full 3D distance, height
                // included.
                startDistance = Distance;
            }
            var pos = unit.Position;
            var targetPos = target.Position;
            if (targetPos == pos) {
                dir = unit.dir;
            } else {
                // The height difference is removed before normalizing so the facing stays level.
                dir = targetPos - pos;
                dir.y = 0;
                dir.Normalize();
            }
            return new Vector2(pos.x, pos.z);
		}

        public float Distance
        {
            get {
                if (target == null) {
                    return 0f;
                }
                return Vector3.Distance(unit.Position, target.Position);
            }
        }

        public float StartDistance
        {
            get { return startDistance; }
        }

        public EFormation ForcedFormation
        {
            get { return EFormation.Default; }
        }
        
        public Vector3 StartDirection
        {
            get { return Vector3.zero; }
        }
    }
}

/*
 * Fires on the train's current target only when that target is not flagged Surrendered, is not a
 * Supply unit and lies in the ranged attack area, and the train is Reloaded; otherwise NextAction
 * returns null, so no move is ever produced.
 */
using UnityEngine;
using GOAP.Action;

namespace GOAP.Precondition
{
    /// <summary>
    /// Trains only fire, never move. Retreating targets and supply units are skipped.
    /// </summary>
    public class TrainIdle : ObjectsPool<TrainIdle>, IPrecondition
    {
        TrainModel unit;

        public TrainIdle()
        {
        }

        public static TrainIdle Create(TrainModel u)
        {
            var p = ObjectsPool<TrainIdle>.Allocate();
            p.unit = u;
            return p;
        }

        public IAction NextAction
        {
            get
            {
                // Target is refreshed every tick before it is read.
                unit.UpdateTarget();
                var target = unit.Target;
                if (target != null
                    && !target.flags[(int) EUnitState.Surrendered]
                    && target.kind != EUnitKind.Supply)
                {
                    bool inRange = unit.InArea(target, ERange.InRangeAttackArea);
                    if (inRange && unit.flags[(int) EUnitState.Reloaded])
                    {
                        return unit.RangeAttackAction(target);
                    }
                }

                return null;
            }
        }

        public override void Release()
        {
            // Dropped before base.Release returns the instance to the pool, so a reused instance
            // keeps no train reference from its last use.
            unit = null;
            base.Release();
        }
    }
}

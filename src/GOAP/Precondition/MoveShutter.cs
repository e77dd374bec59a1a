/*
 * Drives a unit toward a point in the retreat area and then removes it. Create takes a pooled
 * instance and sets the first target point. Each NextAction read does one of two things. If the
 * unit is already at the point, it queues a KillUnit planner action and returns null. Otherwise it
 * recomputes the point, routes around obstacles into the reusable corner buffer and returns a walk
 * Move that a timer cuts off, so a later read can rebuild the path.
 */
using UnityEngine;
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using GOAP.PlannerAction;

namespace GOAP.Precondition
{
    public class MoveShutter : ObjectsPool<MoveShutter>, IPrecondition
    {
        /// <summary>
        /// Passed to MoveStopTimer for every walk Move, which limits how long one computed path is
        /// followed.
        /// </summary>
        const float MAX_PATH_UPDATE_TIME = 20;

        UnitModel unit;
        Vector3 targetPoint;
        /// <summary>
        /// Filled by UnitUtil.AvoidPath, which returns how many entries are in use, so no new array
        /// is made per read.
        /// </summary>
        private Vector3[] pathCorners = new Vector3[5];

        public MoveShutter()
        {
        }

        public static MoveShutter Create(UnitModel u)
        {
            var p = ObjectsPool<MoveShutter>.Allocate();
            p.unit = u;
            p.UpdateTargetPoint();
            return p;
        }

        private void UpdateTargetPoint()
        {
            targetPoint = MonoBehaviourSingleton<TerrainModifiersManager>.instance.RetreatAreaTarget(unit);
        }

        public IAction NextAction
        {
            get
            {
                // Comparing the squared distance with Mathf.Epsilon means the unit must stand
                // practically on the point.
                if (unit.SqrDistance(targetPoint) <= Mathf.Epsilon)
                {
                    // kill shutter
                    MonoBehaviourSingleton<UnitManager>.instance.AddPlannerAction(KillUnit.Create(unit));
                    return null;
                }

                // to stop waving when return to safe area
                unit.SetState(EUnitState.CanCrossBorder, unit.InBounds);

                // The point is fetched again rather than reusing the value set in Create, so each
                // path uses a fresh point.
                targetPoint = MonoBehaviourSingleton<TerrainModifiersManager>.instance.RetreatAreaTarget(unit);
                var count = UnitUtil.AvoidPath(unit, pathCorners, targetPoint);

                var target = Target.NavMeshPath.Create(unit, pathCorners, count);
                var condition = MoveStopTimer.Create(MAX_PATH_UPDATE_TIME);

                return Move.Create(unit, target, null, condition, null, false, EMovementMode.Walk, unit.formation);
            }
        }

        public override void Release()
        {
            // The unit reference is dropped before the instance goes back to the pool.
            unit = null;
            base.Release();
        }
    }
}

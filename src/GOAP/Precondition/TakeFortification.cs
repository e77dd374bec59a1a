/*
 * Walks a unit into a fortification, occupies it, then fights from it. NextAction queues an Idle
 * planner action and returns null when the fortification's Hp is gone. It does the same when
 * another assignment exists while this unit has no fortification. Until the unit is within
 * MinDistToCapture plus 0.1, it returns a Move along a NavMesh path; then it applies the
 * fortification. Afterwards, melee enemies bring MeleeAndRangeAttack for non-artillery units, and
 * a Reloaded unit fires at an in-range target. Release detaches the unit and cancels the player
 * order.
 */
namespace GOAP.Precondition
{
    using UnityEngine;
    using GOAP.Action;
    using GOAP.Condition;
    using GOAP.Target;
    using GOAP.PlannerAction;
    using UI;
    using System.Collections.Generic;

    public class TakeFortification : ObjectsPool<TakeFortification>, IPrecondition
    {
        UnitModel unit;
        Fortification fortification;

        /// <summary>
        /// Holds the path points for the player's arrow. Cleared in Create, so the arrow is drawn
        /// only on the first approach read of each use.
        /// </summary>
        readonly List<Vector2> points = new List<Vector2>();

        public TakeFortification()
        {
        }

        public static TakeFortification Create(UnitModel u, Fortification fortification)
        {
            var p = ObjectsPool<TakeFortification>.Allocate();
            p.unit = u;
            p.fortification = fortification;
            p.points.Clear();
            return p;
        }

        public IAction NextAction
        {
            get
            {
                if (fortification.Hp <= 0)
                {
                    MonoBehaviourSingleton<UnitManager>.instance.AddPlannerAction(PlannerAction.Idle.Create(unit));
                    return null;
                }

                if (unit.Fortification == null)
                {
                    if (fortification.assignedUnit != null)
                    {
                        MonoBehaviourSingleton<UnitManager>.instance.AddPlannerAction(PlannerAction.Idle.Create(unit));
                        return null;
                    }

                    var target = fortification.Center;
                    if (unit.Distance(target) > fortification.MinDistToCapture + 0.1f)
                    {
                        var targetPath = Target.NavMeshPath.Create(unit, target, fortification.MinDistToCapture);
                        if (points.Count == 0)
                        {
                            targetPath.GetPointsNonAlloc(points);
                            if (!unit.IsUnderAIControl)
                            {
                                var oldVal = points[points.Count - 1];
                                // The last point is swapped for the fortification centre only for
                                // SetArrowData and then restored, so the arrow ends at the centre.
                                points[points.Count - 1] = fortification.Center.ConvertPos();
                                unit.SetArrowData(points, Vector2.zero, true, false, true);
                                points[points.Count - 1] = oldVal;
                            }
                        }

                        IPrecondition guardPrecondition = null;
                        if (unit.IsUnderAIControl)
                        {
                            // Only AI units get UnitsCollisionWithFire as the guard precondition
                            // for the walk.
                            guardPrecondition = UnitsCollisionWithFire.Create(unit);
                        }

                        return Move.Create(unit, targetPath, null, null, guardPrecondition, false, EMovementMode.Default, EFormation.Default);
                    }
                    else
                    {
                        // On arrival the arrow is removed before the fortification is applied.
                        // Later reads skip this block once unit.Fortification is set.
                        unit.CleanupArrow();

                        unit.ApplyFortification(fortification);
                    }
                }

                var melee = unit.EnemiesInArea(ERange.InMeleeAttackArea);
                // Only the first slot of the returned array is checked to decide whether any enemy
                // is in melee range.
                if (melee[0] != null && unit.kind != EUnitKind.Artillery)
                {
                    return MeleeAndRangeAttack.Create(unit);
                }

                if (!unit.State(EUnitState.Reloaded))
                {
                    return null;
                }

                // The target is refreshed first, and UnitUtil.PlayerRangeAttackCancel must return
                // false for the shot to go ahead.
                unit.UpdateTarget();
                var needTarget = unit.Target;
                if (needTarget != null
                    && unit.InArea(needTarget, ERange.InRangeAttackArea)
                    && !UnitUtil.PlayerRangeAttackCancel(unit, needTarget, false, false))
                {
                    return unit.RangeAttackAction(needTarget);
                }

                return null;
            }
        }

        public override void Release()
        {
            // The unit's fortification is cleared and the order cancelled while unit is still set;
            // only then are the fields dropped.
            unit.Fortification = null;

            BattleController.instance.Actions.TakeFortificationCancel(unit);

            unit = null;
            fortification = null;

            base.Release();
        }
    }
}

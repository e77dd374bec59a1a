/*
 * Handles a unit whose morale has dropped during a retreat. Create records whether the unit had
 * the Shutter flag; for such units NextAction returns null. Otherwise, when morale is at or below
 * the retreatMorale.y limit and the unit is not VisibleToEnemy, it returns a running turn toward
 * the nearest enemy if the unit is not yet aligned. If it is aligned or no enemy is found, it
 * returns a DummyAction. Both are ended by IsRetreatIdleOver. Any other case returns
 * SurroundedAction's result.
 */
using UnityEngine;
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using GOAP.PlannerAction;

namespace GOAP.Precondition
{
    public class RetreatPrecondition: ObjectsPool<RetreatPrecondition>, IPrecondition
    {
        UnitModel unit;
        /// <summary>
        /// Read once in Create, so a later change to the Shutter flag does not affect this
        /// instance.
        /// </summary>
        bool isShutter;

        public RetreatPrecondition()
        {
        }

        public static RetreatPrecondition Create(UnitModel unit)
        {
            var p = ObjectsPool<RetreatPrecondition>.Allocate();
            p.unit = unit;
            p.isShutter = unit.flags[(int)EUnitState.Shutter];
            return p;
        }

        public IAction NextAction
        {
            get
            {
                // Only the y component of retreatMorale serves as the threshold, and it is also
                // handed to IsRetreatIdleOver.
                var moraleLimit = unit.entity.retreatMorale.y;

                if (!isShutter)
                {
                    // Holds only at or below the limit and while the unit is not flagged
                    // VisibleToEnemy.
                    if (unit.morale <= moraleLimit && !unit.flags[(int)EUnitState.VisibleToEnemy])
                    {
                        var nearestUnit = MonoBehaviourSingleton<UnitManager>.instance.AnyNearestEnemy(unit, true);
                        if (nearestUnit != null)
                        {
                            // correct rotation
                            var direction = (nearestUnit.Position - unit.Position).NormalizedDirection();
                            // Dot product of the two horizontal directions. If unit.dir has unit
                            // length it is the cosine of the angle between them, and 0.9999
                            // corresponds to about 0.8 degrees.
                            var angle = direction.x * unit.dir.x + direction.z * unit.dir.z;
                            if (angle < 0.9999f)
                            {
                                var target = UnitDirectionToNearestEnemy.Create(unit);
                                return Move.Create(unit, target, null, IsRetreatIdleOver.Create(unit, moraleLimit), null, false, EMovementMode.Run, EFormation.Line);
                            }
                        }

                        return DummyAction.Create(unit, null, IsRetreatIdleOver.Create(unit, moraleLimit), false, true);
                    }

                    return SurroundedAction(unit, moraleLimit);
                }

                return null;
            }
        }

        public static IAction SurroundedAction(UnitModel unit, float moraleLimit = 0)
        {
            return null;
        }
    }
}

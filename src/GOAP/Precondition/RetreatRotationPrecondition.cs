/*
 * Runs a locked unit's retreat or, when not locked, turns it toward the nearest enemy. A locked
 * unit gets a running Move along an evasion path, ended by IsRetreatOver and paired with a
 * RetreatPrecondition. OnRetreatComplete clears Retreating and Locked afterwards. Otherwise, a
 * dot-product test decides whether a running turn with no end condition is returned.
 */
using UnityEngine;
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using GOAP.PlannerAction;

namespace GOAP.Precondition
{
    public class RetreatRotationPrecondition : ObjectsPool<RetreatRotationPrecondition>, IPrecondition
    {
        UnitModel unit;

        public RetreatRotationPrecondition()
        {
        }

        public static RetreatRotationPrecondition Create(UnitModel unit)
        {
            var p = ObjectsPool<RetreatRotationPrecondition>.Allocate();
            p.unit = unit;
            return p;
        }

        public IAction NextAction
        {
            get
            {
                if (unit.Locked)
                {
                    var condition = IsRetreatOver.Create(unit);
                    // Handed to the Move in the slot named guardCondition, so the retreat carries
                    // RetreatPrecondition's morale checks along.
                    var guardCondition = RetreatPrecondition.Create(unit);
                    var target = EvasionPath.Create(unit);
                    var action = Move.Create(unit, target, OnRetreatComplete, condition, guardCondition, false, EMovementMode.Run, unit.formation);
                    return action;
                }

                var nearestUnit = MonoBehaviourSingleton<UnitManager>.instance.AnyNearestEnemy(unit, true);
                if (nearestUnit != null)
                {
                    // correct rotation
                    var direction = (nearestUnit.Position - unit.Position).NormalizedDirection();
                    var angle = direction.x * unit.dir.x + direction.z * unit.dir.z;
                    // A value below 0.9999 means the facing is off by more than about 0.8 degrees,
                    // if dir has unit length.
                    if (angle < 0.9999f)
                    {
                        var target = UnitDirectionToNearestEnemy.Create(unit);
                        return Move.Create(unit, target, null, null, null, false, EMovementMode.Run, EFormation.Line);
                    }
                }

                // Null when no enemy is found or the unit already faces the nearest one.
                return null;
            }
        }

        /// <summary>
        /// Clears Retreating and Locked whether the retreat finished or was cancelled.
        /// </summary>
        private void OnRetreatComplete(UnitModel unit, bool isCanceled)
        {
            unit.flags[(int)EUnitState.Retreating] = false;
            unit.Locked = false;
        }
    }
}

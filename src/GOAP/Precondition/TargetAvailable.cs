/*
 * Picks the next step against one target. Without Reloaded, a targeted unit that can skirmish,
 * with the target in InThreatArea, may act. It charges when AI-controlled and CanCharge allows;
 * otherwise it evades with a Skirmish precondition attached. Any other unit without Reloaded gets
 * null. With Reloaded, a target outside the range area or sector and not in melee range is
 * approached or faced. A target in range and sector but not in melee is fired upon unless a
 * friendly blocks the shot.
 */
namespace GOAP.Precondition
{
    using UnityEngine;
    using GOAP.Action;
    using GOAP.Condition;
    using GOAP.Target;

    public class TargetAvailable : ObjectsPool<TargetAvailable>, IPrecondition
    {
        UnitModel unit;
        UnitModel target;

        public TargetAvailable()
        {
        }

        public static TargetAvailable Create(UnitModel u, UnitModel t)
        {
            var p = ObjectsPool<TargetAvailable>.Allocate();
            p.unit = u;
            p.target = t;
            return p;
        }

        public IAction NextAction
        {
            get
            {
                if (!unit.State(EUnitState.Reloaded))
                {
                    if (unit.targetedCount > 0 && unit.abilProps.skirmish && unit.InArea(target, ERange.InThreatArea))
                    {
                        if (unit.IsUnderAIControl && unit.CanCharge(target))
                        {
                            return Planner.ChargeAction(unit, target);
                        }

                        unit.SetState(EUnitState.Oblique, true);

                        var targetPath = EvasionPath.Create(unit);
                        var condition = NeighbourEvadedInArea.Create(unit, target, ERange.InThreatArea);
                        // onFinish always clears Oblique. It clears Skirmish only if this read set
                        // it.
                        OnActionCompleteDelegate onFinish = (u, isCanceled) => u.SetState(EUnitState.Oblique, false);
                        if (!unit.State(EUnitState.Skirmish))
                        {
                            unit.SetState(EUnitState.Skirmish, true);
                            onFinish += (u, isCanceled) => u.SetState(EUnitState.Skirmish, false);
                        }

                        return Move.Create(unit, targetPath, onFinish, condition, Skirmish.Create(unit));
                    }

                    return null;
                }

                // outOfMeleeRange is true when the target lies outside InRangeAttackArea.
                bool outOfMeleeRange = !unit.InArea(target, ERange.InRangeAttackArea);
                bool outOfRangeAttackSector = !unit.InArea(target, ERange.InRangeAttackSector);

                if (outOfMeleeRange || outOfRangeAttackSector)  
                {
                    if (!unit.InArea(target, ERange.InMeleeAttackArea))
                    {

                        var condition = ReadyToAttackOrMeleeOrDeadOrExitResponse.Create(unit, target);
                        ITarget targetUnit;
                        // Outside the range area the unit closes to half its effectiveRange, e.g.
                        // 40 for a range of 80. Inside the area but outside the sector it only
                        // turns.
                        if (outOfMeleeRange)
                        {
                            targetUnit = Unit.Create(unit, target, unit.effectiveRange * 0.5f, default(Vector2));
                        }
                        else
                        {
                            targetUnit = UnitDirection.Create(unit, target);
                      
                        }
                        var action = Move.Create(unit, targetUnit, null, condition);
                        return action;
                    }
                }

                // Also reached with the target in melee range; the melee check here then leads to
                // null.
                if (unit.InArea(target, ERange.InRangeAttackArea | ERange.InRangeAttackSector)
                    && !unit.InArea(target, ERange.InMeleeAttackArea)
                    && !unit.IsBlockedFriendlyFire(target))
                {
                    return unit.RangeAttackAction(target);
                }

                return null;
            }
        }
    }
}

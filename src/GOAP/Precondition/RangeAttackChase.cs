/*
 * Chooses the next step of a ranged attack on one target. NextAction checks its cases in order. An
 * invalid target gives null. A unit without Reloaded, able to skirmish, targeted, and with the
 * target in InThreatArea evades along a path. A target flagged VisibleToEnemy that is outside both
 * the range area and the range sector is chased. Last, the unit fires when Reloaded, the target is
 * visible and no friendly blocks the shot. Artillery gets its own chase end condition and a
 * moveDistToAttack value, and has IsLimbering cleared when no chase is needed.
 */
namespace GOAP.Precondition
{
    using UnityEngine;
    using GOAP.Action;
    using GOAP.Condition;
    using GOAP.Target;

    public class RangeAttackChase : ObjectsPool<RangeAttackChase>, IPrecondition
    {
        UnitModel unit;
        UnitModel target;

        public RangeAttackChase()
        {
        }

        public static RangeAttackChase Create(UnitModel u, UnitModel t)
        {
            var p = ObjectsPool<RangeAttackChase>.Allocate();
            p.unit = u;
            p.target = t;
            return p;
        }


        public IAction NextAction
        {
            get
            {
                if (!target.IsValid)
                {
                    return null;
                }

                if (!unit.State(EUnitState.Reloaded)
                    && unit.abilProps.skirmish && unit.InArea(target, ERange.InThreatArea) && unit.targetedCount > 0)
                {
                    unit.SetState(EUnitState.Oblique, true);

                    var targetPath = EvasionPath.Create(unit);
                    var condition = NeighbourEvadedInArea.Create(unit, target, ERange.InThreatArea);
                    // onFinish always clears Oblique. Skirmish is added to it only if this read
                    // set Skirmish, so a Skirmish state set elsewhere is left alone.
                    OnActionCompleteDelegate onFinish = (u, isCanceled) => u.SetState(EUnitState.Oblique, false);
                    if (!unit.State(EUnitState.Skirmish))
                    {
                        unit.SetState(EUnitState.Skirmish, true);
                        onFinish += (u, isCanceled) => u.SetState(EUnitState.Skirmish, false);
                    }

                    // A Skirmish precondition goes along with the evasion Move; its NextAction
                    // returns a range attack when one is possible.
                    return Move.Create(unit, targetPath, onFinish, condition, Skirmish.Create(unit), false, EMovementMode.Default);
                }

                // Chases only while the target carries the VisibleToEnemy flag.
                if (!unit.InArea(target, ERange.InRangeAttackArea
                                         | ERange.InRangeAttackSector)
                    && target.flags[(int) EUnitState.VisibleToEnemy])
                {
                    // Artillery ends the chase with EnterAttackSectorOrDead; other kinds use
                    // EnterAreaOrDeadOrBlocked over both range flags.
                    ICondition condition;
                    if (unit.kind == EUnitKind.Artillery)
                    {
                        condition = EnterAttackSectorOrDead.Create(unit, target);
                    }
                    else
                    {
                        condition = EnterAreaOrDeadOrBlocked.Create(unit, target, ERange.InRangeAttackArea | ERange.InRangeAttackSector);
                    }

                    var targetUnit = Unit.Create(unit, target);

                    // correct final rotation
                    if (unit.kind == EUnitKind.Artillery)
                    {
                        // moveDistToAttack starts at effectiveRange and is replaced by the visible
                        // distance when the target is farther. Example: range 80 with a target 120
                        // away uses VisibleDistanceTo instead of 80.
                        unit.moveDistToAttack = unit.effectiveRange;

                        // handle cases when enemy is enter finish trigger
                        if (unit.Distance(target.Position) > unit.effectiveRange)
                        {
                            unit.moveDistToAttack = UnitUtil.VisibleDistanceTo(unit.Position, target.Position);
                        }
                    }

                    // OnChaseFinish clears IsLimbering only for an AI-controlled Idle unit that is
                    // limbered or limbering.
                    var action = Move.Create(unit, targetUnit, OnChaseFinish, condition);
                    return action;
                }

                if (unit.kind == EUnitKind.Artillery)
                {
                    // This is reached only when no chase is needed, so artillery is taken out of
                    // limbering before the fire check.
                    if (unit.flags[(int)EUnitState.Limbered] || unit.flags[(int)EUnitState.Limbering])
                    {
                        unit.IsLimbering = false;
                    }
                }

                // Fires only with the Reloaded flag, the target flagged, and no friendly unit in the
                // line of fire.
                if (unit.flags[(int)EUnitState.Reloaded] 
                    && target.flags[(int)EUnitState.VisibleToEnemy]
                    && !unit.IsBlockedFriendlyFire(target))
                {
                    return unit.RangeAttackAction(target);
                }

                // Null means nothing is to be done on this read, for example while the unit is not
                // reloaded.
                return null;
            }
        }

        private void OnChaseFinish(UnitModel unit, bool isCanceled)
        {
            if (unit.IsUnderAIControl && unit.flags[(int) EUnitState.Idle])
            {
                if (unit.flags[(int) EUnitState.Limbered] || unit.flags[(int) EUnitState.Limbering])
                {
                    unit.IsLimbering = false;
                }
            }
        }
    }
}

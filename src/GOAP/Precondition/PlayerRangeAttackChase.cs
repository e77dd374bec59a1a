/*
 * Picks the next step of a player-ordered ranged attack on one target, each time NextAction is
 * read. Without Reloaded, the unit may evade with a skirmish move, close in, turn, or start an
 * idle attack. With Reloaded, it may close in, turn, fire, or move to get a clear line of fire.
 * CheckRotation serves both branches: it returns a Move that turns the unit toward the target, or
 * null once its cancel condition already holds. targetWasInAttackRange carries over between reads
 * and decides whether an out-of-range target is chased or only faced. Release cancels the player
 * order in BattleController before the pooled instance is returned.
 */
namespace GOAP.Precondition
{
    using UnityEngine;
    using Action;
    using Condition;
    using Target;
    using PlannerAction;
    using UI;

    public class PlayerRangeAttackChase : ObjectsPool<PlayerRangeAttackChase>, IPrecondition
    {
        UnitModel unit;
        UnitModel target;
        /// <summary>
        /// Set fresh in Create and OR-ed in on every read. Once true, it stays true until Create
        /// reuses this pooled instance.
        /// </summary>
        bool targetWasInAttackRange = false;

        public PlayerRangeAttackChase()
        {
        }

        public static PlayerRangeAttackChase Create(UnitModel u, UnitModel t)
        {
            var p = ObjectsPool<PlayerRangeAttackChase>.Allocate();
            p.unit = u;
            p.target = t;
            p.targetWasInAttackRange = u.InArea(t, ERange.InRangeAttackArea);
            return p;
        }

        private static IAction CheckRotation(UnitModel unit, UnitModel target)
        {
            // The cancel condition depends on the Reloaded flag. The as ICondition cast gives both
            // arms of the conditional a common type.
            var condition = unit.flags[(int)EUnitState.Reloaded] ? PlayerRangeAttackFireRotateCancel.Create(unit, target) as ICondition : PlayerRangeAttackReloadRotateCancel.Create(unit, target);
            // If the condition already holds, no turn is made. The condition is released here
            // because no Move will own it.
            if (condition.IsComplete())
            {
                condition.Release();
                return null;
            }

            var targetDirection = UnitDirection.Create(unit, target);
            // OnRotateToEnemyFinish ignores isCanceled, so the collider is marked dirty after any
            // end of the turn.
            return Move.Create(unit, targetDirection, OnRotateToEnemyFinish, condition, null, true, EMovementMode.Default, EFormation.Line);
        }


        public IAction NextAction
        {
            get
            {
                // we may delete our target in threat area
                targetWasInAttackRange |= unit.InArea(target, ERange.InRangeAttackArea);

                // The Reloaded branch further down is the only one that calls RangeAttackAction
                // directly.
                if (!unit.State(EUnitState.Reloaded))
                {
                    // Evade only with the skirmish ability, the target in the threat area, no
                    // MeleeCombat flag and at least one unit targeting this one.
                    if (unit.abilProps.skirmish && unit.InArea(target, ERange.InThreatArea) && !unit.flags[(int) EUnitState.MeleeCombat] && unit.targetedCount > 0)
                    {
                        // Oblique and Skirmish are both set before the Move is made, and
                        // OnSkirmishMoveFinish clears both whether the move finishes or is
                        // cancelled.
                        unit.SetState(EUnitState.Oblique, true);

                        var targetPath = EvasionPath.Create(unit);
                        var condition = PlayerRangeAttackSkirmishMoveCancel.Create(unit, target);

                        unit.SetState(EUnitState.Skirmish, true);

                        return Move.Create(unit, targetPath, OnSkirmishMoveFinish, condition, null, true, EMovementMode.Default, EFormation.Line);
                    }

                    // With the target out of range, a target that was in range before is chased
                    // only if the checks below allow it; otherwise the unit just turns.
                    if (!unit.InAnyArea(target, ERange.InRangeAttackArea))
                    {
                        if (targetWasInAttackRange)
                        {
                            // artillery only rotate
                            if (unit.kind == EUnitKind.Artillery)
                            {
                                return CheckRotation(unit, target);
                            }

                            var dir = target.Position - unit.Position;
                            // This is the point on the line to the target that lies effectiveRange
                            // short of it. Example: a target 100 away with effectiveRange 60 gives
                            // a point 40 along the line.
                            var chasePoint = unit.Position + dir.normalized * (dir.magnitude - unit.effectiveRange);

                            // skirmish units
                            if (unit.kind == EUnitKind.Skirmish)
                            {
                                // Skirmish units turn instead of chasing when enemies are on the
                                // path to the target; otherwise they fall through to the chase.
                                if (UnitUtil.HasEnemiesOnPathToTarget(unit, target))
                                {
                                    return CheckRotation(unit, target);
                                }
                            }
                            else 
                            if (MonoBehaviourSingleton<UnitManager>.instance.UnitToEnemiesStrength(unit, chasePoint) < MonoBehaviourSingleton<UnitPreference>.instance.chaseStrengthFactor)
                            {
                                // Other kinds turn instead of chasing when UnitToEnemiesStrength
                                // at the chase point is below the chaseStrengthFactor preference.
                                return CheckRotation(unit, target);
                            }
                        }

                        // The approach distance uses the target's effectiveRange, not the unit's.
                        // Example: 1.1 times a target range of 50 gives a stop at 55.
                        var targetUnit = Unit.Create(unit, target, target.effectiveRange * 1.1f, default(Vector2));
                        var condition = PlayerRangeAttackReloadMoveCancel.Create(unit, target, targetWasInAttackRange);
                        return Move.Create(unit, targetUnit, null, condition, null, true, EMovementMode.Default, EFormation.Line);
                    }

                    var action = CheckRotation(unit, target);
                    if (action != null)
                    {
                        return action;
                    }

                    // Once the unit is in range and facing the target, a limbered or limbering
                    // unit has IsLimbering cleared.
                    if (unit.flags[(int)EUnitState.Limbered] || unit.flags[(int)EUnitState.Limbering])
                    {
                        unit.IsLimbering = false;
                    }

                    // Melee-only units and units with Limbered fall through and return
                    // null.
                    if (!unit.isMeleeOnly && !unit.flags[(int)EUnitState.Limbered])
                    {
                        return Idle.AttackTarget(unit, target);
                    }
                }
                else
                {
                    // This branch repeats the chase-or-turn checks above. Its chase Move uses
                    // Unit.Create with default distance and a different cancel condition.
                    if (!unit.InArea(target, ERange.InRangeAttackArea))
                    {
                        if (targetWasInAttackRange)
                        {
                            // artillery only rotate
                            if (unit.kind == EUnitKind.Artillery)
                            {
                                return CheckRotation(unit, target);
                            }

                            var dir = target.Position - unit.Position;
                            var chasePoint = unit.Position + dir.normalized * (dir.magnitude - unit.effectiveRange);

                            // skirmish units
                            if (unit.kind == EUnitKind.Skirmish)
                            {
                                if (UnitUtil.HasEnemiesOnPathToTarget(unit, target))
                                {
                                    return CheckRotation(unit, target);
                                }
                            }
                            else 
                            if (MonoBehaviourSingleton<UnitManager>.instance.UnitToEnemiesStrength(unit, chasePoint) < MonoBehaviourSingleton<UnitPreference>.instance.chaseStrengthFactor)
                            {
                                return CheckRotation(unit, target);
                            }
                        }

                        // move to target
                        var condition = PlayerRangeAttackFireMoveCancel.Create(unit, target, targetWasInAttackRange);
                        var targetUnit = Unit.Create(unit, target);
                        return Move.Create(unit, targetUnit, null, condition, null, true, EMovementMode.Default, EFormation.Line);
                    }

                    // check rotation
                    var action = CheckRotation(unit, target);
                    if (action != null)
                    {
                        return action;
                    }

                    // try fire
                    if (!unit.IsBlockedFriendlyFire(target))
                    {
                        return unit.RangeAttackAction(target);
                    }

                    // move nearer to enemy to have free attack space for fire
                    if (!targetWasInAttackRange || unit.kind != EUnitKind.Artillery)
                    {
                        // A blocked artillery unit that was already in range stays put and falls
                        // through to null. Every other blocked unit moves toward the target.
                        var condition = PlayerRangeAttackEnemyBlockedMoveCancel.Create(unit, target);
                        var targetUnit = Unit.Create(unit, target);
                        return Move.Create(unit, targetUnit, null, condition, null, true, EMovementMode.Default, EFormation.Line);
                    }
                }

                return null;
            }
        }

        private static void OnRotateToEnemyFinish(UnitModel u, bool isCanceled)
        {
            u.isColliderDirty = true;
        }

        private void OnSkirmishMoveFinish(UnitModel u, bool isCanceled)
        {
            u.SetState(EUnitState.Skirmish, false);
            u.SetState(EUnitState.Oblique, false);
        }

        public override void Release()
        {
            // The cancel call runs before the fields are cleared because it needs unit.
            BattleController.instance.Actions.PlayerRangeAttackCancel(unit);

            unit = null;
            target = null;

            base.Release();
        }
    }
}

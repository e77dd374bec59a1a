/*
 * Pooled precondition that picks the next action for a unit within range of enemy fire, switching
 * the unit to line formation for whatever action it returns. Each read of NextAction first
 * restores any formation saved by the previous read. AI-controlled units try these steps in order:
 * a skirmish, an attack on their target, capturing a supply or surrendered unit, then unmerging.
 * Other units only fire while moving, when they may and are reloaded. An AI unit with no action
 * that is unreloaded and not melee-only waits one frame in line; null means nothing to do.
 */
using GOAP.Action;
using UnityEngine;

namespace GOAP.Precondition
{
    public class UnitsCollisionWithFire : ObjectsPool<UnitsCollisionWithFire>, IPrecondition
    {
        private UnitModel unit;
        private EFormation savedFormation;
        private bool isFormationSaved;

        /// <summary>
        /// Pooled instances are reused, so the saved-formation flag is cleared here; a leftover
        /// savedFormation is ignored until SetLineFormation writes a new one.
        /// </summary>
        public static UnitsCollisionWithFire Create(UnitModel u)
        {
            UnitsCollisionWithFire p = Allocate();
            p.unit = u;
            p.isFormationSaved = false;
            return p;
        }

        /// <summary>
        /// The formation is read from the formation field but written through the Formation
        /// property; the flag lets RestoreFormation undo the switch exactly once.
        /// </summary>
        private void SetLineFormation()
        {
            savedFormation = unit.formation;
            unit.Formation = EFormation.Line;
            isFormationSaved = true;
        }

        private void RestoreFormation()
        {
            if (isFormationSaved)
            {
                unit.Formation = savedFormation;
                isFormationSaved = false;
            }
        }

        public IAction NextAction
        {
            get
            {
                // Restoring first means the forced line lasts only until the next query; if this
                // query returns null, the unit is back in its saved formation.
                RestoreFormation();
                
                if (unit.IsUnderAIControl)
                {
                    Neighbor nearestNeighbor = unit.NearestEnemyInArea(ERange.InRangeAttackArea);
                    if (nearestNeighbor == null)
                        return null;
                    
                    // In this branch the factor is always 0.9: with effectiveRange 500 the limit
                    // is 450, so a response distance of 440 continues and 460 returns null.
                    if (nearestNeighbor.responseDistance > unit.effectiveRange * (unit.IsUnderAIControl ? 0.9f : unit.entProps.playerEffectiveRangeFactor))
                        return null;
                
                    if (unit.NeedSkirmishAction)
                    {
                        IAction skirmishAction = Planner.SkirmishAction(unit);
                        // Units not on the player's side are locked once a skirmish action is
                        // chosen; player units stay unlocked.
                        if (unit.side != RuntimeVars.playerSide)
                            unit.Locked = true;
                        SetLineFormation();
                        return skirmishAction;
                    }
                
                    if (!unit.flags[(int)EUnitState.MeleeCombat])
                    {    
                        if (!unit.isMeleeOnly)
                        {
                            unit.UpdateTarget();
                            UnitModel target = unit.Target;
                            // Surrendered and supply targets are never attacked here; they are
                            // left for the capture step below.
                            if (target != null && !target.flags[(int)EUnitState.Surrendered] && target.kind != EUnitKind.Supply)
                            {
                                IAction attackAction = Idle.AttackTarget(unit, target);
                                if (attackAction != null)
                                {
                                    SetLineFormation();
                                    return attackAction;
                                }
                            }

                            if (unit.kind != EUnitKind.Artillery)
                            {
                                // Target near SupplyCar or Surrendered unit
                                if (target == null || (target.kind != EUnitKind.Supply && !unit.flags[(int) EUnitState.Surrendered]))
                                {
                                    Neighbor[] targetSupply =
                                        unit.CaptiveEnemiesInArea(ERange.InSpottingArea);
                                    target = targetSupply[0] != null ? targetSupply[0].unit : null;
                                }

                                if (target != null)
                                {
                                    if (target.kind != EUnitKind.Supply && !target.flags[(int) EUnitState.Surrendered])
                                    {
                                        // The mismatch is only logged; the capture below is still
                                        // attempted.
                                        Debug.LogError(
                                            $"Asked to captivate not Supply and not Surrendered unit {target}");
                                    }

                                    // A capture action is issued only while
                                    // EnterAreaOrDeadOrSurrendered.IsComplete is false for this
                                    // unit and target; otherwise the code falls through to
                                    // unmerging.
                                    if (!GOAP.Condition.EnterAreaOrDeadOrSurrendered.IsComplete(unit, target))
                                    {
                                        SetLineFormation();
                                        return Planner.CaptureUnitAction(unit, target);
                                    }
                                }
                            }
                        }
                        
                        // Unmerge
                        IAction unmergeAction = unit.UnmergeAction();
                        if (unmergeAction != null)
                        {
                            SetLineFormation();
                            return unmergeAction;
                        }
                    }
                }
                else
                {
                    Neighbor neighbor;

                    // RangeAttackAction при движении
                    if (!unit.flags[(int)EUnitState.MeleeCombat] && unit.abilProps.fireAtMove && unit.State(EUnitState.Reloaded))
                    {
                        neighbor = unit.NearestEnemyInArea(ERange.InRangeAttackArea | ERange.InRangeAttackSector, true);
                        // A target whose shot would be blocked by friendly fire is skipped, and
                        // the unit gets no action. Otherwise the target is set before the range
                        // attack action is built.
                        if (neighbor != null && !unit.IsBlockedFriendlyFire(neighbor.unit))
                        {
                            SetLineFormation();
                            unit.Target = neighbor.unit;
                            return unit.RangeAttackAction(neighbor.unit);
                        }
                    }
                    return null;
                }
                
                // Reached only by AI-controlled units that found no action above.
                if (!unit.flags[(int)EUnitState.Reloaded] && !unit.isMeleeOnly)
                {
                   SetLineFormation();
                   return WaitOneFrame.Create();
                }
                return null;
            }
        }
    }

    public class Unmerge : ObjectsPool<Unmerge>, IPrecondition
    {
        private UnitModel unit;

        public static Unmerge Create(UnitModel u) {
            Unmerge p = Allocate();
            p.unit = u;
            return p;
        }

        public IAction NextAction
        {
            get
            {
                return unit.UnmergeAction();
            }
        }
    }
}

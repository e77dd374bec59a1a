/*
 * Precondition for an AI-controlled idle unit. Melee-only units and units without ammunition
 * charge the nearest enemy in charge range. Other units fire at or turn toward their target
 * through Idle.AttackTarget and, unless they are artillery, look for captives to take. After that
 * come melee handling, unmerging and a throttled turn toward the nearest enemy, whose state
 * lastNearestEnemy and lastNearestEnemySwitchTime keep between queries.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using UnityEngine;

namespace GOAP.Precondition {
    public class IdleAI : ObjectsPool<IdleAI>, IPrecondition {

        private UnitModel unit;

        private float lastNearestEnemySwitchTime;
        private UnitModel lastNearestEnemy;

        public IdleAI() : base() {
        }

        public static IdleAI Create(UnitModel u) {
            IdleAI instance = ObjectsPool<IdleAI>.Allocate();

            instance.unit = u;

            // Pooled instances are reused, so both tracking fields are reset here.
            instance.lastNearestEnemySwitchTime = 0;
            instance.lastNearestEnemy = null;

            return instance;
        }

        public IAction NextAction {
            get {
                /* ======================= M O V E  M E L E E ======================= */
                if (unit.isMeleeOnly || unit.ammunitionCurrentCost <= 0) {
                    Neighbor inChargeNeighbor = unit.NearestEnemyInArea(ERange.InChargeArea);

                    if (inChargeNeighbor != null) {
                        ChargeFinish condition = ChargeFinish.Create(unit, inChargeNeighbor.unit);

                        // The condition is only used to test whether the charge is already
                        // finished, and it is released on both paths.
                        if (!condition.IsComplete()) {
                            condition.Release();
                            return Planner.ChargeAction(unit, inChargeNeighbor.unit, null);
                        } else {
                            condition.Release();
                        }
                    }
                } else {
                    /* ======================= A T T A C K ======================= */
                    if (!unit.flags[(int)EUnitState.MeleeCombat]) {
                        unit.UpdateTarget();
                        UnitModel target = unit.Target;

                        IAction action;

                        if (target != null && !target.flags[(int)EUnitState.Surrendered] &&
                            target.kind != EUnitKind.Supply) {

                            action = Idle.AttackTarget(unit, target);

                            if (action != null) {
                                return action;
                            }
                        }

                        /* ======================= C A P T  S E A R C H ======================= */
                        if (unit.kind != EUnitKind.Artillery) {
                            // The target is replaced by the first captive enemy in spotting range,
                            // or by null if there is none, unless the current target is Supply or
                            // the unit itself has Surrendered set.
                            if (target == null || (target.kind != EUnitKind.Supply && !unit.flags[(int)EUnitState.Surrendered])) {
                                Neighbor[] captiveNeighbors = unit.CaptiveEnemiesInArea(ERange.InSpottingArea);
                                target = captiveNeighbors[0] == null ? null : captiveNeighbors[0].unit;
                            }

                            if (target != null) {
                                if (target.kind != EUnitKind.Supply && !target.flags[(int)EUnitState.Surrendered]) {
                                    // A candidate that is neither Supply nor Surrendered is logged
                                    // as an error but still goes on to the capture check.
                                    Debug.LogError($"Asked to captivate not Supply and not Surrendered unit {target}");
                                }

                                // Capture is issued only while the capture condition is not yet
                                // complete for this unit and target.
                                if (!EnterAreaOrDeadOrSurrendered.IsComplete(unit, target)) {
                                    return Planner.CaptureUnitAction(unit, target);
                                }
                            }
                        }
                    }
                }

                // Melee-only units also reach this point, since their branch above does not check
                // the MeleeCombat flag.
                if (unit.flags[(int)EUnitState.MeleeCombat]) {
                    if (unit.kind != EUnitKind.Artillery) {
                        return MeleeAndRangeAttack.Create(unit);
                    } else {
                        return null;
                    }
                }

                IAction unmergeAction = unit.UnmergeAction();
                if (unmergeAction != null) {
                    return unmergeAction;
                }

                // The turn waits until the manual fallback time has passed and only switches to a
                // different enemy after targetSwitchDelay since the last switch; for example, with
                // a delay of 3 and a switch at time 10, the next switch is possible after 13.
                if (!unit.isMeleeOnly && unit.aiData.manualFallbackTime < RuntimeVars.time) {
                    UnitModel nearestEnemy = MonoBehaviourSingleton<UnitManager>.instance.AnyNearestEnemy(unit);
                    if (nearestEnemy != null && nearestEnemy != lastNearestEnemy && RuntimeVars.time - lastNearestEnemySwitchTime > MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.targetSwitchDelay) {
                        lastNearestEnemy = nearestEnemy;
                        lastNearestEnemySwitchTime = RuntimeVars.time;

                        UnitDirection targetDir = UnitDirection.Create(unit, nearestEnemy);
                        IdleRotateToEnemyCancel condition = IdleRotateToEnemyCancel.Create(unit, nearestEnemy, false);

                        return Move.Create(unit, targetDir, OnRotationFinished, condition, null);
                    }
                }

                return null;
            }
        }

        private void OnRotationFinished(UnitModel u, bool isCanceled) {
            u.isColliderDirty = true;
        }

    }
}

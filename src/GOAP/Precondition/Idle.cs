/*
 * Default idle precondition for a unit. In melee it switches to melee and range attack unless it
 * is artillery; otherwise it refreshes its target and attacks or turns toward it through
 * AttackTarget, and finally offers an unmerge action when player unmerge is enabled. IdleAI reuses
 * AttackTarget.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using UnityEngine;

namespace GOAP.Precondition {
    public class Idle : ObjectsPool<Idle>, IPrecondition {

        private UnitModel unit;
        private static OnActionCompleteDelegate dl;

        public Idle() : base() {
        }

        public static Idle Create(UnitModel u) {
            // Logs each creation for AI-controlled artillery; the result is not affected.
            if (u.kind == EUnitKind.Artillery &&
                u.IsUnderAIControl) {
                Debug.Log("Idle Precondition");
            }

            Idle instance = ObjectsPool<Idle>.Allocate();

            instance.unit = u;

            return instance;
        }

        public IAction NextAction {
            get {
                // In melee combat, non-artillery units switch to melee and range attack,
                // and artillery gets no new action.
                if (unit.flags[(int)EUnitState.MeleeCombat]) {
                    if (unit.kind != EUnitKind.Artillery) {
                        return MeleeAndRangeAttack.Create(unit);
                    }
                    return null;
                }

                unit.UpdateTarget();
                UnitModel target = unit.target;


                IAction action;

                // Surrendered and Supply targets are skipped here and fall through to the unmerge
                // check.
                if (target != null && !target.flags[(int)EUnitState.Surrendered] &&
                    target.kind != EUnitKind.Supply) {

                    action = AttackTarget(unit, target);
                    if (action != null) {
                        return action;
                    }
                }

                return MonoBehaviourSingleton<UnitPreference>.instance.enablePlayerUnmerge ?
                       unit.UnmergeAction() :
                       null;
            }
        }

        /// <summary>
        /// Returns a ranged attack when the target is in both the sector and the area, fire is not
        /// blocked, the unit is not a skirmisher lacking VisibleToEnemy, and it is reloaded. A
        /// target inside the area but outside the sector gets a turn instead, and any other case
        /// gives null.
        /// </summary>
        public static IAction AttackTarget(UnitModel unit, UnitModel target) {
            bool isInRangeAttackSector = unit.InArea(target, ERange.InRangeAttackSector);
            bool isInRangeAttackArea = unit.InArea(target, ERange.InRangeAttackArea);

            // Attack
            if (isInRangeAttackSector) {
                if (isInRangeAttackArea &&
                    !unit.IsBlockedFriendlyFire(target)) {

                    if (unit.kind != EUnitKind.Skirmish || unit.State(EUnitState.VisibleToEnemy)) {
                        // Limbering is stopped even when Reloaded is off and no attack follows.
                        if (unit.flags[(int)EUnitState.Limbered] || unit.flags[(int)EUnitState.Limbering]) {
                            unit.IsLimbering = false;
                        }

                        if (unit.flags[(int)EUnitState.Reloaded]) {
                            return unit.RangeAttackAction(target);
                        }
                    }
                }
            }

            // Rotate
            if (isInRangeAttackArea && !isInRangeAttackSector) {
                // The turn is issued even without Reloaded. The callback marks the collider dirty
                // however the move ends.
                var targetDir = UnitDirection.Create(unit, target);
                // Unlike HoldPlaceholderIdle, the condition is not checked for completion before
                // the move is built.
                var condition = IdleRotateToEnemyCancel.Create(unit, target, checkAttackRegion: true);

                return Move.Create(unit, targetDir, (model, b) => model.isColliderDirty = true, condition, null);
            }

            return null;
        }

    }
}

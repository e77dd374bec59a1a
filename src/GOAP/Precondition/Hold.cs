/*
 * Precondition for a unit holding its position. It leaves an ongoing melee alone, refreshes the
 * target and fires at it through AttackTarget when it can, and returns null otherwise. Release
 * cancels the hold-position order with the battle controller before clearing the unit reference.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;

namespace GOAP.Precondition {
    public class Hold : ObjectsPool<Hold>, IPrecondition {

        private UnitModel unit;

        public Hold() : base() {
        }

        public static Hold Create(UnitModel u) {
            Hold instance = ObjectsPool<Hold>.Allocate();

            instance.unit = u;

            return instance;
        }

        public IAction NextAction {
            get {
                // A melee combat already in progress is left running.
                if (unit.flags[(int)EUnitState.MeleeCombat]) {
                    return null;
                }

                // The target is refreshed before it is read, so the checks below use the current
                // choice.
                unit.UpdateTarget();
                UnitModel target = unit.target;

                IAction action;

                // Surrendered targets, and Supply units, are not attacked.
                if (target != null && !target.flags[(int)EUnitState.Surrendered] &&
                    target.kind != EUnitKind.Supply) {

                    action = AttackTarget(unit, target);
                    if (action != null) {
                        return action;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns a ranged attack only when the target is inside both the attack sector and the
        /// attack area, no friendly unit blocks the fire, the unit is not a skirmisher lacking
        /// VisibleToEnemy, and it is reloaded. Unlike Idle.AttackTarget, it never turns the unit
        /// toward the target.
        /// </summary>
        public static IAction AttackTarget(UnitModel unit, UnitModel target) {
            bool isInRangeAttackSector = unit.InArea(target, ERange.InRangeAttackSector);
            bool isInRangeAttackArea = unit.InArea(target, ERange.InRangeAttackArea);

            if (isInRangeAttackSector) {
                if (isInRangeAttackArea &&
                    !unit.IsBlockedFriendlyFire(target)) {

                    if (unit.kind != EUnitKind.Skirmish || unit.State(EUnitState.VisibleToEnemy)) {
                        if (unit.flags[(int)EUnitState.Limbered] || unit.flags[(int)EUnitState.Limbering]) {
                            // Limbering is stopped even when Reloaded is off and no attack follows.
                            unit.IsLimbering = false;
                        }

                        if (unit.flags[(int)EUnitState.Reloaded]) {
                            return unit.RangeAttackAction(target);
                        }
                    }
                }
            }

            return null;
        }

        private static void OnSkirmishFinished(UnitModel u, bool isCanceled) {
            u.SetState(EUnitState.Fallback, false);
            u.Locked = false;
            u.SetState(EUnitState.Skirmish, false);
            u.SetState(EUnitState.Oblique, false);
        }

        public override void Release() {
            // The cancel call needs the unit, so it runs before the field is cleared.
            BattleController.instance.Actions.HoldPositionCancel(unit);

            this.unit = null;

            base.Release();
        }

    }
}

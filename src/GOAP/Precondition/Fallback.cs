/*
 * Precondition for a falling-back unit. It first takes any action the retreat logic gives for a
 * surrounded unit, then leaves an ongoing melee alone, and otherwise fires at its current target
 * when a ranged shot is possible; null means no new action.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using UnityEngine;

namespace GOAP.Precondition {
    public class Fallback : ObjectsPool<Fallback>, IPrecondition {

        private UnitModel unit;

        public Fallback() : base() {
        }

        public static Fallback Create(UnitModel u) {
            Fallback instance = ObjectsPool<Fallback>.Allocate();

            instance.unit = u;

            return instance;
        }

        private IAction CheckRangedTargets() {
            IAction action = null;

            if (unit.kind != EUnitKind.General &&
                unit.kind != EUnitKind.Supply) {
                // General and Supply units never fire from here. For other units, the target is
                // refreshed with the fallback switch settings before the shot checks.
                unit.UpdateTarget(1 / MonoBehaviourSingleton<UnitPreference>.instance.specialModifiers.fallbackTargetSwitchDistanceThreshold, 0, MonoBehaviourSingleton<UnitPreference>.instance.fallbackTargetSwitchDelay);

                var t = unit.Target;
                // A shot needs every one of these: a target, the Reloaded flag, the target inside
                // both the attack area and the attack sector, and no friendly unit blocking the
                // fire.
                if (t != null &&
                    unit.flags[(int)EUnitState.Reloaded] &&
                    unit.InArea(t, ERange.InRangeAttackArea) &&
                    unit.InArea(t, ERange.InRangeAttackSector) &&
                    !unit.IsBlockedFriendlyFire(t)) {

                    action = unit.RangeAttackAction(t);
                }
            }

            return action;
        }

        public IAction NextAction {
            get {
                IAction action = RetreatPrecondition.SurroundedAction(unit);
                if (action != null) {
                    return action;
                }

                // A melee combat already in progress is left running, and no new action is
                // issued.
                if (unit.flags[(int)EUnitState.MeleeCombat]) {
                    return null;
                }

                action = CheckRangedTargets();
                if (action != null) {
                    return action;
                }

                return null;
            }
        }

    }
}

/*
 * Precondition that chooses a unit's next move against one target. If a charge is available, the
 * unit either starts charging when already in the charge area or runs toward that area first.
 * Otherwise it marks itself as charged and, if its morale and condition exceed the chase
 * thresholds, runs after the target. Each query builds a new Move with its own pooled condition
 * and target, and null means no action.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;

namespace GOAP.Precondition {
    public class ChargeChase : ObjectsPool<ChargeChase>, IPrecondition {

        private UnitModel unit;
        private UnitModel target;

        public ChargeChase() : base() {
        }

        public static ChargeChase Create(UnitModel u, UnitModel target) {
            ChargeChase instance = ObjectsPool<ChargeChase>.Allocate();
            
            instance.unit = u;
            instance.target = target;

            return instance;
        }

        public IAction NextAction {
            get {
                ICondition iCondition;
                ITarget iTarget;

                // Outside the charge area the unit first gets a run toward the target with no
                // finish callback; a later query made inside the area takes the charging branch.
                if (unit.IsChargeAvailable(target)) {
                    if (unit.InArea(target, ERange.InChargeArea)) {
                        // Target and charging state are set before the move is built, and
                        // OnChargeFinished cancels charging when that move ends.
                        unit.Target = target;
                        unit.StartCharging();

                        iCondition = EnemyIsDeadOrChargeIsOver.Create(unit, target, checkChargingState: true);
                        iTarget = Unit.Create(unit, target);

                        return Move.Create(unit, iTarget, OnChargeFinished, iCondition, null, true, EMovementMode.Run, EFormation.Line);
                    }

                    iCondition = EnterAreaOrDeadOrBlocked.Create(unit, target, ERange.InChargeArea);
                    iTarget = Unit.Create(unit, target);

                    return Move.Create(unit, iTarget, null, iCondition, null, false, EMovementMode.Run, EFormation.Line);
                } else {
                    // With no charge available, the Charged flag is set even when no chase
                    // follows.
                    unit.flags[(int)EUnitState.Charged] = true;

                    if (unit.morale > MonoBehaviourSingleton<UnitPreference>.instance.chaseMoraleThreshold &&
                        unit.condition > MonoBehaviourSingleton<UnitPreference>.instance.chaseFatigueThreshold) {
                        iCondition = ChaseCondition.Create(unit, target);
                        UnitsCollisionWithFire collisionWithFire = UnitsCollisionWithFire.Create(unit);
                        iTarget = Unit.Create(unit, target);

                        return Move.Create(unit, iTarget, null, iCondition, collisionWithFire, false, EMovementMode.Run, EFormation.Line);
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Runs both when the move finishes and when it is canceled; isCanceled is not read.
        /// </summary>
        private void OnChargeFinished(UnitModel u, bool isCanceled) {
            u.CancelCharging();
        }

    }
}

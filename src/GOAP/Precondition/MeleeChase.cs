/*
 * Precondition that runs after a target in line formation while the unit's morale and condition
 * both exceed the chase thresholds, and returns null otherwise.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;

namespace GOAP.Precondition {
    public class MeleeChase : ObjectsPool<MeleeChase>, IPrecondition {

        private UnitModel unit;
        private UnitModel target;

        public MeleeChase() : base() {
        }

        public static MeleeChase Create(UnitModel u, UnitModel target) {
            MeleeChase instance = ObjectsPool<MeleeChase>.Allocate();

            instance.unit = u;
            instance.target = target;

            return instance;
        }

        public IAction NextAction {
            get {
                // Both comparisons are strict, so a value equal to its threshold stops the chase.
                // Each query builds a new condition and target for the move.
                if (unit.morale > MonoBehaviourSingleton<UnitPreference>.instance.chaseMoraleThreshold && unit.condition > MonoBehaviourSingleton<UnitPreference>.instance.chaseFatigueThreshold) {
                    ChaseCondition condition = ChaseCondition.Create(unit, target);
                    Unit targetUnit = Unit.Create(unit, target);

                    return Move.Create(unit, targetUnit, null, condition, null, false, EMovementMode.Run, EFormation.Line);
                }
                return null;
            }
        }
    }
}

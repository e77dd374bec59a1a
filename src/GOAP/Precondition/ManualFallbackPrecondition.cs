/*
 * Precondition for a manual fallback that returns only the retreat logic's action for a surrounded
 * unit, or null when there is none; unlike Fallback, it never fires at targets.
 */
using GOAP.Action;

namespace GOAP.Precondition {
    public class ManualFallbackPrecondition : ObjectsPool<ManualFallbackPrecondition>, IPrecondition {

        private UnitModel unit;

        public ManualFallbackPrecondition() : base() {
        }

        public static ManualFallbackPrecondition Create(UnitModel unit) {
            ManualFallbackPrecondition instance = ObjectsPool<ManualFallbackPrecondition>.Allocate();

            instance.unit = unit;

            return instance;
        }

        public IAction NextAction {
            get {
                IAction action = RetreatPrecondition.SurroundedAction(unit);
                return action;
            }
        }

    }
}

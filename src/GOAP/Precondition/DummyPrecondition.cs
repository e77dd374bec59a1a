/*
 * Precondition that returns the action it was created with on every query, with no checks of its
 * own, so a prepared action can be used where a precondition is expected.
 */
using GOAP.Action;

namespace GOAP.Precondition {
    public class DummyPrecondition : ObjectsPool<DummyPrecondition>, IPrecondition {

        private IAction action;

        public DummyPrecondition() : base() {
        }

        public static DummyPrecondition Create(IAction action) {
            DummyPrecondition instance = ObjectsPool<DummyPrecondition>.Allocate();

            instance.action = action;

            return instance;
        }

        public IAction NextAction {
            get {
                return action;
            }
        }
    }
}

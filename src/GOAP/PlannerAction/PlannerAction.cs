/*
 * Abstract base for pooled planner actions: subclasses report IsValid, and the default Execute
 * releases the instance back to its pool.
 */
namespace GOAP.PlannerAction {
    public abstract class PlannerAction<T> : ObjectsPool<T>, IPlannerAction where T : ObjectsPool<T>, new() {

        public abstract bool IsValid { get; }

        protected PlannerAction() : base() {
        }

        public virtual void Execute() {
            Release();
        }

    }
}

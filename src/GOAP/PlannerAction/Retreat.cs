/*
 * Pooled planner action that orders a unit to retreat; it stays valid while the unit is alive and
 * releases itself after Execute.
 */
namespace GOAP.PlannerAction {
    public class Retreat : PlannerAction<Retreat> {

        private UnitModel model;

        public Retreat() : base() {
        }

        public override bool IsValid {
            get {
                return model.IsAlive;
            }
        }

        public static Retreat Create(UnitModel model) {
            Retreat instance = ObjectsPool<Retreat>.Allocate();
            instance.model = model;
            return instance;
        }

        public override void Execute() {
            model.Retreat();

            base.Execute();
        }

        public override void Release() {
            // The unit reference is dropped before pooling so the reused instance does not keep
            // it.
            this.model = null;

            base.Release();
        }

    }
}

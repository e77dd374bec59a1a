/*
 * Pooled planner action that makes a unit shutter; it stays valid while the unit is alive and
 * releases itself after Execute.
 */
namespace GOAP.PlannerAction {
    public class Shutter : PlannerAction<Shutter> {

        private UnitModel model;

        public Shutter() : base() {
        }

        public override bool IsValid {
            get {
                return model.IsAlive;
            }
        }

        public static Shutter Create(UnitModel model) {
            Shutter instance = ObjectsPool<Shutter>.Allocate();
            instance.model = model;
            return instance;
        }

        public override void Execute() {
            model.Shutter();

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

/*
 * Pooled planner action that either attaches a scout to the unit that owns it or sets the scout
 * idle, then releases itself.
 */
namespace GOAP.PlannerAction {
    public class PushScout : PlannerAction<PushScout> {

        private ScoutModel scout;

        public PushScout() : base() {
        }

        public override bool IsValid {
            get {
                return scout.IsValid;
            }
        }

        public static PushScout Create(ScoutModel scout) {
            PushScout instance = ObjectsPool<PushScout>.Allocate();

            instance.scout = scout;

            return instance;
        }

        public override void Execute() {
            // The owner is found by the scout's ownerUnitID. Attaching needs the owner to exist,
            // be valid, lie within a distance of 55 and share the scout's side; otherwise the
            // scout idles.
            UnitModel unit = MonoBehaviourSingleton<UnitManager>.instance.GetContainsUnit(scout.ownerUnitID);

            if (unit != null && unit.IsValid && scout.Distance(unit) <= 55f && unit.side == scout.side) {
                unit.AttachScout(scout);
            } else {
                scout.Idle();
            }
            
            base.Execute();
        }

        public override void Release() {
            this.scout = null;

            base.Release();
        }

    }
}

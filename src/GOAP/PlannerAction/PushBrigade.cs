/*
 * Pooled planner action that merges a brigade with a same-side target unit. Create fills both
 * fields, IsValid checks that both units are still valid and on one side, and Execute passes them
 * to the unit manager to form a division before releasing itself.
 */
using System.Collections.Generic;

namespace GOAP.PlannerAction {
    public class PushBrigade : PlannerAction<PushBrigade> {

        private BrigadeModel brigade;
        private uint targetUnitID;

        public PushBrigade() : base() {
        }

        public override bool IsValid {
            get {
                if (!brigade.IsValid) {
                    return false;
                }

                // The target is looked up by ID on each check, so a unit the manager no longer
                // contains yields null and makes the action invalid.
                UnitModel target = MonoBehaviourSingleton<UnitManager>.instance.GetContainsUnit(targetUnitID);
                if (target == null ||
                    !target.IsValid ||
                    target.Side != brigade.Side) {
                    return false;
                }

                return true;
            }
        }

        public static PushBrigade Create(BrigadeModel brigade, uint targetUnitID) {
            PushBrigade instance = ObjectsPool<PushBrigade>.Allocate();

            instance.brigade = brigade;
            instance.targetUnitID = targetUnitID;

            return instance;
        }

        public override void Execute() {
            // The target goes first and the brigade second, and CreateDivision receives them in
            // that order.
            List<UnitModel> models = new List<UnitModel>(2);
            models.Add(MonoBehaviourSingleton<UnitManager>.instance.GetContainsUnit(targetUnitID));
            models.Add(brigade);
            MonoBehaviourSingleton<UnitManager>.instance.CreateDivision(models);

            base.Execute();
        }

        public override void Release() {
            // The brigade reference is cleared so a pooled instance does not hold it; targetUnitID
            // stays until the next Create overwrites it.
            this.brigade = null;

            base.Release();
        }

    }
}

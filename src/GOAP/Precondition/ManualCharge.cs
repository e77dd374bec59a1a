/*
 * Precondition for a player-ordered charge: the first query returns the planner's charge action
 * and every later query returns null. Release cancels the charge order with the battle controller
 * before clearing the references.
 */
using GOAP.Action;

namespace GOAP.Precondition {
    public class ManualCharge : ObjectsPool<ManualCharge>, IPrecondition{
        UnitModel unit;
        UnitModel target;

        private bool firstCall;

        public ManualCharge() : base() {
        }

        public static ManualCharge Create(UnitModel u, UnitModel t) {
            ManualCharge instance = ObjectsPool<ManualCharge>.Allocate();
            instance.unit = u;
            instance.target = t;
            instance.firstCall = true;
            return instance;
        }

        public IAction NextAction {
            get {
                // Create sets firstCall, so each reuse from the pool issues the charge exactly
                // once.
                if (firstCall) {
                    firstCall = false;
                    return Planner.ChargeAction(unit, target, null);
                } else {
                    return null;
                }
            }
        }

        public override void Release() {
            BattleController.instance.Actions.ChargeCancel(unit);

            this.unit = null;
            this.target = null;
            
            base.Release();
        }
    }
}

/*
 * Precondition for a player-ordered chase: the first query returns the planner's chase action for
 * the stored target, and every later query returns null. Release cancels the chase order with the
 * battle controller before clearing both references.
 */
using GOAP.Action;
using GOAP.Condition;
using GOAP.Target;
using UnityEngine;

namespace GOAP.Precondition {
    public class ManualChaseTarget : ObjectsPool<ManualChaseTarget>, IPrecondition {

        UnitModel unit;
        UnitModel target;

        private bool firstCall;

        public ManualChaseTarget() : base() {
        }

        public static ManualChaseTarget Create(UnitModel u, UnitModel t) {
            ManualChaseTarget instance = ObjectsPool<ManualChaseTarget>.Allocate();
            instance.unit = u;
            instance.target = t;
            instance.firstCall = true;
            return instance;
        }

        public IAction NextAction {
            get {
                // Create sets firstCall, so each reuse from the pool issues the chase exactly
                // once.
                if (firstCall) {
                    firstCall = false;
                    return Planner.ChaseAction(this.unit, this.target, null);
                } else {
                    return null;
                }
            }
        }

        public override void Release() {
            BattleController.instance.Actions.ChaseTargetCancel(unit);

            this.unit = null;
            this.target = null;
            
            base.Release();
        }

    }
}

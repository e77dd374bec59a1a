/*
 * Pooled action that only accounts for time. With eatTime it reports the whole step as used by
 * returning 0; otherwise it returns dt unused.
 */
using UnityEngine;

namespace GOAP.Action {
	
	public class DummyAction : BaseAction<DummyAction> {
		bool eatTime;


		public DummyAction() { }
		public static DummyAction Create(UnitModel u, Precondition.IPrecondition p, Condition.ICondition c, bool alwaysAskPrecondition, bool eatTime = true) {
			DummyAction action = Allocate();
			action.InitAction(p, c, u, alwaysAskPrecondition);
			action.eatTime = eatTime;
			return action;
		}
		protected override float Process(float dt) {
			if(eatTime) {
				return 0;
			}
			return dt;
		}
	}
}

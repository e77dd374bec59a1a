/*
 * Pooled action that flags its unit Idle on every step, using all of the time given. It clears the
 * flag when it completes or is canceled.
 */
using UnityEngine;

namespace GOAP.Action
{
	
	public class Idle : BaseAction<Idle> {
		public Idle() { }
		public static Idle Create(UnitModel u, Precondition.IPrecondition p, Condition.ICondition c = null) {
			Idle action = Allocate();
			action.InitAction(p, c, u);
			return action;
		}
		protected override float Process(float dt) {
			unit.SetState(EUnitState.Idle, true);
			return 0.0f;
		}
		protected override void OnComplete(bool isCanceled) {
			unit.SetState(EUnitState.Idle, false);
			base.OnComplete(isCanceled);
		}
	}
}

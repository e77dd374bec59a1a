/*
 * Pooled precondition that asks for a hold-attack action whenever any ally's morale is below the
 * steady threshold, and returns null otherwise. One shaken ally is enough to trigger it, because
 * the first match returns at once.
 */
using GOAP.Action;
using GOAP.Precondition;
using Action_HoldAttack = GOAP.AI.Action.HoldAttack;

namespace GOAP.AI.Precondition {
	public class MoraleIsLow : ObjectsPool<MoraleIsLow>, IPrecondition {
		Goal goal;


		public MoraleIsLow() { }
		public static MoraleIsLow Create(Goal g) {
			MoraleIsLow precondition = Allocate();
			precondition.goal = g;
			return precondition;
		}

		public IAction NextAction {
			get {
				float steadyThreshold = UnitPreference.instance.moraleThreshold.steady;
				UnitModel[] findAllies = goal.allies;
				int alliesCount = goal.alliesCount;
				for(int i = 0; i < alliesCount; i++) {
					if(findAllies[i].morale < steadyThreshold) {
						return Action_HoldAttack.Create(goal, null, null);
					}
				}
				return null;
			}
		}
	}
}

/*
 * Precondition for a plain capture. It returns a rally-point move until the allies are in place,
 * and null once they are.
 */
using System;
using GOAP.Action;
using GOAP.Precondition;
using Action_MoveToRallyPoint = GOAP.AI.Action.MoveToRallyPoint;

namespace GOAP.AI.Precondition {
	public class InGoalArea : ObjectsPool<InGoalArea>, IPrecondition {
		Goal goal;


		public InGoalArea() { }

		public static InGoalArea Create(Goal g) {
			InGoalArea precondition = Allocate();
			precondition.goal = g;
			return precondition;
		}

		public IAction NextAction {
			get {
				IObjectAI goalObject = goal.goalObject;
				UnitModel[] findAllies = goal.allies;
				int alliesCount = goal.alliesCount;
				// If any ally already stands in the capture area, the rest only need to be in the
				// response area. Otherwise every ally must be in the capture area.
				bool captureAreaAssesment = false;
				for(int i = 0; i < alliesCount; i++) {
					if(goalObject.IsUnitInAICaptureArea(findAllies[i])) {
						captureAreaAssesment = true;
						break;
					}
				}
				for(int i = 0; i < alliesCount; i++) {
					if(captureAreaAssesment ? !goalObject.IsUnitInAIResponseArea(findAllies[i]) : !goalObject.IsUnitInAICaptureArea(findAllies[i])) {
						return Action_MoveToRallyPoint.Create(goal, null, null, 0, false, false);
					}
				}
				return null;
			}
		}
	}
}

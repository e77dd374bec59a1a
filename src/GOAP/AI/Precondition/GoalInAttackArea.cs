/*
 * Precondition for attacking a unit. The first time any ally is outside the target's response
 * area, it asks for a move to a rally point at the safe distance. After that it asks for a closer
 * rally move while any ally that can move has no enemy in attack response range. Null means no
 * preparatory action is needed.
 */
using GOAP.Action;
using GOAP.Precondition;
using Action_MoveToRallyPoint = GOAP.AI.Action.MoveToRallyPoint;

namespace GOAP.AI.Precondition {
	public class GoalInAttackArea : ObjectsPool<GoalInAttackArea>, IPrecondition {
		Goal goal;
		bool firstRallyPoint;


		public GoalInAttackArea() { }

		public static GoalInAttackArea Create(Goal g) {
			GoalInAttackArea precondition = Allocate();
			precondition.goal = g;
			precondition.firstRallyPoint = false;
			return precondition;
		}

		public IAction NextAction {
			get {
				UnitModel[] findAllies = goal.allies;
				int alliesCount = goal.alliesCount;
				IObjectAI goalObject = goal.goalObject;
				bool allUnitsInAreaAssesment = true;
				// The flag is set only when that first move is issued, so this check repeats on
				// each call until some ally is found outside.
				if(!firstRallyPoint) {
					for(int i = 0; i < alliesCount; i++) {
						UnitModel unit = findAllies[i];
						if(!goalObject.IsUnitInAIResponseArea(unit)) {
							allUnitsInAreaAssesment = false;
							break;
						}
					}
					if(!allUnitsInAreaAssesment) {
						firstRallyPoint = true;
						return Action_MoveToRallyPoint.Create(goal, null, null, goal.aiCommander.Settings.safeDistance, false, false);
					}
				}
				for(int i = 0; i < alliesCount; i++) {
					UnitModel unit = findAllies[i];
					if(!unit.HasUnitsInArea(ERange.InAttackResponseArea) && Action_MoveToRallyPoint.IsUnitCanMove(unit, goalObject)) {
						return Action_MoveToRallyPoint.Create(goal, null, null, 0, true, false);
					}
				}
				return null;
			}
		}
	}
}

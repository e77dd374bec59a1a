/*
 * Precondition used by capture-with-attack and defend, which moves through three stages. Its first
 * answer is always a rally-point move at the safe distance, optionally in a formation line. After
 * that, while the goal counts enemies, it returns an attack when a chase is possible. With no
 * enemies, it returns a move to the goal until every ally is inside the response area.
 */
using System.Collections.Generic;
using GOAP.Action;
using GOAP.Precondition;
using Action_AttackGoal = GOAP.AI.Action.AttackGoal;
using Action_MoveToGoal = GOAP.AI.Action.MoveToGoal;
using Action_MoveToRallyPoint = GOAP.AI.Action.MoveToRallyPoint;

namespace GOAP.AI.Precondition {
	public class InGoalAreaNoEnemies : ObjectsPool<InGoalAreaNoEnemies>, IPrecondition {
		Goal goal;
		bool areAllNearRallyPoint;
		bool tryToUseFormationLine;
		readonly Dictionary<UnitModel, UnitModel> targets = new Dictionary<UnitModel, UnitModel>();


		public InGoalAreaNoEnemies() { }

		public static InGoalAreaNoEnemies Create(Goal g, bool tryToUseFormationLine = false) {
			InGoalAreaNoEnemies precondition = Allocate();
			precondition.goal = g;
			precondition.areAllNearRallyPoint = false;
			precondition.tryToUseFormationLine = tryToUseFormationLine;
			// Pooled instances keep their dictionary, so it is emptied here and again before each
			// chase check.
			precondition.targets.Clear();

			return precondition;
		}

		static IAction MoveUnitsToGoal(UnitModel[] units, int unitsCount, Goal g) {
			IObjectAI goalObject = g.goalObject;
			bool allInGoalArea = true;
			for(int i = 0; i < unitsCount; i++) {
				if(!goalObject.IsUnitInAIResponseArea(units[i])) {
					allInGoalArea = false;
					break;
				}
			}
			if(!allInGoalArea) {
				return Action_MoveToGoal.Create(g, null, null);
			}
			return null;
		}
		public IAction NextAction {
			get {
				UnitModel[] units = goal.allies;
				int enemiesCount = goal.enemiesCount;
				IAction action = null;
				if(!areAllNearRallyPoint) {
					action = Action_MoveToRallyPoint.Create(goal, null, null, goal.aiCommander.Settings.safeDistance, true, tryToUseFormationLine);
					// The flag flips as soon as the move is handed out, not when the units arrive.
					areAllNearRallyPoint = true;
				} else if(enemiesCount > 0) {
					targets.Clear();
					if(Action_AttackGoal.IsPossibleToChase(goal, targets)) {
						action = Action_AttackGoal.Create(goal, null, null);
					}
				} else {
					action = MoveUnitsToGoal(units, goal.alliesCount, goal);
				}
				return action;
			}
		}
	}
}

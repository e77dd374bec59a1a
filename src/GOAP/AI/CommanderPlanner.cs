/*
 * Turns commander goals into running action stacks. Each public XxxGoal method builds one action
 * with its precondition and end condition. Through AddAction, that action replaces whatever the
 * goal was doing, marks the goal as in execution and registers it. Update drives every registered
 * goal: it pushes the top action's chain of precondition actions onto the goal's list, then runs
 * the list from its end, handing leftover time from a finished action to the next one. A goal
 * whose list empties with time to spare is closed through Cancel as Done.
 */
using System.Collections.Generic;
using GOAP.Action;
using GOAP.Precondition;
using Action_AttackGoal = GOAP.AI.Action.AttackGoal;
using Action_Capture = GOAP.AI.Action.Capture;
using Action_Defend = GOAP.AI.Action.Defend;
using Action_Fallback = GOAP.AI.Action.Fallback;
using Condition_EnemiesStillStronger = GOAP.AI.Condition.EnemiesStillStronger;
using Condition_UnitNotValid = GOAP.AI.Condition.UnitNotValid;
using Precondition_GoalInAttackArea = GOAP.AI.Precondition.GoalInAttackArea;
using Precondition_InGoalArea = GOAP.AI.Precondition.InGoalArea;
using Precondition_InGoalAreaNoEnemies = GOAP.AI.Precondition.InGoalAreaNoEnemies;

namespace GOAP.AI {
	public class CommanderPlanner {
		public static CommanderPlanner instance;
		readonly List<Goal> goals = new List<Goal>(256);


		CommanderPlanner() {
			LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);
		}
		public static void Init()
		{
			instance = new CommanderPlanner();
		}
		public void Destroy() {
			instance = null;
		}
		/// <summary>
		/// Registers the goal once, then cancels and clears its current actions and returns that
		/// same list for reuse. It therefore serves both to start a goal fresh and to tear one
		/// down.
		/// </summary>
		List<IAction> ActionsByGoal(Goal goal) {
			if(!goals.Contains(goal)) {
				goals.Add(goal);
			}

			List<IAction> list = goal.actions;
			for(int i = 0, imax = list.Count; i < imax; i++) {
				list[i].Cancel();
			}
			list.Clear();
			return list;
		}
		void AddAction(Goal goal, IAction action) {
			List<IAction> list = ActionsByGoal(goal);
			goal.state = EGoalState.InExecution;
			list.Add(action);
		}

		public void CaptureGoalWithAttack(Goal goal) {
			Action_Capture action = Action_Capture.Create(goal, Precondition_InGoalAreaNoEnemies.Create(goal), null);
			AddAction(goal, action);
		}
		public void CaptureGoal(Goal goal) {
			Action_Capture action = Action_Capture.Create(goal, Precondition_InGoalArea.Create(goal), null);
			AddAction(goal, action);
		}
		public void AttackUnitGoal(Goal goal) {
			UnitModel unit = (UnitModel)goal.goalObject;
			Action_AttackGoal action = Action_AttackGoal.Create(goal,
				Precondition_GoalInAttackArea.Create(goal),
				Condition_UnitNotValid.Create(unit)
				);
			AddAction(goal, action);
		}
		public void FallbackGoal(Goal goal) {
			Action_Fallback action = Action_Fallback.Create(goal, null,
					Condition_EnemiesStillStronger.Create(goal)
					);
			AddAction(goal, action);
		}
		public void DefendGoal(Goal goal) {
			Action_Defend action = Action_Defend.Create(goal, Precondition_InGoalAreaNoEnemies.Create(goal, true));
			AddAction(goal, action);
		}

		public void Cancel(Goal goal, EGoalState resolutionState) {
			goal.state = resolutionState;
			UnitModel[] allies = goal.allies;
			int alliesCount = goal.alliesCount;
			for(int i = alliesCount - 1; i >= 0; --i) {
				UnitModel u = allies[i];
				// Locked allies and allies in Fallback or Charging keep their current state. All
				// other allies are set idle.
				if(!u.Locked && !u.flags[(int)EUnitState.Fallback] && !u.flags[(int)EUnitState.Charging]) {
					u.Idle();
				}
			}
			// RemoveAllAllies also clears each unit's link to the goal. ActionsByGoal cancels the
			// remaining actions but re-registers the goal, so the Remove must come after it.
			goal.RemoveAllAllies();
			ActionsByGoal(goal);
			goals.Remove(goal);
		}
		public void Update(float dt) {
			for(int i = goals.Count - 1;i >= 0;--i) {
				float tdt = dt;
				Goal goal = goals[i];
				List<IAction> list = goal.actions;
				if(list.Count <= 0) {
					goals.RemoveAt(i);
					continue;
				}
				IAction action;
				// Pushes the top action's PreconditionAction, then that action's own, and so on.
				// The deepest prerequisite ends up last and runs first.
				for(action = list[list.Count - 1].PreconditionAction; action != null; action = action.PreconditionAction) {
					list.Add(action);
				}
				// A positive return from Run counts as unspent time: the action is popped and the
				// rest goes to the one below. For dt 0.1, a top action returning 0.04 is popped
				// and the next gets 0.04; a return of 0 ends the step.
				while(tdt > 0 && list.Count > 0) {
					tdt = list[list.Count - 1].Run(tdt);
					if(tdt > 0) {
						list.RemoveAt(list.Count - 1);
					}
				}
				if(tdt > 0 && goal.state == EGoalState.InExecution) {
					Cancel(goal, EGoalState.Done);
				}
			}
		}
	}
}

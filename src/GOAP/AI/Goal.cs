/*
 * Holds one commander goal: its target object, the allies and enemies counted against it in fixed
 * 256-slot arrays, strength and altitude figures, and the action list that CommanderPlanner runs.
 * Allies sit unordered in the first alliesCount slots. Every removal path goes through
 * RemoveAllyAtIndex, so the unit's own goal link is cleared at the same time.
 */
using System.Collections.Generic;
using GOAP.Action;
using UnityEngine;

namespace GOAP.AI {
	public class Goal {
		const int ContainerSize = 256;
		public readonly Commander aiCommander;
		public int alliesCount;
		public readonly UnitModel[] allies = new UnitModel[ContainerSize];
		public readonly UnitModel[] enemies = new UnitModel[ContainerSize];
		public int enemiesCount;
		public EGoalType type;
		public EGoalState state;
		public float enemiesStrength;
		public float prevVisibleEnemyStrengthDifference;
		public float prevEnemyStrengthError;
		public float alliesStrength;
		public bool availableReinforcement;
		public float priority;
		public float averageEnemiesAltitude;
		public float averageAlliesAltitude;
		public List<IAction> actions = new List<IAction>();
		public int stalledUnitAssociationIndex;
		public float risk;
		public float award;
		public float averageAlliesTime;
		public EGoalResolutionType goalResolutionType;

		public bool isInHandling;
		public int sortedByTimeAlliesCount;
		public UnitModel[] sortedByTimeAllies = new UnitModel[ContainerSize];

		public IObjectAI goalObject { get; private set; }

		public Goal(Commander aiCommander, IObjectAI goalObject) {
			LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);

			// A new goal starts as Failed and becomes InExecution only when the planner gives it
			// an action.
			this.state = EGoalState.Failed;
			this.priority = goalObject.Priority;
			this.prevVisibleEnemyStrengthDifference = 0;
			this.prevEnemyStrengthError = 0;

			this.aiCommander = aiCommander;
			this.goalObject = goalObject;
			this.type = goalObject.GoalType;
		}
		public int GetAllyIndex(UnitModel ally) {
			for(int i = 0; i < alliesCount; i++) {
				if(ReferenceEquals(ally, allies[i]))
					return i;
			}
			return -1;
		}
		public void RemoveAllAllies() {
			while(alliesCount > 0) {
				RemoveAllyAtIndex(alliesCount - 1);
			}
		}
		/// <summary>
		/// Duplicates are logged and ignored; there is no other check, so at most ContainerSize
		/// allies fit.
		/// </summary>
		public void AddAlly(UnitModel ally) {
			for(int i = 0; i < alliesCount; i++) {
				UnitModel a = allies[i];
				if(ReferenceEquals(a, ally)) {
					Debug.LogError("Huston we have a problem: " + a + " / " + ally + " was added to goal " + this + " more then one time");
					return;
				}
			}

			allies[alliesCount++] = ally;
		}
		public bool RemoveAlly(UnitModel ally) {
			int index = GetAllyIndex(ally);
			if(index < 0) {
				return false;
			}
			RemoveAllyAtIndex(index);
			return true;
		}
		public void RemoveAllyAtIndex(int index) {
			UnitModel ally = allies[index];
			ally.aiData.assignedGoal = null;
			ally.aiData.timeToNextGoal = 0;
			ally.aiData.isUnitFreeFromGoal = true;
			// Removal moves the last ally into the freed slot, so order is not kept. Removing
			// index 0 from A, B, C leaves C, B, with the old last slot set to null.
			if(index != --alliesCount) {
				allies[index] = allies[alliesCount];
			}
			allies[alliesCount] = null;
		}
		public void LeaveOnlyOne(UnitModel ally) {
			int index = GetAllyIndex(ally);
			// An ally that is not in the goal (index -1) leaves slot 0 as it is, so whichever ally
			// is there survives. Index 0 needs no swap.
			if(index > 0) {
				UnitModel temp = allies[0];
				allies[0] = ally;
				allies[index] = temp;
			}
			while(alliesCount > 1) {
				RemoveAllyAtIndex(alliesCount - 1);
			}
		}
		public override string ToString() {
			return $"GOAL({aiCommander.side}_{aiCommander.GetGoalIndexForObjective(goalObject)}): AC({alliesCount}) - {goalObject}";
		}
	}
}

/*
 * Per-unit AI bookkeeping: the owning commander, the assigned goal, timing values and per-goal
 * time records.
 */
using System.Collections.Generic;

namespace GOAP.AI {
	public class UnitAIData {
		public class GoalTimeValue {
			public const float FixedTimeStamp = 25;
			public float time;
			public bool intersectEnemies;
			public float nextUpdateTime;
		}

		readonly string debugName;
		public readonly Commander commander;
		public bool isUnitFreeFromGoal = true;
		public float timeToNextGoal;
		public float currentGoalTime = -1;
		public Dictionary<Goal, GoalTimeValue> goalsTimeDict = new Dictionary<Goal, GoalTimeValue>();
		public GameInputFormationLine defenseFrontline;
		public DivisionAttackPoint attackObjective;
		public float manualFallbackTime;
		public float lastGoalTime;
		Goal _assignedGoal;

		public UnitAIData(Commander commander, string name) {
			LevelManager.objectsTracker.AddTrackedObject(this, string.Empty);

			this.commander = commander;
			this.debugName = name;
		}

		public Goal assignedGoal {
			get { return _assignedGoal; }
			set {
				// Any change that involves a goal stamps lastGoalTime as the current time plus
				// minDelayBeforeHoldPosition. Only null to null skips it, so the null set by
				// Goal.RemoveAllyAtIndex still counts.
				if(_assignedGoal != null || value != null) {
					float elapsedTime = RuntimeVars.time + commander.Settings.minDelayBeforeHoldPosition;
					this.lastGoalTime = elapsedTime;
				}
				this._assignedGoal = value;
			}
		}

		/// <summary>
		/// Orders by currentGoalTime, ascending: 3 against 5 gives -1, and equal times give 0.
		/// </summary>
		public int CompareTo(UnitAIData unit2) {
			if(currentGoalTime == unit2.currentGoalTime) {
				return 0;
			} else if(currentGoalTime > unit2.currentGoalTime) {
				return 1;
			} else {
				return -1;
			}
		}
		public override string ToString() {
			return debugName + "-goal(" + assignedGoal + ")";
		}
	}
}

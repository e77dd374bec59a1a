/*
 * Pooled end condition for the fallback action. It is complete once allies outweigh the enemies
 * times the commander's fallback factor: with 100 against a factor of 1.5, allies need more than
 * 150.
 */
using GOAP.Condition;

namespace GOAP.AI.Condition {
	public class EnemiesStillStronger : ObjectsPool<EnemiesStillStronger>, ICondition {
		Goal goal;


		public EnemiesStillStronger() { }
		public static EnemiesStillStronger Create(Goal g) {
			EnemiesStillStronger condition = Allocate();
			condition.goal = g;
			return condition;
		}
		public bool IsComplete() {
			if(goal.alliesStrength > goal.enemiesStrength * goal.aiCommander.Settings.enemiesStenghtFactorForFallback) {
				return true;
			}
			return false;
		}
	}
}

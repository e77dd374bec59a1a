/*
 * A pooled chase end check. The chase ends when the target is invalid, unseen or on the same side,
 * or when the chaser's morale or condition is strictly below the chase thresholds. For AI units it
 * also ends when enemies lie on the path.
 */
namespace GOAP.Condition {
	public class ChaseCondition : ObjectsPool<ChaseCondition>, ICondition {
		UnitModel unit;
		UnitModel target;

		public static ChaseCondition Create(UnitModel u, UnitModel t) {
			ChaseCondition c=Allocate();
			c.unit = u;
			c.target = t;
			return c;
		}

		public bool IsComplete() {
			var finished=!target.IsValid || !target.flags[(int)EUnitState.VisibleToEnemy] || unit.side == target.side
				||unit.morale<MonoBehaviourSingleton<UnitPreference>.instance.chaseMoraleThreshold
				||unit.condition<MonoBehaviourSingleton<UnitPreference>.instance.chaseFatigueThreshold;
			if ( !finished ) {
				if ( !unit.IsUnderAIControl ) {
					return false;
				}
				var hasEnemies=UnitUtil.HasEnemiesOnPathToTarget(unit,target,true,0.0f);
				return hasEnemies;
			}
			return true;
		}
	}
}

namespace GOAP.Condition {
	/// <summary>
	/// Ends a charge. The checks are inclusive, using &lt;= against the thresholds.
	/// </summary>
	public class ChargeFinish : ObjectsPool<ChargeFinish>, ICondition {
		UnitModel unit;
		UnitModel enemy;

		public static ChargeFinish Create(UnitModel u, UnitModel e) {
			ChargeFinish c=Allocate();
			c.unit=u;
			c.enemy=e;
			return c;
		}

		public bool IsComplete() {
			return IsComplete(unit,enemy);
		}

		public static bool IsComplete(UnitModel unit, UnitModel target) {
			// The end triggers on wavering morale, on a lost charge chance combined with low
			// morale or condition, on an invalid target or target without flags[(int)EUnitState.VisibleToEnemy], or on the
			// same side.
			var finished=unit.morale<=MonoBehaviourSingleton<UnitPreference>.instance.moraleThreshold.wavering
				||!unit.IsChargeAvailable(target) && (unit.morale<=MonoBehaviourSingleton<UnitPreference>.instance.chaseMoraleThreshold || unit.condition<=MonoBehaviourSingleton<UnitPreference>.instance.chaseFatigueThreshold)
				||(!target.IsValid || !target.flags[(int)EUnitState.VisibleToEnemy]) || unit.side == target.side;
			if( !finished ) {
				// For player units the charge does not end unless one of the checks above holds.
				// AI units also stop when enemies block the path.
				if ( !unit.IsUnderAIControl ) {
					return false;
				}
				var hasEnemies=UnitUtil.HasEnemiesOnPathToTarget(unit,target,false,0.0f);
				return hasEnemies;
			}
			return true;
		}

		public override void Release() {
			// Cleared so the pooled instance holds no unit references.
			unit = null;
			enemy = null;
			base.Release();
		}
	}
}

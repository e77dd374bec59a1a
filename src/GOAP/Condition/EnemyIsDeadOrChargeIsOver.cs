/*
 * Ends a charge when the unit's morale is at or below the wavering threshold, when charging state
 * is being checked and the Charging flag has cleared, or when the enemy is gone, hidden or on the
 * unit's side.
 */
namespace GOAP.Condition
{
    public class EnemyIsDeadOrChargeIsOver : ObjectsPool<EnemyIsDeadOrChargeIsOver>, ICondition
    {
        UnitModel enemy;
        UnitModel unit;
        bool checkChargingState;

        public EnemyIsDeadOrChargeIsOver()
        {
        }

        public static EnemyIsDeadOrChargeIsOver Create(UnitModel u, UnitModel e, bool checkChargingState = false)
        {
            EnemyIsDeadOrChargeIsOver condition = Allocate();

            condition.unit = u;
            condition.enemy = e;
            condition.checkChargingState = checkChargingState;

            return condition;
        }

        public bool IsComplete()
        {
            bool result =
                unit.morale <= UnitPreference.instance.moraleThreshold.wavering ||
                checkChargingState && !unit.flags[(int)EUnitState.Charging] ||
                !enemy.IsValid || !enemy.flags[(int)EUnitState.VisibleToEnemy] || unit.side == enemy.side;

            // If none of these hold, only an AI-controlled unit goes on to test for enemies on its
            // path. For any other unit the condition stays incomplete.
            if (!result)
            {
                if (!unit.IsUnderAIControl)
                    return false;

                return UnitUtil.HasEnemiesOnPathToTarget(unit, enemy);
            }

            return result;
        }
    }
}

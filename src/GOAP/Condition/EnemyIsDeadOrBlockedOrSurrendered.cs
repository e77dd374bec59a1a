/*
 * Completes when the target is no longer valid, is no longer flagged visible to enemy, or now
 * shares the unit's side. IsComplete only reads the current state of the stored pair.
 */
namespace GOAP.Condition
{
    public class EnemyIsDeadOrBlockedOrSurrendered : ObjectsPool<EnemyIsDeadOrBlockedOrSurrendered>, ICondition
    {
        UnitModel unit;
        UnitModel target;

        public EnemyIsDeadOrBlockedOrSurrendered()
        {
        }

        public static EnemyIsDeadOrBlockedOrSurrendered Create(UnitModel u, UnitModel t)
        {
            EnemyIsDeadOrBlockedOrSurrendered condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            return !target.IsValid || !target.flags[(int)EUnitState.VisibleToEnemy] || unit.side == target.side;
        }
    }
}

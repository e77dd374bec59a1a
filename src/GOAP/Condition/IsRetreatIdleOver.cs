/*
 * Completes when the unit's morale rises strictly above the limit given to Create, or when the
 * unit is flagged visible to enemy. Morale exactly equal to the limit does not end it.
 */
namespace GOAP.Condition
{
    public class IsRetreatIdleOver : ObjectsPool<IsRetreatIdleOver>, ICondition
    {
        private UnitModel unit;
        private float moraleLimit;

        public IsRetreatIdleOver()
        {
        }

        public static IsRetreatIdleOver Create(UnitModel unit, float moraleLimit)
        {
            IsRetreatIdleOver condition = Allocate();

            condition.unit = unit;
            condition.moraleLimit = moraleLimit;

            return condition;
        }

        public bool IsComplete()
        {
            return unit.morale > moraleLimit || unit.flags[(int)EUnitState.VisibleToEnemy];
        }
    }
}

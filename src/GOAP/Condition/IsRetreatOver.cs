/*
 * Completes when the unit is no longer valid, when its RetreatOverCondition holds, or when its
 * Surrendered flag differs from the value captured at Create.
 */
namespace GOAP.Condition
{
    public class IsRetreatOver : ObjectsPool<IsRetreatOver>, ICondition
    {
        private UnitModel unit;
        bool surrenderState;

        public IsRetreatOver()
        {
        }

        public static IsRetreatOver Create(UnitModel unit)
        {
            IsRetreatOver condition = Allocate();

            condition.unit = unit;
            // Captured once, so any change in surrender status during the retreat ends it.
            condition.surrenderState = unit.flags[(int)EUnitState.Surrendered];

            return condition;
        }

        public bool IsComplete()
        {
            if (unit.flags[(int)EUnitState.Surrendered] != surrenderState)
                return true;

            return !unit.IsValid || unit.RetreatOverCondition;
        }
    }
}

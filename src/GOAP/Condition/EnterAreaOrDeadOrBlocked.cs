/*
 * Completes when the target is gone, is hidden from its enemies, is on the unit's side, or lies
 * inside the given area relative to the unit. Failing all of these, only an AI-controlled unit can
 * complete, through HasEnemiesOnPathToTarget called with its extra true argument.
 */
namespace GOAP.Condition
{
    public class EnterAreaOrDeadOrBlocked : ObjectsPool<EnterAreaOrDeadOrBlocked>, ICondition
    {
        UnitModel unit;
        UnitModel target;
        ERange area;

        public EnterAreaOrDeadOrBlocked()
        {
        }

        public static EnterAreaOrDeadOrBlocked Create(UnitModel u, UnitModel t, ERange area)
        {
            EnterAreaOrDeadOrBlocked condition = Allocate();

            condition.unit = u;
            condition.target = t;
            condition.area = area;

            return condition;
        }

        public bool IsComplete()
        {
            bool result = !target.IsValid || !target.flags[(int)EUnitState.VisibleToEnemy] || unit.side == target.side ||
                unit.InArea(target, area);

            if (!result)
            {
                if (!unit.IsUnderAIControl)
                    return false;

                return UnitUtil.HasEnemiesOnPathToTarget(unit, target, true);
            }

            return result;
        }
    }
}

/*
 * Completes when the target is gone, is hidden from its enemies, or is on the unit's side.
 * Otherwise it completes once the target lies in the unit's ranged attack zone.
 */
namespace GOAP.Condition
{
    public class EnterAttackSectorOrDead : ObjectsPool<EnterAttackSectorOrDead>, ICondition
    {
        UnitModel unit;
        UnitModel target;

        public EnterAttackSectorOrDead()
        {
        }

        public static EnterAttackSectorOrDead Create(UnitModel u, UnitModel t)
        {
            EnterAttackSectorOrDead condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            if (!target.IsValid || !target.flags[(int)EUnitState.VisibleToEnemy] || unit.side == target.side)
                return true;

			// Both range flags are combined into one mask and passed to a single InArea call.
			return unit.InArea(target, ERange.InRangeAttackArea | ERange.InRangeAttackSector);
        }
    }
}

/*
 * Completes when the shared cancel test fires, when the target is already inside the ranged attack
 * sector, or when it has left the ranged attack area. Turning therefore lasts only while the
 * target is in the area but outside the sector.
 */
namespace GOAP.Condition
{
    public class PlayerRangeAttackFireRotateCancel : ObjectsPool<PlayerRangeAttackFireRotateCancel>, ICondition
    {
        private UnitModel unit;
        private UnitModel target;

        public PlayerRangeAttackFireRotateCancel()
        {
        }

        public static PlayerRangeAttackFireRotateCancel Create(UnitModel u, UnitModel t)
        {
            PlayerRangeAttackFireRotateCancel condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            return UnitUtil.PlayerRangeAttackCancel(unit, target, false, unit.kind == EUnitKind.Skirmish) ||
                unit.InArea(target, ERange.InRangeAttackSector) || !unit.InArea(target, ERange.InRangeAttackArea);
        }
    }
}

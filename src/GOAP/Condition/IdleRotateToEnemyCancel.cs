/*
 * Decides when an idle unit should stop turning toward its target. It completes when the target is
 * gone, is hidden, or is on the unit's side.
 */
namespace GOAP.Condition
{
    public class IdleRotateToEnemyCancel : ObjectsPool<IdleRotateToEnemyCancel>, ICondition
    {
		UnitModel unit;
        UnitModel target;
		bool checkAttackRegion;

        public IdleRotateToEnemyCancel()
        {
        }

        public static IdleRotateToEnemyCancel Create(UnitModel u, UnitModel t, bool checkAttackRegion = true)
        {
            IdleRotateToEnemyCancel condition = Allocate();

            condition.unit = u;
            condition.target = t;
            condition.checkAttackRegion = checkAttackRegion;

            return condition;
        }

        public bool IsComplete()
        {
            // With checkAttackRegion on, turning ends once the target is inside the ranged attack
            // sector or outside the ranged attack area. Melee contact ends it in either mode,
            // because that term sits outside the checkAttackRegion group.
            return !target.IsValid || !target.flags[(int)EUnitState.VisibleToEnemy] ||
                unit.side == target.side || (checkAttackRegion && (unit.InArea(target, ERange.InRangeAttackSector) ||
                !unit.InArea(target, ERange.InRangeAttackArea))
                || unit.HasUnitsInArea(ERange.InMeleeAttackArea, true, true));
        }
    }
}

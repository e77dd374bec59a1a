/*
 * Completes when the shared cancel test fires, when the target is inside the ranged attack sector,
 * or when the unit reaches the Reloaded state. Leaving the attack area does not end it by itself.
 */
namespace GOAP.Condition
{
    public class PlayerRangeAttackReloadRotateCancel : ObjectsPool<PlayerRangeAttackReloadRotateCancel>, ICondition
    {
        private UnitModel unit;
        private UnitModel target;

        public PlayerRangeAttackReloadRotateCancel()
        {
        }

        public static PlayerRangeAttackReloadRotateCancel Create(UnitModel u, UnitModel t)
        {
            PlayerRangeAttackReloadRotateCancel condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            return UnitUtil.PlayerRangeAttackCancel(unit, target, false, unit.kind == EUnitKind.Skirmish) ||
                unit.InArea(target, ERange.InRangeAttackSector) || unit.State(EUnitState.Reloaded);
        }
    }
}

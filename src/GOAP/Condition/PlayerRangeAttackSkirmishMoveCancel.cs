/*
 * Completes when the target is outside the unit's threat area, when the shared cancel test fires,
 * or once the unit is in the Reloaded state.
 */
namespace GOAP.Condition
{
    public class PlayerRangeAttackSkirmishMoveCancel : ObjectsPool<PlayerRangeAttackSkirmishMoveCancel>, ICondition
    {
        private UnitModel unit;
        private UnitModel target;

        public PlayerRangeAttackSkirmishMoveCancel()
        {
        }

        public static PlayerRangeAttackSkirmishMoveCancel Create(UnitModel u, UnitModel t)
        {
            PlayerRangeAttackSkirmishMoveCancel condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
            // Both flags to the shared test are false here, whatever the unit kind.
            return !unit.InArea(target, ERange.InThreatArea) || UnitUtil.PlayerRangeAttackCancel(unit, target, false, false) || unit.State(EUnitState.Reloaded);
        }

    }
}

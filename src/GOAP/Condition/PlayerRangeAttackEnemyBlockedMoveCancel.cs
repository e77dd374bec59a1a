/*
 * Completes when the target leaves the ranged attack area, or when the shared cancel test fires
 * with retreat handling off. Otherwise it completes only when IsBlockedFriendlyFire reports the
 * target as no longer blocked.
 */
namespace GOAP.Condition
{
    public class PlayerRangeAttackEnemyBlockedMoveCancel : ObjectsPool<PlayerRangeAttackEnemyBlockedMoveCancel>, ICondition
    {
        private UnitModel unit;
        private UnitModel target;

        public PlayerRangeAttackEnemyBlockedMoveCancel()
        {
        }

        public static PlayerRangeAttackEnemyBlockedMoveCancel Create(UnitModel u, UnitModel t)
        {
            PlayerRangeAttackEnemyBlockedMoveCancel condition = Allocate();

            condition.unit = u;
            condition.target = t;

            return condition;
        }

        public bool IsComplete()
        {
			if (!unit.InArea(target, ERange.InRangeAttackArea) ||
                UnitUtil.PlayerRangeAttackCancel(unit, target, false, unit.kind == EUnitKind.Skirmish))
                return true;

            // While fire at the target is still blocked, the condition stays incomplete.
            return !unit.IsBlockedFriendlyFire(target);
        }
    }
}

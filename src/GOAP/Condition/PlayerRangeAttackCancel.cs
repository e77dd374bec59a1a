/*
 * Wraps UnitUtil.PlayerRangeAttackCancel for one unit and target, and tells it whether the unit is
 * a skirmish unit.
 */
namespace GOAP.Condition
{
    public class PlayerRangeAttackCancel : ObjectsPool<PlayerRangeAttackCancel>, ICondition
    {
        private UnitModel unit;
        private UnitModel target;
        bool handleRetreatAndWavering;

        public PlayerRangeAttackCancel()
        {
        }

        public static PlayerRangeAttackCancel Create(UnitModel u, UnitModel t)
        {
            PlayerRangeAttackCancel condition = Allocate();

            condition.unit = u;
            condition.target = t;
            // Fixed at creation: retreat and wavering handling is asked for only if the target was
            // not already retreating or wavering at that moment.
            condition.handleRetreatAndWavering = !t.IsRetreatingWavering;

            return condition;
        }

        public bool IsComplete()
        {
            return UnitUtil.PlayerRangeAttackCancel(unit, target, handleRetreatAndWavering, unit.kind == EUnitKind.Skirmish);
        }
    }
}

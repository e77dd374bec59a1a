/*
 * Completes when HasUnitsInArea finds a unit in the given area around the unit, or as soon as the
 * unit is no longer InBounds.
 */
namespace GOAP.Condition
{
    public class ReinforcementMoveOutOfFieldCancel : ObjectsPool<ReinforcementMoveOutOfFieldCancel>, ICondition
    {
        UnitModel unit;
        ERange area;

        public ReinforcementMoveOutOfFieldCancel()
        {
        }

        public static ReinforcementMoveOutOfFieldCancel Create(UnitModel u, ERange area)
        {
            ReinforcementMoveOutOfFieldCancel condition = Allocate();

            condition.unit = u;
            condition.area = area;

            return condition;
        }

        public bool IsComplete()
        {
            return unit.HasUnitsInArea(area, true) || !unit.InBounds;
        }
    }
}
